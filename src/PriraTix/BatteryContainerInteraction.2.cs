/*
 * Networked interactable that counts down required battery insertions and, at zero, opens a portal
 * to the next stage. Players insert by interacting while holding an Equipment Magazine, void
 * magazine or Lunar Sun, by paying two green items under the Command artifact, or by handing over
 * the Volatile Battery equipment, which completes it at once. A death hook also drains those items
 * from players who die with no lives left. The count is the synced required field, serialized by
 * hand with dirty bit 1. Clients reach Begin through FixedUpdate once the synced count hits zero.
 */
using EntityStates.RoboBallBoss.Weapon;
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2.Artifacts;
using JetBrains.Annotations;
using EntityStates.Missions.Goldshores;

namespace PriraTix
{
    [RequireComponent(typeof(CreatePickupDroplet))]
    public class BatteryContainerInteraction : NetworkBehaviour, IInteractable, IDisplayNameProvider
    {
        /// <summary>
        /// Insertions still needed. It starts at maxRequired and counts down, so inserted =
        /// maxRequired - required; for example, required 1 means 3 of 4. Write it through
        /// Networkrequired so the change is marked dirty and sent.
        /// </summary>
        [SyncVar]
        public int required = maxRequired;
        public float antiSoftlockTimer = 360f;
        public GameObject exitEffect;
        public GameObject portalTarget;
        /// <summary>
        /// Set only by Begin. It is local state, not synced, so clients set it by running Begin
        /// themselves from FixedUpdate.
        /// </summary>
        public bool activated = false;

        public GameObject chargeEffectTarget;
        public Transform batteryTarget;
        /// <summary>
        /// Created only where the server is active, and used as the random source when the Command
        /// cost is paid.
        /// </summary>
        public Xoroshiro128Plus rng;
        public StageOrderController stageOrderController;

        /// <summary>
        /// Static, so it is shared by every container; the instance initializer copies its value
        /// into required when each object is created.
        /// </summary>
        public static int maxRequired = 4;

        /// <summary>
        /// The setter goes through SetSyncVar with dirty bit 1, which OnSerialize checks to decide
        /// whether required is sent.
        /// </summary>
        public int Networkrequired
        {
            get
            {
                return required;
            }
            set
            {
                SetSyncVar(value, ref required, 1U);
            }
        }

        /// <summary>
        /// The battery model comes from pickupModelPrefab if set, otherwise it is loaded
        /// synchronously from pickupModelReference when that key is valid. If neither yields a
        /// model, nothing is attached.
        /// </summary>
        public void Awake()
        {
            if (NetworkServer.active)
            {
                rng = new Xoroshiro128Plus(RoR2.Run.instance.treasureRng.nextUlong);
            }

            EquipmentDef equipmentDef = RoR2Content.Equipment.QuestVolatileBattery;
            GameObject pickupModel = equipmentDef.pickupModelPrefab;
            if (!pickupModel && equipmentDef.pickupModelReference != null && equipmentDef.pickupModelReference.RuntimeKeyIsValid())
            {
                pickupModel = Addressables.LoadAssetAsync<GameObject>(equipmentDef.pickupModelReference.RuntimeKey).WaitForCompletion();
            }

            if (pickupModel)
            {
                // Instantiated without keeping world position, then zeroed so it sits exactly on
                // batteryTarget.
                GameObject batteryModel = UnityEngine.Object.Instantiate<GameObject>(pickupModel, batteryTarget, false);
                batteryModel.transform.localPosition = Vector3.zero;
                batteryModel.transform.localRotation = Quaternion.identity;
            }

            // Each container adds its own handler to the global hook, so with two containers in a
            // scene a death is handled by both.
            On.RoR2.CharacterBody.OnDeathStart += CharacterBody_OnDeathStart;
        }

        /// <summary>
        /// Runs the original death logic first. Then, for a player whose master is dead with no
        /// lives left, it takes one item per iteration in priority order: Equipment Magazine, then
        /// void magazine, then Lunar Sun. Each item counts as one insertion. Example: required 4
        /// and a body holding 2 magazines and 1 Lunar Sun loses all three, leaving required 1. The
        /// loop stops when those items run out or the container activates.
        /// </summary>
        private void CharacterBody_OnDeathStart(On.RoR2.CharacterBody.orig_OnDeathStart orig, CharacterBody self)
        {
            orig(self);
            if (self.inventory && self.master && self.master.IsDeadAndOutOfLivesServer() && self.isPlayerControlled)
            {
                while ((self.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) > 0 ||
                        self.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) > 0 ||
                        self.inventory.GetItemCountPermanent(DLC1Content.Items.LunarSun) > 0) && !activated)
                {
                    if (self.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) > 0)
                    {
                        self.inventory.RemoveItemPermanent(RoR2Content.Items.EquipmentMagazine, 1);
                        PurchaseInteraction.CreateItemTakenOrb(self.corePosition, base.gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
                    }
                    else if (self.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) > 0)
                    {
                        self.inventory.RemoveItemPermanent(DLC1Content.Items.EquipmentMagazineVoid, 1);
                        PurchaseInteraction.CreateItemTakenOrb(self.corePosition, base.gameObject, DLC1Content.Items.EquipmentMagazineVoid.itemIndex);
                    }
                    else
                    {
                        self.inventory.RemoveItemPermanent(DLC1Content.Items.LunarSun, 1);
                        PurchaseInteraction.CreateItemTakenOrb(self.corePosition, base.gameObject, DLC1Content.Items.LunarSun.itemIndex);
                    }

                    Networkrequired = required - 1;

                    // Reaching zero completes the container. The return skips the sound and ends
                    // the loop, leaving any remaining items in the inventory.
                    if (required <= 0)
                    {
                        Begin();
                        return;
                    }

                    Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
                }
            }
        }

        /// <summary>
        /// Clients never set activated otherwise, so this polls the synced count and runs Begin
        /// locally once it reaches zero; the activated check keeps it to one run.
        /// </summary>
        public void FixedUpdate()
        {
            if (!activated)
            {
                if (!NetworkServer.active)
                {
                    if (required <= 0)
                    {
                        Begin();
                    }
                }
            }
        }

        /// <summary>
        /// The Command artifact selects a different language token. Both get the inserted count and
        /// maxRequired as format arguments; for example, |1 - 4| = 3 when one insertion remains.
        /// </summary>
        public string GetContextString([NotNull] Interactor activator)
        {
            if (RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.commandArtifactDef))
            {
                return string.Format(RoR2.Language.GetString("INTERACTIBLE_BATTERYBANK_CONTEXTCOMMAND"), Mathf.Abs(required - maxRequired), maxRequired.ToString());
            }
            return string.Format(RoR2.Language.GetString("INTERACTIBLE_BATTERYBANK_CONTEXT"), Mathf.Abs(required - maxRequired), maxRequired.ToString());
        }

        public void OnDestroy()
        {
            On.RoR2.CharacterBody.OnDeathStart -= CharacterBody_OnDeathStart;
        }

        public string GetDisplayName()
        {
            if (activated)
            {
                return RoR2.Language.GetString("INTERACTIBLE_BATTERYBANK_NAMEFULL");
            }
            else
            {
                return RoR2.Language.GetString("INTERACTIBLE_BATTERYBANK_NAME");
            }
        }

        /// <summary>
        /// Must be called for the objective line to appear. Begin and OnDisable unsubscribe, and
        /// removing a handler that was never added does nothing.
        /// </summary>
        public void OnAddObjective()
        {
            ObjectivePanelController.collectObjectiveSources += OnCollectObjectives;
        }

        public void OnDisable()
        {
            ObjectivePanelController.collectObjectiveSources -= OnCollectObjectives;
        }

        /// <summary>
        /// Adds one BatteryObjectiveTracker for the requesting master, with this container as
        /// source so the tracker can read required.
        /// </summary>
        public void OnCollectObjectives(CharacterMaster master, List<ObjectivePanelController.ObjectiveSourceDescriptor> objectiveSourcesList)
        {
            objectiveSourcesList.Add(new ObjectivePanelController.ObjectiveSourceDescriptor
            {
                master = master,
                objectiveType = typeof(BatteryObjectiveTracker),
                source = this
            });
        }

        /// <summary>
        /// Mirrors the paths in OnInteractionBegin. Being activated, or having no body or
        /// inventory, disables the prompt. Under Command it is available when two green items are
        /// affordable. Otherwise any one of the three items, or the Volatile Battery as current
        /// equipment, makes it available.
        /// </summary>
        public Interactability GetInteractability([NotNull] Interactor activator)
        {
            CharacterBody characterBody = activator.gameObject.GetComponent<CharacterBody>();
            if (activated)
            {
                return Interactability.Disabled;
            }
            else if (characterBody && characterBody.inventory)
            {
                if (RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.commandArtifactDef))
                {
                    if (CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).IsAffordable(2, activator))
                    {
                        return Interactability.Available;
                    }
                    else
                    {
                        return Interactability.ConditionsNotMet;
                    }
                }
                else
                {
                    if (characterBody.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) >= 1 ||
                        characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) >= 1 ||
                        characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.LunarSun) >= 1 ||
                        characterBody.inventory.currentEquipmentIndex == RoR2Content.Equipment.QuestVolatileBattery.equipmentIndex)
                    {
                        return Interactability.Available;
                    }
                    else
                    {
                        return Interactability.ConditionsNotMet;
                    }
                }
            }
            else
            {
                return Interactability.Disabled;
            }
        }

        /// <summary>
        /// Handles one insertion per call. Command takes precedence and spends two green items for
        /// a single insertion, doing nothing if they can't be paid. Without Command the checks run
        /// in order: Volatile Battery equipment, then Equipment Magazine, void magazine and Lunar
        /// Sun, and only the first match is used.
        /// </summary>
        public void OnInteractionBegin([NotNull] Interactor activator)
        {
            CharacterBody characterBody = activator.gameObject.GetComponent<CharacterBody>();
            if (activated || !characterBody || !characterBody.inventory)
            {
                return;
            }
            if (RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.commandArtifactDef))
            {
                if (CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).IsAffordable(2, activator))
                {
                    CostTypeDef.PayCostResults payCostResults = CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).PayCost(2, activator, base.gameObject, rng);
                    // Each taken item sends an orb from the player to the container.
                    foreach (ItemIndex itemIndex in payCostResults.itemsTaken)
                    {
                        PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, base.gameObject, itemIndex);
                    }

                    Networkrequired = required - 1;
                    if (required <= 0)
                    {
                        Begin();
                    }
                    else
                    {
                        Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
                    }
                }
                return;
            }

            // The battery empties the equipment slot, then raises required back to maxRequired one
            // step at a time, dropping a pickup per step, before completing. Example: required 2
            // drops two pickups as required goes to 3 then 4, then Begin sets it to 0.
            if (characterBody.inventory.currentEquipmentIndex == RoR2Content.Equipment.QuestVolatileBattery.equipmentIndex)
            {
                EquipmentLocation equipmentLocation = characterBody.inventory.activeEquipmentLocation;
                characterBody.inventory.SetEquipmentIndex(EquipmentIndex.None, ref equipmentLocation);

                while (required < maxRequired)
                {
                    Networkrequired = required + 1;
                    GetComponent<CreatePickupDroplet>().Begin(true);
                }

                Begin();
            }
            else if (characterBody.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) >= 1)
            {
                characterBody.inventory.RemoveItemPermanent(RoR2Content.Items.EquipmentMagazine, 1);
                Networkrequired = required - 1;

                if (required <= 0)
                {
                    Begin();
                }
                else
                {
                    Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
                }
                // The orb is spawned after the count changes, so it still appears when this
                // insertion completed the container.
                PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, base.gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
            }
            else if (characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) >= 1)
            {
                // The void magazine and Lunar Sun also cycle the stage order controller, if
                // assigned, toward void or lunar progression; the plain magazine does not.
                if (stageOrderController)
                {
                    stageOrderController.Cycle((int)StageOrderController.StageProgressType.Void);
                }

                characterBody.inventory.RemoveItemPermanent(DLC1Content.Items.EquipmentMagazineVoid, 1);
                Networkrequired = required - 1;

                if (required <= 0)
                {
                    Begin();
                }
                else
                {
                    Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
                }
                PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, base.gameObject, DLC1Content.Items.EquipmentMagazineVoid.itemIndex);
            }
            else if (characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.LunarSun) >= 1)
            {
                if (stageOrderController)
                {
                    stageOrderController.Cycle((int)StageOrderController.StageProgressType.Lunar);
                }

                characterBody.inventory.RemoveItemPermanent(DLC1Content.Items.LunarSun, 1);
                Networkrequired = required - 1;

                if (required <= 0)
                {
                    Begin();
                }
                else
                {
                    Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
                }
                PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, base.gameObject, DLC1Content.Items.LunarSun.itemIndex);
            }
        }

        /// <summary>
        /// Completes the container. It marks it activated and forces the synced count to 0. It
        /// drops the objective, triggers the child animator, plays sounds and shows exitEffect.
        /// </summary>
        public void Begin()
        {
            activated = true;
            Networkrequired = 0;
            ObjectivePanelController.collectObjectiveSources -= OnCollectObjectives;

            base.gameObject.GetComponentInChildren<Animator>().SetBool("Triggered", true);

            // Only the server builds and network-spawns the portal, parented and zeroed on
            // portalTarget and set to use the run's next stage scene. Clients receive the spawned
            // portal over the network.
            if (ForgottenRelics.Main.staticPortalPrefab && NetworkServer.active)
            {
                GameObject portal = UnityEngine.Object.Instantiate<GameObject>(ForgottenRelics.Main.staticPortalPrefab, portalTarget.transform, false);
                portal.transform.SetParent(portalTarget.transform);
                portal.transform.localPosition = Vector3.zero;
                portal.transform.localRotation = Quaternion.identity;
                portal.GetComponent<SceneExitController>().useRunNextStageScene = true;
                NetworkServer.Spawn(portal);

            }
            else
            {
                Debug.LogError("[VF2Plugin]: StaticPortalPrefab does not exist!");
            }
            Util.PlaySound("Play_drone_repair", base.gameObject);
            // This sound plays on the parent object, so the container needs a parent.
            Util.PlaySound("Play_UI_teleporter_event_complete", base.gameObject.transform.parent.gameObject);
            exitEffect.SetActive(true);
        }

        public bool ShouldIgnoreSpherecastForInteractibility([NotNull] Interactor activator)
        {
            return false;
        }

        /// <summary>
        /// Hidden from the scanner once activated.
        /// </summary>
        public bool ShouldShowOnScanner()
        {
            return !activated;
        }

        public bool ShouldProximityHighlight()
        {
            return true;
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// With forceAll only the value is written. Otherwise the dirty mask is written first,
        /// followed by required only if bit 1 is set, and the return says whether anything changed.
        /// OnDeserialize must read in exactly this order.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)required);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)required);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return flag;
        }

        /// <summary>
        /// Mirror of OnSerialize: the initial state holds just the value, and later updates hold
        /// the mask, then the value when bit 1 is set.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                required = (int)reader.ReadPackedUInt32();
                return;
            }
            if ((reader.ReadPackedUInt32() & 1U) != 0U)
            {
                required = (int)reader.ReadPackedUInt32();
            }
        }

        public override void PreStartClient()
        {
        }

    }
}
