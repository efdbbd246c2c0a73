// Stand-in for the game's MMHOOK events (On.*): each event adds or removes a hook on the game
// method of the same name through StandIn.Hooks; the stand-in game method calls through its hooks.
// Not the game (see README).

namespace On.RoR2
{
    public static class AimAnimator
    {
        public delegate void orig_UpdateAnimatorParameters(global::RoR2.AimAnimator self, global::UnityEngine.Animator animator, float pitchRangeMin, float pitchRangeMax, float yawRangeMin, float yawRangeMax);
        public delegate void hook_UpdateAnimatorParameters(orig_UpdateAnimatorParameters orig, global::RoR2.AimAnimator self, global::UnityEngine.Animator animator, float pitchRangeMin, float pitchRangeMax, float yawRangeMin, float yawRangeMax);
        public static event hook_UpdateAnimatorParameters UpdateAnimatorParameters { add => global::StandIn.Hooks.Add("RoR2.AimAnimator::UpdateAnimatorParameters", value); remove => global::StandIn.Hooks.Remove("RoR2.AimAnimator::UpdateAnimatorParameters", value); }
    }
    public static class CameraRigController
    {
        public delegate void orig_Start(global::RoR2.CameraRigController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.CameraRigController self);
        public static event hook_Start Start { add => global::StandIn.Hooks.Add("RoR2.CameraRigController::Start", value); remove => global::StandIn.Hooks.Remove("RoR2.CameraRigController::Start", value); }
    }
    public static class CharacterBody
    {
        public delegate void orig_OnDeathStart(global::RoR2.CharacterBody self);
        public delegate void hook_OnDeathStart(orig_OnDeathStart orig, global::RoR2.CharacterBody self);
        public static event hook_OnDeathStart OnDeathStart { add => global::StandIn.Hooks.Add("RoR2.CharacterBody::OnDeathStart", value); remove => global::StandIn.Hooks.Remove("RoR2.CharacterBody::OnDeathStart", value); }
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats { add => global::StandIn.Hooks.Add("RoR2.CharacterBody::RecalculateStats", value); remove => global::StandIn.Hooks.Remove("RoR2.CharacterBody::RecalculateStats", value); }
    }
    public static class CharacterMaster
    {
        public delegate void orig_OnBodyDeath(global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public delegate void hook_OnBodyDeath(orig_OnBodyDeath orig, global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public static event hook_OnBodyDeath OnBodyDeath { add => global::StandIn.Hooks.Add("RoR2.CharacterMaster::OnBodyDeath", value); remove => global::StandIn.Hooks.Remove("RoR2.CharacterMaster::OnBodyDeath", value); }
        public delegate int orig_GetDeployableSameSlotLimit(global::RoR2.CharacterMaster self, global::RoR2.DeployableSlot slot);
        public delegate int hook_GetDeployableSameSlotLimit(orig_GetDeployableSameSlotLimit orig, global::RoR2.CharacterMaster self, global::RoR2.DeployableSlot slot);
        public static event hook_GetDeployableSameSlotLimit GetDeployableSameSlotLimit { add => global::StandIn.Hooks.Add("RoR2.CharacterMaster::GetDeployableSameSlotLimit", value); remove => global::StandIn.Hooks.Remove("RoR2.CharacterMaster::GetDeployableSameSlotLimit", value); }
    }
    public static class CharacterModel
    {
        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self);
        public static event hook_UpdateOverlays UpdateOverlays { add => global::StandIn.Hooks.Add("RoR2.CharacterModel::UpdateOverlays", value); remove => global::StandIn.Hooks.Remove("RoR2.CharacterModel::UpdateOverlays", value); }
    }
    public static class ClassicStageInfo
    {
        public delegate void orig_Start(global::RoR2.ClassicStageInfo self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.ClassicStageInfo self);
        public static event hook_Start Start { add => global::StandIn.Hooks.Add("RoR2.ClassicStageInfo::Start", value); remove => global::StandIn.Hooks.Remove("RoR2.ClassicStageInfo::Start", value); }
        public delegate void orig_RebuildCards(global::RoR2.ClassicStageInfo self, global::RoR2.DirectorCardCategorySelection forcedMonsterCategory, global::RoR2.DirectorCardCategorySelection forcedInteractableCategory);
        public delegate void hook_RebuildCards(orig_RebuildCards orig, global::RoR2.ClassicStageInfo self, global::RoR2.DirectorCardCategorySelection forcedMonsterCategory, global::RoR2.DirectorCardCategorySelection forcedInteractableCategory);
        public static event hook_RebuildCards RebuildCards { add => global::StandIn.Hooks.Add("RoR2.ClassicStageInfo::RebuildCards", value); remove => global::StandIn.Hooks.Remove("RoR2.ClassicStageInfo::RebuildCards", value); }
    }
    public static class GameOverController
    {
        public delegate void orig_SetRunReport(global::RoR2.GameOverController self, global::RoR2.RunReport newRunReport);
        public delegate void hook_SetRunReport(orig_SetRunReport orig, global::RoR2.GameOverController self, global::RoR2.RunReport newRunReport);
        public static event hook_SetRunReport SetRunReport { add => global::StandIn.Hooks.Add("RoR2.GameOverController::SetRunReport", value); remove => global::StandIn.Hooks.Remove("RoR2.GameOverController::SetRunReport", value); }
    }
    public static class GlobalEventManager
    {
        public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        public static event hook_OnHitEnemy OnHitEnemy { add => global::StandIn.Hooks.Add("RoR2.GlobalEventManager::OnHitEnemy", value); remove => global::StandIn.Hooks.Remove("RoR2.GlobalEventManager::OnHitEnemy", value); }
        public delegate void orig_OnPlayerCharacterDeath(global::RoR2.GlobalEventManager self, global::RoR2.DamageReport damageReport, global::RoR2.NetworkUser victimNetworkUser);
        public delegate void hook_OnPlayerCharacterDeath(orig_OnPlayerCharacterDeath orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageReport damageReport, global::RoR2.NetworkUser victimNetworkUser);
        public static event hook_OnPlayerCharacterDeath OnPlayerCharacterDeath { add => global::StandIn.Hooks.Add("RoR2.GlobalEventManager::OnPlayerCharacterDeath", value); remove => global::StandIn.Hooks.Remove("RoR2.GlobalEventManager::OnPlayerCharacterDeath", value); }
    }
    public static class HealthComponent
    {
        public delegate float orig_Heal(global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
        public delegate float hook_Heal(orig_Heal orig, global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
        public static event hook_Heal Heal { add => global::StandIn.Hooks.Add("RoR2.HealthComponent::Heal", value); remove => global::StandIn.Hooks.Remove("RoR2.HealthComponent::Heal", value); }
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage { add => global::StandIn.Hooks.Add("RoR2.HealthComponent::TakeDamage", value); remove => global::StandIn.Hooks.Remove("RoR2.HealthComponent::TakeDamage", value); }
    }
    public static class Inventory
    {
        public delegate void orig_GiveItem_ItemIndex_int(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
        public delegate void hook_GiveItem_ItemIndex_int(orig_GiveItem_ItemIndex_int orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
        public static event hook_GiveItem_ItemIndex_int GiveItem_ItemIndex_int { add => global::StandIn.Hooks.Add("RoR2.Inventory::GiveItem_ItemIndex_int", value); remove => global::StandIn.Hooks.Remove("RoR2.Inventory::GiveItem_ItemIndex_int", value); }
    }
    public static class ItemDisplayRuleSet
    {
        public delegate global::System.Collections.IEnumerator orig_Init();
        public delegate global::System.Collections.IEnumerator hook_Init(orig_Init orig);
        public static event hook_Init Init { add => global::StandIn.Hooks.Add("RoR2.ItemDisplayRuleSet::Init", value); remove => global::StandIn.Hooks.Remove("RoR2.ItemDisplayRuleSet::Init", value); }
    }
    public static class PickupDropletController
    {
        public delegate void orig_CreatePickupDroplet_PickupIndex_Vector3_Vector3(global::RoR2.PickupIndex pickupIndex, global::UnityEngine.Vector3 position, global::UnityEngine.Vector3 velocity);
        public delegate void hook_CreatePickupDroplet_PickupIndex_Vector3_Vector3(orig_CreatePickupDroplet_PickupIndex_Vector3_Vector3 orig, global::RoR2.PickupIndex pickupIndex, global::UnityEngine.Vector3 position, global::UnityEngine.Vector3 velocity);
        public static event hook_CreatePickupDroplet_PickupIndex_Vector3_Vector3 CreatePickupDroplet_PickupIndex_Vector3_Vector3 { add => global::StandIn.Hooks.Add("RoR2.PickupDropletController::CreatePickupDroplet_PickupIndex_Vector3_Vector3", value); remove => global::StandIn.Hooks.Remove("RoR2.PickupDropletController::CreatePickupDroplet_PickupIndex_Vector3_Vector3", value); }
    }
    public static class Run
    {
        public delegate void orig_Awake(global::RoR2.Run self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.Run self);
        public static event hook_Awake Awake { add => global::StandIn.Hooks.Add("RoR2.Run::Awake", value); remove => global::StandIn.Hooks.Remove("RoR2.Run::Awake", value); }
        public delegate ulong orig_GenerateSeedForNewRun(global::RoR2.Run self);
        public delegate ulong hook_GenerateSeedForNewRun(orig_GenerateSeedForNewRun orig, global::RoR2.Run self);
        public static event hook_GenerateSeedForNewRun GenerateSeedForNewRun { add => global::StandIn.Hooks.Add("RoR2.Run::GenerateSeedForNewRun", value); remove => global::StandIn.Hooks.Remove("RoR2.Run::GenerateSeedForNewRun", value); }
        public delegate void orig_PickNextStageSceneFromCurrentSceneDestinations(global::RoR2.Run self);
        public delegate void hook_PickNextStageSceneFromCurrentSceneDestinations(orig_PickNextStageSceneFromCurrentSceneDestinations orig, global::RoR2.Run self);
        public static event hook_PickNextStageSceneFromCurrentSceneDestinations PickNextStageSceneFromCurrentSceneDestinations { add => global::StandIn.Hooks.Add("RoR2.Run::PickNextStageSceneFromCurrentSceneDestinations", value); remove => global::StandIn.Hooks.Remove("RoR2.Run::PickNextStageSceneFromCurrentSceneDestinations", value); }
    }
    public static class SceneExitController
    {
        public delegate void orig_Begin(global::RoR2.SceneExitController self);
        public delegate void hook_Begin(orig_Begin orig, global::RoR2.SceneExitController self);
        public static event hook_Begin Begin { add => global::StandIn.Hooks.Add("RoR2.SceneExitController::Begin", value); remove => global::StandIn.Hooks.Remove("RoR2.SceneExitController::Begin", value); }
    }
    public static class SceneObjectToggleGroup
    {
        public delegate void orig_Awake(global::RoR2.SceneObjectToggleGroup self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.SceneObjectToggleGroup self);
        public static event hook_Awake Awake { add => global::StandIn.Hooks.Add("RoR2.SceneObjectToggleGroup::Awake", value); remove => global::StandIn.Hooks.Remove("RoR2.SceneObjectToggleGroup::Awake", value); }
    }
    public static class XmlUtility
    {
        public delegate global::System.Xml.Linq.XDocument orig_ToXml(global::RoR2.UserProfile userProfile);
        public delegate global::System.Xml.Linq.XDocument hook_ToXml(orig_ToXml orig, global::RoR2.UserProfile userProfile);
        public static event hook_ToXml ToXml { add => global::StandIn.Hooks.Add("RoR2.XmlUtility::ToXml", value); remove => global::StandIn.Hooks.Remove("RoR2.XmlUtility::ToXml", value); }
        public delegate global::RoR2.UserProfile orig_FromXml(global::System.Xml.Linq.XDocument doc);
        public delegate global::RoR2.UserProfile hook_FromXml(orig_FromXml orig, global::System.Xml.Linq.XDocument doc);
        public static event hook_FromXml FromXml { add => global::StandIn.Hooks.Add("RoR2.XmlUtility::FromXml", value); remove => global::StandIn.Hooks.Remove("RoR2.XmlUtility::FromXml", value); }
    }
}

namespace On.RoR2.UI
{
    public static class HealthBar
    {
        public delegate void orig_ApplyBars(global::RoR2.UI.HealthBar self);
        public delegate void hook_ApplyBars(orig_ApplyBars orig, global::RoR2.UI.HealthBar self);
        public static event hook_ApplyBars ApplyBars { add => global::StandIn.Hooks.Add("RoR2.UI.HealthBar::ApplyBars", value); remove => global::StandIn.Hooks.Remove("RoR2.UI.HealthBar::ApplyBars", value); }
    }
}

namespace On.RoR2.UI.MainMenu
{
    public static class MainMenuController
    {
        public delegate void orig_Start(global::RoR2.UI.MainMenu.MainMenuController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.UI.MainMenu.MainMenuController self);
        public static event hook_Start Start { add => global::StandIn.Hooks.Add("RoR2.UI.MainMenu.MainMenuController::Start", value); remove => global::StandIn.Hooks.Remove("RoR2.UI.MainMenu.MainMenuController::Start", value); }
    }
}

namespace IL
{
    /// <summary>Namespace of the game's IL hook events; the plug-in adds none.</summary>
    internal static class ILHooks { }
}
