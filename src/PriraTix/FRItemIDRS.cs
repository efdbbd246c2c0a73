/*
 * Adds display rules for this mod's items to character models' ItemDisplayRuleSets when the game
 * initialises its rule sets. Rules come from two tables: originalIDRS holds explicit rules keyed
 * by model GameObject name and is filled through Add, while duplicatorIDRS copies an existing
 * item's per-body placement onto a new display prefab for a new item. ItemDisplayRuleSet_Init
 * applies both tables at once if the body catalog is already filled, or waits for
 * RoR2Application.onLoad otherwise. Only the deferred path regenerates runtime values for each
 * changed rule set. The enable flags must be set before that run, because the tables are filled
 * from them only when the rules are applied.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using RoR2;
using UnityEngine;
using System.Linq;
using System.Collections;
using R2API;

namespace PriraTix
{
    public class FRItemIDRS
    {
        /// <summary>
        /// Each entry names an existing item whose per-body rules are copied, the new item that
        /// receives the copies, and the prefab that replaces followerPrefab in every copied rule.
        /// </summary>
        public static List<FRIDRDuplicate> duplicatorIDRS = new List<FRIDRDuplicate>();
        /// <summary>
        /// Maps a model GameObject name, such as mdlHuntress, to a list of item and rule pairs for
        /// that model. Several entries per name are allowed and are applied in list order. Names
        /// that match no loaded model are never looked up.
        /// </summary>
        public static Dictionary<string, List<FRIDRData>> originalIDRS = new Dictionary<string, List<FRIDRData>>();

        /// <summary>
        /// Equipment counterparts of the two item tables, holding FREDRDuplicate and FREDRData
        /// entries.
        /// </summary>
        public static List<FREDRDuplicate> duplicatorEDRS = new List<FREDRDuplicate>();
        public static Dictionary<string, List<FREDRData>> originalEDRS = new Dictionary<string, List<FREDRData>>();

        /// <summary>
        /// Read inside ApplyDisplayRules. Each flag that is true adds its item's entries to the
        /// tables at that moment.
        /// </summary>
        public static bool enableSagesBook = false;
        public static bool enableVoidStompers = false;

        /// <summary>
        /// Hook body for ItemDisplayRuleSet.Init. If bodies are already registered, rules are
        /// written right away without regenerating runtime values. Otherwise a handler on onLoad
        /// applies them later and regenerates runtime values. Either way, the method returns orig's
        /// enumerator, so the original initialisation still runs.
        /// </summary>
        public static IEnumerator ItemDisplayRuleSet_Init(On.RoR2.ItemDisplayRuleSet.orig_Init orig)
        {
            if (BodyCatalog.bodyCount > 0)
            {
                ApplyDisplayRules(false);
            }
            else
            {
                // A new handler is added each time the hook runs while the catalog is empty.
                RoR2Application.onLoad += delegate
                {
                    ApplyDisplayRules(true);
                };
            }
            return orig();
        }

        /// <summary>
        /// Walks every body prefab through ModelLocator, then the model transform, then
        /// CharacterModel, then itemDisplayRuleSet, skipping any body where a link is missing. It
        /// then writes the explicit rules for the model's name, followed by the duplicated rules.
        /// Every rule set written to is collected so it can be regenerated afterwards.
        /// </summary>
        private static void ApplyDisplayRules(bool regenerateRuntimeValues)
        {
            // A HashSet means a rule set written by several entries, or shared by several bodies,
            // is queued for regeneration only once.
            HashSet<ItemDisplayRuleSet> changedRuleSets = new HashSet<ItemDisplayRuleSet>();
            if(enableSagesBook)
            {
                AddIDRsSagesBook();
            }
            if(enableVoidStompers)
            {
                AddIDRsVoidStompers();
            }

            // Reports the number of model names rather than the number of rules, alongside the
            // duplicator and body counts.
            PlasmaLog.Log("Setting up IDRS| Original:" + originalIDRS.Count + " Duplicators:" + duplicatorIDRS.Count + " to Bodies: " + BodyCatalog.allBodyPrefabs.ToList().Count(), true);
            foreach (GameObject bodyPrefab in BodyCatalog.allBodyPrefabs)
            {
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!(modelLocator) || !(modelLocator.modelTransform))
                {
                    continue;
                }
                CharacterModel characterModel = modelLocator.modelTransform.GetComponent<CharacterModel>();
                if (!(characterModel))
                {
                    continue;
                }
                ItemDisplayRuleSet itemDisplayRuleSet = characterModel.itemDisplayRuleSet;
                if (!(itemDisplayRuleSet))
                {
                    continue;
                }

                // The match is on the model GameObject's name, so the mdlToolbot model receives
                // the rules filed under "mdlToolbot" by Add. The rule set gets a fresh array made
                // from the stored rules with ToArray.
                if(originalIDRS.TryGetValue(characterModel.gameObject.name, out List<FRIDRData> fridrdatas))
                {
                    foreach(FRIDRData fridrdata in fridrdatas)
                    {
                        changedRuleSets.Add(itemDisplayRuleSet);
                        itemDisplayRuleSet.SetDisplayRuleGroup(fridrdata.item, new DisplayRuleGroup
                        {
                            rules = fridrdata.rules.ToArray()
                        });
                    }
                }

                // For each duplicator, scans the set's key assets for the ItemDef whose itemIndex
                // equals toDupe's. Equipment and other non-ItemDef keys are skipped, and the scan
                // stops at the first match.
                foreach(FRIDRDuplicate fridrdupe in duplicatorIDRS)
                {
                    DisplayRuleGroup ogdisplayRule = new DisplayRuleGroup();
                    bool found = false;
                    foreach (ItemDisplayRuleSet.KeyAssetRuleGroup keyAssetRuleGroup in itemDisplayRuleSet.keyAssetRuleGroups)
                    {
                        // The null check comes before the cast, so empty key slots are passed
                        // over.
                        if(keyAssetRuleGroup.keyAsset!=null && keyAssetRuleGroup.keyAsset as ItemDef != null)
                        {
                            if(fridrdupe.toDupe!=null)
                            {
                                if((keyAssetRuleGroup.keyAsset as ItemDef).itemIndex == fridrdupe.toDupe.itemIndex)
                                {
                                    ogdisplayRule = keyAssetRuleGroup.displayRuleGroup;
                                    found = true;
                                    break;
                                }
                            }
                            else
                            {
                                // This warning is logged once for each ItemDef key scanned, not
                                // once per duplicator.
                                PlasmaLog.LogWarn("FRIDRDuplicate.toDupe was null!", false);
                            }
                        }
                    }
                    // Bodies with no group for toDupe, or with an empty group, get nothing for the
                    // new item.
                    if (found == true && ogdisplayRule.rules.Length > 0)
                    {
                        // Copies rule by rule, keeping type, child, position, angles, scale and
                        // limb mask, but swapping in the new display prefab. For example, a source
                        // group of 2 rules gives the new item 2 rules at the same two spots.
                        DisplayRuleGroup displayRule = new DisplayRuleGroup { rules = new ItemDisplayRule[ogdisplayRule.rules.Length] };
                        for (int k = 0; k < displayRule.rules.Length; k++)
                        {
                            displayRule.rules[k].followerPrefab = fridrdupe.newDisplayGameObject;
                            displayRule.rules[k].ruleType = ogdisplayRule.rules[k].ruleType;
                            displayRule.rules[k].childName = ogdisplayRule.rules[k].childName;
                            displayRule.rules[k].localPos = ogdisplayRule.rules[k].localPos;
                            displayRule.rules[k].localAngles = ogdisplayRule.rules[k].localAngles;
                            displayRule.rules[k].localScale = ogdisplayRule.rules[k].localScale;
                            displayRule.rules[k].limbMask = ogdisplayRule.rules[k].limbMask;
                        }
                        // The set is recorded only when a copied group is actually written.
                        changedRuleSets.Add(itemDisplayRuleSet);
                        itemDisplayRuleSet.SetDisplayRuleGroup(fridrdupe.newItem, displayRule);
                    }
                }
            }
            // Only the onLoad path regenerates. Each changed set's asynchronous generation runs as
            // a coroutine on the application instance.
            if (regenerateRuntimeValues)
            {
                foreach (ItemDisplayRuleSet ruleSet in changedRuleSets)
                {
                    RoR2Application.instance.StartCoroutine(ruleSet.GenerateRuntimeValuesAsync());
                }
            }
        }

        /// <summary>
        /// Wraps one rule in a one-element array and files it under modelName, creating the list on
        /// first use. Repeated calls for the same item and model add separate entries, and all of
        /// them are applied in order.
        /// </summary>
        public static void Add(ItemDef item, string modelName, ItemDisplayRule idr)
        {
            FRIDRData data = new FRIDRData
            {
                item = item
            };
            data.rules = new ItemDisplayRule[1] { idr };
            if (originalIDRS.TryGetValue(modelName, out List<FRIDRData> fridrd))
            {
                fridrd.Add(data);
            }
            else
            {
                originalIDRS.Add(modelName, new List<FRIDRData> { data });
            }
        }

        /// <summary>
        /// Stores the caller's array itself. The copy is made only later, when ApplyDisplayRules
        /// calls ToArray.
        /// </summary>
        public static void Add(ItemDef item, string modelName, ItemDisplayRule[] idrs)
        {
            FRIDRData data = new FRIDRData
            {
                item = item,
                rules = idrs
            };
            if (originalIDRS.TryGetValue(modelName, out List<FRIDRData> fridrd))
            {
                fridrd.Add(data);
            }
            else
            {
                originalIDRS.Add(modelName, new List<FRIDRData> { data });
            }
        }

        /// <summary>
        /// One item and the rules to set for it on a single model.
        /// </summary>
        public struct FRIDRData 
        {
            public ItemDef item;
            public ItemDisplayRule[] rules;
        }

        /// <summary>
        /// With toDupe left null, only warnings are produced and newItem gets no rules on any body.
        /// </summary>
        public struct FRIDRDuplicate
        {
            public ItemDef toDupe;
            public ItemDef newItem;
            public GameObject newDisplayGameObject;
        }

        /// <summary>
        /// Equipment versions of the item entry and duplicator structs.
        /// </summary>
        public struct FREDRData
        {
            public EquipmentDef item;
            public ItemDisplayRule[] rules;
        }

        public struct FREDRDuplicate
        {
            public EquipmentDef toDupe;
            public EquipmentDef newItem;
            public GameObject newDisplayGameObject;
        }
        /// <summary>
        /// Makes the voidStompersDef item reuse FallBoots placement on every body that has
        /// FallBoots rules, showing voidStompersDisplay instead.
        /// </summary>
        public static void AddIDRsVoidStompers()
        {
            duplicatorIDRS.Add(new FRIDRDuplicate
            {
                toDupe = RoR2Content.Items.FallBoots,
                newItem = VF2ContentPackProvider.voidStompersDef,
                newDisplayGameObject = VF2ContentPackProvider.voidStompersDisplay
            });
        }
        /// <summary>
        /// Adds one ParentedPrefab rule per listed survivor model, so models not listed show no
        /// display. Most rules attach to ThighL; mdlMage uses Chest, mdlTreebot uses HeadBase and
        /// mdlCroco uses Pelvis. Scale is 0.1 except for 0.5 on mdlToolbot and 0.75 on mdlCroco.
        /// </summary>
        public static void AddIDRsSagesBook()
        {
            ItemDef sagesBookDef = VF2ContentPackProvider.sagesBookDef;
            GameObject sagesBookDisplay = VF2ContentPackProvider.sagesBookDisplay;
            Add(sagesBookDef, "mdlCommandoDualies", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.02903f, 0.22149f, 0.13316f),
                localAngles = new Vector3(1.69187f, 22.20891f, 352.2775f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlHuntress", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.07554f, 0.17402f, 0.15295f),
                localAngles = new Vector3(355.7537f, 34.02575f, 354.9041f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlToolbot", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(-0.05724f, 2.14398f, 0.89577f),
                localAngles = new Vector3(359.3304f, 0.32361f, 3.55634f),
                localScale = new Vector3(0.5f, 0.5f, 0.5f)
            });
            Add(sagesBookDef, "mdlEngi", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.09337f, 0.28197f, -0.09421f),
                localAngles = new Vector3(0.78972f, 130.3697f, 5.46082f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlMage", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "Chest",
                localPos = new Vector3(-0.26473f, 0.02473f, -0.22506f),
                localAngles = new Vector3(352.8253f, 259.8464f, 353.5851f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlMerc", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.10773f, 0.24126f, -0.09694f),
                localAngles = new Vector3(353.6026f, 118.6011f, 2.4871f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlTreebot", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "HeadBase",
                localPos = new Vector3(-0.65028f, -0.03731f, -0.13462f),
                localAngles = new Vector3(-5E-05f, 257.5678f, 266.3854f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlLoader", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.09226f, 0.32412f, -0.05992f),
                localAngles = new Vector3(6.85304f, 137.1008f, 348.3137f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlCroco", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "Pelvis",
                localPos = new Vector3(-1.79559f, 1.712f, 1.4578f),
                localAngles = new Vector3(354.1895f, 310.1966f, 35.59327f),
                localScale = new Vector3(0.75f, 0.75f, 0.75f)
            });
            Add(sagesBookDef, "mdlCaptain", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.18421f, 0.12505f, -0.04865f),
                localAngles = new Vector3(0.36639f, 88.49018f, 352.8304f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlBandit2", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.19206f, 0.30946f, 0.07596f),
                localAngles = new Vector3(9.58228f, 58.10629f, 347.9087f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            Add(sagesBookDef, "mdlRailGunner", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(0.08115f, 0.14328f, 0.0322f),
                localAngles = new Vector3(2.34097f, 66.35046f, 352.5727f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
            // Model names must match the model GameObject names exactly, because lookup is a plain
            // dictionary key match.
            Add(sagesBookDef, "mdlVoidSurvivor", new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = sagesBookDisplay,
                childName = "ThighL",
                localPos = new Vector3(-0.1432f, 0.16102f, 0.00041f),
                localAngles = new Vector3(10.51303f, 278.5597f, 348.6191f),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            });
        }
    }
}
