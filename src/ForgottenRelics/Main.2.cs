/*
 * Plugin entry point that wires the mod's content and hooks into the game. Awake sets the shared
 * Instance and PluginDirectory and initializes logging, content, director fixes and, when it is
 * installed and enabled in config, LookingGlass support. Start then registers network messages,
 * the language folder (which needs PluginDirectory), a seed override, the recolored static portal
 * prefab, a main menu decoration and a detour on the vertex painter's Start.
 */
using BepInEx;
using BepInEx.Bootstrap;
using PriraTix;
using MonoMod.RuntimeDetour;
using R2API;
using R2API.Networking;
using R2API.Utils;
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ForgottenRelics
{
	[BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
	[BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
	[BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
	[BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
	[BepInDependency("com.funkfrog_sipondo.sharesuite-r2", BepInDependency.DependencyFlags.SoftDependency)]
	[BepInDependency("droppod.lookingglass", BepInDependency.DependencyFlags.SoftDependency)]
	[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
	[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
	public class Main : BaseUnityPlugin
	{
		public const string PluginGUID = "SyneRel.ForgottenRelics";
		public const string PluginAuthor = "SyneRel";
		public const string PluginName = "ForgottenRelics";
		public const string PluginVersion = "1.2.3";

		/// <summary>
		/// Compared with the scene name of each hooked vertex stream component, so entries must
		/// match scene names exactly.
		/// </summary>
		static readonly HashSet<string> forgottenRelicsSceneNames = new HashSet<string>
		{
			"drybasin",
			"slumberingsatellite",
			"forgottenhaven",
		};

		/// <summary>
		/// Set in Start from the loaded plugin list, so it reads false until Start has run.
		/// </summary>
		public static bool isInstalledShareSuite = false;

		public static bool isHealTar;

		internal static Main Instance { get; private set; }

		public static string PluginDirectory { get; private set; }

		public static GameObject staticPortalPrefab;
		public static GameObject mainMenuRelicInstance;

		/// <summary>
		/// Kept in a static field so the detour stays referenced for the plugin's lifetime.
		/// </summary>
		private static Hook vertexInstanceStreamStartHook;
		private static class VertexInstanceStreamStart
        {
			public static Action<Action<JBooth.VertexPainterPro.VertexInstanceStream>, JBooth.VertexPainterPro.VertexInstanceStream> startDelegate;
		}

		/// <summary>
		/// Spawns the material builder two units above the sender's model base; does nothing when
		/// the sender has no master or no body.
		/// </summary>
		[ConCommand(commandName = "CreateMaterialBuilder", helpText = "Usage: CreateMaterialBuilder - Spawns a sphere with components to build materials")]
		private static void CCCreateMaterialBuilder(ConCommandArgs args)
		{
			var master = args.GetSenderMaster();
			if (master && master.GetBody())
			{
				Instantiate(VF2ContentPackProvider.materialMaker, master.GetBody().modelLocator.modelBaseTransform.position + Vector3.up * 2, Quaternion.identity);

			}
		}

		public void Awake()
		{
			Instance = this;

			Log.Init(Logger);

			PluginDirectory = Path.GetDirectoryName(Info.Location);

			VF2ContentPackProvider.Init();

			FRDirectorFixes.Init();

			// Both the installed check and the config switch must be true.
			if (LookingGlassCompat.IsLookingGlassInstalled && VF2ConfigManager.enableLookingGlassCompat.Value)
			{
				LookingGlassCompat.Init();
			}
		}

		private void Start()
		{
			// Uses the same GUID as the soft dependency declared on the class.
			isInstalledShareSuite = Chainloader.PluginInfos.ContainsKey("com.funkfrog_sipondo.sharesuite-r2");

			PlasmaLog.Log("isInstalledShareSuite: " + isInstalledShareSuite.ToString());

			NetworkingAPI.RegisterMessageType<PrimeScrapUpdateNetworkMessage>();
			NetworkingAPI.RegisterMessageType<ForceSyncTransformNetMessage>();
			NetworkingAPI.RegisterMessageType<BMRotationAnimationNetMessage>();

			RoR2.Language.collectLanguageRootFolders += CollectLanguageRootFolders;

			On.RoR2.Run.GenerateSeedForNewRun += Run_GenerateSeedForNewRun;

			CreateStaticPortalPrefab();

			On.RoR2.UI.MainMenu.MainMenuController.Start += MainMenuController_Start;

			// Looks up Start whether it is public or not, and routes every call through
			// VertexInstanceStream_Start.
			vertexInstanceStreamStartHook = new Hook(typeof(JBooth.VertexPainterPro.VertexInstanceStream).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public),
				(Action<Action<JBooth.VertexPainterPro.VertexInstanceStream>, JBooth.VertexPainterPro.VertexInstanceStream>)VertexInstanceStream_Start);
		}

		/// <summary>
		///  Skips the vertex painted detail data in the mod's own scenes, leaving every other scene untouched
		/// </summary>
		private static void VertexInstanceStream_Start(Action<JBooth.VertexPainterPro.VertexInstanceStream> orig, JBooth.VertexPainterPro.VertexInstanceStream self)
        {
			if(forgottenRelicsSceneNames.Contains(self.gameObject.scene.name))
            {
				return;
            }

			orig(self);
        }

		/// <summary>
		/// Builds a magenta copy of the artifact world portal. The child indices assume the
		/// portal's layout: child 0 holds the visuals, whose child 1 is the mesh with the particle
		/// system as its first child, and whose child 2 is the light. The temporary instance is
		/// destroyed once PrefabAPI has cloned it into the registered prefab.
		/// </summary>
		private static void CreateStaticPortalPrefab()
		{
			GameObject editor = Instantiate(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/PortalArtifactworld"));

			editor.GetComponent<RoR2.GenericInteraction>().contextToken = "INTERACTIBLE_STATICPORTAL_CONTEXT";

			Transform visuals = editor.transform.GetChild(0);

			visuals.GetChild(1).GetComponent<MeshRenderer>().material.SetColor("_TintColor", Color.magenta);
			visuals.GetChild(2).GetComponent<Light>().color = Color.magenta;

			Transform vfx = visuals.GetChild(1).GetChild(0);

			var main = vfx.GetComponent<ParticleSystem>().main;
			main.startColor = Color.magenta;
			vfx.GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", Color.magenta);

			editor.SetActive(true);

			staticPortalPrefab = PrefabAPI.InstantiateClone(editor, "VF2StaticPortal");
			Destroy(editor);
			PlasmaLog.Log("Registered prefab: " + staticPortalPrefab.name);
		}

		public void CollectLanguageRootFolders(List<string> folders)
		{
			folders.Add(Path.Combine(PluginDirectory, "Language"));
		}

		ulong Run_GenerateSeedForNewRun(On.RoR2.Run.orig_GenerateSeedForNewRun orig, Run self)
		{
			// A nonzero saved seed replaces the generated one for every new run; zero means no
			// seed is saved.
			if (VF2ConfigManager.sagesBookSeed.Value != 0)
			{
				PlasmaLog.Log("Saved seed found. Returning seed " + VF2ConfigManager.sagesBookSeed.Value);
				return VF2ConfigManager.sagesBookSeed.Value;
			}
			return orig(self);
		}

		void MainMenuController_Start(On.RoR2.UI.MainMenu.MainMenuController.orig_Start orig, RoR2.UI.MainMenu.MainMenuController self)
		{
			// The original runs first so the menu is set up before the relic is added.
			orig(self);

			// The static reference keeps a single relic across menu visits. A new relic is spawned
			// only when none exists or the previous one was destroyed, and only when the relic
			// spawn card and its prefab are loaded.
			if (!mainMenuRelicInstance && VF2ContentPackProvider.iscLooseRelic && VF2ContentPackProvider.iscLooseRelic.prefab)
			{
				mainMenuRelicInstance = GameObject.Instantiate(VF2ContentPackProvider.iscLooseRelic.prefab, new Vector3(5.2712f, -7.1436f, 74.463f), Quaternion.identity);
				mainMenuRelicInstance.transform.localScale = new Vector3(2.645209f, 2.645209f, 2.645209f);
				Transform child = mainMenuRelicInstance.transform.GetChild(1);

				if (child)
				{
					// Turns the relic's second child by a random 0 to 360 degrees around three
					// axes, so its orientation differs on each spawn.
					child.Rotate(Vector3.up, RoR2Application.rng.RangeFloat(0, 360));
					child.Rotate(Vector3.forward, RoR2Application.rng.RangeFloat(0, 360));
					child.Rotate(Vector3.left, RoR2Application.rng.RangeFloat(0, 360));
				}
			}
		}
	}
}
