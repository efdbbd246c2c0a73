// Stand-in for the game (RoR2 character models and item displays): the model's renderers and
// overlays, item display rule sets keyed by item or equipment, the aim animator and the camera
// rig. Not the game (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }
    [Flags] public enum LimbFlags { None = 0, Head = 1, RightArm = 2, LeftArm = 4, RightCalf = 8, LeftCalf = 16, MuzzleLC = 32, MuzzleLD = 64, MuzzleRC = 128, MuzzleRD = 256 }

    [Serializable]
    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
        public LimbFlags limbMask;
    }

    [Serializable]
    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
        public static readonly DisplayRuleGroup empty = new DisplayRuleGroup { rules = new ItemDisplayRule[0] };
        public bool isEmpty => rules == null || rules.Length == 0;
    }

    /// <summary>The display rules of one model, keyed by the item or equipment they show.</summary>
    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
        readonly Dictionary<ItemIndex, DisplayRuleGroup> runtimeItemRules = new Dictionary<ItemIndex, DisplayRuleGroup>();
        readonly Dictionary<EquipmentIndex, DisplayRuleGroup> runtimeEquipmentRules = new Dictionary<EquipmentIndex, DisplayRuleGroup>();

        public bool isEmpty => keyAssetRuleGroups.Length == 0;

        /// <summary>Sets (or replaces) the rules for an item or equipment key.</summary>
        public void SetDisplayRuleGroup(UnityEngine.Object keyAsset, DisplayRuleGroup displayRuleGroup)
        {
            for (int i = 0; i < keyAssetRuleGroups.Length; i++)
            {
                if (keyAssetRuleGroups[i].keyAsset == keyAsset)
                {
                    keyAssetRuleGroups[i].displayRuleGroup = displayRuleGroup;
                    return;
                }
            }
            var g = new KeyAssetRuleGroup { keyAsset = keyAsset, displayRuleGroup = displayRuleGroup };
            HG.ArrayUtils.ArrayAppend(ref keyAssetRuleGroups, in g);
        }

        public DisplayRuleGroup GetDisplayRuleGroup(UnityEngine.Object keyAsset)
        {
            foreach (KeyAssetRuleGroup g in keyAssetRuleGroups) if (g.keyAsset == keyAsset) return g.displayRuleGroup;
            return DisplayRuleGroup.empty;
        }

        public DisplayRuleGroup GetItemDisplayRuleGroup(ItemIndex itemIndex) => runtimeItemRules.TryGetValue(itemIndex, out var g) ? g : DisplayRuleGroup.empty;
        public DisplayRuleGroup GetEquipmentDisplayRuleGroup(EquipmentIndex index) => runtimeEquipmentRules.TryGetValue(index, out var g) ? g : DisplayRuleGroup.empty;

        /// <summary>Indexes the key groups by item and equipment index.</summary>
        public void GenerateRuntimeValues()
        {
            runtimeItemRules.Clear();
            runtimeEquipmentRules.Clear();
            foreach (KeyAssetRuleGroup g in keyAssetRuleGroups)
            {
                if (g.keyAsset is ItemDef item && item.itemIndex != ItemIndex.None) runtimeItemRules[item.itemIndex] = g.displayRuleGroup;
                else if (g.keyAsset is EquipmentDef eq && eq.equipmentIndex != EquipmentIndex.None) runtimeEquipmentRules[eq.equipmentIndex] = g.displayRuleGroup;
            }
        }
        public IEnumerator GenerateRuntimeValuesAsync()
        {
            GenerateRuntimeValues();
            yield break;
        }

        /// <summary>Run by the game at boot, once the body catalog is built: every body model's
        /// rule set gets its runtime values.</summary>
        public static IEnumerator Init() => StandIn.Hooks.Chain<On.RoR2.ItemDisplayRuleSet.orig_Init>("RoR2.ItemDisplayRuleSet::Init", InitOrig)();
        static IEnumerator InitOrig()
        {
            foreach (GameObject body in BodyCatalog.allBodyPrefabs)
            {
                CharacterModel model = body.GetComponent<ModelLocator>()?.modelTransform?.GetComponent<CharacterModel>();
                if (model && model.itemDisplayRuleSet) model.itemDisplayRuleSet.GenerateRuntimeValues();
            }
            yield break;
        }
    }

    /// <summary>The body's model: its renderers, the item displays shown for the body's
    /// inventory, and the overlay materials (at most maxOverlays) rebuilt by UpdateOverlays.</summary>
    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }

        public const int maxOverlays = 6;
        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public Material[] currentOverlays = new Material[maxOverlays];
        public int activeOverlayCount;
        public bool materialsDirty = true;
        public readonly Dictionary<ItemIndex, List<GameObject>> itemDisplayInstances = new Dictionary<ItemIndex, List<GameObject>>();

        void Awake()
        {
            if (currentOverlays == null || currentOverlays.Length != maxOverlays) currentOverlays = new Material[maxOverlays];
        }

        void Start()
        {
            if (!body)
            {
                CharacterBody b = GetComponentInParent<CharacterBody>();
                if (b) body = b;
            }
            if (body) CharacterBody.onBodyInventoryChangedGlobal += OnInventoryChanged;
            UpdateOverlays();
        }

        void OnDestroy() => CharacterBody.onBodyInventoryChangedGlobal -= OnInventoryChanged;

        void OnInventoryChanged(CharacterBody changed)
        {
            if (changed != body) return;
            UpdateItemDisplays();
            UpdateOverlays();
        }

        /// <summary>Rebuilds the overlay list (the game's own overlays come from buffs and are not
        /// simulated: the list starts empty).</summary>
        public void UpdateOverlays() => StandIn.Hooks.Chain<On.RoR2.CharacterModel.orig_UpdateOverlays>("RoR2.CharacterModel::UpdateOverlays", m => m.UpdateOverlaysOrig())(this);
        void UpdateOverlaysOrig()
        {
            for (int i = 0; i < activeOverlayCount; i++) currentOverlays[i] = null;
            activeOverlayCount = 0;
            materialsDirty = true;
        }

        /// <summary>Shows, for each item held, its display rules' follower prefabs under the
        /// named children of the model.</summary>
        void UpdateItemDisplays()
        {
            Inventory inv = body ? body.inventory : null;
            if (!itemDisplayRuleSet || !inv) return;
            ChildLocator locator = GetComponent<ChildLocator>();
            // This stub goes through items only, and equipment rules are never shown. In the game
            // the model also shows display rules for the body's equipment.
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                var index = (ItemIndex)i;
                bool has = inv.GetItemCountEffective(index) > 0;
                bool shown = itemDisplayInstances.ContainsKey(index);
                if (has && !shown)
                {
                    var list = new List<GameObject>();
                    foreach (ItemDisplayRule rule in itemDisplayRuleSet.GetItemDisplayRuleGroup(index).rules ?? new ItemDisplayRule[0])
                    {
                        // LimbMask rules are skipped in this stub, so the model's limbs are never
                        // hidden; in the game, such a rule hides the limbs named by its limbMask.
                        if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab || !rule.followerPrefab) continue;
                        Transform parent = locator ? locator.FindChild(rule.childName) : null;
                        GameObject display = Instantiate(rule.followerPrefab, parent ? parent : transform);
                        display.transform.localPosition = rule.localPos;
                        display.transform.localEulerAngles = rule.localAngles;
                        display.transform.localScale = rule.localScale;
                        list.Add(display);
                    }
                    itemDisplayInstances[index] = list;
                }
                else if (!has && shown)
                {
                    foreach (GameObject d in itemDisplayInstances[index]) Destroy(d);
                    itemDisplayInstances.Remove(index);
                }
            }
        }
    }

    /// <summary>Drives the model's aim parameters from the body's aim direction.</summary>
    public class AimAnimator : MonoBehaviour
    {
        public float pitchRangeMin = -70f, pitchRangeMax = 70f, yawRangeMin = -135f, yawRangeMax = 135f;
        public bool enableAimWeight;
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
        public static readonly int aimPitchCycleHash = Animator.StringToHash("aimPitchCycle");
        public static readonly int aimYawCycleHash = Animator.StringToHash("aimYawCycle");
        public static readonly int aimWeightHash = Animator.StringToHash("aimWeight");
        public float pitchClipCycleEnd = 1f;
        public float yawClipCycleEnd = 1f;
        public Animator animatorComponent { get; private set; }
        public struct AimAngles
        {
            public float pitch;
            public float yaw;
        }
        public AimAngles currentLocalAngles;

        void Awake() => animatorComponent = GetComponent<Animator>();

        void Update()
        {
            if (!animatorComponent) return;
            if (inputBank)
            {
                // In this stub the angles jump straight to the current aim every frame, measured
                // against this transform, and directionComponent is ignored. The game eases the
                // angles toward the aim over time and measures yaw against the body's facing
                // direction.
                Vector3 local = transform.InverseTransformDirection(inputBank.aimDirection);
                currentLocalAngles = new AimAngles { pitch = -Mathf.Asin(Mathf.Clamp(local.y, -1f, 1f)) * Mathf.Rad2Deg, yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg };
            }
            UpdateAnimatorParameters(animatorComponent, pitchRangeMin, pitchRangeMax, yawRangeMin, yawRangeMax);
        }

        public void UpdateAnimatorParameters(Animator animator, float pitchRangeMin, float pitchRangeMax, float yawRangeMin, float yawRangeMax) =>
            StandIn.Hooks.Chain<On.RoR2.AimAnimator.orig_UpdateAnimatorParameters>("RoR2.AimAnimator::UpdateAnimatorParameters", (a, an, p0, p1, y0, y1) => a.UpdateAnimatorParametersOrig(an, p0, p1, y0, y1))(this, animator, pitchRangeMin, pitchRangeMax, yawRangeMin, yawRangeMax);
        void UpdateAnimatorParametersOrig(Animator animator, float pitchRangeMin, float pitchRangeMax, float yawRangeMin, float yawRangeMax)
        {
            float weight = enableAimWeight ? 1f : 0f;
            animator.SetFloat(aimPitchCycleHash, Remap(currentLocalAngles.pitch, pitchRangeMin, pitchRangeMax, pitchClipCycleEnd, 0f));
            animator.SetFloat(aimYawCycleHash, Remap(currentLocalAngles.yaw, yawRangeMin, yawRangeMax, 0f, yawClipCycleEnd));
            animator.SetFloat(aimWeightHash, weight);
        }

        /// <summary>Maps a value from one range onto another.</summary>
        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax) => outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }

    public class CharacterCameraParams : ScriptableObject { }

    public static class CrosshairUtils
    {
        public enum OverridePriority { Skill, PrioritySkill }
        public class OverrideRequest
        {
            public GameObject prefab;
            public OverridePriority priority;
            public bool disposed;
            public void Dispose() => disposed = true;
        }
        /// <summary>
        /// This stub only builds and returns the request; nothing is applied to the body's
        /// crosshair. In the game, the override prefab replaces the body's crosshair on the HUD
        /// until the request is disposed.
        /// </summary>
        public static OverrideRequest RequestOverrideForBody(CharacterBody body, GameObject prefab, OverridePriority priority) => new OverrideRequest { prefab = prefab, priority = priority };
    }

    /// <summary>The local player's camera: follows a target body and owns the HUD.</summary>
    public class CameraRigController : MonoBehaviour
    {
        public bool createHud = true;
        public GameObject hudPrefab;
        public GameObject target;
        public UI.HUD hud { get; private set; }
        public CharacterBody targetBody => target ? target.GetComponent<CharacterBody>() : null;
        public static readonly List<CameraRigController> readOnlyInstancesList = new List<CameraRigController>();

        void OnEnable() => readOnlyInstancesList.Add(this);
        void OnDisable() => readOnlyInstancesList.Remove(this);

        void Start() => StandIn.Hooks.Chain<On.RoR2.CameraRigController.orig_Start>("RoR2.CameraRigController::Start", c => c.StartOrig())(this);
        /// <summary>
        /// This stub only makes the HUD. No camera is positioned and the target is not followed,
        /// unlike the game's rig, which drives the camera view around its target body.
        /// </summary>
        void StartOrig()
        {
            if (createHud && hudPrefab)
            {
                GameObject hudObject = Instantiate(hudPrefab);
                hud = hudObject.GetComponent<UI.HUD>();
                if (hud) hud.cameraRigController = this;
            }
        }
    }
}
