/*
 * Builds a new ItemDisplayRuleSet for a given CharacterModel and assigns it to the model. The set
 * places display prefabs on the model's Head child for five equipment keys, AffixRed, AffixBlue,
 * AffixWhite, AffixPoison and AffixHaunted. The equipment defs are fetched through
 * LegacyResourcesAPI and the prefabs through Addressables, blocking until each prefab has loaded.
 * Rule groups pass through a static list before being copied into the set.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix
{
    public class FrostWispItemDisplays
    {
        /// <summary>
        /// Static, so its contents persist between calls to RegisterDisplays.
        /// </summary>
        public static List<ItemDisplayRuleSet.KeyAssetRuleGroup> list = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();

        /// <summary>
        /// Runs synchronously: every WaitForCompletion blocks until its prefab has loaded. The new
        /// set replaces any rule set the model already had.
        /// </summary>
        public static void RegisterDisplays(CharacterModel model)
        {
            // Created at runtime rather than loaded, and named so that it shows up as
            // idrsFrostWisp in logs and the hierarchy.
            ItemDisplayRuleSet idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            idrs.name = "idrsFrostWisp";
            // AffixRed gets a mirrored pair of the same prefab. The x positions are ±0.0055315,
            // the z angles are 12.87755 and 360 − 12.87755 = 347.12245, and the first rule's
            // negative x scale flips its mesh.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<RoR2.EquipmentDef>("EquipmentDefs/AffixRed"),
                displayRuleGroup = new RoR2.DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[2]
                    {
                        new ItemDisplayRule
                        {
                            // Every rule parents its prefab to the Head child, at scales in the
                            // thousandths.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0.0055315f, -0.0007093f, 0.0046838f),
                            localAngles = new Vector3(20.00001f, 180f, 12.87755f),
                            localScale = new Vector3(-0.002711f, 0.002711f, 0.002711f),
                            limbMask = LimbFlags.None
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(-0.0055315f, -0.0007093f, 0.0046838f),
                            localAngles = new Vector3(20.00001f, 180f, 347.1224f),
                            localScale = new Vector3(0.002711f, 0.002711f, 0.002711f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // AffixBlue uses two copies of one prefab, stacked at slightly different heights and
            // depths and tilted 327.3 and 342.0 degrees about x.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<RoR2.EquipmentDef>("EquipmentDefs/AffixBlue"),
                displayRuleGroup = new RoR2.DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[2]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0f, -7.15E-05f, 0.0074815f),
                            localAngles = new Vector3(327.2551f, 0f, 180f),
                            localScale = new Vector3(0.005f, 0.005f, 0.005f),
                            limbMask = LimbFlags.None
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0f, -0.001512f, 0.0088805f),
                            localAngles = new Vector3(341.9884f, 0f, 180f),
                            localScale = new Vector3(0.005f, 0.005f, 0.005f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // AffixWhite, AffixPoison and AffixHaunted each get a single rule.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<RoR2.EquipmentDef>("EquipmentDefs/AffixWhite"),
                displayRuleGroup = new RoR2.DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[1]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("767a76f115c24384498eb6bed7decc4d").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0f, -0.0084629f, 0.0135376f),
                            localAngles = new Vector3(7.12627f, 0f, 180f),
                            localScale = new Vector3(0.0011411f, 0.0011411f, 0.0011411f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<RoR2.EquipmentDef>("EquipmentDefs/AffixPoison"),
                displayRuleGroup = new RoR2.DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[1]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0f, -0.0044488f, 0.009909f),
                            localAngles = new Vector3(351.353f, 0f, 180f),
                            localScale = new Vector3(0.0019332f, 0.0019332f, 0.0019332f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = LegacyResourcesAPI.Load<RoR2.EquipmentDef>("EquipmentDefs/AffixHaunted"),
                displayRuleGroup = new RoR2.DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[1]
                    {
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("f75c662c5bc0d744d8919219eeba482d").WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0f, -0.0112014f, 0.014678f),
                            localAngles = new Vector3(0f, 0f, 180f),
                            localScale = new Vector3(0.0024127f, 0.0024127f, 0.0024127f),
                            limbMask = LimbFlags.None
                        }
                    }
                }
            });
            // ToArray takes a copy, so anything added to list after this point does not reach this
            // rule set.
            idrs.keyAssetRuleGroups = list.ToArray();
            // Assignment is the last step, so the model never holds a partly filled set.
            model.itemDisplayRuleSet = idrs;
            PlasmaLog.Log("Added idrs to model " + model.gameObject.name, false);
        }
    }
}
