/*
 * Builds an item display rule set for the given character model and installs it, so that seven
 * equipment defs each show one or two prefabs attached to named children of the model. Each entry
 * pairs a key asset with display rules. The key asset is loaded either by legacy resource path or
 * by addressable key. Each rule parents a follower prefab to a model child at a local offset,
 * rotation and scale. The entries collect in a static list, which becomes the set's array at the
 * end, and the set replaces whatever the model held before.
 */
using RoR2;
using MonoMod.Cil;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
namespace PriraTix
{
    /// <summary>
    /// Holds no instance state; its only method is static and takes the model to decorate.
    /// </summary>
    public class BellTowerItemDisplays
    {
        /// <summary>
        /// Shared across calls and only appended to here. The rule set built at the end takes a
        /// copy of everything the list holds at that moment, so entries added by earlier calls are
        /// included as well.
        /// </summary>
        public static List<ItemDisplayRuleSet.KeyAssetRuleGroup> list = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();

        /// <summary>
        /// Every Addressables load in this method blocks with WaitForCompletion until the asset is
        /// ready, so the call does not return until all prefabs and key assets are loaded.
        /// </summary>
        public static void RegisterDisplays(CharacterModel model)
        {
            // A fresh ScriptableObject instance on each call, so each model gets its own set
            // object rather than a shared asset.
            ItemDisplayRuleSet itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            // Only a name for the instance; nothing in this method looks it up.
            itemDisplayRuleSet.name = "idrsBrassMonolith";
            // Two mirrored rules put the same prefab on HeadL and HeadR, at x offsets -0.00081 and
            // 0.00081. The HeadR copy has a negative x scale, so its mesh is flipped to face the
            // other way.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixRed"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule() {
                            // ParentedPrefab makes the display an instance of followerPrefab
                            // attached under the model child named by childName. It is placed by
                            // the local position, angles and scale that follow.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(),
                            childName = "HeadL",
                            localPos = new Vector3(-0.00081f, 0.00163f, 0.0f),
                            localAngles = new Vector3(0.0f, 180.0f, 0.0f),
                            localScale = new Vector3(0.00188f, 0.00188f, 0.00188f),
                            limbMask = LimbFlags.None
                        }, new ItemDisplayRule()
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(),
                            childName = "HeadR",
                            localPos = new Vector3(0.00081f, 0.00163f, 0.0f),
                            localAngles = new Vector3(0.0f, 180.0f, 0.0f),
                            localScale = new Vector3(-0.00188f, 0.00188f, 0.00188f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // Mirrored again, but this pair keeps a positive scale and turns the copies apart with
            // y angles of 270 and 90 instead, at x offsets -0.00162 and 0.00162.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixBlue"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule() {
                            // LimbFlags.None means the display hides no limb of the model.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(),
                            childName = "HeadL",
                            localPos = new Vector3(-0.00162f, 0.002f, 0.0f),
                            localAngles = new Vector3(300.0f, 270.0f, 0.0f),
                            localScale = new Vector3(0.005f, 0.005f, 0.005f),
                            limbMask = LimbFlags.None
                        }, new ItemDisplayRule()
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(),
                            childName = "HeadR",
                            localPos = new Vector3(0.00162f, 0.002f, 0.0f),
                            localAngles = new Vector3(300.0f, 90.0f, 0.0f),
                            localScale = new Vector3(0.005f, 0.005f, 0.005f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // A single rule on the Head child, raised 0.01094 along local y and nudged 0.00026
            // along z.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixWhite"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule()
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("767a76f115c24384498eb6bed7decc4d").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0.0f, 0.01094f, 0.00026f),
                            localAngles = new Vector3(270.0f, 180.0f, 0.0f),
                            localScale = new Vector3(0.00069f, 0.00069f, 0.00069f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // The same prefab is used twice: once on Head and once on CenterBell, at y offsets
            // 0.00457 and 0.00229, both at scale 0.001.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixPoison"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule()
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0.0f, 0.00457f, 0.0f),
                            localAngles = new Vector3(90.0f, 270.0f, 0.0f),
                            localScale = new Vector3(0.001f, 0.001f, 0.001f),
                            limbMask = LimbFlags.None
                        }, new ItemDisplayRule()
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c").WaitForCompletion(),
                            childName = "CenterBell",
                            localPos = new Vector3(0.0f, 0.00229f, 0.0f),
                            localAngles = new Vector3(90.0f, 0.0f, 0.0f),
                            localScale = new Vector3(0.001f, 0.001f, 0.001f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // One rule on Head, offset 0.0115 up and scaled by 0.0015 on every axis.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixHaunted"),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule()
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("f75c662c5bc0d744d8919219eeba482d").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0.0f, 0.0115f, 0.0f),
                            localAngles = new Vector3(270.0f, 180.0f, 0.0f),
                            localScale = new Vector3(0.0015f, 0.0015f, 0.0015f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // This key asset is fetched through Addressables by key rather than through
            // LegacyResourcesAPI. The rule group only needs the resulting EquipmentDef reference,
            // however it was loaded.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = Addressables.LoadAssetAsync<EquipmentDef>("463f8f6917dd8af40860b023a520f051").WaitForCompletion(),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule()
                        {
                            // An x angle of -0.00001 is effectively zero, so this display on
                            // CenterBell is only turned 270 degrees about y and 180 degrees about
                            // z.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("f76a390c2ffbf9645862f81533eafc69").WaitForCompletion(),
                            childName = "CenterBell",
                            localPos = new Vector3(0.0f, 0.00228f, 0.0f),
                            localAngles = new Vector3(-0.00001f, 270.0f, 180.0f),
                            localScale = new Vector3(0.0075f, 0.0075f, 0.0075f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // Also keyed through Addressables; its single rule sits on CenterBell, shifted
            // -0.00116 along local x and 0.00132 up.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = Addressables.LoadAssetAsync<EquipmentDef>("118960de11f213c45806f7f0d2aef4d6").WaitForCompletion(),
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule()
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("a5888055b2e8dfe479af511631631c0a").WaitForCompletion(),
                            childName = "CenterBell",
                            localPos = new Vector3(-0.00116f, 0.00132f, 0.0f),
                            localAngles = new Vector3(69.44047f, 90.00004f, 180.0f),
                            localScale = new Vector3(0.00165f, 0.00165f, 0.00165f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            
            // ToArray copies the list, so later Add calls change neither this set nor the model
            // that holds it.
            itemDisplayRuleSet.keyAssetRuleGroups = list.ToArray();
            model.itemDisplayRuleSet = itemDisplayRuleSet;
            // Logged after the assignment, so the message appears only once the set is in place.
            PlasmaCore.PlasmaLog.Log("Added idrs to model " + model.gameObject.name, false);
        }
    }
}
