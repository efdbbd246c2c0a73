/*
 * Builds an item display rule set for one character model and installs it, so that each of five
 * elite-affix equipment defs shows one or two prefabs on the model's Head child. Each group pairs
 * an equipment def, loaded by resource path, with rules that parent a prefab fetched from
 * Addressables at a fixed local offset, rotation and scale. The groups are appended to a static
 * list, and the list is then copied into a freshly created rule set that replaces the model's own.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;

using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BribeVel
{
    public class BellTowerItemDisplays
    {
        /// <summary>
        /// Shared by every call of RegisterDisplays and not cleared anywhere in this class, so a
        /// second call appends its five groups after the first five, and the array built at the end
        /// then holds ten.
        /// </summary>
        public static List<ItemDisplayRuleSet.KeyAssetRuleGroup> list = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
        
        /// <summary>
        /// The model must be non-null, since the method writes model.itemDisplayRuleSet and reads
        /// model.gameObject.name at the end. Each call creates a new rule set object, so models
        /// registered separately never share one.
        /// </summary>
        public static void RegisterDisplays(CharacterModel model)
        {
            ItemDisplayRuleSet idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            idrs.name = "idrsBellTower";
            // Red group: the two rules mirror each other across the head's local z axis. The first
            // sits at z -0.0020226 with x scale -0.0018772, and the second at z +0.0020226 with x
            // scale +0.0018772, so the negative scale flips the first copy into a mirror image of
            // the second.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixRed"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            // ParentedPrefab attaches followerPrefab as a child of the transform
                            // named by childName, so localPos, localAngles (Euler degrees) and
                            // localScale are measured in that Head transform's space.
                            // WaitForCompletion blocks until the Addressables load finishes, so
                            // every rule holds a loaded prefab once it is built.
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0.0014912f,0.0033023f,-0.0020226f), 
                            localAngles = new Vector3(39.00001f,90f,180f), 
                            localScale = new Vector3(-0.0018772f,0.0018772f,0.0018772f), 
                            limbMask = 0
                        },
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0.0014912f,0.0033023f,0.0020226f), 
                            localAngles = new Vector3(39f,90f,180f), 
                            localScale = new Vector3(0.0018772f,0.0018772f,0.0018772f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Both rules use the same prefab at different offsets and angles, so two copies of it
            // show on the head.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixBlue"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            // Both copies sit on the centre plane (z 0) at the same 0.005 scale.
                            // The second is 0.0006741 further out on x and 0.0018867 higher, and
                            // it is pitched at about 39 degrees against 63 for the first.
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0.0040176f,0.0038402f,0f), 
                            localAngles = new Vector3(63.39509f,89.99995f,179.9999f), 
                            localScale = new Vector3(0.005f,0.005f,0.005f), 
                            limbMask = 0
                        },
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0.0046917f,0.0057269f,-0f), 
                            localAngles = new Vector3(39.23663f,90f,180f), 
                            localScale = new Vector3(0.005f,0.005f,0.005f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // The three single-rule groups from here on each centre a uniformly scaled prefab at x
            // and z 0 with the same rotation (90, 270, 0), and differ only in height and size.
            // Here the prefab sits 0.0021344 up at scale 0.0006854.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixWhite"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            // The literal 0 converts to any enum without a cast, so no limb flags
                            // are set on this rule or on any other rule in this class.
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("767a76f115c24384498eb6bed7decc4d").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,0.0021344f,0), 
                            localAngles = new Vector3(90f,270f,0), 
                            localScale = new Vector3(0.0006854f,0.0006854f,0.0006854f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Sits higher than the White prefab (0.0033946 against 0.0021344) and at about 1.63
            // times its scale.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixPoison"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,0.0033946f,0), 
                            localAngles = new Vector3(90f,270f,0), 
                            localScale = new Vector3(0.0011159f,0.0011159f,0.0011159f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Falls between the other two single rules in height at 0.0028796, and at scale
            // 0.001309 it is the largest of the three.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixHaunted"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("f75c662c5bc0d744d8919219eeba482d").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,0.0028796f,0), 
                            localAngles = new Vector3(90f,270f,0), 
                            localScale = new Vector3(0.001309f,0.001309f,0.001309f), 
                            limbMask = 0
                        }
                    }
                },
            });
            
            // ToArray copies the list as it stands, so the set gets every group added by this call
            // and by any earlier call, but nothing appended to list later.
            idrs.keyAssetRuleGroups = list.ToArray();
            // Overwrites whatever rule set the model held before with the one just built.
            model.itemDisplayRuleSet = idrs;
            // Logs the model's GameObject name once the set is in place.
            PlasmaLog.Log("Added idrs to model "+model.gameObject.name);
        }
    }
}
