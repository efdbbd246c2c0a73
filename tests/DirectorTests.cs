/*
 * Tests of how the mod drives the stage director. Each test starts or reuses the shared host
 * through TestHost, and most then load a stage scene. The stage objects are built with
 * DirectorKit, which configures each component before it wakes. The tests then call Engine.Settle
 * and check the pools, cards, spawn positions and toggle groups that the mod's code left behind.
 * Tests that add entries to SpikestripExpansionDirectorHelper's static collections, or to the
 * address caches, remove them in finally. That way a later test in the same process starts from
 * the state it found.
 */
using System;
using System.Linq;
using System.Reflection;
using DralaTo;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.Navigation;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace PriraTix.Tests
{
    public class DirectorTests
    {
        /// <summary>
        /// Each row gives a stage, how many conditional entries its Standard monster category
        /// should end with, and the weights of its Family entries. A null weights array marks a
        /// stage such as golemplains, whose pools must stay exactly as set here.
        /// </summary>
        [Theory]
        [InlineData("drybasin", 3, new[] { 2f, 3f, 1f })]
        [InlineData("slumberingsatellite", 3, new[] { 1f, 1f })]
        [InlineData("forgottenhaven", 1, new[] { 1f })]
        [InlineData("golemplains", 0, null)]
        public void StageStartGetsTheModStagesRebuiltPools(string stage, int expansionAdditions, float[] familyWeights)
        {
            TestHost.NewRun();
            SceneManager.LoadScene(stage);
            // One pool is put in both slots, so that identity alone shows whether Start replaced
            // them.
            var own = ScriptableObject.CreateInstance<DccsPool>();
            var info = DirectorKit.Make<ClassicStageInfo>(i => i.monsterDccsPool = i.interactableDccsPool = own);
            Engine.Settle();

            if (familyWeights == null)
            {
                Assert.Same(own, info.monsterDccsPool);
                Assert.Same(own, info.interactableDccsPool);
                return;
            }
            DccsPool.Category[] categories = info.monsterDccsPool.poolCategories;
            Assert.Equal(new[] { "Standard", "Family", "VoidInvasion" }, categories.Select(c => c.name));
            // The float comparison is exact, so the rebuilt category weights must be these literal
            // values.
            Assert.Equal(new[] { 0.98f, 0.02f, 0.02f }, categories.Select(c => c.categoryWeight));
            Assert.Equal(expansionAdditions, categories[0].includedIfConditionsMet.Length);
            Assert.Equal(familyWeights, categories[1].alwaysIncluded.Select(e => e.weight));
            // The void invasion category must end with a single conditional entry, gated only on
            // the expansion the provider holds as SoTV.
            Assert.Same(VF2ContentPackProvider.SoTV, categories[2].includedIfConditionsMet.Single().requiredExpansions.Single());
            Assert.NotSame(own, info.interactableDccsPool);
            // The stock Start drew the stage's cards from the rebuilt pools.
            Assert.NotNull(info.monsterCategories);
        }

        [Fact]
        public void ExpansionAdditionsHoldOnlyNewCardsAndTheSatelliteGetsItsRelics()
        {
            TestHost.NewRun();
            SceneManager.LoadScene("forgottenhaven");
            var info = DirectorKit.Make<ClassicStageInfo>();
            Engine.Settle();
            // On forgottenhaven, the first conditional entry of the Standard category must hold
            // the coil golem card and nothing else.
            DirectorCardCategorySelection added = info.monsterDccsPool.poolCategories[0].includedIfConditionsMet[0].dccs;
            Assert.Equal(new SpawnCard[] { VF2ContentPackProvider.cscCoilGolem }, added.categories.SelectMany(c => c.cards).Select(c => c.spawnCard));

            SceneManager.LoadScene("slumberingsatellite");
            info = DirectorKit.Make<ClassicStageInfo>();
            Engine.Settle();
            // On slumberingsatellite, the last always-included entry of the interactable pool's
            // first category must carry a Relic category with the loose relic as its only card.
            DirectorCardCategorySelection relics = info.interactableDccsPool.poolCategories[0].alwaysIncluded.Last().dccs;
            Assert.Same(VF2ContentPackProvider.iscLooseRelic, relics.categories.Single(c => c.name == "Relic").cards.Single().spawnCard);
            // The pool loaded from this address must still have no always-included entries after
            // the stage has started.
            Assert.Empty(Addressables.LoadAssetAsync<DccsPool>("d46afc783f0234347a6fcfc38ecbb1d2").WaitForCompletion().poolCategories[0].alwaysIncluded);
        }

        [Fact]
        public void DryBasinPlacesInteractablesOffNoShrineSpawnNodes()
        {
            TestHost.NewRun();
            SceneManager.LoadScene("drybasin");
            var graph = ScriptableObject.CreateInstance<NodeGraph>();
            // Three nodes sit at x = 0, 10 and 20, and only the last has no NoShrineSpawn flag.
            // Every chest is therefore expected at x = 20.
            graph.nodes = new[] { NodeFlags.NoShrineSpawn, NodeFlags.NoShrineSpawn, NodeFlags.None }
                .Select((flags, i) => new NodeGraph.Node { position = new Vector3(10f * i, 0f, 0f), flags = flags }).ToArray();
            DirectorKit.Make<SceneInfo>(s => s.groundNodesAsset = graph);
            DirectorKit.Make<DirectorCore>();
            // With 45 interactable credits the test expects exactly three Chest1 objects, all
            // placed on that one free node.
            DirectorKit.Make<ClassicStageInfo>(i => i.sceneDirectorInteractibleCredits = 45);
            DirectorKit.Make<SceneDirector>();
            Engine.Settle();

            var chests = Object.FindObjectsOfType<NetworkIdentity>().Where(n => n.name.StartsWith("Chest1")).ToArray();
            Assert.Equal(3, chests.Length);
            Assert.All(chests, c => Assert.Equal(20f, c.transform.position.x));
            // The shared chest spawn card keeps NodeFlags.None, so the restriction must not be
            // written into that asset.
            Assert.Equal(NodeFlags.None, AssetDatabase.Find<InteractableSpawnCard>("iscChest1").forbiddenFlags);
        }

        /// <summary>
        /// On drybasin with the switch on, no shrine stays active even though its group asks for
        /// exactly one, and one spawn point is enabled despite its group's maximum of 0. With the
        /// switch off, one of each is active. On golemplains the switch changes nothing: one shrine
        /// and no spawn point.
        /// </summary>
        [Theory]
        [InlineData("drybasin", true, 0, 1)]
        [InlineData("drybasin", false, 1, 1)]
        [InlineData("golemplains", true, 1, 0)]
        public void ToggleGroupsOnDryBasinDropTheShrineWhenSwitchedOffAndKeepASpawnPoint(string stage, bool disableShrine, int shrinesOn, int spawnPointsOn)
        {
            TestHost.NewRun();
            SceneManager.LoadScene(stage);
            // The switch is a process-wide config value, so its old value is saved here and put
            // back in finally.
            bool was = VF2ConfigManager.disableShrineOfTar.Value;
            VF2ConfigManager.disableShrineOfTar.Value = disableShrine;
            try
            {
                GameObject[] shrines = { new GameObject("Shrine", typeof(ShrineOfTarComponent)), new GameObject("Shrine", typeof(ShrineOfTarComponent)) };
                GameObject[] points = { new GameObject("Point", typeof(AddressableGenericSceneSpawnPoint)), new GameObject("Point", typeof(AddressableGenericSceneSpawnPoint)) };
                DirectorKit.Make<SceneObjectToggleGroup>(g => g.toggleGroups = new[]
                {
                    new GameObjectToggleGroup { objects = shrines, minEnabled = 1, maxEnabled = 1 },
                    new GameObjectToggleGroup { objects = points, minEnabled = 0, maxEnabled = 0 },
                });
                // There is no Engine.Settle before these checks, so the groups must already be
                // applied by the time Make activates the object.
                Assert.Equal(shrinesOn, shrines.Count(o => o.activeSelf));
                Assert.Equal(spawnPointsOn, points.Count(o => o.activeSelf));
            }
            finally
            {
                VF2ConfigManager.disableShrineOfTar.Value = was;
            }
        }

        [Fact]
        public void RunBehaviourHelperAddsAStagesMonstersOnceOnRebuildAndTakesThemBackWhenDisabled()
        {
            Run run = TestHost.NewRun();
            var helper = run.GetComponentInChildren<SpikestripExpansionDirectorHelper>();
            // The provider registers the coil golem for this stage by name.
            DirectorCard card = SpikestripExpansionDirectorHelper.monsterRequestDictionary["golemplains"]["Minibosses"].Single();
            // Three separate selections, each with one empty Minibosses category. After settling,
            // only the card's presence in each one differs.
            DirectorCardCategorySelection standard = DirectorKit.Dccs("Minibosses"), family = DirectorKit.Dccs("Minibosses"), stageCards = DirectorKit.Dccs("Minibosses");
            var pool = ScriptableObject.CreateInstance<DccsPool>();
            pool.poolCategories = new[] { DirectorKit.Category("Standard", standard), DirectorKit.Category("Family", family) };
            var info = DirectorKit.Make<ClassicStageInfo>(i => { i.monsterDccsPool = pool; i.monsterCategories = stageCards; });
            Engine.Settle();
            // The helper's card must land in the Standard selection and in the stage's own
            // monsterCategories, but not in the Family selection.
            Assert.Equal(new[] { card }, standard.categories[0].cards);
            Assert.Equal(new[] { card }, stageCards.categories[0].cards);
            Assert.Empty(family.categories[0].cards);

            // A second rebuild must not add the card again: the Standard category still holds one
            // copy.
            info.RebuildCards();
            Assert.Equal(new[] { card }, standard.categories[0].cards);

            // Disabling the helper must take the card back out of every selection it was added to.
            helper.enabled = false;
            Assert.Empty(standard.categories[0].cards);
            Assert.Empty(stageCards.categories[0].cards);
        }

        [Fact]
        public void AllStagesRequestsSpreadToEveryStageWhenTheSceneCatalogInitializerRuns()
        {
            TestHost.EnsureStarted();
            var card = new DirectorCard();
            const string category = "AllStagesTest";
            // This registration goes into allStagesInteractableCards and is spread per stage only
            // once the initializer below runs.
            SpikestripExpansionDirectorHelper.RegisterSpikestripInteractable(card, category);
            try
            {
                // Found and run as the game runs its initializers once the scene catalog is built.
                MethodInfo init = HG.Reflection.SearchableAttribute.GetMethodsWith<SystemInitializerAttribute>()
                    .Single(m => m.DeclaringType == typeof(SpikestripExpansionDirectorHelper));
                // The initializer has to declare SceneCatalog as a dependency, since it reads
                // allStageSceneDefs.
                Assert.Contains(typeof(SceneCatalog), init.GetCustomAttribute<SystemInitializerAttribute>().dependencies);
                init.Invoke(null, null);
                Assert.All(SceneCatalog.allStageSceneDefs, s => Assert.Contains(card, SpikestripExpansionDirectorHelper.interactableRequestDictionary[s.baseSceneName][category]));
                // The title scene is not a stage scene, so it gets no request entry.
                Assert.False(SpikestripExpansionDirectorHelper.interactableRequestDictionary.ContainsKey("title"));
            }
            finally
            {
                SpikestripExpansionDirectorHelper.allStagesInteractableCards.RemoveAll(r => r.directorCard == card);
                // Cleanup removes both the all-stages request and the per-stage category it
                // produced, so later tests are not affected by this card.
                foreach (var stage in SpikestripExpansionDirectorHelper.interactableRequestDictionary.Values) stage.Remove(category);
            }
        }

        [Fact]
        public void FamilyEventAdditionsFollowTheHelpersEnable()
        {
            DirectorCardCategorySelection eventDccs = DirectorKit.Dccs("Champions");
            var card = new DirectorCard();
            SpikestripExpansionDirectorHelper.RegisterSpikestripFamilyAddition(card, eventDccs, "Champions");
            try
            {
                TestHost.NewRun();
                // Starting a run is expected to put the family addition into the event selection,
                // and ending the run to remove it.
                Assert.Equal(new[] { card }, eventDccs.categories[0].cards);
                Game.EndRun();
                Assert.Empty(eventDccs.categories[0].cards);
            }
            finally
            {
                SpikestripExpansionDirectorHelper.familyEventAdditions.RemoveAll(a => a.directorCard == card);
            }
        }

        [Fact]
        public void StageDrawsAFamilyPoolsBuilderWhichMergesAFamilyWithResolvedCards()
        {
            TestHost.NewRun();
            // The selection's only card is a placeholder holding only an address. Stage start must
            // resolve it to the game's iscChest1 asset.
            var familyCards = DirectorKit.Dccs("Basic Monsters", new DirectorCard { spawnCard = DirectorKit.Placeholder("iscChest1") });
            // The selection is registered under a test address, so the family's dccsAddress below
            // can resolve to it.
            AssetDatabase.Add("test/dccsFamilyAddressed", familyCards);
            var family = ScriptableObject.CreateInstance<FamilyCategorySelection>();
            family.dccsAddress = "test/dccsFamilyAddressed";
            FamilyCategorySelectionBuilder builder = DirectorKit.Builder(1, 0f, 0f, family);
            var pool = ScriptableObject.CreateInstance<FamilyDCCSPool>();
            pool.poolCategories = new[] { DirectorKit.Category("Standard", builder) };
            try
            {
                var info = DirectorKit.Make<ClassicStageInfo>(i => i.monsterDccsPool = pool);
                Engine.Settle();
                // Start must use the builder object itself as the stage's monster categories.
                Assert.Same(builder, info.monsterCategories);
                Assert.Same(AssetDatabase.Find<SpawnCard>("iscChest1"), builder.categories.Single(c => c.name == "Basic Monsters").cards.Single().spawnCard);

                // A second stage object drawing from the same pool must not merge the family in
                // again: Single fails if the card was added twice.
                DirectorKit.Make<ClassicStageInfo>(i => i.monsterDccsPool = pool);
                Engine.Settle();
                Assert.Single(builder.categories.Single(c => c.name == "Basic Monsters").cards);
            }
            finally
            {
                // toSpawnCards is a static cache keyed by address. Clearing it lets later tests
                // resolve iscChest1 from scratch.
                AddressableSpawnCard.toSpawnCards.Remove("iscChest1");
            }
        }

        /// <summary>
        /// With two families to select and no events, both A and B are merged. A sure family event
        /// leaves a single family, A or B. A sure void event leaves only Void. With A's expansion
        /// disabled and one family to select, only B remains.
        /// </summary>
        [Theory]
        [InlineData(2, 0f, 0f, false, "A,B")]
        [InlineData(2, 1f, 0f, false, "A|B")]
        [InlineData(2, 0f, 1f, false, "Void")]
        [InlineData(1, 0f, 0f, true, "B")]
        public void FamilyBuilderPicksFamiliesByItsEventsAndEnabledExpansions(int toSelect, float familyEvent, float voidEvent, bool disableA, string expected)
        {
            Run run = TestHost.NewRun();
            var expansion = ScriptableObject.CreateInstance<ExpansionDef>();
            run.SetExpansionEnabled(expansion, !disableA);
            FamilyCategorySelection a = DirectorKit.Family("A"), b = DirectorKit.Family("B");
            a.expansionDef = expansion;
            FamilyCategorySelectionBuilder builder = DirectorKit.Builder(toSelect, familyEvent, voidEvent, a, b);
            builder.voidFamily = DirectorKit.Family("Void");
            DirectorKit.Make<ClassicStageInfo>(i => i.monsterCategories = builder);
            Engine.Settle();
            // Category names are sorted and joined with commas. The expected string may list
            // alternatives split on "|", and any one of them passes.
            string merged = string.Join(",", builder.categories.Select(c => c.name).OrderBy(n => n));
            Assert.Contains(merged, expected.Split('|'));
        }

        [Fact]
        public void StageStartSwapsAnAddressablePoolsPlaceholdersForTheGamesAssets()
        {
            TestHost.NewRun();
            var loaded = DirectorKit.Dccs("Basic Monsters", new DirectorCard { spawnCard = DirectorKit.Placeholder("iscChest1") });
            AssetDatabase.Add("test/dccsPoolAddressed", loaded);
            var placeholder = ScriptableObject.CreateInstance<AddressableDCCS>();
            placeholder.address = "test/dccsPoolAddressed";
            var pool = ScriptableObject.CreateInstance<AddressableDCCSPool>();
            DccsPool.Category category = DirectorKit.Category("Standard", placeholder);
            // The conditional entry starts with a null required expansion, and the test expects
            // SoTV in its place after stage start.
            category.includedIfConditionsMet = new[] { new DccsPool.ConditionalPoolEntry { dccs = placeholder, requiredExpansions = new ExpansionDef[] { null } } };
            pool.poolCategories = new[] { category };
            try
            {
                var info = DirectorKit.Make<ClassicStageInfo>(i => i.monsterDccsPool = pool);
                Engine.Settle();
                Assert.Same(loaded, category.alwaysIncluded[0].dccs);
                Assert.Same(loaded, category.includedIfConditionsMet[0].dccs);
                Assert.Same(VF2ContentPackProvider.SoTV, category.includedIfConditionsMet[0].requiredExpansions.Single());
                Assert.Same(AssetDatabase.Find<SpawnCard>("iscChest1"), loaded.categories[0].cards[0].spawnCard);
                Assert.Same(loaded, info.monsterCategories);
            }
            finally
            {
                // Both static caches are keyed by address, so this test's entries are removed for
                // the next test.
                AddressableDCCS.toDCCSs.Remove("test/dccsPoolAddressed");
                AddressableSpawnCard.toSpawnCards.Remove("iscChest1");
            }
        }
    }

    /// <summary>Stage objects, card selections and pools made for the director tests.</summary>
    static class DirectorKit
    {
        /// <summary>A stage object: its component is set up before the engine wakes it.</summary>
        public static T Make<T>(Action<T> setup = null) where T : Component
        {
            // The object starts inactive so that the setup action runs before the component's
            // Awake and OnEnable. The engine calls these only once SetActive(true) is reached.
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        public static DirectorCardCategorySelection Dccs(string category, params DirectorCard[] cards)
        {
            var dccs = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            // A single category of weight 1 at index 0, which every card below is added to.
            dccs.AddCategory(category, 1f);
            foreach (DirectorCard card in cards) dccs.AddCard(0, card);
            return dccs;
        }

        public static DccsPool.Category Category(string name, params DirectorCardCategorySelection[] always) =>
            new DccsPool.Category { name = name, alwaysIncluded = always.Select(d => new DccsPool.PoolEntry { dccs = d }).ToArray() };

        public static AddressableSpawnCard Placeholder(string address)
        {
            var card = ScriptableObject.CreateInstance<AddressableSpawnCard>();
            card.address = address;
            return card;
        }

        public static FamilyCategorySelection Family(string category)
        {
            var family = ScriptableObject.CreateInstance<FamilyCategorySelection>();
            // Each family gets its own one-category selection named after the family. The
            // builder's merged categories can then be checked by family name.
            family.dccs = Dccs(category);
            return family;
        }

        public static FamilyCategorySelectionBuilder Builder(int toSelect, float familyEvent, float voidEvent, params FamilyCategorySelection[] families)
        {
            var builder = ScriptableObject.CreateInstance<FamilyCategorySelectionBuilder>();
            builder.familiesToSelect = toSelect;
            builder.familyEventChance = familyEvent;
            builder.voidFamilyEventChance = voidEvent;
            foreach (FamilyCategorySelection family in families) builder.families.Add(new FamilyCategorySelectionBuilder.FamilyWeightPair { family = family });
            return builder;
        }
    }
}
