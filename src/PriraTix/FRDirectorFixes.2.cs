/*
 * Swaps the monster and interactable director card pools that three named stages use, and adjusts
 * Dry Basin's interactable cards and scene toggle groups. Init hooks ClassicStageInfo.Start,
 * SceneObjectToggleGroup.Awake and SceneDirector's card-selection event; each handler first checks
 * the active scene name and does nothing outside its stages. The Build methods assemble DccsPool
 * objects from Addressables keys and the mod's asset bundle through shared helpers. Each built
 * pool passes through EnsureNoNulls before it is returned. Dry Basin also keeps a static cache of
 * cloned interactable cards that persists across stage loads.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace PriraTix {
    public static class FRDirectorFixes {
        private const string DryBasinSceneName = "drybasin";
        private const string SlumberingSatelliteSceneName = "slumberingsatellite";
        private const string ForgottenHavenSceneName = "forgottenhaven";

        /// <summary>
        /// Maps each original Dry Basin interactable card to its clone that forbids NoShrineSpawn
        /// nodes, so every source card is cloned at most once per process; the clones are never
        /// destroyed here and are reused on later visits.
        /// </summary>
        private static readonly Dictionary<SpawnCard, InteractableSpawnCard> dryBasinPlacementCards =
            new Dictionary<SpawnCard, InteractableSpawnCard>();

        /// <summary>
        /// Each read of these properties calls Load again rather than caching the ExpansionDef in a
        /// field.
        /// </summary>
        private static ExpansionDef DLC1 => Load<ExpansionDef>("d4f30c23b971a9b428e2796dc04ae099");
        private static ExpansionDef DLC2 => Load<ExpansionDef>("851f234056d389b42822523d1be6a167");
        private static ExpansionDef DLC3 => Load<ExpansionDef>("234e83997deed274291470be69e7662e");

        /// <summary>
        /// Each call adds another subscription to all three hooks, so this should run once; a
        /// second call would make every handler run twice.
        /// </summary>
        internal static void Init() {
            On.RoR2.ClassicStageInfo.Start += ClassicStageInfo_Start;
            On.RoR2.SceneObjectToggleGroup.Awake += SceneObjectToggleGroup_Awake;
            SceneDirector.onGenerateInteractableCardSelection += SceneDirector_onGenerateInteractableCardSelection;
        }

        /// <summary>
        /// Runs while the scene director builds its interactable selection and rewrites the
        /// selection's card arrays in place, so the director spawns from the substituted cards.
        /// </summary>
        private static void SceneDirector_onGenerateInteractableCardSelection(
            SceneDirector director,
            DirectorCardCategorySelection selection) {
            if (SceneManager.GetActiveScene().name != DryBasinSceneName) {
                return;
            }

            for (var i = 0; i < selection.categories.Length; i++) {
                // A null card array is replaced by an empty local array, so the inner loop simply
                // doesn't run for that category.
                var cards = selection.categories[i].cards ?? new DirectorCard[0];
                for (var j = 0; j < cards.Length; j++) {
                    var card = cards[j];
                    // Cards whose spawn card already sets required or forbidden node flags keep
                    // those flags and are left untouched; only flag-free interactable cards are
                    // redirected.
                    if (card?.GetSpawnCard() is not InteractableSpawnCard spawnCard ||
                        spawnCard.requiredFlags != 0 || spawnCard.forbiddenFlags != 0) {
                        continue;
                    }

                    if (!dryBasinPlacementCards.TryGetValue(spawnCard, out var placementCard)) {
                        // Instantiate clones the card asset, so setting forbiddenFlags on the copy
                        // doesn't change the shared spawn card that other stages use; the name is
                        // copied back so the clone keeps the original's name instead of Unity's
                        // clone suffix.
                        placementCard = Object.Instantiate(spawnCard);
                        placementCard.name = spawnCard.name;
                        placementCard.forbiddenFlags = RoR2.Navigation.NodeFlags.NoShrineSpawn;
                        dryBasinPlacementCards[spawnCard] = placementCard;
                    }

                    // A new DirectorCard is built rather than editing the existing one, which may
                    // be shared; every listed field is carried over and only spawnCard points to
                    // the clone.
                    cards[j] = new DirectorCard {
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
                        eliteDef = card.eliteDef
                    };
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until the Addressables load finishes and returns the asset
        /// directly.
        /// </summary>
        private static T Load<T>(string guid) {
            return Addressables.LoadAssetAsync<T>(guid).WaitForCompletion();
        }

        /// <summary>
        /// The pools are set before orig runs so that ClassicStageInfo.Start sees them; any scene
        /// not listed falls through and keeps its own pools.
        /// </summary>
        private static void ClassicStageInfo_Start(On.RoR2.ClassicStageInfo.orig_Start orig,
            ClassicStageInfo self) {
            switch (SceneManager.GetActiveScene().name) {
                case DryBasinSceneName:
                    self.SetMonsterDCCSP(BuildDryBasinMonsters());
                    self.SetInteractableDCCSP(Load<DccsPool>("a3873fe7d73ada24ebe3069d020db510"));
                    break;
                case SlumberingSatelliteSceneName:
                    self.SetMonsterDCCSP(BuildSlumberingSatelliteMonsters());
                    self.SetInteractableDCCSP(BuildSlumberingSatelliteInteractables());
                    break;
                case ForgottenHavenSceneName:
                    self.SetMonsterDCCSP(BuildForgottenHavenMonsters());
                    self.SetInteractableDCCSP(BuildForgottenHavenInteractables());
                    break;
            }

            orig.Invoke(self);
        }

        /// <summary>
        /// Toggle group limits are changed before orig so that Awake's enabling pass respects the
        /// new bounds.
        /// </summary>
        private static void SceneObjectToggleGroup_Awake(On.RoR2.SceneObjectToggleGroup.orig_Awake orig,
            SceneObjectToggleGroup self) {
            if (SceneManager.GetActiveScene().name == DryBasinSceneName && self.toggleGroups != null) {
                for (var i = 0; i < self.toggleGroups.Length; i++) {
                    ref var group = ref self.toggleGroups[i];
                    if (group.objects == null) {
                        continue;
                    }

                    // When the config option is on, any group containing a Shrine of Tar object
                    // gets min and max 0 so none of its objects are enabled, and the spawn-point
                    // rule below is skipped for that group.
                    if (VF2ConfigManager.disableShrineOfTar.Value &&
                        group.objects.Any(obj => obj && obj.GetComponent<ShrineOfTarComponent>())) {
                        group.minEnabled = 0;
                        group.maxEnabled = 0;
                        PlasmaLog.Log("Disabled Shrine of Tar on Dry Basin", false);
                        continue;
                    }

                    // Groups holding a scene spawn point are forced to enable at least one object;
                    // for example min 0 and max 0 becomes 1 and 1, while min 0 and max 3 becomes 1
                    // and 3.
                    if (group.objects.Any(obj => obj && obj.GetComponent<AddressableGenericSceneSpawnPoint>()) &&
                        group.minEnabled < 1) {
                        group.minEnabled = 1;
                        group.maxEnabled = Mathf.Max(group.maxEnabled, 1);
                    }
                }
            }

            orig.Invoke(self);
        }

        /// <summary>
        /// The three family selections get weights 2, 3 and 1, so within the Family category they
        /// are picked about one third, one half and one sixth of the time.
        /// </summary>
        private static DccsPool BuildDryBasinMonsters() {
            return CreateMonsterPool(
                Load<DirectorCardCategorySelection>("cae2b402baf7baf47838b12feef44b97"),
                new[] {
                    (Load<DirectorCardCategorySelection>("012ffe080c5a69c43b6d11d83c9fa10e"), DLC1),
                    (Load<DirectorCardCategorySelection>("f138e7a9af15d1c489491ac1ef7c14fe"), DLC2),
                    (Load<DirectorCardCategorySelection>("bbd2fbce41dd93b45b9222192edb1d0e"), DLC3)
                },
                new[] {
                    ((DirectorCardCategorySelection) Load<FamilyDirectorCardCategorySelection>("bfcfa8af578ebe2489a3df1dd331a458"), 2f),
                    ((DirectorCardCategorySelection) Load<FamilyDirectorCardCategorySelection>("3736181fdcb9e3b40a1472b8efe4a1c2"), 3f),
                    ((DirectorCardCategorySelection) Load<FamilyDirectorCardCategorySelection>("fd0c45fdfe4d1994281f01743f10c4dd"), 1f)
                });
        }

        private static DccsPool BuildSlumberingSatelliteMonsters() {
            return CreateMonsterPool(
                VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>("dccsSSMonsters"),
                new[] {
                    (Load<DirectorCardCategorySelection>("c10d601a4ac9fce48876f58c1aa0b63f"), DLC1),
                    (Load<DirectorCardCategorySelection>("2c113cb5871a3154ca31e6214a28fac1"), DLC2),
                    (Load<DirectorCardCategorySelection>("c11f03b20f1588b4ba936bc01cbfaf00"), DLC3)
                },
                new[] {
                    ((DirectorCardCategorySelection) Load<FamilyDirectorCardCategorySelection>("fd0c45fdfe4d1994281f01743f10c4dd"), 1f),
                    ((DirectorCardCategorySelection) Load<FamilyDirectorCardCategorySelection>("3736181fdcb9e3b40a1472b8efe4a1c2"), 1f)
                });
        }

        private static DccsPool BuildForgottenHavenMonsters() {
            var vanillaMonsters = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>("dccsFHMonsters");
            var dlcMonsters = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>("dccsFHMonstersDLC1");
            // Only the monsters missing from the bundle's base selection are added under DLC1, so
            // the base cards aren't entered twice when the expansion is enabled.
            return CreateMonsterPool(
                vanillaMonsters,
                new[] {
                    (CreateAdditionsOnly(vanillaMonsters, dlcMonsters), DLC1)
                },
                new[] {
                    ((DirectorCardCategorySelection) Load<FamilyDirectorCardCategorySelection>("49af11a4a92a21243bd8856d75242111"), 1f)
                });
        }

        private static DccsPool BuildSlumberingSatelliteInteractables() {
            // The loaded pool is cloned so that appending the relic entry leaves the loaded pool
            // asset's own category arrays untouched.
            var vanilla = Object.Instantiate(Load<DccsPool>("d46afc783f0234347a6fcfc38ecbb1d2"));
            // Only the category named exactly "Relic" is taken from the bundle's selection; if no
            // category has that name, the subset has no categories and adds no cards.
            var relics = CreateCategorySubset(
                VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>("dccsSSInteractible"),
                "Relic");
            // Assumes the loaded pool has at least one category; indexing an empty poolCategories
            // array would throw.
            var category = vanilla.poolCategories[0];
            category.alwaysIncluded = (category.alwaysIncluded ?? new DccsPool.PoolEntry[0])
                .Append(CreateEntry(relics, 1f)).ToArray();
            EnsureNoNulls(vanilla);
            return vanilla;
        }

        /// <summary>
        /// Builds a one-category pool: the cloned base selection is always included, and the cards
        /// it lacks from the DLC1 selection are added only when DLC1 is enabled.
        /// </summary>
        private static DccsPool BuildForgottenHavenInteractables() {
            var vanillaInteractables = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>("iccsVF2");
            var dlcInteractables = VF2ContentPackProvider.bundle.LoadAsset<DirectorCardCategorySelection>("iccsVF2DLC1");
            var pool = ScriptableObject.CreateInstance<DccsPool>();
            pool.poolCategories = new[] {
                CreateCategory(
                    "Standard",
                    1f,
                    new[] {CreateEntry(Object.Instantiate(vanillaInteractables), 1f)},
                    new[] {CreateConditionalEntry(CreateAdditionsOnly(vanillaInteractables, dlcInteractables), 1f, DLC1)})
            };
            EnsureNoNulls(pool);
            return pool;
        }

        /// <summary>
        /// Builds three categories. Standard always includes a clone of baseDccs and adds each
        /// expansion selection when its expansion is enabled; Family and VoidInvasion hold the
        /// family selections and a DLC1-only entry. As relative weights, 0.98, 0.02 and 0.02 sum to
        /// 1.02, giving Standard about 96 percent.
        /// </summary>
        private static DccsPool CreateMonsterPool(
            DirectorCardCategorySelection baseDccs,
            (DirectorCardCategorySelection dccs, ExpansionDef expansion)[] expansionAdditions,
            (DirectorCardCategorySelection dccs, float weight)[] families) {
            var pool = ScriptableObject.CreateInstance<DccsPool>();
            pool.poolCategories = new[] {
                CreateCategory(
                    "Standard",
                    0.98f,
                    new[] {CreateEntry(Object.Instantiate(baseDccs), 1f)},
                    expansionAdditions.Where(addition => addition.dccs && addition.expansion).Select(addition =>
                        CreateConditionalEntry(Object.Instantiate(addition.dccs), 1f, addition.expansion)).ToArray()),
                CreateCategory(
                    "Family",
                    0.02f,
                    families.Where(family => family.dccs)
                        .Select(family => CreateEntry(family.dccs, family.weight))
                        .ToArray()),
                CreateCategory(
                    "VoidInvasion",
                    0.02f,
                    includedIfConditionsMet: new[] {
                        CreateConditionalEntry(
                            Load<FamilyDirectorCardCategorySelection>("6cec6cade01c50048808fff67e245149"),
                            1f,
                            DLC1)
                    })
            };
            EnsureNoNulls(pool);
            return pool;
        }

        /// <summary>
        /// Null arrays become empty arrays, which EnsureNoNulls relies on, since Concat would throw
        /// on a null array.
        /// </summary>
        private static DccsPool.Category CreateCategory(
            string name,
            float weight,
            DccsPool.PoolEntry[] alwaysIncluded = null,
            DccsPool.ConditionalPoolEntry[] includedIfConditionsMet = null,
            DccsPool.PoolEntry[] includedIfNoConditionsMet = null) {
            return new DccsPool.Category {
                name = name,
                categoryWeight = weight,
                alwaysIncluded = alwaysIncluded ?? new DccsPool.PoolEntry[0],
                includedIfConditionsMet = includedIfConditionsMet ?? new DccsPool.ConditionalPoolEntry[0],
                includedIfNoConditionsMet = includedIfNoConditionsMet ?? new DccsPool.PoolEntry[0]
            };
        }

        private static DccsPool.PoolEntry CreateEntry(DirectorCardCategorySelection dccs, float weight) {
            return new DccsPool.PoolEntry {dccs = dccs, weight = weight};
        }

        /// <summary>
        /// Each conditional entry requires exactly one expansion.
        /// </summary>
        private static DccsPool.ConditionalPoolEntry CreateConditionalEntry(
            DirectorCardCategorySelection dccs,
            float weight,
            ExpansionDef requiredExpansion) {
            return new DccsPool.ConditionalPoolEntry {
                dccs = dccs,
                weight = weight,
                requiredExpansions = new[] {requiredExpansion}
            };
        }

        /// <summary>
        /// A card counts only if it has a live spawn card object or an addressable reference with a
        /// valid runtime key; null cards return false.
        /// </summary>
        private static bool HasSpawnCard(DirectorCard card) {
            return card != null &&
                   (card.spawnCard || card.spawnCardReference != null && card.spawnCardReference.RuntimeKeyIsValid());
        }

        /// <summary>
        /// Prefers the direct spawn card object and otherwise uses the addressable runtime key, so
        /// two cards naming the same object or the same key compare equal in a HashSet.
        /// </summary>
        private static object SpawnCardKey(DirectorCard card) {
            return card.spawnCard ? card.spawnCard : card.spawnCardReference.RuntimeKey;
        }

        /// <summary>
        /// Returns a new selection holding only the cards of expandedDccs whose spawn card key
        /// isn't in baseDccs. For example, base cards A and B against expanded A, B and C in one
        /// category yield that category with just C.
        /// </summary>
        private static DirectorCardCategorySelection CreateAdditionsOnly(
            DirectorCardCategorySelection baseDccs,
            DirectorCardCategorySelection expandedDccs) {
            var baseSpawnCards = new HashSet<object>(
                baseDccs.categories
                    .Where(category => category.cards != null)
                    .SelectMany(category => category.cards)
                    .Where(HasSpawnCard)
                    .Select(SpawnCardKey));

            // The returned selection is new, but the DirectorCard objects added to it are the same
            // instances as in expandedDccs.
            var additions = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            additions.name = expandedDccs.name + "AdditionsOnly";
            foreach (var category in expandedDccs.categories) {
                var cards = (category.cards ?? new DirectorCard[0])
                    .Where(card => HasSpawnCard(card) && !baseSpawnCards.Contains(SpawnCardKey(card)))
                    .ToArray();
                // Categories with no new cards are left out instead of being added empty.
                if (cards.Length == 0) {
                    continue;
                }

                var categoryIndex = additions.AddCategory(category.name, category.selectionWeight);
                foreach (var card in cards) {
                    additions.AddCard(categoryIndex, card);
                }
            }

            return additions;
        }

        /// <summary>
        /// Copies the matching categories with their selection weights and keeps only cards that
        /// have a spawn card; the cards themselves are shared with the source.
        /// </summary>
        private static DirectorCardCategorySelection CreateCategorySubset(
            DirectorCardCategorySelection source,
            string categoryName) {
            var subset = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            subset.name = source.name + categoryName;

            foreach (var category in source.categories.Where(category => category.name == categoryName)) {
                var subsetCategory = subset.AddCategory(category.name, category.selectionWeight);
                foreach (var card in category.cards ?? new DirectorCard[0]) {
                    if (HasSpawnCard(card)) {
                        subset.AddCard(subsetCategory, card);
                    }
                }
            }

            return subset;
        }

        /// <summary>
        /// Removes cards without a spawn card from every non-family selection in the pool, then
        /// drops entries whose selection is missing. Expects all three entry arrays of every
        /// category to be non-null.
        /// </summary>
        private static void EnsureNoNulls(DccsPool pool) {
            foreach (var category in pool.poolCategories) {
                foreach (var entry in category.alwaysIncluded
                             .Concat(category.includedIfConditionsMet)
                             .Concat(category.includedIfNoConditionsMet)) {
                    // Family selections are skipped, so the family assets loaded from Addressables
                    // are never edited here.
                    if (!entry.dccs || entry.dccs is FamilyDirectorCardCategorySelection) {
                        continue;
                    }

                    // ref is needed because the selection's categories are structs, and assigning
                    // through a copy would leave the stored category unchanged.
                    for (var i = 0; i < entry.dccs.categories.Length; i++) {
                        ref var dccsCategory = ref entry.dccs.categories[i];
                        if (dccsCategory.cards != null) {
                            dccsCategory.cards = dccsCategory.cards.Where(HasSpawnCard).ToArray();
                        }
                    }
                }

                // Entry arrays are filtered after the card pass so that a null entry is never
                // dereferenced outside the entry.dccs check above.
                category.alwaysIncluded = category.alwaysIncluded
                    .Where(entry => entry != null && entry.dccs).ToArray();
                category.includedIfConditionsMet = category.includedIfConditionsMet
                    .Where(entry => entry != null && entry.dccs).ToArray();
                category.includedIfNoConditionsMet = category.includedIfNoConditionsMet
                    .Where(entry => entry != null && entry.dccs).ToArray();
            }
        }
    }
}
