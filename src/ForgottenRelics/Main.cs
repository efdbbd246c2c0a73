/*
 * Sets up the plugin and adds registered director cards to stage spawn pools. On Awake, Main
 * starts the content pack, the director fixes and the item display hook. On Start it registers
 * network messages, the language folder, the run seed and main menu hooks, a magenta portal
 * prefab, and a detour that skips VertexInstanceStream.Start in three scenes.
 * SpikestripExpansionDirectorHelper keeps static requests keyed by stage and category. Its
 * SystemInitializer spreads all-stage requests across the scene catalog. While the component is
 * enabled, cards are appended on each RebuildCards, and every append is logged so OnDisable can
 * remove it again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using MonoMod.RuntimeDetour;
using RoR2;
using R2API;
using UnityEngine.SceneManagement;
using PriraTix;
using LegacyResourcesAPI = RoR2.LegacyResourcesAPI;

// The game looks for [ConCommand] and [SystemInitializer] methods only in opted-in assemblies.
[assembly: HG.Reflection.SearchableAttribute.OptIn]

namespace ForgottenRelics
{
    /// <summary>
    /// BepInEx will not load the plugin without the four hard dependencies; the soft ones only
    /// affect load order. The NetworkCompatibility attribute below requires every player to run the
    /// same version.
    /// </summary>
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]

    [BepInDependency("com.funkfrog_sipondo.sharesuite-r2", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("droppod.lookingglass", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]

    [R2API.Utils.NetworkCompatibility(R2API.Utils.CompatibilityLevel.EveryoneMustHaveMod, R2API.Utils.VersionStrictness.EveryoneNeedSameModVersion)]
    public class Main : BaseUnityPlugin
    {
        /// <summary>
        /// These constants fill the BepInPlugin attribute; the GUID is the key other plugins use to
        /// detect this one.
        /// </summary>
        public const string PluginGUID = "SyneRel.ForgottenRelics";
        public const string PluginAuthor = "SyneRel";
        public const string PluginName = "ForgottenRelics";
        public const string PluginVersion = "1.2.2";



        /// <summary>
        /// Stays false until Start looks up the other plugin's GUID in the chainloader's plugin
        /// table.
        /// </summary>
        public static bool isInstalledShareSuite = false;
        public static bool isHealTar;
        /// <summary>
        /// Exact, case-sensitive matches against the scene name of the object whose Start is
        /// detoured.
        /// </summary>
        static readonly HashSet<string> forgottenRelicsSceneNames = new HashSet<string>{"drybasin", "slumberingsatellite", "forgottenhaven"};
        
        /// <summary>
        /// Built once in Start by CreateStaticPortalPrefab and then shared.
        /// </summary>
        public static GameObject staticPortalPrefab;
        /// <summary>
        /// A Unity null check is used on this, so once the instance is destroyed the next main menu
        /// Start spawns a new one.
        /// </summary>
        public static GameObject mainMenuRelicInstance;

        internal static Main Instance { get; private set; }
        /// <summary>
        /// Set in Awake from the plugin's file location; CollectLanguageRootFolders builds its path
        /// from it.
        /// </summary>
        public static string PluginDirectory { get; private set; }

        /// <summary>
        /// Does nothing if the sender has no master or no body. Otherwise it spawns the material
        /// maker two units above the body's model base, which assumes the body has a model locator.
        /// </summary>
        [ConCommand(commandName = "CreateMaterialBuilder", helpText = "Usage: CreateMaterialBuilder - Spawns a sphere with components to build materials")]
        private static void CCCreateMaterialBuilder(ConCommandArgs args)
        {
            CharacterMaster senderMaster = args.GetSenderMaster();
            if (senderMaster && senderMaster.GetBody())
            {
                UnityEngine.Object.Instantiate<GameObject>(VF2ContentPackProvider.materialMaker, senderMaster.GetBody().modelLocator.modelBaseTransform.position + Vector3.up * 2f, Quaternion.identity);
            }
        }

        /// <summary>
        /// Instance and logging are set first so the Init calls that follow can use them. The two
        /// FRItemIDRS fields are copied only after VF2ContentPackProvider.Init, so they take
        /// whatever values it holds then. The compat layer starts only when that plugin is
        /// installed and the config option is on.
        /// </summary>
        public void Awake()
        {
            Instance = this;
            Log.Init(this.Logger);

            PluginDirectory = Path.GetDirectoryName(Info.Location);

            VF2ContentPackProvider.Init();
            FRDirectorFixes.Init();
            FRItemIDRS.enableSagesBook = VF2ContentPackProvider.sagesBookDef;
            FRItemIDRS.enableVoidStompers = VF2ContentPackProvider.voidStompersDef;
            On.RoR2.ItemDisplayRuleSet.Init += FRItemIDRS.ItemDisplayRuleSet_Init;

            if (LookingGlassCompat.IsLookingGlassInstalled && VF2ConfigManager.enableLookingGlassCompat.Value) LookingGlassCompat.Init();
        }


        private void Start()
        {
            // Presence is checked by GUID in the chainloader's plugin table, not by referencing
            // the plugin's types.
            isInstalledShareSuite = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.funkfrog_sipondo.sharesuite-r2");
            PlasmaLog.Log("isInstalledShareSuite: " + isInstalledShareSuite.ToString());
            // Each message type must be registered the same way on every peer, which the
            // EveryoneMustHaveMod setting assumes.
            R2API.Networking.NetworkingAPI.RegisterMessageType<PrimeScrapUpdateNetworkMessage>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<ForceSyncTransformNetMessage>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<BMRotationAnimationNetMessage>();

            Language.collectLanguageRootFolders += this.CollectLanguageRootFolders;
            On.RoR2.Run.GenerateSeedForNewRun += Run_GenerateSeedForNewRun;
            // Hooked here, not by FRHooks: FRHooks joins a run in the run's Start, after its Awake.
            On.RoR2.Run.Awake += FRHooks.Run_Awake;

            CreateStaticPortalPrefab();
            On.RoR2.UI.MainMenu.MainMenuController.Start += MainMenuController_Start;

            // The target is found by reflection with both public and non-public flags, so it
            // resolves whatever access Start has. The Hook is kept in a static field so it stays
            // referenced for the plugin's lifetime.
            vertexInstanceStreamStartHook = new Hook(typeof(JBooth.VertexPainterPro.VertexInstanceStream).GetMethod("Start",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public),
                new System.Action<System.Action<JBooth.VertexPainterPro.VertexInstanceStream>, JBooth.VertexPainterPro.VertexInstanceStream>(VertexInstanceStream_Start));
        }

        private static Hook vertexInstanceStreamStartHook;

        /// <summary>
        /// Not calling orig means the component's own Start never runs. For example, a stream in
        /// "drybasin" is skipped, while one in "golemplains" runs normally.
        /// </summary>
        private static void VertexInstanceStream_Start(System.Action<JBooth.VertexPainterPro.VertexInstanceStream> orig, JBooth.VertexPainterPro.VertexInstanceStream self)
        {
            if (forgottenRelicsSceneNames.Contains(self.gameObject.scene.name)) 
            { 
                //Prevents the vertex painter's error spam in forgotten relics scenes
            }
            else orig.Invoke(self);
        }

        /// <summary>
        /// Clones the vanilla artifact world portal and gives it a new context token. It tints the
        /// mesh, light and particles magenta, then uses PrefabAPI.InstantiateClone with network
        /// registration to make a networked prefab. Finally it destroys the temporary copy. The
        /// child indices 0, 1, 2 and 1/0 depend on the vanilla hierarchy, so a different layout
        /// throws here.
        /// </summary>
        private static void CreateStaticPortalPrefab()
        {
            GameObject editor = GameObject.Instantiate(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/PortalArtifactworld"));
            editor.GetComponent<GenericInteraction>().contextToken = "INTERACTIBLE_STATICPORTAL_CONTEXT";

            Transform visuals = editor.transform.GetChild(0);

            visuals.GetChild(1).GetComponent<MeshRenderer>().material.SetColor("_TintColor", Color.magenta);
            visuals.GetChild(2).GetComponent<Light>().color = Color.magenta;

            Transform vfx = visuals.GetChild(1).GetChild(0);

            // The main module is a handle onto the particle system, so setting startColor on this
            // local changes the system itself.
            var main = vfx.GetComponent<ParticleSystem>().main;
            main.startColor = Color.magenta;
            vfx.GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", Color.magenta);
            editor.SetActive(true);

            // The clone becomes the lasting prefab, so the editable instance above is destroyed
            // right after.
            staticPortalPrefab = PrefabAPI.InstantiateClone(editor, "VF2StaticPortal", true);
            GameObject.Destroy(editor);

            PlasmaLog.Log("Registered prefab: " + staticPortalPrefab.name);
        }

        /// <summary>
        /// Subscribed to Language.collectLanguageRootFolders, so the game also reads the plugin's
        /// Language folder.
        /// </summary>
        public void CollectLanguageRootFolders(List<string> folders)
        {
            folders.Add(Path.Combine(PluginDirectory, "Language"));
        }

        /// <summary>
        /// A nonzero configured seed replaces the generated one for every new run; zero falls
        /// through to the game's own generation. For example, a seed of 12345 makes each run start
        /// with 12345 until the config is reset to 0.
        /// </summary>
        private ulong Run_GenerateSeedForNewRun(On.RoR2.Run.orig_GenerateSeedForNewRun orig, Run self)
        {
            if (VF2ConfigManager.sagesBookSeed.Value != 0) 
            { 
                PlasmaLog.Log("Saved seed found. Returning seed " + VF2ConfigManager.sagesBookSeed.Value.ToString());
                return VF2ConfigManager.sagesBookSeed.Value; 
            }
            else return orig.Invoke(self);
        }

        /// <summary>
        /// orig runs first so the menu is fully set up. The relic spawns only if none is alive and
        /// both the spawn card and its prefab exist. It goes at a fixed world position, uniformly
        /// scaled by about 2.645. Child 1 is then turned by three random angles of 0 to 360 degrees
        /// in its local axes, so each visit looks different.
        /// </summary>
        private void MainMenuController_Start(On.RoR2.UI.MainMenu.MainMenuController.orig_Start orig, RoR2.UI.MainMenu.MainMenuController self)
        {
            orig.Invoke(self);
            if (!mainMenuRelicInstance && VF2ContentPackProvider.iscLooseRelic && VF2ContentPackProvider.iscLooseRelic.prefab)
            {
                mainMenuRelicInstance = UnityEngine.Object.Instantiate(VF2ContentPackProvider.iscLooseRelic.prefab, new Vector3(5.2712f, -7.1436f, 74.463f), Quaternion.identity);
                mainMenuRelicInstance.transform.localScale = new Vector3(2.645209f, 2.645209f, 2.645209f);
                Transform child = mainMenuRelicInstance.transform.GetChild(1);
                if (child)
                {
                    child.Rotate(Vector3.up, RoR2.RoR2Application.rng.RangeFloat(0f, 360f));
                    child.Rotate(Vector3.forward, RoR2.RoR2Application.rng.RangeFloat(0f, 360f));
                    child.Rotate(Vector3.left, RoR2.RoR2Application.rng.RangeFloat(0f, 360f));
                }
            }
        }
    }
}

namespace DralaTo
{
    /// <summary>
    /// Base scene names of vanilla stages. Simulacrum adds the "it" prefix, so
    /// Simulacrum(TitanicPlains) gives "itgolemplains".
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

        public static string Simulacrum(string baseStageName) => "it" + baseStageName;
    }

    /// <summary>
    /// This component handles the logic behind adding custom monsters/interactables to stages, it doesn't need to be utilized outside of that scope
    /// </summary>
    public class SpikestripExpansionDirectorHelper : MonoBehaviour
    {
        // Helper methods are provided below to make input easier

        // The custom monster/interactable and stage hook only runs when the component is active
        public static bool hookActive = false;


        /// <summary>
        /// Runs once SceneCatalog is ready. Each all-stage request is re-registered under every
        /// scene's base name except Menu and Intermission scenes, turning it into a per-stage
        /// dictionary entry. For example, 2 interactable requests over 30 eligible scenes make 60
        /// entries. Requests with no stage that arrive after this point are never spread.
        /// </summary>
        [SystemInitializer(typeof(SceneCatalog))]
        public static void Init()
        {
            for (int i = 0; i < SceneCatalog.sceneDefCount; i++)
            {
                SceneDef sceneDef = SceneCatalog.allSceneDefs[i];
                //We ignore menu scenes and bazaar because they throw warnings otherwise
                if (sceneDef.sceneType == SceneType.Menu || sceneDef.sceneType == SceneType.Intermission) { continue; }

                //Foreach stored request, we add it to the scene def in question
                for (int j = 0; j < allStagesInteractableCards.Count; j++)
                {
                    var interactableRequest = allStagesInteractableCards[j];
                    RegisterSpikestripInteractable(interactableRequest.directorCard, interactableRequest.categoryName, sceneDef.baseSceneName);
                }

                for (int j = 0; j < allStagesMonsterCards.Count; j++)
                {
                    var monsterRequest = allStagesMonsterCards[j];
                    RegisterSpikestripMonster(monsterRequest.directorCard, monsterRequest.categoryName, sceneDef.baseSceneName);
                }
            }
        }

        /// <summary>
        /// Cards are injected only while a component is enabled: the rebuild hook is attached and
        /// the family event cards are appended.
        /// </summary>
        private void OnEnable()
        {
            On.RoR2.ClassicStageInfo.RebuildCards += ClassicStageInfo_RebuildCards;
            UpdateFamilyEventAdditions(true);
        }



        /// <summary>
        /// Records every card HandleDccs appended, with its target selection and category, so
        /// OnDisable can take exactly those out.
        /// </summary>
        public List<ResetDccs> resetDccsOnDisabled = new List<ResetDccs>();
        /// <summary>
        /// Undoes OnEnable: it detaches the hook, removes the family cards, then replays the log.
        /// The log is walked from the end so that RemoveAt(i) never shifts an entry not yet
        /// handled.
        /// </summary>
        private void OnDisable()
        {
            On.RoR2.ClassicStageInfo.RebuildCards -= ClassicStageInfo_RebuildCards;
            UpdateFamilyEventAdditions(false);

            if (resetDccsOnDisabled.Count > 0)
            {
                for (int i = resetDccsOnDisabled.Count - 1; i >= 0; i--)
                {
                    HandleResetDccs(resetDccsOnDisabled[i]);
                    resetDccsOnDisabled.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Removes only the first card that is the same object as the logged one. A missing
        /// category or card makes this a no-op. The ref local matters because
        /// ArrayRemoveAtAndResize swaps in a new array, which has to land in the category stored in
        /// the selection and not in a copy.
        /// </summary>
        private void HandleResetDccs(ResetDccs resetDccs)
        {
            int categoryIndex;
            if (!FindDccsCategoryFromName(resetDccs.targetDccs, resetDccs.categoryName, out categoryIndex))
            {
                return;
            }

            ref var targetDccCategory = ref resetDccs.targetDccs.categories[categoryIndex];
            for (int i = 0; i < targetDccCategory.cards.Length; i++)
            {
                if (targetDccCategory.cards[i] == resetDccs.directorCardToRemove)
                {
                    HG.ArrayUtils.ArrayRemoveAtAndResize(ref targetDccCategory.cards, i, 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the base name of SceneCatalog.mostRecentSceneDef to find requests for the stage
        /// being built. It patches both the pool and the standalone selections before calling orig,
        /// so the rebuild already sees the added cards. Monster requests only touch the pool
        /// category named "Standard".
        /// </summary>
        private void ClassicStageInfo_RebuildCards(On.RoR2.ClassicStageInfo.orig_RebuildCards orig, ClassicStageInfo self, DirectorCardCategorySelection forcedMonsterCategory, DirectorCardCategorySelection forcedInteractableCategory)
        {
            SceneDef sceneDef = SceneCatalog.mostRecentSceneDef;
            if (sceneDef)
            {
                //Handles all stages
                if (interactableRequestDictionary.TryGetValue(sceneDef.baseSceneName, out var toAddDictionary))
                {
                    if (self.interactableDccsPool)
                    {
                        HandleDccsPool(self.interactableDccsPool, toAddDictionary);
                    }

                    if (self.interactableCategories)
                    {
                        HandleDccs(self.interactableCategories, toAddDictionary);
                    }
                }

                if (monsterRequestDictionary.TryGetValue(sceneDef.baseSceneName, out var toAddMonsterDictionary))
                {
                    if (self.monsterDccsPool)
                    {
                        HandleDccsPool(self.monsterDccsPool, toAddMonsterDictionary, new string[] { "Standard" });
                    }

                    if (self.monsterCategories)
                    {
                        HandleDccs(self.monsterCategories, toAddMonsterDictionary);
                    }
                }
            }

            orig(self, forcedMonsterCategory, forcedInteractableCategory);
        }


        /// <summary>
        /// For each pool category that passes the name filter: if alwaysIncluded has entries, only
        /// those are patched and the conditional lists are skipped. Otherwise both conditional
        /// lists are patched. A null alwaysIncluded makes the ?.Length test false and falls through
        /// to the conditional lists.
        /// </summary>
        private void HandleDccsPool(DccsPool dccsPool, Dictionary<string, List<DirectorCard>> categoryToCard, string[] specificNames = null)
        {
            for (int i = 0; i < dccsPool.poolCategories.Length; i++)
            {
                DccsPool.Category targetPoolCategory = dccsPool.poolCategories[i];

                //This name checking functionality is because interactables can be assigned to monster categories and vice versa, we let you choose only certain poolcategories
                if (specificNames != null && !specificNames.Contains(targetPoolCategory.name)) continue;

                if (targetPoolCategory.alwaysIncluded?.Length > 0)
                {
                    HandleDccsPoolEntries(targetPoolCategory.alwaysIncluded, categoryToCard);
                    continue;
                }
                {
                    HandleDccsPoolEntries(targetPoolCategory.includedIfConditionsMet, categoryToCard);
                    HandleDccsPoolEntries(targetPoolCategory.includedIfNoConditionsMet, categoryToCard);
                }
            }
        }

        /// <summary>
        /// A null array, a null entry, or an entry without a selection is skipped.
        /// </summary>
        private void HandleDccsPoolEntries(DccsPool.PoolEntry[] entries, Dictionary<string, List<DirectorCard>> categoryToCard)
        {
            if (entries == null) return;
            foreach (DccsPool.PoolEntry poolEntry in entries)
            {
                if (poolEntry != null && poolEntry.dccs)
                {
                    HandleDccs(poolEntry.dccs, categoryToCard);
                }
            }
        }


        /// <summary>
        /// For each category whose name has requests, it appends every requested card that is not
        /// already present and logs each append. The presence check stops double adds when a
        /// selection is rebuilt again or shared by several pool entries. For example, a category
        /// holding [a, b] with requests [c, a] ends as [a, b, c] with one log entry. The ref locals
        /// are needed because ArrayAppend replaces the array.
        /// </summary>
        private void HandleDccs(DirectorCardCategorySelection dccs, Dictionary<string, List<DirectorCard>> categoryToCard)
        {
            for (int i = 0; i < dccs.categories.Length; i++)
            {
                ref DirectorCardCategorySelection.Category targetCategory = ref dccs.categories[i];

                if (!categoryToCard.TryGetValue(targetCategory.name, out var cardsToAdd))
                {
                    continue;
                }


                ref DirectorCard[] cards = ref targetCategory.cards;
                for (int j = 0; j < cardsToAdd.Count; j++)
                {
                    var cardRequest = cardsToAdd[j];

                    if (!cards.Contains(cardRequest))
                    {
                        HG.ArrayUtils.ArrayAppend(ref cards, ref cardRequest);
                        resetDccsOnDisabled.Add(new ResetDccs { targetDccs = dccs, directorCardToRemove = cardRequest, categoryName = targetCategory.name });
                    }
                }
            }
        }

        /// <summary>
        /// Stage base name, then category name, then the cards to add; both dictionaries are filled
        /// by the Register methods and read on each rebuild.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<DirectorCard>>> interactableRequestDictionary = new Dictionary<string, Dictionary<string, List<DirectorCard>>>();
        public static Dictionary<string, Dictionary<string, List<DirectorCard>>> monsterRequestDictionary = new Dictionary<string, Dictionary<string, List<DirectorCard>>>();

        public struct AllStagesCardRequest
        {
            public DirectorCard directorCard;
            public string categoryName;
        }

        /// <summary>
        /// Requests with no stage, kept until Init spreads them to every eligible scene.
        /// </summary>
        public static List<AllStagesCardRequest> allStagesInteractableCards = new List<AllStagesCardRequest>();
        public static List<AllStagesCardRequest> allStagesMonsterCards = new List<AllStagesCardRequest>();

        // You need to do all your registrations before the mod finishes Init.
        // stageName is the baseStageName, "" will default the monster/interactable to be added to all stages
        public static void RegisterSpikestripInteractable(DirectorCard directorCard, string categoryName, string stageName = null)
        {
            // A null or empty stage name queues the request for all stages. Otherwise the nested
            // stage and category entries are created on first use. The same card can be listed
            // twice, but HandleDccs appends it only once per category.
            if (string.IsNullOrEmpty(stageName))
            {
                allStagesInteractableCards.Add(new AllStagesCardRequest { directorCard = directorCard, categoryName = categoryName });
                return;
            }

            if (!interactableRequestDictionary.TryGetValue(stageName, out var dictToCategoryList))
            {
                dictToCategoryList = new Dictionary<string, List<DirectorCard>>();
                interactableRequestDictionary.Add(stageName, dictToCategoryList);
            }

            if (!dictToCategoryList.TryGetValue(categoryName, out var requestList))
            {
                requestList = new List<DirectorCard>();
                dictToCategoryList.Add(categoryName, requestList);
            }

            requestList.Add(directorCard);
        }

        /// <summary>
        /// Mirrors the interactable version, but stageName has no default, so callers must pass
        /// one, even if it is null or empty.
        /// </summary>
        public static void RegisterSpikestripMonster(DirectorCard directorCard, string categoryName, string stageName)
        {
            if (string.IsNullOrEmpty(stageName))
            {
                allStagesMonsterCards.Add(new AllStagesCardRequest { directorCard = directorCard, categoryName = categoryName });
                return;
            }

            if (!monsterRequestDictionary.TryGetValue(stageName, out var dictToCategoryList))
            {
                dictToCategoryList = new Dictionary<string, List<DirectorCard>>();
                monsterRequestDictionary.Add(stageName, dictToCategoryList);
            }

            if (!dictToCategoryList.TryGetValue(categoryName, out var requestList))
            {
                requestList = new List<DirectorCard>();
                dictToCategoryList.Add(categoryName, requestList);
            }

            requestList.Add(directorCard);
        }

        #region FamilyEvents

        /// <summary>
        /// One card to add to a named category of a family event selection while the helper is
        /// enabled.
        /// </summary>
        public struct FamilyEventAddition
        {
            public DirectorCard directorCard;
            public DirectorCardCategorySelection eventDccs;
            public string categoryName;
        }

        public static List<FamilyEventAddition> familyEventAdditions = new List<FamilyEventAddition>();

        /// <summary>
        /// When active, each request's card is appended to its named category. When inactive, the
        /// first matching card is removed. Requests whose category name is not found are skipped.
        /// Appending has no presence check, so each enable adds one copy per request.
        /// </summary>
        public void UpdateFamilyEventAdditions(bool active)
        {
            if (familyEventAdditions.Count == 0) return;

            for (int i = 0; i < familyEventAdditions.Count; i++)
            {
                var currentRequest = familyEventAdditions[i];
                var targetDccs = currentRequest.eventDccs;

                int idealCategoryIndex;
                if (!FindDccsCategoryFromName(targetDccs, currentRequest.categoryName, out idealCategoryIndex)) { continue; }

                ref DirectorCardCategorySelection.Category idealCategory = ref targetDccs.categories[idealCategoryIndex];

                if (active) { HG.ArrayUtils.ArrayAppend(ref idealCategory.cards, ref currentRequest.directorCard); }
                else
                {
                    if (!idealCategory.cards.Contains(currentRequest.directorCard)) continue;

                    for (int j = 0; j < idealCategory.cards.Length; j++)
                    {
                        if (idealCategory.cards[j] == currentRequest.directorCard)
                        {
                            HG.ArrayUtils.ArrayRemoveAtAndResize(ref idealCategory.cards, j, 1);
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only queues the request; it takes effect on the next OnEnable.
        /// </summary>
        public static void RegisterSpikestripFamilyAddition(DirectorCard directorCard, DirectorCardCategorySelection eventDccs, string categoryName)
        {
            familyEventAdditions.Add(new FamilyEventAddition { directorCard = directorCard, eventDccs = eventDccs, categoryName = categoryName });
        }
        #endregion

        /// <summary>
        /// One logged append: the selection, the category name and the card to remove.
        /// </summary>
        public struct ResetDccs
        {
            public DirectorCardCategorySelection targetDccs;
            public DirectorCard directorCardToRemove;
            public string categoryName;
        }
        /// <summary>
        /// A linear search returning the first category with this exact name, or -1 and false if
        /// there is none.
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
