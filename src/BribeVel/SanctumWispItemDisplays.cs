/*
 * Assembles a rule set that parents elite-affix prefabs to a model's Head transform and then
 * installs it on that model. Five groups, each keyed by an equipment def loaded from a legacy
 * resource path, are appended to this class's own static list. Their prefabs are loaded
 * synchronously from Addressables. The list is copied into a new ItemDisplayRuleSet, which then
 * becomes the model's display rule set.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BribeVel
{
    public class SanctumWispItemDisplays
    {
        
        /// <summary>
        /// Lives for the life of the class and is not cleared, so every call adds five more groups.
        /// After two calls the array handed to the model holds ten groups, with each key twice.
        /// </summary>
        public static List<ItemDisplayRuleSet.KeyAssetRuleGroup> list = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
        
        /// <summary>
        /// Writes model.itemDisplayRuleSet and reads model.gameObject, so the model must not be
        /// null. Each call also creates its own rule set object.
        /// </summary>
        public static void RegisterDisplays(CharacterModel model)
        {
            ItemDisplayRuleSet idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            idrs.name = "idrsSanctumWisp";
            // Red group: copies mirrored across the head's local x axis. The first sits at x
            // -0.0070785 with roll 330 (-30 degrees); the second sits at x +0.0070785 with roll 30
            // and x scale -0.0032749, which flips its geometry so the pair is symmetric.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixRed"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            // The prefab is parented under the child transform named "Head", so
                            // localPos, localAngles (Euler degrees) and localScale are all in that
                            // transform's space. WaitForCompletion holds the thread until the
                            // Addressables load completes.
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(-0.0070785f,0.0021985f,0.0038515f), 
                            localAngles = new Vector3(0,180f,330f), 
                            localScale = new Vector3(0.0032749f,0.0032749f,0.0032749f), 
                            limbMask = 0
                        },
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0.0070785f,0.0021985f,0.0038515f), 
                            localAngles = new Vector3(0,180f,30f), 
                            localScale = new Vector3(-0.0032749f,0.0032749f,0.0032749f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Two copies in front on the centre line at scale 0.005. The first is higher and
            // nearer (y 0.0061927, z 0.0072139) at pitch 323.1306 (about -37 degrees), and the
            // second is lower and further out (y 0.0047773, z 0.0086019) at pitch 343.8328 (about
            // -16).
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixBlue"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,0.0061927f,0.0072139f), 
                            localAngles = new Vector3(323.1306f,0f,180f), 
                            localScale = new Vector3(0.005f,0.005f,0.005f), 
                            limbMask = 0
                        },
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0f,0.0047773f,0.0086019f), 
                            localAngles = new Vector3(343.8328f,0f,180f), 
                            localScale = new Vector3(0.005f,0.005f,0.005f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Single centred prefab 0.013643 in front and slightly below the origin, rolled 180
            // degrees like the Haunted rule.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixWhite"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            // Zero converts to the limb-mask enum without a cast, so no limb flags
                            // are set on this or any other rule here.
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("767a76f115c24384498eb6bed7decc4d").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,-0.0016259f,0.013643f), 
                            localAngles = new Vector3(0,0,180), 
                            localScale = new Vector3(0.0008246f,0.0008246f,0.0008246f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Unlike White and Haunted, this rule has no 180-degree roll, only a 4.99177-degree
            // pitch. It sits the closest in (z 0.0085494) and is the largest single rule at scale
            // 0.0018.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixPoison"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0f,0.0009352f,0.0085494f), 
                            localAngles = new Vector3(4.99177f,0,0), 
                            localScale = new Vector3(0.0018f,0.0018f,0.0018f), 
                            limbMask = 0
                        }
                    }
                },
            });
            // Centred 0.0111788 in front at scale 0.0016697. Angles (≈0, 180, 180) turn the prefab
            // about y and roll it about z.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup{
                keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixHaunted"),
                displayRuleGroup = new DisplayRuleGroup{
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule{
                            ruleType = ItemDisplayRuleType.ParentedPrefab, 
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>("f75c662c5bc0d744d8919219eeba482d").WaitForCompletion(), 
                            childName = "Head", 
                            localPos = new Vector3(0,0.0000001f,0.0111788f), 
                            localAngles = new Vector3(-0.00001f,180,180), 
                            localScale = new Vector3(0.0016697f,0.0016697f,0.0016697f), 
                            limbMask = 0
                        }
                    }
                },
            });
            
            // ToArray takes a copy of the list at this moment, covering groups from this and
            // earlier calls.
            idrs.keyAssetRuleGroups = list.ToArray();
            // Replaces the model's existing rule set instead of adding to it.
            model.itemDisplayRuleSet = idrs;
            // Logs the model's GameObject name once the set is assigned.
            PlasmaLog.Log("Added idrs to model "+model.gameObject.name);
        }
    }
}
