/*
 * Builds an item display rule set for the given character model and assigns it to that model. Each
 * entry ties one equipment def to one or two parented prefabs. The equipment def is loaded either
 * from a legacy resource path or from an addressable key. The prefabs attach to named child
 * transforms of the model ("HeadL", "HeadR", "Head", "CenterBell"), each with its own position,
 * angle and scale offsets. Every asset is loaded synchronously through WaitForCompletion, so
 * RegisterDisplays returns only after all of them are available. The groups go into a shared list,
 * and that list is copied into the rule set at the end.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static RoR2.ItemDisplayRuleSet;

namespace PriraTix
{
    public class BellTowerItemDisplays
    {
        /// <summary>
        /// Static, so it is shared by every call to RegisterDisplays; its contents at the end of a
        /// call become the rule set's key asset groups.
        /// </summary>
        public static List<KeyAssetRuleGroup> list  = new List<KeyAssetRuleGroup>();
        /// <summary>
        /// The rule set built here replaces whatever itemDisplayRuleSet the model already has; the
        /// model must have a GameObject, since its name is logged.
        /// </summary>
        public static void RegisterDisplays(CharacterModel model)
        {
            // Created at runtime as a fresh instance, so it is not saved as an asset, and each
            // call produces a separate rule set.
            ItemDisplayRuleSet idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            idrs.name = "idrsBrassMonolith";

            // Left and right copies of one prefab are mirrored: position x flips from -0.00081 on
            // "HeadL" to 0.00081 on "HeadR", and the right copy also has scale x of -0.00188
            // instead of 0.00188.
            list.Add(new KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixRed"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // ParentedPrefab instantiates followerPrefab under the child named by
                            // childName. localPos, localAngles and localScale are relative to that
                            // child, and LimbFlags.None hides no limb.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79")
                                .WaitForCompletion(),
                            childName = "HeadL",

                            localPos = new Vector3(-0.00081f, 0.00163f, 0f),
                            localAngles = new Vector3(0f, 180f, 0f),
                            localScale = new Vector3(0.00188f, 0.00188f, 0.00188f),
                            limbMask = LimbFlags.None
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79")
                                .WaitForCompletion(),
                            childName = "HeadR",

                            localPos = new Vector3(0.00081f, 0.00163f, 0f),
                            localAngles = new Vector3(0f, 180f, 0f),
                            localScale = new Vector3(-0.00188f, 0.00188f, 0.00188f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });

            // This pair mirrors by position x (-0.00162 versus 0.00162) and by yaw (270 versus
            // 90), not by a negative scale as in the group above.
            list.Add(new KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixBlue"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // The same addressable key is loaded once for each rule, so both rules
                            // use the asset returned for that key.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4")
                                .WaitForCompletion(),
                            childName = "HeadL",

                            localPos = new Vector3(-0.00162f, 0.002f, 0f),
                            localAngles = new Vector3(300f, 270f, 0f),
                            localScale = new Vector3(0.005f, 0.005f, 0.005f),
                            limbMask = LimbFlags.None
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4")
                                .WaitForCompletion(),
                            childName = "HeadR",

                            localPos = new Vector3(0.00162f, 0.002f, 0f),
                            localAngles = new Vector3(300f, 90f, 0f),
                            localScale = new Vector3(0.005f, 0.005f, 0.005f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });

            // A single rule centred on "Head" (position x of 0), pitched 270 degrees and scaled
            // uniformly by 0.00069.
            list.Add(new KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixWhite"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("767a76f115c24384498eb6bed7decc4d")
                                .WaitForCompletion(),
                            childName = "Head",

                            localPos = new Vector3(0f, 0.01094f, 0.00026f),
                            localAngles = new Vector3(270f, 180f, 0f),
                            localScale = new Vector3(0.00069f, 0.00069f, 0.00069f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });

            // Unlike the left/right pairs, these two rules put one prefab on two different
            // children, "Head" and "CenterBell", with different yaw (270 and 0).
            list.Add(new KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixPoison"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c")
                                .WaitForCompletion(),
                            childName = "Head",

                            localPos = new Vector3(0f, 0.00457f, 0f),
                            localAngles = new Vector3(90f, 270f, 0f),
                            localScale = new Vector3(0.001f, 0.001f, 0.001f),
                            limbMask = LimbFlags.None
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c")
                                .WaitForCompletion(),
                            childName = "CenterBell",

                            localPos = new Vector3(0f, 0.00229f, 0f),
                            localAngles = new Vector3(90f, 0f, 0f),
                            localScale = new Vector3(0.001f, 0.001f, 0.001f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });

            // A single rule on "Head" at height 0.0115, pitched 270 degrees like the "Head" rule
            // two groups above.
            list.Add(new KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixHaunted"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("f75c662c5bc0d744d8919219eeba482d")
                                .WaitForCompletion(),
                            childName = "Head",

                            localPos = new Vector3(0f, 0.0115f, 0f),
                            localAngles = new Vector3(270f, 180f, 0f),
                            localScale = new Vector3(0.0015f, 0.0015f, 0.0015f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });

            // The key asset comes from an addressable key rather than a legacy resource path. It
            // is loaded with the same blocking wait as the follower prefabs.
            list.Add(new KeyAssetRuleGroup
            {
                keyAsset = Addressables.LoadAssetAsync<EquipmentDef>("463f8f6917dd8af40860b023a520f051").WaitForCompletion(),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("f76a390c2ffbf9645862f81533eafc69")
                                .WaitForCompletion(),
                            childName = "CenterBell",

                            localPos = new Vector3(0f, 0.00228f, 0f),
                            localAngles = new Vector3(-0.00001f, 270f, 180f),
                            localScale = new Vector3(0.0075f, 0.0075f, 0.0075f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });

            // Another equipment def loaded by addressable key; its rule sits off-centre on
            // "CenterBell" (x of -0.00116) with a tilted rotation.
            list.Add(new KeyAssetRuleGroup
            {
                keyAsset = Addressables.LoadAssetAsync<EquipmentDef>("118960de11f213c45806f7f0d2aef4d6").WaitForCompletion(),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab =
                                Addressables
                                .LoadAssetAsync<GameObject>("a5888055b2e8dfe479af511631631c0a")
                                .WaitForCompletion(),
                            childName = "CenterBell",

                            localPos = new Vector3(-0.00116f  , 0.00132f       , 0f),
                            localAngles = new Vector3(69.44047f, 90.00004f, 180f),
                            localScale = new Vector3(0.00165f, 0.00165f, 0.00165f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });

            // ToArray copies the list as it stands now, so later changes to the static list do not
            // reach this rule set.
            idrs.keyAssetRuleGroups = list.ToArray();
            // Assigned only after all groups are in place, so the model never holds a partly
            // filled rule set.
            model.itemDisplayRuleSet = idrs;
            // The log names the model's GameObject, which tells you which model each call
            // affected.
            PlasmaLog.Log("Added idrs to model " + model.gameObject.name);
        }
    }
}
