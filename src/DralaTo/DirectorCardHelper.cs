/*
 * Adds extra director cards to the game's card selections at run time and takes them back out when
 * the component is disabled. Static Register methods queue requests. Cards for one stage go into
 * per-stage, per-category dictionaries. Cards with no stage go into all-stages lists, which Init
 * copies into those dictionaries for each playable scene once the scene catalog is loaded. While a
 * SpikestripExpansionDirectorHelper is enabled, a hook on ClassicStageInfo.RebuildCards appends
 * the queued cards to the current scene's selections before the original rebuild runs, and records
 * each append so that OnDisable can undo it together with the family event additions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HG;
using RoR2;
using UnityEngine;

namespace DralaTo
{
    /// <summary>
    /// Provides the base scene names of vanilla maps, as entered in RoR2.SceneDef.
    /// </summary>
    public static class CommonStages
    {
        public const string AphelianSanctuary = "ancientloft";
        public const string VoidFields = "arena";
        public const string ArtifactReliquary = "artifactworld";
        public const string DistantRoost = "blackbeach";
        public const string DistantRoostAlt = "blackbeach2";
        public const string AbyssalDepths = "dampcavesimple";
        public const string WetlandAspect = "foggyswamp";
        public const string RallypointDelta = "frozenwall";
        public const string GoldenCoast = "goldshores";
        public const string TitanicPlains = "golemplains";
        public const string TitanicPlainsAlt = "golemplains2";
        public const string AbandonedAqueduct = "goolake";
        public const string Commencement = "moon2";
        public const string SunderedGrove = "rootjungle";
        public const string SirensCall = "shipgraveyard";
        public const string SkyMeadow = "skymeadow";
        public const string SiphonedForest = "snowyforest";
        public const string SulfurPools = "sulfurpools";
        public const string VoidLocus = "voidstage";
        public const string ScorchedAcres = "wispgraveyard";
        /// <summary>
        /// Prefixes a base stage name to get its Simulacrum variant, so Simulacrum(TitanicPlains)
        /// gives "itgolemplains".
        /// </summary>
        public static string Simulacrum(string baseStageName) => "it" + baseStageName;
    }

    /// <summary>
    /// The request tables are static and filled by the Register methods; an instance matters only
    /// while enabled, when it hooks the rebuild and owns the undo list.
    /// </summary>
    public class SpikestripExpansionDirectorHelper : MonoBehaviour
    {
        public static bool hookActive = false;

        /// <summary>
        /// Runs once the scene catalog is ready, so every scene's baseSceneName can be read. Only
        /// all-stages requests queued before this runs are copied. For example, 3 queued cards
        /// across 20 playable scenes give 60 per-stage list entries.
        /// </summary>
        [SystemInitializer(typeof(SceneCatalog))]
        public static void Init()
        {
            for (int sceneCatIndex = 0; sceneCatIndex < SceneCatalog.sceneDefCount; sceneCatIndex++)
            {
                var loopSceneDef = SceneCatalog.allSceneDefs[sceneCatIndex];

                // Menu and intermission scenes are skipped, so they never receive all-stages
                // cards.
                if (loopSceneDef.sceneType != SceneType.Menu && loopSceneDef.sceneType != SceneType.Intermission)
                {
                    for (int i = 0; i < allStagesInteractableCards.Count; i++)
                    {
                        var cardRequest = allStagesInteractableCards[i];
                        // Passing a non-empty stage name sends each copy through the per-stage
                        // branch instead of back into the all-stages lists.
                        RegisterSpikestripInteractable(cardRequest.directorCard, cardRequest.categoryName, loopSceneDef.baseSceneName);
                    }
                    for (int i = 0; i < allStagesMonsterCards.Count; i++)
                    {
                        var cardRequest = allStagesMonsterCards[i];
                        RegisterSpikestripMonster(cardRequest.directorCard, cardRequest.categoryName, loopSceneDef.baseSceneName);
                    }
                }
            }
        }

        /// <summary>
        /// Holds one entry per card that HandleDccs actually appended, so OnDisable can remove
        /// exactly those cards again.
        /// </summary>
        public List<ResetDccs> resetDccsOnDisabled = new List<ResetDccs>();

        /// <summary>
        /// Keyed by base scene name, then by category name; each list holds the cards to add to
        /// that category on that stage.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<DirectorCard>>> interactableRequestDictionary = new Dictionary<string, Dictionary<string, List<DirectorCard>>>();
        public static Dictionary<string, Dictionary<string, List<DirectorCard>>> monsterRequestDictionary = new Dictionary<string, Dictionary<string, List<DirectorCard>>>();


        /// <summary>
        /// A card meant for every playable stage, held until Init expands it into one entry per
        /// scene.
        /// </summary>
        public struct AllStagesCardRequest
        {
            public DirectorCard directorCard;
            public string categoryName;
        }

        public static List<AllStagesCardRequest> allStagesInteractableCards = new List<AllStagesCardRequest>();
        public static List<AllStagesCardRequest> allStagesMonsterCards = new List<AllStagesCardRequest>();

        private void OnEnable()
        {
            // The hook stays attached only while this component is enabled, so requested cards are
            // injected only during that time.
            On.RoR2.ClassicStageInfo.RebuildCards += ClassicStageInfo_RebuildCards;
            UpdateFamilyEventAdditions(true);
        }

        private void OnDisable()
        {
            On.RoR2.ClassicStageInfo.RebuildCards -= ClassicStageInfo_RebuildCards;
            UpdateFamilyEventAdditions(false);
            if (resetDccsOnDisabled.Count != 0)
            {
                // Walks backwards so that RemoveAt(i) never shifts an entry that has not been
                // handled yet, and so the latest appends are undone first.
                for (int i = resetDccsOnDisabled.Count - 1; i >= 0; i--)
                {
                    HandleResetDccs(resetDccsOnDisabled[i]);
                    resetDccsOnDisabled.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes the first card in the named category that is the same reference as the recorded
        /// card. Nothing happens if the category is no longer found or the card is already gone.
        /// </summary>
        void HandleResetDccs(ResetDccs resetDccs)
        {
            if (!FindDccsCategoryFromName(resetDccs.targetDccs, resetDccs.categoryName, out int categoryIndex))
            {
                return;
            }

            // Taken by ref so the resized array is stored back on the category inside the
            // selection itself.
            ref var category = ref resetDccs.targetDccs.categories[categoryIndex];

            for (int i = 0; i < category.cards.Length; i++)
            {
                if (category.cards[i] == resetDccs.directorCardToRemove)
                {
                    ArrayUtils.ArrayRemoveAtAndResize(ref category.cards, i);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the current scene's requested cards to its selections and then calls the original,
        /// so the rebuild sees the extra cards. Scenes with no request entry pass straight through.
        /// </summary>
        void ClassicStageInfo_RebuildCards(On.RoR2.ClassicStageInfo.orig_RebuildCards orig, ClassicStageInfo self, DirectorCardCategorySelection forcedMonsterCategory, DirectorCardCategorySelection forcedInteractableCategory)
        {
            // The most recently loaded scene definition picks which request tables apply; if none
            // is set, nothing is added.
            var scene = SceneCatalog.mostRecentSceneDef;
            if (scene)
            {
                if (interactableRequestDictionary.TryGetValue(scene.baseSceneName, out Dictionary<string, List<DirectorCard>> categoryToCard))
                {
                    if (self.interactableDccsPool)
                    {
                        HandleDccsPool(self.interactableDccsPool, categoryToCard);
                    }
                    if (self.interactableCategories)
                    {
                        HandleDccs(self.interactableCategories, categoryToCard);
                    }
                }

                if (monsterRequestDictionary.TryGetValue(scene.baseSceneName, out Dictionary<string, List<DirectorCard>> monsterCategoryToCard))
                {
                    if (self.monsterDccsPool)
                    {
                        // Monster cards go only into the pool category named "Standard"; other
                        // monster pool categories are left alone.
                        HandleDccsPool(self.monsterDccsPool, monsterCategoryToCard, new string[]
                        {
                            "Standard"
                        });
                    }
                    if (self.monsterCategories)
                    {
                        HandleDccs(self.monsterCategories, monsterCategoryToCard);
                    }
                }
            }

            orig(self, forcedMonsterCategory, forcedInteractableCategory);
        }

        /// <summary>
        /// Visits each pool category, or only those whose name is in specificNames when that array
        /// is given, and passes their entries' selections to HandleDccs.
        /// </summary>
        void HandleDccsPool(DccsPool dccsPool, Dictionary<string, List<DirectorCard>> categoryToCard, string[] specificNames = null)
        {
            for (int i = 0; i < dccsPool.poolCategories.Length; i++)
            {
                var category = dccsPool.poolCategories[i];
                if (specificNames != null && !specificNames.Contains(category.name))
                {
                    continue;
                }

                // A category with always-included entries has only those entries changed; its
                // conditional entries are skipped.
                if (category.alwaysIncluded != null && category.alwaysIncluded.Length > 0)
                {
                    HandleDccsPoolEntries(category.alwaysIncluded, categoryToCard);
                    continue;
                }

                HandleDccsPoolEntries(category.includedIfConditionsMet, categoryToCard);
                HandleDccsPoolEntries(category.includedIfNoConditionsMet, categoryToCard);
            }
        }

        /// <summary>
        /// Null arrays, null entries and entries without a selection are skipped.
        /// </summary>
        void HandleDccsPoolEntries(DccsPool.PoolEntry[] entries, Dictionary<string, List<DirectorCard>> categoryToCard)
        {
            if (entries == null)
            {
                return;
            }

            foreach (var entry in entries)
            {
                if (entry == null)
                {
                    continue;
                }
                if (!entry.dccs)
                {
                    continue;
                }

                HandleDccs(entry.dccs, categoryToCard);
            }
        }

        /// <summary>
        /// For each category whose name has a request list, appends every requested card not
        /// already present. Example: cards [A, B] with requests [B, C] become [A, B, C] with one
        /// undo record for C, so repeated rebuilds neither duplicate cards nor pile up records.
        /// </summary>
        void HandleDccs(DirectorCardCategorySelection dccs, Dictionary<string, List<DirectorCard>> categoryToCard)
        {
            for (int i = 0; i < dccs.categories.Length; i++)
            {
                ref var category = ref dccs.categories[i];
                if (categoryToCard.TryGetValue(category.name, out List<DirectorCard> cardsToRequest))
                {
                    ref var dcArray = ref category.cards;
                    for (int j = 0; j < cardsToRequest.Count; j++)
                    {
                        var card = cardsToRequest[j];
                        if (!dcArray.Contains(card))
                        {
                            ArrayUtils.ArrayAppend(ref dcArray, ref card);
                            resetDccsOnDisabled.Add(new ResetDccs {
                                targetDccs = dccs,
                                directorCardToRemove = card,
                                categoryName = category.name
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undo record naming the selection and the category that gained a card, and that card.
        /// </summary>
        public struct ResetDccs
        {
            public DirectorCardCategorySelection targetDccs;
            public DirectorCard directorCardToRemove;
            public string categoryName;
        }

        /// <summary>
        /// A null or empty stageName queues the card for all playable stages. Otherwise the card is
        /// added to the list for that stage and category, and the nested dictionary and list are
        /// created on first use. Registering the same card twice stores it twice, though HandleDccs
        /// appends it only once per category.
        /// </summary>
        public static void RegisterSpikestripInteractable(DirectorCard directorCard, string categoryName, string stageName = null)
        {
            if (string.IsNullOrEmpty(stageName))
            {
                allStagesInteractableCards.Add(new AllStagesCardRequest { directorCard = directorCard, categoryName = categoryName });
                return;
            }
            if (!interactableRequestDictionary.TryGetValue(stageName, out var categoryDictionary))
            {
                categoryDictionary = new Dictionary<string, List<DirectorCard>>();
                interactableRequestDictionary.Add(stageName, categoryDictionary);
            }

            if (!categoryDictionary.TryGetValue(categoryName, out var list))
            {
                list = new List<DirectorCard>();
                categoryDictionary.Add(categoryName, list);
            }

            list.Add(directorCard);
        }

        /// <summary>
        /// NOTE categoryName is required. The vanilla monster categories also have another layer.
        /// </summary>
        /// <param name="directorCard">The dc to add</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="stageName">The stage name to add it to, or null or empty for all stages</param>
        public static void RegisterSpikestripMonster(DirectorCard directorCard, string categoryName, string stageName)
        {
            // Routes the card the same way as the interactable version, but into the monster
            // tables.
            if (string.IsNullOrEmpty(stageName))
            {
                allStagesMonsterCards.Add(new AllStagesCardRequest { directorCard = directorCard, categoryName = categoryName });
                return;
            }
            if (!monsterRequestDictionary.TryGetValue(stageName, out var categoryDictionary))
            {
                categoryDictionary = new Dictionary<string, List<DirectorCard>>();
                monsterRequestDictionary.Add(stageName, categoryDictionary);
            }

            if (!categoryDictionary.TryGetValue(categoryName, out var list))
            {
                list = new List<DirectorCard>();
                categoryDictionary.Add(categoryName, list);
            }

            list.Add(directorCard);
        }

        /// <summary>
        /// Describes a card to put into a named category of a family event selection while a helper
        /// component is enabled.
        /// </summary>
        public struct FamilyEventAddition
        {
            public DirectorCard directorCard;
            public DirectorCardCategorySelection eventDccs;
            public string categoryName;
        }

        public static List<FamilyEventAddition> familyEventAdditions = new List<FamilyEventAddition>();

        /// <summary>
        /// When active, appends each addition's card to its category with no presence check, so
        /// every enable adds one copy. When not active, removes one copy per addition. Additions
        /// whose category name is not found are skipped in both directions.
        /// </summary>
        public void UpdateFamilyEventAdditions(bool active)
        {
            if (familyEventAdditions.Count == 0)
            {
                return;
            }

            for (int i = 0; i < familyEventAdditions.Count; i++)
            {
                var fam = familyEventAdditions[i];
                var dccs = fam.eventDccs;
                if (FindDccsCategoryFromName(dccs, fam.categoryName, out int index))
                {
                    ref var category = ref dccs.categories[index];
                    if (active)
                    {
                        ArrayUtils.ArrayAppend(ref category.cards, ref fam.directorCard);
                    }
                    else if (category.cards.Contains(fam.directorCard))
                    {
                        //only the first matching card is removed, so other copies of the same card stay in the category
                        for (int j = 0; j < category.cards.Length; j++)
                        {
                            if (category.cards[j] == fam.directorCard)
                            {
                                ArrayUtils.ArrayRemoveAtAndResize(ref category.cards, j);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only queues the addition; it takes effect the next time a helper component is enabled.
        /// </summary>
        public static void RegisterSpikestripFamilyAddition(DirectorCard directorCard, DirectorCardCategorySelection eventDccs, string categoryName)
        {
            familyEventAdditions.Add(new FamilyEventAddition
            {
                directorCard = directorCard,
                eventDccs = eventDccs,
                categoryName = categoryName
            });
        }

        /// <summary>
        /// Matches names exactly and returns the first matching index, or false with -1 when no
        /// category matches.
        /// </summary>
        public static bool FindDccsCategoryFromName(DirectorCardCategorySelection dccs, string idealName, out int foundCategoryIndex)
        {
            for (int i = 0; i < dccs.categories.Length; i++)
            {
                if (dccs.categories[i].name == idealName)
                {
                    foundCategoryIndex = i;
                    return true;
                }
            }
            foundCategoryIndex = -1;
            return false;
        }
    }
}
