/*
 * Creates an item display rule set that hangs elite-affix visuals on a model's Head child and
 * assigns it to that model. The steps match the other display classes: five equipment-keyed groups
 * of ParentedPrefab rules go into a static list owned by this class, and the list is then copied
 * into a new ItemDisplayRuleSet. Offsets here mostly point along the head's local z axis, and most
 * rules roll the prefab 180 degrees.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BribeVel
{
    public class FrostWispItemDisplays
    {
        
        /// <summary>
        /// Static and never emptied, so groups from every call pile up here. A repeat call makes
        /// the final array twice as long, with each affix key appearing in two groups.
        /// </summary>
        public static List<ItemDisplayRuleSet.KeyAssetRuleGroup> list = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
        
        /// <summary>
        /// Reads the model's GameObject and writes its rule set, so a null model throws. Call it
        /// once per model that should get these displays.
        /// </summary>
        public static void RegisterDisplays(CharacterModel model)
        {
            ItemDisplayRuleSet idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            // The name is set on this call's own instance, since each call creates a separate
            // ScriptableObject.
            idrs.name = "idrsFrostWisp";
            // Red group: a left and right copy mirrored across the head's local x axis. The x
            // offsets are ±0.0055315 and the z rolls are 12.87755 and 347.1224 (that is,
            // -12.87755), and the copy at positive x has x scale -0.002711 so its shape is flipped
            // to match its side.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixRed"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            // The prefab becomes a child of the "Head" transform, so the tiny
                            // offsets and scales are in that transform's local units.
                            // WaitForCompletion makes each Addressables load synchronous, and each
                            // rule starts its own load of the same key.
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0.0055315f,-0.0007093f,0.0046838f), 
                            localAngles = new Vector3(20.00001f,180,12.87755f), 
                            localScale = new Vector3(-0.002711f,0.002711f,0.002711f), 
                            limbMask = 0
                        },
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(-0.0055315f,-0.0007093f,0.0046838f), 
                            localAngles = new Vector3(20.00001f,180,347.1224f), 
                            localScale = new Vector3(0.002711f,0.002711f,0.002711f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Two copies stacked in front on the centre line (x 0) at equal 0.005 scale. The
            // second is 0.0013990 further forward and 0.0014405 lower, with pitch 341.9884 (about
            // -18 degrees) against 327.2551 (about -33) for the first.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixBlue"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,-0.0000715f,0.0074815f), 
                            localAngles = new Vector3(327.2551f,0f,180f), 
                            localScale = new Vector3(0.005f,0.005f,0.005f), 
                            limbMask = 0
                        },
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,-0.001512f,0.0088805f), 
                            localAngles = new Vector3(341.9884f,0f,180f), 
                            localScale = new Vector3(0.005f,0.005f,0.005f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // White, Poison and Haunted each get one uniformly scaled prefab centred on x 0 in
            // front of the head and rolled 180 degrees. Here the prefab sits 0.0135376 forward and
            // 0.0084629 down with a slight 7.1-degree pitch.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixWhite"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            // limbMask 0 is the enum's zero value, reached through C#'s implicit
                            // conversion of the literal 0, so no limb flags are set here.
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("767a76f115c24384498eb6bed7decc4d").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,-0.0084629f,0.0135376f), 
                            localAngles = new Vector3(7.12627f,0f,180f), 
                            localScale = new Vector3(0.0011411f,0.0011411f,0.0011411f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Closer in than White (z 0.009909 against 0.0135376) and higher, at about 1.69 times
            // White's scale.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixPoison"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,-0.0044488f,0.009909f), 
                            localAngles = new Vector3(351.353f,0f,180f), 
                            localScale = new Vector3(0.0019332f,0.0019332f,0.0019332f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // The furthest forward (z 0.014678) and lowest of the single rules, with no pitch at
            // all. At scale 0.0024127 it is the largest.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixHaunted"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("f75c662c5bc0d744d8919219eeba482d").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,-0.0112014f,0.014678f), 
                            localAngles = new Vector3(0,0,180), 
                            localScale = new Vector3(0.0024127f,0.0024127f,0.0024127f), 
                            limbMask = 0
                        }
                    }
                },
            });
            
            // Copies the accumulated list into the set, so the set sees groups from this and
            // earlier calls but not later changes to list.
            idrs.keyAssetRuleGroups = list.ToArray();
            // Assignment replaces the model's previous rule set rather than merging with it.
            model.itemDisplayRuleSet = idrs;
            // Logs the model's GameObject name after installing the set.
            PlasmaLog.Log("Added idrs to model "+model.gameObject.name);
        }
    }
}
