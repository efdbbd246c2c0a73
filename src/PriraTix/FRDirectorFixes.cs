/*
 * Replaces the director spawn pools on three stages and changes how Dry Basin places interactables
 * and toggles its scene objects. Init registers two method hooks and a director event. The
 * ClassicStageInfo.Start hook installs DccsPool objects before the original Start runs. The Build
 * methods assemble those pools from addressable and bundle assets through CreateMonsterPool and
 * the small Create helpers, and EnsureNoNulls strips cards and entries that lack assets. The
 * toggle-group and card-selection handlers act only on Dry Basin and change data in place before
 * the game reads it.
 */
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace PriraTix
{
    public static class FRDirectorFixes
    {
        /// <summary>
        /// Copies of interactable spawn cards, keyed by the original card, so each original is
        /// cloned once and reused on later Dry Basin visits; nothing removes entries, so they last
        /// for the whole session.
        /// </summary>
        private static readonly Dictionary<SpawnCard, InteractableSpawnCard> dryBasinPlacementCards = new Dictionary<SpawnCard, InteractableSpawnCard>();
        /// <summary>
        /// These names are compared with the active scene's name by every handler below; a spelling
        /// mismatch silently turns that stage's changes off.
        /// </summary>
        private const string DryBasinSceneName = "drybasin";
        private const string SlumberingSatelliteSceneName = "slumberingsatellite";
        private const string ForgottenHavenSceneName = "forgottenhaven";

        /// <summary>
        /// Each access starts a new blocking load by GUID rather than reading a cached value; the
        /// result becomes the required expansion on conditional pool entries.
        /// </summary>
        private static ExpansionDef DLC1 => Load<ExpansionDef>(guid: "d4f30c23b971a9b428e2796dc04ae099");
        private static ExpansionDef DLC2 => Load<ExpansionDef>(guid: "851f234056d389b42822523d1be6a167");
        private static ExpansionDef DLC3 => Load<ExpansionDef>(guid: "234e83997deed274291470be69e7662e");

        /// <summary>
        /// The two On hooks wrap game methods, and the event fires each time the scene director
        /// builds its interactable card selection.
        /// </summary>
        internal static void Init()
        {
            On.RoR2.ClassicStageInfo.Start += ClassicStageInfo_Start;
            On.RoR2.SceneObjectToggleGroup.Awake += SceneObjectToggleGroup_Awake;
            SceneDirector.onGenerateInteractableCardSelection += SceneDirector_onGenerateInteractableCardSelection;
        }

        private static void SceneDirector_onGenerateInteractableCardSelection(
            SceneDirector director,
            DirectorCardCategorySelection selection)
        {
            // Only Dry Basin selections are changed; every other stage gets its selection
            // untouched.
            if (SceneManager.GetActiveScene().name != DryBasinSceneName)
            {
                return;
            }

            for (var categoryIndex = 0; categoryIndex < selection.categories.Length; categoryIndex++)
            {
                // The cards array is a reference, so the assignment below edits the selection that
                // the director then spends from; a null array becomes an empty one, so the inner
                // loop does nothing.
                var cards = selection.categories[categoryIndex].cards ?? Array.Empty<DirectorCard>();
                for (var cardIndex = 0; cardIndex < cards.Length; cardIndex++)
                {
                    var card = cards[cardIndex];
                    // Cards that already carry required or forbidden node flags keep their own
                    // placement rules. Only flagless interactable cards are redirected, and null
                    // or non-interactable cards are skipped.
                    if (card?.GetSpawnCard() is not InteractableSpawnCard interactSpawnCard ||
                        interactSpawnCard.requiredFlags != NodeFlags.None ||
                        interactSpawnCard.forbiddenFlags != NodeFlags.None)
                    {
                        continue;
                    }

                    if (!dryBasinPlacementCards.TryGetValue(interactSpawnCard, out var placementCard))
                    {
                        // Instantiate clones the ScriptableObject, so the loaded spawn card keeps
                        // its flags wherever else it is used; the name is copied back because
                        // Instantiate appends "(Clone)" to it.
                        placementCard = UnityEngine.Object.Instantiate(interactSpawnCard);
                        placementCard.name = interactSpawnCard.name;
                        placementCard.forbiddenFlags = NodeFlags.NoShrineSpawn;
                        dryBasinPlacementCards[interactSpawnCard] = placementCard;
                    }

                    // A new DirectorCard is built and the original card object is left as it was.
                    // All listed fields are carried over, so a card with weight 10 and
                    // minimumStageCompletions 2 keeps both but now spawns through the copy that is
                    // barred from NoShrineSpawn nodes.
                    cards[cardIndex] = new DirectorCard
                    {
                        spawnCard = placementCard,
                        selectionWeight = card.selectionWeight,
                        spawnDistance = card.spawnDistance,
                        preventOverhead = card.preventOverhead,
                        minimumStageCompletions = card.minimumStageCompletions,
                        requiredUnlockable = card.requiredUnlockable,
                        forbiddenUnlockable = card.forbiddenUnlockable,
                        requiredUnlockableDef = card.requiredUnlockableDef,
                        forbiddenUnlockableDef = card.forbiddenUnlockableDef,
                        isExclusivelyElite = card.isExclusivelyElite,
                        eliteDef = card.eliteDef,
                    };
                }
            }
        }

        /// <summary>
        /// Runs synchronously by blocking the calling thread until the addressable load completes;
        /// every call is a separate load request for the key.
        /// </summary>
        private static T Load<T>(string guid)
        {
            return Addressables.LoadAssetAsync<T>(key: guid).WaitForCompletion();
        }

        private static void ClassicStageInfo_Start(
            On.RoR2.ClassicStageInfo.orig_Start orig,
            ClassicStageInfo self)
        {
            // The replacement pools must be assigned before orig runs, because the original Start
            // reads these fields; scenes not listed here keep the pools they came with.
            switch (SceneManager.GetActiveScene().name)
            {
                case DryBasinSceneName:
                    self.SetMonsterDCCSP(dccsPool: BuildDryBasinMonsters());
                    // On Dry Basin only the monster pool is built; the interactable pool is an
                    // existing loaded pool used as it is.
                    self.SetInteractableDCCSP(dccsPool: Load<DccsPool>(guid: "a3873fe7d73ada24ebe3069d020db510"));
                    break;
                case SlumberingSatelliteSceneName:
                    self.SetMonsterDCCSP(dccsPool: BuildSlumberingSatelliteMonsters());
                    self.SetInteractableDCCSP(dccsPool: BuildSlumberingSatelliteInteractables());
                    break;
                case ForgottenHavenSceneName:
                    self.SetMonsterDCCSP(dccsPool: BuildForgottenHavenMonsters());
                    self.SetInteractableDCCSP(dccsPool: BuildForgottenHavenInteractables());
                    break;
            }
            // A stage's own addressable pools get their placeholders swapped for the game's assets.
            if (self.monsterDccsPool is AddressableDCCSPool monsterPool) monsterPool.SwapAddressables();
            if (self.interactableDccsPool is AddressableDCCSPool interactablePool) interactablePool.SwapAddressables();
            // Calling orig last means the stage reads its pools only after the replacement and
            // swap steps above have finished.
            orig(self);
        }

        private static void SceneObjectToggleGroup_Awake(On.RoR2.SceneObjectToggleGroup.orig_Awake orig, SceneObjectToggleGroup self)
        {
            // Toggle groups are rewritten before orig, so the original Awake enables objects under
            // the adjusted limits.
            if (SceneManager.GetActiveScene().name == DryBasinSceneName && self.toggleGroups != null)
            {
                for (var index = 0; index < self.toggleGroups.Length; index++)
                {
                    // The ref makes the min and max writes land in the array element itself;
                    // without it, the edits would go to a copy and Awake would see the old limits.
                    ref var group = ref self.toggleGroups[index];
                    if (group.objects == null)
                    {
                        continue;
                    }

                    // When this config option is on, any group holding a Shrine of Tar is set to
                    // enable zero objects, so the shrine never appears.
                    if (VF2ConfigManager.disableShrineOfTar.Value &&
                        group.objects.Any(obj => obj && obj.GetComponent<ShrineOfTarComponent>()))
                    {
                        group.minEnabled = 0;
                        group.maxEnabled = 0;
                        PlasmaLog.Log("Disabled Shrine of Tar on Dry Basin", false);
                    }
                    else if (group.objects.Any(obj => obj && obj.GetComponent<AddressableGenericSceneSpawnPoint>()) &&
                        group.minEnabled < 1)
                    {
                        // A group that contains an addressable spawn point is made to enable at
                        // least one object. For example, min 0 and max 0 become 1 and 1, while min
                        // 0 and max 3 become 1 and 3; groups whose min is already 1 or more are
                        // left alone.
                        group.minEnabled = 1;
                        group.maxEnabled = Mathf.Max(a: group.maxEnabled, b: 1);
                    }
                }
            }
            orig(self);
        }

        private static DccsPool BuildDryBasinMonsters()
        {
            // The base selection is always included, and each of the three additions depends on
            // one expansion; inside the Family category the family selections have relative
            // weights 2, 3 and 1, so ctSuper holds 2 of the total 6.
            var standard = Load<DirectorCardCategorySelection>(guid: "cae2b402baf7baf47838b12feef44b97");
            var monsoon = Load<DirectorCardCategorySelection>(guid: "012ffe080c5a69c43b6d11d83c9fa10e");
            var monsoonExpanded = Load<DirectorCardCategorySelection>(guid: "f138e7a9af15d1c489491ac1ef7c14fe");
            var monsoonLunar = Load<DirectorCardCategorySelection>(guid: "bbd2fbce41dd93b45b9222192edb1d0e");
            var ctSuper = Load<FamilyDirectorCardCategorySelection>(guid: "bfcfa8af578ebe2489a3df1dd331a458");
            var cts = Load<FamilyDirectorCardCategorySelection>(guid: "3736181fdcb9e3b40a1472b8efe4a1c2");
            var invasion = Load<FamilyDirectorCardCategorySelection>(guid: "fd0c45fdfe4d1994281f01743f10c4dd");

            return CreateMonsterPool(
                baseDccs: standard,
                expansionAdditions:
                [
                    (monsoon, DLC1),
                    (monsoonExpanded, DLC2),
                    (monsoonLunar, DLC3),
                ],
                families:
                [
                    (ctSuper, 2f),
                    (cts, 3f),
                    (invasion, 1f),
                ]);
        }

        private static DccsPool BuildSlumberingSatelliteMonsters()
        {
            // The base selection comes from the mod's bundle, while the expansion additions and
            // families come from addressables.
            var monoventionWithDLC2 = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>(name: "dccsSSMonsters");
            var artifactG = Load<DirectorCardCategorySelection>(guid: "c10d601a4ac9fce48876f58c1aa0b63f");
            var monsoonExpanded = Load<DirectorCardCategorySelection>(guid: "2c113cb5871a3154ca31e6214a28fac1");
            var monsoonLunar = Load<DirectorCardCategorySelection>(guid: "c11f03b20f1588b4ba936bc01cbfaf00");
            var ctSuper = Load<FamilyDirectorCardCategorySelection>(guid: "fd0c45fdfe4d1994281f01743f10c4dd");
            var cts = Load<FamilyDirectorCardCategorySelection>(guid: "3736181fdcb9e3b40a1472b8efe4a1c2");

            return CreateMonsterPool(
                baseDccs: monoventionWithDLC2,
                expansionAdditions:
                [
                    (artifactG, DLC1),
                    (monsoonExpanded, DLC2),
                    (monsoonLunar, DLC3),
                ],
                families:
                [
                    (ctSuper, 1f),
                    (cts, 1f),
                ]);
        }

        private static DccsPool BuildForgottenHavenMonsters()
        {
            // The DLC1 selection is reduced to the cards it adds over the base, so the pool never
            // holds the base cards twice when DLC1 is enabled.
            var baseDccs = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>(name: "dccsFHMonsters");
            var dlc1 = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>(name: "dccsFHMonstersDLC1");
            var ctSuper = Load<FamilyDirectorCardCategorySelection>(guid: "49af11a4a92a21243bd8856d75242111");

            return CreateMonsterPool(
                baseDccs: baseDccs,
                expansionAdditions: [(CreateAdditionsOnly(baseDccs, dlc1), DLC1)],
                families: [(ctSuper, 1f)]);
        }

        private static DccsPool BuildSlumberingSatelliteInteractables()
        {
            // Instantiate copies the loaded pool so that its category arrays can be changed
            // without touching the loaded asset; the selections its entries point to are not
            // copied.
            var vanilla = UnityEngine.Object.Instantiate(
                Load<DccsPool>(guid: "d46afc783f0234347a6fcfc38ecbb1d2"));
            // Only the bundle category named "Relic" is taken into the new entry.
            var relics = CreateCategorySubset(
                VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>(name: "dccsSSInteractible"),
                categoryName: "Relic");
            // The relic entry is appended to the first pool category's always-included list, so
            // the pool needs at least one category; a null list starts out empty.
            var poolCategory = vanilla.poolCategories[0];
            poolCategory.alwaysIncluded = (poolCategory.alwaysIncluded ?? Array.Empty<DccsPool.PoolEntry>()).Append(
                CreateEntry(relics, 1f)).ToArray();
            EnsureNoNulls(vanilla);
            return vanilla;
        }

        private static DccsPool BuildForgottenHavenInteractables()
        {
            var baseDccs = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>(name: "iccsVF2");
            var dlc1 = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>(name: "iccsVF2DLC1");
            // This pool has a single category that always includes a copy of the base selection
            // and, when DLC1 is enabled, only the cards that the DLC1 selection adds.
            var pool = ScriptableObject.CreateInstance<DccsPool>();
            pool.poolCategories = new[]
            {
                CreateCategory(
                    name: "Standard",
                    weight: 1f,
                    alwaysIncluded: new[] { CreateEntry(UnityEngine.Object.Instantiate(baseDccs), 1f) },
                    includedIfConditionsMet: new[] { CreateConditionalEntry(CreateAdditionsOnly(baseDccs, dlc1), 1f, DLC1) }),
            };
            EnsureNoNulls(pool);
            return pool;
        }

        /// <summary>
        /// Builds three categories: Standard with the base selection and its expansion-gated
        /// additions, Family with the family selections, and VoidInvasion with one selection gated
        /// on DLC1. The weights 0.98, 0.02 and 0.02 give Standard 49 times the weight of either
        /// other category.
        /// </summary>
        private static DccsPool CreateMonsterPool(
            DirectorCardCategorySelection baseDccs,
            (DirectorCardCategorySelection dccs, ExpansionDef expansion)[] expansionAdditions,
            (DirectorCardCategorySelection dccs, float weight)[] families)
        {
            var pool = ScriptableObject.CreateInstance<DccsPool>();
            // Additions whose asset or expansion failed to load are dropped by the Unity null
            // check. The base and the additions are instantiated so that EnsureNoNulls filters the
            // copies; family selections are used directly, and EnsureNoNulls skips them.
            pool.poolCategories = new[]
            {
                CreateCategory(
                    name: "Standard",
                    weight: 0.98f,
                    alwaysIncluded: new[] { CreateEntry(UnityEngine.Object.Instantiate(baseDccs), 1f) },
                    includedIfConditionsMet: expansionAdditions
                        .Where(addition => addition.dccs && addition.expansion)
                        .Select(addition => CreateConditionalEntry(
                            UnityEngine.Object.Instantiate(addition.dccs),
                            1f,
                            addition.expansion))
                        .ToArray()),
                CreateCategory(
                    name: "Family",
                    weight: 0.02f,
                    alwaysIncluded: families
                        .Where(family => family.dccs)
                        .Select(family => CreateEntry(family.dccs, family.weight))
                        .ToArray()),
                CreateCategory(
                    name: "VoidInvasion",
                    weight: 0.02f,
                    includedIfConditionsMet: [CreateConditionalEntry(
                        Load<FamilyDirectorCardCategorySelection>(guid: "6cec6cade01c50048808fff67e245149"),
                        1f,
                        DLC1)]),
            };
            EnsureNoNulls(pool);
            return pool;
        }

        /// <summary>
        /// Any list left null becomes an empty array, which EnsureNoNulls depends on when it
        /// concatenates and filters the three lists.
        /// </summary>
        private static DccsPool.Category CreateCategory(
            string name,
            float weight,
            DccsPool.PoolEntry[] alwaysIncluded = null,
            DccsPool.ConditionalPoolEntry[] includedIfConditionsMet = null,
            DccsPool.PoolEntry[] includedIfNoConditionsMet = null)
        {
            return new DccsPool.Category
            {
                name = name,
                categoryWeight = weight,
                alwaysIncluded = alwaysIncluded ?? Array.Empty<DccsPool.PoolEntry>(),
                includedIfConditionsMet = includedIfConditionsMet ?? Array.Empty<DccsPool.ConditionalPoolEntry>(),
                includedIfNoConditionsMet = includedIfNoConditionsMet ?? Array.Empty<DccsPool.PoolEntry>(),
            };
        }

        private static DccsPool.PoolEntry CreateEntry(DirectorCardCategorySelection dccs, float weight)
        {
            return new DccsPool.PoolEntry { dccs = dccs, weight = weight };
        }

        /// <summary>
        /// Each conditional entry is gated on exactly the one expansion passed in.
        /// </summary>
        private static DccsPool.ConditionalPoolEntry CreateConditionalEntry(
            DirectorCardCategorySelection dccs,
            float weight,
            ExpansionDef requiredExpansion)
        {
            return new DccsPool.ConditionalPoolEntry
            {
                dccs = dccs,
                weight = weight,
                requiredExpansions = [requiredExpansion],
            };
        }

        /// <summary>
        /// A card counts as having a spawn card if it holds a live direct reference or an
        /// addressable reference with a valid runtime key; Unity's bool conversion also treats
        /// destroyed objects as missing.
        /// </summary>
        private static bool HasSpawnCard(DirectorCard card)
        {
            return card != null &&
                (card.spawnCard ||
                 (card.spawnCardReference != null && card.spawnCardReference.RuntimeKeyIsValid()));
        }

        /// <summary>
        /// Expects a card that passed HasSpawnCard. Returns the direct spawn card when present and
        /// otherwise the addressable runtime key, giving a value that can go into a HashSet.
        /// </summary>
        private static object SpawnCardKey(DirectorCard card)
        {
            return card.spawnCard
                ? card.spawnCard
                : card.spawnCardReference.RuntimeKey;
        }

        /// <summary>
        /// Returns a new selection holding the expandedDccs cards whose key is absent from
        /// baseDccs. For example, with base cards A and B, a "Basic" category holding A, B and C,
        /// and a "Champions" category holding only A, the result is one "Basic" category with C and
        /// Basic's weight. Champions is skipped because it adds nothing, and the card objects are
        /// passed on without being copied.
        /// </summary>
        private static DirectorCardCategorySelection CreateAdditionsOnly(
            DirectorCardCategorySelection baseDccs,
            DirectorCardCategorySelection expandedDccs)
        {
            var baseSpawnCards = new HashSet<object>(baseDccs.categories
                .Where(category => category.cards != null)
                .SelectMany(category => category.cards)
                .Where(HasSpawnCard)
                .Select(SpawnCardKey));
            var result = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            result.name = expandedDccs.name + "AdditionsOnly";
            foreach (var category in expandedDccs.categories)
            {
                var additions = (category.cards ?? Array.Empty<DirectorCard>())
                    .Where(card => HasSpawnCard(card) && !baseSpawnCards.Contains(SpawnCardKey(card)))
                    .ToArray();
                if (additions.Length == 0)
                {
                    continue;
                }

                var categoryIndex = result.AddCategory(category.name, category.selectionWeight);
                foreach (var card in additions)
                {
                    result.AddCard(categoryIndex, card);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies every category named categoryName, including repeats, into a new selection and
        /// keeps only cards that have a spawn card; if no category matches, the result has no
        /// categories.
        /// </summary>
        private static DirectorCardCategorySelection CreateCategorySubset(
            DirectorCardCategorySelection source,
            string categoryName)
        {
            var result = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            result.name = source.name + categoryName;
            foreach (var category in source.categories.Where(category => category.name == categoryName))
            {
                var categoryIndex = result.AddCategory(category.name, category.selectionWeight);
                foreach (var card in category.cards ?? Array.Empty<DirectorCard>())
                {
                    if (HasSpawnCard(card))
                    {
                        result.AddCard(categoryIndex, card);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Makes two passes over each pool category. The first removes cards without a spawn card
        /// from every non-family entry's selection, in place. The second drops entries whose
        /// selection is null or destroyed from all three lists. It expects all three lists to be
        /// non-null, which CreateCategory guarantees.
        /// </summary>
        private static void EnsureNoNulls(DccsPool pool)
        {
            foreach (var category in pool.poolCategories)
            {
                var entries = category.alwaysIncluded
                    .Concat(category.includedIfConditionsMet)
                    .Concat(category.includedIfNoConditionsMet);
                foreach (var entry in entries)
                {
                    if (!entry.dccs || entry.dccs is FamilyDirectorCardCategorySelection)
                    {
                        continue;
                    }

                    for (var index = 0; index < entry.dccs.categories.Length; index++)
                    {
                        // The ref means the filtered array is written into the selection's own
                        // category element rather than into a copy of it.
                        ref var dccsCategory = ref entry.dccs.categories[index];
                        if (dccsCategory.cards != null)
                        {
                            // This replaces the cards array on the selection the entry points to,
                            // so every user of that selection sees the filtered cards.
                            dccsCategory.cards = dccsCategory.cards.Where(HasSpawnCard).ToArray();
                        }
                    }
                }

                category.alwaysIncluded = category.alwaysIncluded
                    .Where(entry => entry != null && entry.dccs)
                    .ToArray();
                category.includedIfConditionsMet = category.includedIfConditionsMet
                    .Where(entry => entry != null && entry.dccs)
                    .ToArray();
                category.includedIfNoConditionsMet = category.includedIfNoConditionsMet
                    .Where(entry => entry != null && entry.dccs)
                    .ToArray();
            }
        }
    }
}
