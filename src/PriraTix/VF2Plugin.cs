/*
 * Boots the mod under BepInEx. Awake initialises the content pack, and Start detects an optional
 * plugin, registers two networked message types and installs hooks for language folders, run
 * seeds, the main menu and vertex painting. Start also builds staticPortalPrefab, a networked
 * magenta copy of the game's artifact-world portal. The seed hook lets a nonzero configured seed
 * replace the generated one, and the menu hook places one randomly oriented relic in the menu
 * scene. A console command spawns a material-builder object above the sender's body.
 */
using System.Collections.Generic;
using System.IO;
using RoR2;
using RoR2.UI;
using R2API;
using R2API.Networking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.Networking;
using BepInEx;
using BepInEx.Bootstrap;
using R2API.Utils;
using EntityStates;
using System;
using HGUnityTools;
using JetBrains.Annotations;
using RoR2.ExpansionManagement;
using RoR2.Items;

namespace PriraTix
{
    /// <summary>
    /// Requires every player to run this mod at the same version.
    /// </summary>
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [R2APISubmoduleDependency(new string[]
    {
        nameof(PrefabAPI), nameof(SoundAPI), nameof(NetworkingAPI)
    })]
    [BepInPlugin("SyneRel.ForgottenRelics", "ForgottenRelics", "1.1.18")]
    [BepInDependency("com.funkfrog_sipondo.sharesuite-r2", BepInDependency.DependencyFlags.SoftDependency)]
    public class VF2Plugin : BaseUnityPlugin
    {
        // Set in Start once the plugin list has been checked, so it reads false before that.
        public static bool isInstalledShareSuite = false;

        public static bool isHealTar;

        public static GameObject staticPortalPrefab;

        public static SceneDef VF2Def;
        public static SceneDef DBDef;
        public static SceneDef WSDef;

        public static float blueLemTimer = -2f;

        public static AsyncOperation syncOperation;

        public static GameObject mainMenuRelicInstance;

        [ConCommand(commandName = "CreateMaterialBuilder", helpText = "Usage: CreateMaterialBuilder - Spawns a sphere with components to build materials")]
		private static void CCCreateMaterialBuilder(ConCommandArgs args)
		{
			try
			{
				// Both the sender's master and its body must exist; otherwise the command does
				// nothing.
				if (args.GetSenderMaster() && args.GetSenderMaster().GetBody())
				{
					Instantiate<GameObject>(VF2ContentPackProvider.materialMaker, args.GetSenderMaster().GetBody().modelLocator.modelBaseTransform.position + Vector3.up * 2.0f, Quaternion.identity);
				}
			}
			catch (Exception ex)
			{
				// The error is logged and then rethrown to the caller.
				PlasmaLog.LogError("Command error in CreateMaterialBuilder: ", logStackTrace: false);
				throw ex;
			}
		}

        void Awake()
        {
            VF2ContentPackProvider.Init();
        }

        void Start()
        {
			// Matches the soft dependency declared on the class by its GUID.
			if(Chainloader.PluginInfos.ContainsKey("com.funkfrog_sipondo.sharesuite-r2"))
			{
                isInstalledShareSuite = true;
			}

            PlasmaLog.Log("isInstalledShareSuite: " + isInstalledShareSuite.ToString(), logStackTrace: false);

            NetworkingAPI.RegisterMessageType<PrimeScrapUpdateNetworkMessage>();
            NetworkingAPI.RegisterMessageType<ForceSyncTransformNetMessage>();

            Language.collectLanguageRootFolders += CollectLanguageRootFolders;

            On.RoR2.Run.GenerateSeedForNewRun += Run_GenerateSeedForNewRun;

            // Working on an instance leaves the game's own portal prefab unchanged; the child
            // indices below assume that prefab's hierarchy.
            staticPortalPrefab = Instantiate<GameObject>(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/PortalArtifactworld"));
            staticPortalPrefab.GetComponent<GenericInteraction>().contextToken = "INTERACTIBLE_STATICPORTAL_CONTEXT";
            staticPortalPrefab.transform.GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetColor("_TintColor", Color.magenta);
            staticPortalPrefab.transform.GetChild(0).GetChild(2).GetComponent<Light>().color = Color.magenta;
            // MainModule is a struct that writes straight through to its particle system, so
            // setting startColor on this local copy takes effect.
            var portalMainPS = staticPortalPrefab.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<ParticleSystem>().main;
            portalMainPS.startColor = new UnityEngine.Color(Color.magenta.r, Color.magenta.g, Color.magenta.b);
            staticPortalPrefab.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", Color.magenta);

            staticPortalPrefab.SetActive(true);

            // The recoloured instance is cloned into a network-registered prefab named
            // VF2StaticPortal, and the field now points at the clone.
            staticPortalPrefab = PrefabAPI.InstantiateClone(staticPortalPrefab, "VF2StaticPortal", true);

            PlasmaLog.Log("Registered prefab: " + staticPortalPrefab.name, logStackTrace: false);

            On.RoR2.UI.MainMenu.MainMenuController.Start += MainMenuController_Start;

            On.JBooth.VertexPainterPro.VertexInstanceStream.Start += VertexInstanceStream_Start;
        }

        private void VertexInstanceStream_Start(On.JBooth.VertexPainterPro.VertexInstanceStream.orig_Start orig, JBooth.VertexPainterPro.VertexInstanceStream self)
        {
            // Returning without calling orig means the component's original Start never runs.
            return;
        }

        public void CollectLanguageRootFolders(List<string> folders)
        {
            // Adds the Language folder that sits beside the plugin's assembly.
            folders.Add(Path.Combine(Path.GetDirectoryName(Info.Location), "Language"));
        }

        ulong Run_GenerateSeedForNewRun(On.RoR2.Run.orig_GenerateSeedForNewRun orig, Run self)
        {
            // A configured seed of 0 means no seed is saved; a value such as 12345 is returned for
            // every new run, while 0 falls through to the game's generator.
            if (VF2ConfigManager.sagesBookSeed.Value != 0uL)
            {
                PlasmaLog.Log("Saved seed found. Returning seed " + VF2ConfigManager.sagesBookSeed.Value.ToString(), logStackTrace: false);
                return VF2ConfigManager.sagesBookSeed.Value;
            }
            else
            {
                return orig(self);
            }
        }

        public void MainMenuController_Start(On.RoR2.UI.MainMenu.MainMenuController.orig_Start orig, RoR2.UI.MainMenu.MainMenuController self)
        {
            orig(self);

            // The Unity null check on the static instance lets a new relic spawn once the previous
            // one has been destroyed, but never a second one while it still exists.
            if(!mainMenuRelicInstance && VF2ContentPackProvider.iscLooseRelic && VF2ContentPackProvider.iscLooseRelic.prefab)
            {
                mainMenuRelicInstance = Instantiate(VF2ContentPackProvider.iscLooseRelic.prefab, new Vector3(5.2712f, -7.1436f, 74.463f), Quaternion.identity);
                mainMenuRelicInstance.transform.localScale = new Vector3(2.645209f, 2.645209f, 2.645209f);
                // GetChild(1) requires the relic prefab to have at least two children; this child
                // is given a random yaw, roll and pitch.
                Transform relicOrient = mainMenuRelicInstance.transform.GetChild(1);
                if (relicOrient)
                {
                    relicOrient.Rotate(Vector3.up, RoR2Application.rng.RangeFloat(0f, 360f));
                    relicOrient.Rotate(Vector3.forward, RoR2Application.rng.RangeFloat(0f, 360f));
                    relicOrient.Rotate(Vector3.left, RoR2Application.rng.RangeFloat(0f, 360f));
                }
            }
        }
    }
}
