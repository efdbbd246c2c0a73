/*
 * Builds one game content pack from an asset bundle. Init loads items, stages, monsters, skills,
 * projectiles, effects and logbook unlockables, registers network prefabs and director cards, and
 * collects the results in the static contentPack, while static fields keep references for other
 * code. Init also subscribes AddCustomContent to the content manager, which later creates a
 * provider whose GenerateContentPackAsync copies contentPack out, so content must be added before
 * that call. Config switches skip whole blocks, such as single stages or monsters. Side helpers
 * build skybox prefabs from a loaded skymeadow scene, add monster cards to a director stage list,
 * and build display rules for sagesBookDisplay.
 */
using RoR2;
using System.Collections;
using System;
using MonoMod.RuntimeDetour;
using MonoMod.Cil;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using R2API;
using System.Collections.Generic;
using On;
using RoR2.CharacterAI;
using IL;
using RoR2.Orbs;
using UnityEngine.Networking;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using System.Reflection;
using DralaTo;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using static UnityEngine.UI.Image;
using RoR2.Projectile;
using RoR2.Audio;
using RoR2.Navigation;
using UnityEngine.SceneManagement;
using static RoR2.PickupPickerController;

namespace PriraTix
{
    /// <summary>
    /// Every field is static, so any provider instance the content manager creates shares one pack
    /// and one set of asset references; Init is what fills them.
    /// </summary>
    public class VF2ContentPackProvider : IContentPackProvider
    {
		/// <summary>
		/// These four pickup defs start empty. Names, coin values, display prefabs and colors are
		/// written into them only when the pickup catalog runs the modifyPickups callback that Init
		/// subscribes.
		/// </summary>
		public static RoR2.PickupDef primeScrapDefT1 = new PickupDef();
		public static RoR2.PickupDef primeScrapDefT2 = new PickupDef();
		public static RoR2.PickupDef primeScrapDefT3 = new PickupDef();
		public static RoR2.PickupDef primeScrapDefBoss = new PickupDef();

		/// <summary>
		/// Init fills this pack step by step. GenerateContentPackAsync copies it into the content
		/// manager's output, so every addition has to happen before generation.
		/// </summary>
		internal static ContentPack contentPack = new ContentPack();

		public static RoR2.ItemDef relicOfVolatilityDef;
		public static RoR2.ItemDef essenceOfTarDef;
		public static RoR2.ItemDef sunBladeDef;
		public static RoR2.ItemDef tarCorruptionHiddenDef;
		public static RoR2.ItemDef emptyRelicDef;
		public static RoR2.ItemDef sagesBookDef;
		public static RoR2.ItemDef voidStompersDef;
		public static GameObject voidStompersController;
		public static GameObject voidStompersDisplay;
		public static Material essenceOfTarOverlay;

		public static UnityEngine.GameObject sagesBookDisplay;
		public static R2API.ItemDisplayRuleDict sagesBookItemDisplayRuleDict;

		public static RoR2.Skills.SkillDef megatonPunchDef;

		public static GameObject materialMaker;

		public static GameObject relicEnergyBody;
		public static GameObject relicEnergyMaster;

		public static InteractableSpawnCard iscShatteredTeleporter;
		public static InteractableSpawnCard iscLooseRelic;
		public static InteractableSpawnCard iscSagesShrine;

		public static GameObject dioramaPrefabFH;
		public static GameObject dioramaPrefabDB;
		public static GameObject dioramaPrefabWS;

		public static UnlockableDef logbookFH;
		public static UnlockableDef logbookDB;
		public static UnlockableDef logbookSS;
		public static UnlockableDef logbookWS;

		public static UnityEngine.Texture iconDB;
		public static UnityEngine.Texture iconFH;
		public static UnityEngine.Texture iconWS;

		public static GameObject SMSkyboxClose;
		public static GameObject SMSkyboxMain;
		public static Texture blueLemDiffuse;

		public static CharacterSpawnCard cscBlueLem;

		public static CharacterSpawnCard cscFrostWisp;
		public static R2API.DirectorAPI.DirectorCardHolder frostWispDirectorCardHolder;
		public static GameObject frostWispBody;
		public static GameObject frostWispMaster;
		public static UnlockableDef logbookFrostWisp;
		public static GameObject frostBlastProjectile;
		public static GameObject frostPillarProjectile;
		public static GameObject frostWispSpawnEffect;
		public static GameObject frostWispMuzzleflash;
		public static RoR2.Skills.SkillFamily skfmFrostWispPrimary;
		public static RoR2.Skills.SkillDef skdfFrostWispFrostBlast;

		public static GameObject sanctumWispBody;
		public static GameObject sanctumWispMaster;
		public static UnlockableDef logbookSanctumWisp;
		public static Texture sanctumWispFireRamp;
		public static RoR2.Skills.SkillFamily skfmSanctumWispPrimary;
		public static RoR2.Skills.SkillFamily skfmSanctumWispSecondary;
		public static RoR2.Skills.SkillDef skdfSanctumWispFireCannon;
		public static RoR2.Skills.SkillDef skdfSanctumWispBuff;
		public static BuffDef sanctumWispWard;
		public static GameObject SanctumWispProjectile;
		public static GameObject SanctumWispExplosion;

		public static CharacterSpawnCard cscCoilGolem;
		public static R2API.DirectorAPI.DirectorCardHolder coilGolemDirectorCardHolder;
		public static GameObject coilGolemBody;
		public static GameObject coilGolemMaster;
		public static UnlockableDef logbookCoilGolem;
		public static GameObject coilGolemEarthShard;
		public static GameObject coilGolemBurrow;
		public static GameObject coilGolemImpactExplosion;
		public static GameObject WormEnergyShard;
		public static GameObject ExplosionSolarFlare;

		public static GameObject primeScrapManager;
		public static GameObject uiPrimeScrap;
		public static DirectorCardCategorySelection dccsHazards;

		public static GameObject masterMonsterBellTower;
		public static GameObject masterMonsterBellMinion;
		public static GameObject bodyBellTower;

		public static CharacterSpawnCard cscBellTower;
		public static CharacterSpawnCard cscBellMinion;
		public static UnlockableDef logbookBellTower;
		public static GameObject projectileBTBallSimple;
		public static GameObject projectileBTBallCharge;
		public static GameObject projectileBTBallMini;
		public static GameObject projectileBTShockwaveLarge;
		public static GameObject brassMonolithStompParticles;
		public static GameObject brassMonolithDeathParticles;

		public static RoR2.Skills.SkillFamily skfmBTPrimary;
		public static RoR2.Skills.SkillFamily skfmBTSecondary;
		public static RoR2.Skills.SkillFamily skfmBTUtility;
		public static RoR2.Skills.SkillFamily skfmBTSpecial;
		public static RoR2.Skills.SkillDef skdfBTBallSimple;
		public static RoR2.Skills.SkillDef skdfBTSlam;
		public static RoR2.Skills.SkillDef skdfBTBallCharge;
		public static RoR2.Skills.SkillDef skdfBTSummonAll;
		public static RoR2.Skills.SkillDef skdfBTSummon;
		public static R2API.DirectorAPI.DirectorCardHolder bellTowerDirectorCardHolder;
		public static RoR2.ItemDef itemTempStun;

		public static GameObject beamEffect;

		/// <summary>
		/// Opened once at the start of Init from the fhresources file. Every LoadAsset call in Init
		/// and in the pickup callback reads from it.
		/// </summary>
		public static UnityEngine.AssetBundle bundle;

		/// <summary>
		/// Holds every material in the bundle, loaded in one call and handed to StubShaders before
		/// any bundle prefab is registered.
		/// </summary>
		public static Material[] allMaterials;

		public static ExpansionDef expansion;
		/// <summary>
		/// Loaded by addressable key in Init and only stored here.
		/// </summary>
		public static ExpansionDef SoTV;

		/// <summary>
		/// Fixed name under which the content manager tells this provider apart from others.
		/// </summary>
		public string identifier
		{
			get
			{
				return "VF2ContentPack";
			}
		}

		/// <summary>
		/// Sets up all content in one pass: subscribe the provider, open the bundle, then load and
		/// register each group in turn. LoadAsset gives null for a name the bundle lacks, and most
		/// steps use the result at once, so such a name stops Init at that step. Because
		/// registration calls are spread through this method, anything added after an exception is
		/// never reached.
		/// </summary>
		internal static void Init()
		{
			// AddCustomContent runs only when the content manager collects providers, so the pack
			// may still be filled by the rest of Init after this subscription.
			ContentManager.collectContentPackProviders += AddCustomContent;

			// The bundle file sits next to the plugin DLL, in the folder Main set before calling Init.
			bundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(ForgottenRelics.Main.PluginDirectory, "fhresources"));

			// The expansion def comes from the bundle. Its disabled icon is then replaced with a
			// sprite loaded by addressable key, and WaitForCompletion blocks until that sprite is
			// ready.
			expansion = bundle.LoadAsset<ExpansionDef>("ForgottenRelicsExpansion");

			expansion.disabledIconSprite = Addressables.LoadAsset<Sprite>("3ec13f47b775f5d478c8a844fa28fdc0").WaitForCompletion();

			contentPack.expansionDefs.Add(expansion);

			SoTV = Addressables.LoadAssetAsync<ExpansionDef>("d4f30c23b971a9b428e2796dc04ae099").WaitForCompletion();

			// Every bundle material is loaded here so StubShaders can process all of them in one
			// call.
			allMaterials = bundle.LoadAllAssets<Material>();

			PlasmaUtils.StubShaders(allMaterials);

			// The expansion's run behavior prefab needs network registration like the other
			// spawned prefabs.
			PlasmaUtils.RegisterNetworkPrefab(expansion.runBehaviorPrefab);

			// The helper is initialised here, before any of the RegisterSpikestripMonster calls
			// further down in Init.
			SpikestripExpansionDirectorHelper.Init();

			iconDB = bundle.LoadAsset<Texture>("DryBasinPreview");
			iconFH = bundle.LoadAsset<Texture>("ForgottenHavenPreview");

			// logbookFH is always added to the pack. The other three logs are added only when
			// their stage is enabled, matching the switches on the RegisterStage calls below.
			logbookFH = bundle.LoadAsset<UnlockableDef>("Logs.Stages.VF2Port");
			logbookDB = bundle.LoadAsset<UnlockableDef>("Logs.Stages.DryBasin");
			logbookSS = bundle.LoadAsset<UnlockableDef>("Logs.Stages.SlumberingSatellite");
			logbookWS = bundle.LoadAsset<UnlockableDef>("Logs.Stages.WelkinSanctum");

			contentPack.unlockableDefs.Add(logbookFH);
			if (!VF2ConfigManager.disableDryBasin.Value) contentPack.unlockableDefs.Add(logbookDB);
			if (!VF2ConfigManager.disableSlumberingSatellite.Value) contentPack.unlockableDefs.Add(logbookSS);
			if (!VF2ConfigManager.disableWelkinSanctum.Value) contentPack.unlockableDefs.Add(logbookWS);

			PlasmaLog.Log("Registered unlockables.");
			// Every UnlockableDef2 asset in the bundle is queued on the save manager's list before
			// ModInit is called.
			Save.PersistentSaveManager.toSaveUnlockables.AddRange(bundle.LoadAllAssets<UnlockableDef2>());
			Save.PersistentSaveManager.ModInit();

			// BatterySource is optional. When the bundle lacks it, Unity's null test fails and the
			// registration step is skipped without an error.
			GameObject batteryPrefab = bundle.LoadAsset<GameObject>("BatterySource");

			if (batteryPrefab)
			{
				PlasmaUtils.RegisterNetworkPrefab(batteryPrefab);
				PlasmaLog.Log("Registered prefab BatterySource");
			}

			// The stage switches keep their stage out of the pack and out of the game's stage pools.
			if (!VF2ConfigManager.disableDryBasin.Value) RegisterStage(bundle.LoadAsset<SceneDef>("drybasin"));
			RegisterStage(bundle.LoadAsset<SceneDef>("forgottenhaven"));
			// With slumberingSatelliteAsSkyMeadowVariant on, the stage shares the
			// CommonStages.SkyMeadow slot in its pool and each gets half the weight. Otherwise it
			// is passed a null variantOf and normally gets its own entry with weight 1.
			if (!VF2ConfigManager.disableSlumberingSatellite.Value) RegisterStage(bundle.LoadAsset<SceneDef>("slumberingsatellite"), VF2ConfigManager.slumberingSatelliteAsSkyMeadowVariant.Value ? CommonStages.SkyMeadow : null);
			if (!VF2ConfigManager.disableWelkinSanctum.Value) RegisterStage(bundle.LoadAsset<SceneDef>("welkinsanctum"));

			// This walks the scene defs registered above; the diorama fields are read here and hold
			// whatever they hold at this point, which is null unless set earlier.
			foreach (SceneDef sd in contentPack.sceneDefs)
			{
				// Matches stages by name token; any other token, such as the one for
				// welkinsanctum, leaves its scene def unchanged.
				switch (sd.nameToken)
				{
					case "STAGE_FORGOTTENHAVEN_NAME":
						PlasmaLog.Log("Modifying SceneDef VF2Port");
						// Each matched stage's portal material gets the game's hgcloudremap
						// shader, loaded from its legacy resources path.
						sd.portalMaterial.shader = RoR2.LegacyResourcesAPI.Load<UnityEngine.Shader>("shaders/fx/hgcloudremap");
						sd.dioramaPrefab = dioramaPrefabFH;
						break;
					case "STAGE_DRYBASIN_NAME":
						PlasmaLog.Log("Modifying SceneDef DryBasin");
						sd.portalMaterial.shader = RoR2.LegacyResourcesAPI.Load<UnityEngine.Shader>("shaders/fx/hgcloudremap");
						sd.dioramaPrefab = dioramaPrefabDB;
						break;
					case "STAGE_WEATHEREDSATELLITE_NAME":
						PlasmaLog.Log("Modifying SceneDef WeatheredSatellite");
						sd.portalMaterial.shader = RoR2.LegacyResourcesAPI.Load<UnityEngine.Shader>("shaders/fx/hgcloudremap");
						sd.dioramaPrefab = dioramaPrefabWS;
						break;
					default:
						break;
				}
			}

			// Only stored here; Init does not add it to the pack.
			dccsHazards = bundle.LoadAsset<DirectorCardCategorySelection>("dccsHazards");

			// This runs when the pickup catalog builds its list. It fills the four static defs and
			// appends them, which gives them pickup indexes alongside the game's own pickups.
			RoR2.PickupCatalog.modifyPickups += delegate (List<RoR2.PickupDef> list)
			{
				// Loaded on every run of the callback. The same prefab is the display for all four
				// coins.
				GameObject primeScrap = bundle.LoadAsset<GameObject>("PickupPrimeScrap");

				// Coin values by tier: 1 for Coin0, 3 for Coin1, 10 for Coin2 and 5 for the boss
				// coin Coin3. All four share one name token and one context token, so only the
				// droplet orb, colors and coin value tell them apart.
				primeScrapDefT1.internalName = "PrimeScrap.Coin0";
				primeScrapDefT1.coinValue = 1;
				primeScrapDefT1.nameToken = "PICKUP_PRIMESCRAP_COIN";
				primeScrapDefT1.displayPrefab = primeScrap;
				// The droplet uses the game's tier 1 orb prefab, and the colors come from the tier
				// 1 entries of the color catalog. The other coins follow the same pattern with
				// their own tier.
				primeScrapDefT1.dropletDisplayPrefab = RoR2.LegacyResourcesAPI.Load<UnityEngine.GameObject>("Prefabs/ItemPickups/Tier1Orb");
				primeScrapDefT1.baseColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.Tier1Item);
				primeScrapDefT1.darkColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.Tier1ItemDark);
				primeScrapDefT1.interactContextToken = "PRIMESCRAP_PICKUP_CONTEXT";
				list.Add(primeScrapDefT1);

				primeScrapDefT2.internalName = "PrimeScrap.Coin1";
				primeScrapDefT2.coinValue = 3;
				primeScrapDefT2.nameToken = "PICKUP_PRIMESCRAP_COIN";
				primeScrapDefT2.displayPrefab = primeScrap;
				primeScrapDefT2.dropletDisplayPrefab = RoR2.LegacyResourcesAPI.Load<UnityEngine.GameObject>("Prefabs/ItemPickups/Tier2Orb");
				primeScrapDefT2.baseColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.Tier2Item);
				primeScrapDefT2.darkColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.Tier2ItemDark);
				primeScrapDefT2.interactContextToken = "PRIMESCRAP_PICKUP_CONTEXT";
				list.Add(primeScrapDefT2);

				primeScrapDefT3.internalName = "PrimeScrap.Coin2";
				primeScrapDefT3.coinValue = 10;
				primeScrapDefT3.nameToken = "PICKUP_PRIMESCRAP_COIN";
				primeScrapDefT3.displayPrefab = primeScrap;
				primeScrapDefT3.dropletDisplayPrefab = RoR2.LegacyResourcesAPI.Load<UnityEngine.GameObject>("Prefabs/ItemPickups/Tier3Orb");
				primeScrapDefT3.baseColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.Tier3Item);
				primeScrapDefT3.darkColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.Tier3ItemDark);
				primeScrapDefT3.interactContextToken = "PRIMESCRAP_PICKUP_CONTEXT";
				list.Add(primeScrapDefT3);

				primeScrapDefBoss.internalName = "PrimeScrap.Coin3";
				primeScrapDefBoss.coinValue = 5;
				primeScrapDefBoss.nameToken = "PICKUP_PRIMESCRAP_COIN";
				primeScrapDefBoss.displayPrefab = primeScrap;
				primeScrapDefBoss.dropletDisplayPrefab = RoR2.LegacyResourcesAPI.Load<UnityEngine.GameObject>("Prefabs/ItemPickups/BossOrb");
				primeScrapDefBoss.baseColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.BossItem);
				primeScrapDefBoss.darkColor = RoR2.ColorCatalog.GetColor(RoR2.ColorCatalog.ColorIndex.BossItemDark);
				primeScrapDefBoss.interactContextToken = "PRIMESCRAP_PICKUP_CONTEXT";
				list.Add(primeScrapDefBoss);
			};

			// The manager prefab is registered for networking. The UI root below is only loaded
			// and stored, not registered.
			primeScrapManager = bundle.LoadAsset<GameObject>("PrimeScrapManager");
			PlasmaUtils.RegisterNetworkPrefab(primeScrapManager);

			uiPrimeScrap = bundle.LoadAsset<GameObject>("PrimeScrapRoot");

			materialMaker = bundle.LoadAsset<GameObject>("MaterialMaker");

			// The skill def and the two Loader entity states it uses are added together, so the
			// state types the skill needs are in the pack.
			megatonPunchDef = bundle.LoadAsset<RoR2.Skills.SkillDef>("skillLoaderMegatonPunch");
			contentPack.skillDefs.Add(megatonPunchDef);
			contentPack.entityStateTypes.Add(typeof(EntityStates.Loader.ChargeMegatonPunch));
			contentPack.entityStateTypes.Add(typeof(EntityStates.Loader.SwingMegatonPunch));
			// The three item defs are added to the pack without any config switch.
			relicOfVolatilityDef = bundle.LoadAsset<ItemDef>("RelicOfVolatility");
			essenceOfTarDef = bundle.LoadAsset<ItemDef>("EssenceOfTar");
			tarCorruptionHiddenDef = bundle.LoadAsset<ItemDef>("HiddenTarCorruptionItem");

			contentPack.itemDefs.Add(relicOfVolatilityDef);
			contentPack.itemDefs.Add(essenceOfTarDef);
			contentPack.itemDefs.Add(tarCorruptionHiddenDef);

			emptyRelicDef = bundle.LoadAsset<ItemDef>("EmptyRelic");
			contentPack.itemDefs.Add(emptyRelicDef);

			sagesBookDef = bundle.LoadAsset<ItemDef>("SagesBook");
			sagesBookDisplay = bundle.LoadAsset<GameObject>("DisplaySagesBook");
			contentPack.itemDefs.Add(sagesBookDef);

			// Only stored here; no step in Init adds this material to the pack.
			essenceOfTarOverlay = bundle.LoadAsset<Material>("matEssenceOfTarOverlay");

			// With disableVoidStompers on, none of these assets are loaded, so voidStompersDef,
			// voidStompersDisplay and voidStompersController stay null.
			if (!VF2ConfigManager.disableVoidStompers.Value)
			{
			voidStompersDef = bundle.LoadAsset<ItemDef>("VoidStompers");
			voidStompersDisplay = bundle.LoadAsset<GameObject>("DisplayVoidStompers");
			voidStompersController = bundle.LoadAsset<GameObject>("VoidStompersController");
			PlasmaUtils.RegisterNetworkPrefab(voidStompersController);
			contentPack.itemDefs.Add(voidStompersDef);
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.VoidStompers.VoidStompersCharge));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.VoidStompers.VoidStompersExplode));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.VoidStompers.VoidStompersCooldown));
			}

			PlasmaLog.Log("Registered itemdefs.");

			// For each interactable spawn card, the card's prefab is registered for networking;
			// the card itself does not go into the pack.
			iscShatteredTeleporter = bundle.LoadAsset<InteractableSpawnCard>("iscShatteredTeleporter");
            PlasmaUtils.RegisterNetworkPrefab(iscShatteredTeleporter.prefab);

			PlasmaLog.Log("Found iscShatteredTeleporter");

			iscLooseRelic = bundle.LoadAsset<InteractableSpawnCard>("iscLooseRelic");
			PlasmaUtils.RegisterNetworkPrefab(iscLooseRelic.prefab);

			PlasmaLog.Log("Found iscLooseRelic");

			iscSagesShrine = bundle.LoadAsset<InteractableSpawnCard>("iscSagesShrine");
			PlasmaUtils.RegisterNetworkPrefab(iscSagesShrine.prefab);

			// VolatilityBlast is added as an entity state type without a config switch.
			contentPack.entityStateTypes.Add(typeof(VolatilityBlast));

			PlasmaLog.Log("Found VolatilityBlast");

			// The master prefab is both registered for networking and added to the pack's master
			// list.
			relicEnergyMaster = bundle.LoadAsset<GameObject>("RelicOfVolatilityMaster");

            PlasmaUtils.RegisterNetworkPrefab(relicEnergyMaster);
			contentPack.masterPrefabs.Add(relicEnergyMaster);

			PlasmaLog.Log("Registered master RelicOfVolatility");

			relicEnergyBody = bundle.LoadAsset<GameObject>("RelicOfVolatilityBody");
            // A body asset without a NetworkIdentity gets one before registration, because UNet
            // only spawns prefabs that carry that component.
            if (!relicEnergyBody.GetComponent<NetworkIdentity>())
            {
				relicEnergyBody.AddComponent<NetworkIdentity>();
            }
			
            PlasmaUtils.RegisterNetworkPrefab(relicEnergyBody);
			contentPack.bodyPrefabs.Add(relicEnergyBody);

			PlasmaLog.Log("Registered body RelicOfVolatility");

			// With disableSanctumWisp on, the whole block is skipped, and every sanctum wisp field
			// stays null.
			if (!VF2ConfigManager.disableSanctumWisp.Value)
			{
			sanctumWispMaster = bundle.LoadAsset<GameObject>("SanctumWispMonsterMaster");
			PlasmaUtils.RegisterNetworkPrefab(sanctumWispMaster);
			contentPack.masterPrefabs.Add(sanctumWispMaster);

			PlasmaLog.Log("Registered master SanctumWispMonster");

			sanctumWispBody = bundle.LoadAsset<GameObject>("SanctumWispBody");
            if (!sanctumWispBody.GetComponent<NetworkIdentity>())
            {
				sanctumWispBody.AddComponent<NetworkIdentity>();
            }
            
			PlasmaUtils.RegisterNetworkPrefab(sanctumWispBody);
			contentPack.bodyPrefabs.Add(sanctumWispBody);

			PlasmaLog.Log("Registered body SanctumWispBody");

			// The model is reached through the body's ModelLocator. Item displays are registered
			// only when that model has a CharacterModel.
			CharacterModel sanctumWispModel = sanctumWispBody.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();

			if (sanctumWispModel)
            {
				SanctumWispItemDisplays.RegisterDisplays(sanctumWispModel);
            }

			sanctumWispFireRamp = bundle.LoadAsset<Texture>("texRampSanctumWisp");

			// This monster's state types come from two namespaces: the IncineratorWisp charge and
			// fire states, and the SanctumWisp buff and death states.
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.IncineratorWisp.IncineratorWispChargeCannons));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.IncineratorWisp.IncineratorWispFireCannons));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.IncineratorWisp.IncineratorWispChargeInferno));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.IncineratorWisp.IncineratorWispFireInferno));
			contentPack.entityStateTypes.Add(typeof(VF2PortEntityStates.SanctumWisp.SanctumWispBuff));
			contentPack.entityStateTypes.Add(typeof(VF2PortEntityStates.SanctumWisp.SanctumWispDeath));

			// The skill defs are each family's defaultSkillDef, so these families must already
			// hold their skills in the bundle. Both the defs and the families then go into the
			// pack.
			skfmSanctumWispPrimary = bundle.LoadAsset<RoR2.Skills.SkillFamily>("skfmSanctumWispPrimary");
			skfmSanctumWispSecondary = bundle.LoadAsset<RoR2.Skills.SkillFamily>("skfmSanctumWispSecondary");
			skdfSanctumWispFireCannon = skfmSanctumWispPrimary.defaultSkillDef;
			skdfSanctumWispBuff = skfmSanctumWispSecondary.defaultSkillDef;

			contentPack.skillDefs.Add(skdfSanctumWispFireCannon);
			contentPack.skillDefs.Add(skdfSanctumWispBuff);
			contentPack.skillFamilies.Add(skfmSanctumWispPrimary);
			contentPack.skillFamilies.Add(skfmSanctumWispSecondary);

			sanctumWispWard = bundle.LoadAsset<BuffDef>("bfdfSanctumWispWard");

			contentPack.buffDefs.Add(sanctumWispWard);

			// The projectile is registered for networking and added to the pack's projectile list.
			SanctumWispProjectile = bundle.LoadAsset<GameObject>("SanctumWispProjectile");
			PlasmaUtils.RegisterNetworkPrefab(SanctumWispProjectile);

			contentPack.projectilePrefabs.Add(SanctumWispProjectile);

			SanctumWispExplosion = bundle.LoadAsset<GameObject>("SanctumWispExplosion");
			// Effects like this one go through R2API's ContentAddition rather than into
			// contentPack.
			ContentAddition.AddEffect(SanctumWispExplosion);

			logbookSanctumWisp = bundle.LoadAsset<UnlockableDef>("Logs.SanctumWispBody.0");

			contentPack.unlockableDefs.Add(logbookSanctumWisp);
			}

			// The worm shard and the solar flare stay loaded whichever monster is switched off.
			WormEnergyShard = bundle.LoadAsset<GameObject>("WormEnergyShard");
			PlasmaUtils.RegisterNetworkPrefab(WormEnergyShard);
			contentPack.projectilePrefabs.Add(WormEnergyShard);

			ExplosionSolarFlare = bundle.LoadAsset<GameObject>("ExplosionSolarFlare");
			ContentAddition.AddEffect(ExplosionSolarFlare);

			// With disableFrostWisp on, the block is skipped and frostWispDirectorCardHolder stays
			// unset.
			if (!VF2ConfigManager.disableFrostWisp.Value)
			{
			cscFrostWisp = bundle.LoadAsset<CharacterSpawnCard>("cscFrostWisp");

			frostWispMaster = bundle.LoadAsset<GameObject>("FrostWispMonsterMaster");
			PlasmaUtils.RegisterNetworkPrefab(frostWispMaster);
			contentPack.masterPrefabs.Add(frostWispMaster);

			PlasmaLog.Log("Registered master FrostWispMonsterMaster");

			frostWispBody = bundle.LoadAsset<GameObject>("FrostWispBody");
			if (!frostWispBody.GetComponent<NetworkIdentity>())
			{
				frostWispBody.AddComponent<NetworkIdentity>();
			}

			PlasmaUtils.RegisterNetworkPrefab(frostWispBody);
			contentPack.bodyPrefabs.Add(frostWispBody);

			PlasmaLog.Log("Registered body FrostWispBody");

			// Item displays are registered only when the model reached through ModelLocator has a
			// CharacterModel.
			CharacterModel frostWispModel = frostWispBody.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();

			if (frostWispModel)
			{
				FrostWispItemDisplays.RegisterDisplays(frostWispModel);
			}

			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.FrostWisp.FrostPillarCharge));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.FrostWisp.FrostPillarRecover));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.FrostWisp.FrostWispDeath));
			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.FrostWisp.FrostWispSpawn));

			skfmFrostWispPrimary = bundle.LoadAsset<RoR2.Skills.SkillFamily>("skfmFrostWisp");
			// The frost blast skill is the family's first variant. An empty variants array would
			// throw here.
			skdfFrostWispFrostBlast = skfmFrostWispPrimary.variants[0].skillDef;

			contentPack.skillDefs.Add(skdfFrostWispFrostBlast);
			contentPack.skillFamilies.Add(skfmFrostWispPrimary);

			logbookFrostWisp = bundle.LoadAsset<UnlockableDef>("Logs.FrostWispBody.0");

			contentPack.unlockableDefs.Add(logbookFrostWisp);

			frostBlastProjectile = bundle.LoadAsset<GameObject>("FrostZoneProjectile");
			// The projectile keeps its bundle settings except the explosion effect, which is
			// replaced by the game's affixwhiteexplosion prefab loaded from its legacy path.
			frostBlastProjectile.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().explosionEffect = RoR2.LegacyResourcesAPI.Load<GameObject>("prefabs/effects/impacteffects/affixwhiteexplosion");
			PlasmaUtils.RegisterNetworkPrefab(frostBlastProjectile);

			frostPillarProjectile = bundle.LoadAsset<GameObject>("WispIcePillarProjectile");
			// The pillar gets both a game explosion effect and the game's ice pillar rumble sound
			// as its lifetime expiry sound.
			frostPillarProjectile.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().explosionEffect = RoR2.LegacyResourcesAPI.Load<GameObject>("prefabs/effects/omnieffect/omniimpactvfxfrozen");
			frostPillarProjectile.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().lifetimeExpiredSound = RoR2.LegacyResourcesAPI.Load<NetworkSoundEventDef>("networksoundeventdefs/nsemageicepillarrumble");
			PlasmaUtils.RegisterNetworkPrefab(frostPillarProjectile);

			contentPack.projectilePrefabs.Add(frostBlastProjectile);
			contentPack.projectilePrefabs.Add(frostPillarProjectile);

			frostWispSpawnEffect = bundle.LoadAsset<GameObject>("FrostWispSpawnEffect");

			// This effect goes into the pack's effectDefs directly as a new EffectDef. The other
			// effects in Init go through ContentAddition.AddEffect instead.
			contentPack.effectDefs.Add(new RoR2.EffectDef(frostWispSpawnEffect));

			frostWispMuzzleflash = bundle.LoadAsset<GameObject>("FrostWispMuzzleflash");
			ContentAddition.AddEffect(frostWispMuzzleflash);

			// Weight 2 and a minimum of zero completed stages, so the card can be picked from the
			// first stage, at standard spawn distance.
			DirectorCard dc = new DirectorCard
			{
				spawnCard = cscFrostWisp,
				selectionWeight = 2,
				preventOverhead = false,
				minimumStageCompletions = 0,
				spawnDistance = DirectorCore.MonsterSpawnDistance.Standard
            };

			// Wraps the same card with the Champions category. This holder is what
			// DirectorAPI_MonsterActions adds to a stage list.
			frostWispDirectorCardHolder = new R2API.DirectorAPI.DirectorCardHolder
			{
				Card = dc,
				MonsterCategory = R2API.DirectorAPI.MonsterCategory.Champions
			};

			// The card is filed under Minibosses for four stage names. One of them is the
			// simulacrum name that CommonStages builds from frozenwall.
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dc, "Minibosses", "frozenwall");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dc, "Minibosses", CommonStages.Simulacrum("frozenwall"));
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dc, "Minibosses", "wispgraveyard");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dc, "Minibosses", "snowyforest");
			}

			// With disableCoilGolem on, the whole block is skipped and the coil golem fields stay
			// null.
			if (!VF2ConfigManager.disableCoilGolem.Value)
			{
			coilGolemMaster = bundle.LoadAsset<GameObject>("CoilGolemMonsterMaster");
			PlasmaUtils.RegisterNetworkPrefab(coilGolemMaster);
			contentPack.masterPrefabs.Add(coilGolemMaster);

			PlasmaLog.Log("Registered master CoilGolemMonsterMaster");

			coilGolemBody = bundle.LoadAsset<GameObject>("CoilGolemBody");
			if (!coilGolemBody.GetComponent<NetworkIdentity>())
			{
				coilGolemBody.AddComponent<NetworkIdentity>();
			}

			PlasmaUtils.RegisterNetworkPrefab(coilGolemBody);
			contentPack.bodyPrefabs.Add(coilGolemBody);

			PlasmaLog.Log("Registered body CoilGolemBody");

			contentPack.entityStateTypes.Add(typeof(ForgottenRelicsEntityStates.CoilGolem.DeathState));

			cscCoilGolem = bundle.LoadAsset<CharacterSpawnCard>("cscCoilGolem");

			coilGolemImpactExplosion = bundle.LoadAsset<GameObject>("CoilGolemExplosion");
			ContentAddition.AddEffect(coilGolemImpactExplosion);

			// This ramp texture is used only to recolor the burrow effect clone below.
			Texture texRampGolemElectricBlue = bundle.LoadAsset<Texture>("texRampGolemElectric");

			// The burrow effect is a clone of the game's ElectricWurmBurrow prefab; the false
			// argument keeps the clone out of network registration. The edits below are made on
			// the clone's renderers.
			coilGolemBurrow = PrefabAPI.InstantiateClone(RoR2.LegacyResourcesAPI.Load<GameObject>("prefabs/effects/ElectricWurmBurrow"), "CoilGolemBurrow", false);
			// Two particle renderers are found by fixed child indexes: child 0, then its children
			// 6 and 5. Each gets a copy of its first material with _RemapTex set to the ramp
			// texture. These indexes depend on the game prefab's hierarchy.
			ParticleSystemRenderer psr = coilGolemBurrow.transform.GetChild(0).GetChild(6).GetComponent<ParticleSystemRenderer>();
			psr.materials[0] = UnityEngine.Object.Instantiate(psr.materials[0]);
			psr.materials[0].SetTexture("_RemapTex", texRampGolemElectricBlue);
			psr = coilGolemBurrow.transform.GetChild(0).GetChild(5).GetComponent<ParticleSystemRenderer>();
			psr.materials[0] = UnityEngine.Object.Instantiate(psr.materials[0]);
			psr.materials[0].SetTexture("_RemapTex", texRampGolemElectricBlue);
			ContentAddition.AddEffect(coilGolemBurrow);

			logbookCoilGolem = bundle.LoadAsset<UnlockableDef>("Logs.CoilGolemBody.0");

			contentPack.unlockableDefs.Add(logbookCoilGolem);

			// Weight 1 and a minimum of one completed stage, so the coil golem cannot be picked on
			// the first stage; it spawns at the far distance.
			DirectorCard dccg = new DirectorCard
			{
				spawnCard = cscCoilGolem,
				selectionWeight = 1,
				preventOverhead = false,
				minimumStageCompletions = 1,
				spawnDistance = DirectorCore.MonsterSpawnDistance.Far
			};

			// The card is filed under Minibosses for eleven stage names, counting the two
			// simulacrum names built by CommonStages.
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "golemplains");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", CommonStages.Simulacrum("golemplains"));
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "golemplains2");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "artifactworld");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "blackbeach2");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "blackbeach");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "frozenwall");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", CommonStages.Simulacrum("frozenwall"));
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "snowyforest");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "rootjungle");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dccg, "Minibosses", "foggyswamp");
			}

			// Everything from here to the end of Init has no config switch, so the bell tower
			// content is always registered.
			beamEffect = bundle.LoadAsset<GameObject>("BellBeam");
			PlasmaUtils.RegisterNetworkPrefab(beamEffect);

			// The stomp particles are only loaded and stored. The death particles are also
			// registered as an effect.
			brassMonolithStompParticles = bundle.LoadAsset<GameObject>("StompParticles");

			brassMonolithDeathParticles = bundle.LoadAsset<GameObject>("BrassMonolithDeathParticles");
			ContentAddition.AddEffect(brassMonolithDeathParticles);

			itemTempStun = bundle.LoadAsset<ItemDef>("itemTempStun");

			contentPack.itemDefs.Add(itemTempStun);

			bodyBellTower = bundle.LoadAsset<GameObject>("BodyBellTower");

			masterMonsterBellTower = bundle.LoadAsset<GameObject>("BellTowerMonsterMaster");
			masterMonsterBellMinion = bundle.LoadAsset<GameObject>("BellMinionMonsterMaster");

			// The minion master spawns the game's BellBody instead of a bundle body, and its
			// BaseAI component is disabled on the prefab.
			masterMonsterBellMinion.GetComponent<CharacterMaster>().bodyPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/BellBody");
			masterMonsterBellMinion.GetComponent<BaseAI>().enabled = false;

			cscBellTower = bundle.LoadAsset<CharacterSpawnCard>("cscBellTower");
			cscBellMinion = bundle.LoadAsset<CharacterSpawnCard>("cscBellMinion");

			logbookBellTower = bundle.LoadAsset<UnlockableDef>("Logs.BodyBellTower.0");

			PlasmaUtils.RegisterNetworkPrefab(bodyBellTower);
			contentPack.bodyPrefabs.Add(bodyBellTower);
			PlasmaLog.Log("Registered bodyBellTower");

			PlasmaUtils.RegisterNetworkPrefab(masterMonsterBellTower);
			PlasmaUtils.RegisterNetworkPrefab(masterMonsterBellMinion);
			contentPack.masterPrefabs.Add(masterMonsterBellTower);
			contentPack.masterPrefabs.Add(masterMonsterBellMinion);
			PlasmaLog.Log("Registered masterMonsterBellTower");
			PlasmaLog.Log("Registered masterMonsterBellMinion");

			contentPack.unlockableDefs.Add(logbookBellTower);

			// Both ModelLocator and its model transform are checked before looking for the
			// CharacterModel. A missing piece only logs a warning, and the bell tower then has no
			// item displays.
			ModelLocator modelLocator = bodyBellTower.GetComponent<ModelLocator>();
			if (modelLocator != null && modelLocator.modelTransform != null)
			{
				CharacterModel characterModel = modelLocator.modelTransform.GetComponent<CharacterModel>();
				if (characterModel != null)
				{
					BellTowerItemDisplays.RegisterDisplays(characterModel);
				}
				else
				{
					Debug.LogWarning("[VF2Plugin]: Failed to find BellTower CharacterModel!");
				}
			}
			else
			{
				Debug.LogWarning("[VF2Plugin]: Failed to find BellTower ModelLocator!");
			}

			// The three ball projectiles and the shockwave are each registered for networking and
			// then added to the pack's projectile list.
			projectileBTBallSimple = bundle.LoadAsset<GameObject>("BellTowerBallSimple");
			PlasmaUtils.RegisterNetworkPrefab(projectileBTBallSimple);

			projectileBTBallCharge = bundle.LoadAsset<GameObject>("BellTowerBallCharge");
			PlasmaUtils.RegisterNetworkPrefab(projectileBTBallCharge);

			projectileBTBallMini = bundle.LoadAsset<GameObject>("BellTowerBallMini");
			PlasmaUtils.RegisterNetworkPrefab(projectileBTBallMini);

			contentPack.projectilePrefabs.Add(projectileBTBallSimple);
			contentPack.projectilePrefabs.Add(projectileBTBallCharge);
			contentPack.projectilePrefabs.Add(projectileBTBallMini);

			projectileBTShockwaveLarge = bundle.LoadAsset<GameObject>("BellTowerShockwaveLarge");
			PlasmaUtils.RegisterNetworkPrefab(projectileBTShockwaveLarge);
			contentPack.projectilePrefabs.Add(projectileBTShockwaveLarge);

			skfmBTPrimary = bundle.LoadAsset<RoR2.Skills.SkillFamily>("skfmBTPrimary");
			skfmBTSecondary = bundle.LoadAsset<RoR2.Skills.SkillFamily>("skfmBTSecondary");
			skfmBTUtility = bundle.LoadAsset<RoR2.Skills.SkillFamily>("skfmBTUtility");
			skfmBTSpecial = bundle.LoadAsset<RoR2.Skills.SkillFamily>("skfmBTSpecail");

			// Each skill def is the first variant of its family, read straight from the bundle
			// assets. An empty variants array on any family throws here.
			skdfBTBallSimple = skfmBTPrimary.variants[0].skillDef;
			skdfBTSlam = skfmBTSecondary.variants[0].skillDef;
			skdfBTBallCharge = skfmBTUtility.variants[0].skillDef;
			skdfBTSummon = skfmBTSpecial.variants[0].skillDef;

			contentPack.skillFamilies.Add(skfmBTPrimary);
			contentPack.skillFamilies.Add(skfmBTSecondary);
			contentPack.skillFamilies.Add(skfmBTUtility);
			contentPack.skillFamilies.Add(skfmBTSpecial);

			contentPack.skillDefs.Add(skdfBTBallSimple);
			contentPack.skillDefs.Add(skdfBTSlam);
			contentPack.skillDefs.Add(skdfBTBallCharge);
			contentPack.skillDefs.Add(skdfBTSummon);

			// All eight bell tower state types go into the pack, including the spawn, death, stomp
			// and summon states the skills and body use.
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTSpawn));
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTFireBasic));
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTFireBallCharge));
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTMinionDelayedSpawn));
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTSummon));
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTStomp));
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTDeath));
			contentPack.entityStateTypes.Add(typeof(BTEntityStates.BellTower.BTSummonAny));

			// Weight 1, no completed-stage minimum and standard distance. The helper calls below
			// file it under Champions.
			DirectorCard dcbt = new DirectorCard
			{
				spawnCard = cscBellTower,
				selectionWeight = 1,
				preventOverhead = false,
				minimumStageCompletions = 0,
				spawnDistance = DirectorCore.MonsterSpawnDistance.Standard
			};

			// The card is filed for six stage names, two of them simulacrum names built by
			// CommonStages.
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dcbt, "Champions", "dampcavesimple");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dcbt, "Champions", CommonStages.Simulacrum("dampcavesimple"));
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dcbt, "Champions", "shipgraveyard");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dcbt, "Champions", "skymeadow");
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dcbt, "Champions", CommonStages.Simulacrum("skymeadow"));
			SpikestripExpansionDirectorHelper.RegisterSpikestripMonster(dcbt, "Champions", "foggyswamp");
		}

		/// <summary>
		/// The signature fits AsyncOperation.completed, so the method can run after a scene load
		/// finishes. It reads the skymeadow scene, which must already be loaded. It turns two root
		/// objects into prefabs SMSkyboxClose and SMSkyboxMain, then unloads the scene. Root
		/// objects that match neither name are only logged.
		/// </summary>
		public static void ExtractSkyMeadowAssets(UnityEngine.AsyncOperation ao)
		{
			try
			{
				PlasmaLog.Log("Getting Skybox");
				// For a scene that is not loaded, GetSceneByName returns an invalid scene, and
				// reading its root objects throws. That exception lands in the catch below.
				Scene sc = SceneManager.GetSceneByName("skymeadow");
				PlasmaLog.Log("Loaded scene: " + sc.ToString());
				GameObject[] SMGO = sc.GetRootGameObjects();
				PlasmaLog.Log("Scene contains: ");
				// Root objects are matched by substring. If several roots match one name, the
				// later one overwrites the prefab field.
				for (int i = 0; i < SMGO.Length; i++)
				{
					if (SMGO[i].name.Contains("HOLDER: Weather Set 1"))
					{
						PlasmaLog.Log("    (" + i.ToString() + "): " + SMGO[i].name + " - Found skybox1!");
						// A copy is edited rather than the scene object itself. The copy is placed
						// at the origin with no rotation.
						GameObject SMTempHolder1 = UnityEngine.Object.Instantiate(SMGO[i], Vector3.zero, Quaternion.identity);

						// Children are removed highest index first, so removing child 6 does not
						// shift the positions of children 1 and 0. DestroyImmediate is used
						// because the clone is taken on the next line, and a deferred Destroy
						// would leave the children in it.
						UnityEngine.Object.DestroyImmediate(SMTempHolder1.transform.GetChild(6).gameObject);
						UnityEngine.Object.DestroyImmediate(SMTempHolder1.transform.GetChild(1).gameObject);
						UnityEngine.Object.DestroyImmediate(SMTempHolder1.transform.GetChild(0).gameObject);
						// The false argument keeps the prefab out of network registration.
						SMSkyboxClose = PrefabAPI.InstantiateClone(SMTempHolder1, "SMSkyboxClose", false);
						PlasmaLog.Log("Created Prefab: " + SMSkyboxClose.name);

						// The temporary copy is no longer needed once the prefab exists, so a
						// deferred Destroy is enough here.
						UnityEngine.Object.Destroy(SMTempHolder1);
						PlasmaLog.Log("Skybox1 found sucessfully!");
					}
					else if (SMGO[i].name.Contains("SMSkyboxPrefab"))
                    {
						PlasmaLog.Log("    (" + i.ToString() + "): " + SMGO[i].name + " - Found skybox2!");
						GameObject SMTempHolder1 = UnityEngine.Object.Instantiate(SMGO[i], Vector3.zero, Quaternion.identity);

						// Child 1 of the copy is scaled by 1.4 on every axis before the prefab is
						// taken from it.
						SMTempHolder1.transform.GetChild(1).localScale = new Vector3(1.4f, 1.4f, 1.4f);
						SMSkyboxMain = PrefabAPI.InstantiateClone(SMTempHolder1, "SMSkyboxMain", false);
						PlasmaLog.Log("Created Prefab: " + SMSkyboxMain.name);

						UnityEngine.Object.Destroy(SMTempHolder1);
						PlasmaLog.Log("Skybox2 found sucessfully!");
					}
					else
                    {
						PlasmaLog.Log("    (" + i.ToString() + "): " + SMGO[i].name);
					}
				}
				PlasmaLog.Log("Unloading skymeadow scene - isLoaded: " + sc.isLoaded.ToString());
				// Unloading is asynchronous, so the isLoaded value logged on the next line may
				// still read true.
				SceneManager.UnloadSceneAsync(sc);
				PlasmaLog.Log("isLoaded: " + sc.isLoaded.ToString());
			}
			catch (Exception e)
			{
				// On any error, the method logs it and then still tries to unload skymeadow, so a
				// failed extraction does not leave the scene loaded.
				Debug.LogError("[VF2Plugin]: Error in Asyc: " + e.ToString());

				// A nested try keeps a second failure during this unload from escaping the
				// handler; that failure is only logged.
				try
				{
					PlasmaLog.Log("Attempting to unload extra scene.");
					Scene sc = SceneManager.GetSceneByName("skymeadow");
					SceneManager.UnloadSceneAsync(sc);

					if (sc.isLoaded)
					{
						Debug.LogError("[VF2Plugin]: Could not unload additional scene! MAY EFFECT GAME PERFORMANCE!");
					}
					else
					{
						PlasmaLog.Log("Unloaded extra scene sucessfully!");
					}
				}
				catch (Exception e2)
				{
					Debug.LogError("[VF2Plugin]: Error unloading additional scene! MAY EFFECT GAME PERFORMANCE! Error: " + e2.ToString());
				}
			}
		}

		/// <summary>
		/// The stage goes into the pack and into the game's stage pool its stage order names (1 to
		/// 5; none otherwise). As a variant of another stage it shares that stage's slot: each
		/// takes half of the slot's weight.
		/// </summary>
		private static void RegisterStage(SceneDef sceneDef, string variantOf = null)
		{
			// The scene def is added to the pack before the range check, so a stage with an
			// out-of-range stageOrder, for example 0 or 6, is in the pack but in no pool.
			contentPack.sceneDefs.Add(sceneDef);
			// Five addressable pool keys, one per stage order. stageOrder 1 picks the first key
			// and stageOrder 5 the last.
			string[] stagePools = { "f29d26a41a237d442b128887018341d3", "d44f256f31b98be45bbaeab9a6629b22", "b51820fb42ac86548a66eed8e8116cdc", "9bbbffc3a699dee4a88a283b8421d6a8", "bc7ac47b4f9fefe4581293809704fcb9" };
			if (sceneDef.stageOrder < 1 || sceneDef.stageOrder > stagePools.Length)
			{
				return;
			}
			// WaitForCompletion blocks until the pool asset is loaded.
			SceneCollection pool = Addressables.LoadAssetAsync<SceneCollection>(stagePools[sceneDef.stageOrder - 1]).WaitForCompletion();
			// The entries are copied into a new list. The pool changes only when SetSceneEntries
			// writes the whole list back at the end.
			List<SceneCollection.SceneEntry> entries = new List<SceneCollection.SceneEntry>(pool._sceneEntries);
			SceneCollection.SceneEntry entry = new SceneCollection.SceneEntry { sceneDef = sceneDef, weight = 1f };
			// Entries with no sceneDef are skipped. With variantOf null, a slot is found only if
			// an entry's baseSceneName is also null.
			int slot = entries.FindIndex(e => e.sceneDef && e.sceneDef.baseSceneName == variantOf);
			if (slot >= 0)
			{
				// The entry is read, halved and written back into the list, so the new weight
				// stays in the list. Example: a skymeadow entry with weight 1 becomes 0.5, and the
				// new stage gets 0.5 too, so the slot keeps a total weight of 1.
				SceneCollection.SceneEntry shared = entries[slot];
				shared.weight /= 2f;
				entries[slot] = shared;
				entry.weight = shared.weight;
			}
			// Without a matching slot, the new entry keeps weight 1, and the other entries stay as
			// they were.
			entries.Add(entry);
			pool.SetSceneEntries(entries);
		}

		private static void AddCustomContent(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
		{
			// A new provider is created on every collection, but all instances read the same
			// static contentPack.
			addContentPackProvider(new VF2ContentPackProvider());
		}

		/// <summary>
		/// Nothing needs finishing, so progress is reported as complete at once.
		/// </summary>
		public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
		{
			args.ReportProgress(1f);
			yield break;
		}

		public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
		{
			// Copies everything Init added into the output pack. Content added after this runs is
			// not part of that output.
			ContentPack.Copy(contentPack, args.output);
			args.ReportProgress(1f);
			yield break;
		}

		/// <summary>
		/// No static content is loaded here; progress is reported as complete at once.
		/// </summary>
		public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
		{
			args.ReportProgress(1f);
			yield break;
		}

		/// <summary>
		/// Scans a director stage list for certain spawn cards and adds the bell tower, coil golem
		/// or frost wisp card holders when the list meets their condition. Example: a list with
		/// cscBell but no cscBellTower gets bellTowerDirectorCardHolder if that holder is set.
		/// </summary>
		private static void DirectorAPI_MonsterActions(RoR2.DccsPool dccsPool, List<R2API.DirectorAPI.DirectorCardHolder> list, R2API.DirectorAPI.StageInfo stage)
		{
			PlasmaLog.Log("checking for spawncard...");

			//INTERNAL SETUP
			bool foundBell = false;
			bool foundTower = false;
			bool foundGolem = false;
			bool foundCoilGolem = false;
			bool foundFrostWisp = false;

			// The game's bell and golem spawn cards are loaded on every call, to be compared by
			// reference against the cards in the list.
			CharacterSpawnCard cscBell = RoR2.LegacyResourcesAPI.Load<RoR2.CharacterSpawnCard>("spawncards/characterspawncards/cscBell");
            CharacterSpawnCard cscGolem = RoR2.LegacyResourcesAPI.Load<RoR2.CharacterSpawnCard>("spawncards/characterspawncards/cscgolem");

            // Holders whose Card is null are skipped. Each card sets at most one flag, because the
            // tests are chained with else.
            foreach (R2API.DirectorAPI.DirectorCardHolder dir in list)
            {
				if (dir.Card != null)
                {
					if (dir.Card.spawnCard == cscBell)
					{
						foundBell = true;
						PlasmaLog.Log("has bell = true");
					}
					else if (dir.Card.spawnCard == cscBellTower)
					{
						foundTower = true;
						PlasmaLog.Log("has bellTower = true");
					}
                    else if (dir.Card.spawnCard == cscGolem)
                    {
                        foundGolem = true;
                        PlasmaLog.Log("has golem = true");
                    }
                    else if (dir.Card.spawnCard == cscCoilGolem)
                    {
                        foundCoilGolem = true;
                        PlasmaLog.Log("has coilgolem = true");
                    }
					else if (dir.Card.spawnCard == cscFrostWisp)
					{
						foundFrostWisp = true;
						PlasmaLog.Log("has frostwisp = true");
					}
				}
			}

			// Each addition also requires that the card is not already in the list, so a list is
			// never given the same one of these cards twice.
			if (!foundTower && foundBell && bellTowerDirectorCardHolder != null)
			{
				list.Add(bellTowerDirectorCardHolder);
			}

			// The coil golem holder is added only when the list has the game's golem card but no
			// coil golem card.
			if (!foundCoilGolem && foundGolem && coilGolemDirectorCardHolder != null)
			{
				list.Add(coilGolemDirectorCardHolder);
			}

			// The frost wisp is tied to fixed stages rather than to another monster: five named
			// stages, plus any custom stage whose name token is STAGE_FORGOTTENHAVEN_NAME.
			if (!foundFrostWisp)
            {
				if (
					stage.stage == R2API.DirectorAPI.Stage.RallypointDelta ||
					stage.stage == R2API.DirectorAPI.Stage.ScorchedAcres ||
					stage.stage == R2API.DirectorAPI.Stage.VoidCell ||
					stage.stage == R2API.DirectorAPI.Stage.SiphonedForest ||
					stage.stage == R2API.DirectorAPI.Stage.CommencementSimulacrum ||
					stage.CustomStageName == "STAGE_FORGOTTENHAVEN_NAME") // fh
                {
					// The holder is unset when the frost wisp block in Init was skipped, and then
					// nothing is added.
					if (frostWispDirectorCardHolder != null)
                    {
						list.Add(frostWispDirectorCardHolder);
					}
                }
            }
		}

		/// <summary>
		/// Builds a fresh rule dictionary on each call, keyed by character model name, with one
		/// parented rule each. sagesBookDisplay is set in Init, so when this runs before Init every
		/// rule gets a null follower prefab.
		/// </summary>
		public static void HandleIDRsSagesBook()
        {
			// Starts from an empty rule array, so the dictionary holds only the per-model entries
			// added below.
			sagesBookItemDisplayRuleDict = new R2API.ItemDisplayRuleDict(Array.Empty<RoR2.ItemDisplayRule>());

			sagesBookItemDisplayRuleDict.Add("mdlCommandoDualies",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							// Every rule parents the display to a named child of the model and
							// places it with a local position, rotation and scale. Most models use
							// Chest with scale 1.5 to 2; the exceptions follow.
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.25f, 0.6f, -0.4f),
							localAngles = new UnityEngine.Vector3(0f, 2f, 30f),
							localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlHuntress",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.08843f, 0.22026f, -0.35714f),
							localAngles = new UnityEngine.Vector3(0f, 340f, 30f),
							localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlToolbot",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-2.72331f, 3.3146f, -4.02416f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 50f),
							localScale = new UnityEngine.Vector3(1.8f, 1.8f, 1.8f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlEngi",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.28859f, 0.78992f, -0.88803f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 30f),
							localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlMage",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.3422f, 0.60399f, -0.50002f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 30f),
							localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlMerc",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.2355f, 0.5074f, -0.27364f),
							localAngles = new UnityEngine.Vector3(13.38629f, 359.9199f, 29.12837f),
							localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlTreebot",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							// This model uses the Base child, and a 270 degree X rotation lays the
							// book flat.
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Base",
							localPos = new UnityEngine.Vector3(-0.25f, -0.96433f, -1.06098f),
							localAngles = new UnityEngine.Vector3(270f, 0f, 0f),
							localScale = new UnityEngine.Vector3(2f, 2f, 2f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlLoader",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.25f, 0.5f, -0.5f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 30f),
							localScale = new UnityEngine.Vector3(1.8f, 1.8f, 1.8f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlCroco",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-2.47781f, 1.9072f, 8.00141f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 30f),
							localScale = new UnityEngine.Vector3(2f, 2f, 2f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlCaptain",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.24543f, 0.56557f, -0.1198f),
							localAngles = new UnityEngine.Vector3(10.48684f, 15.11777f, 30.60336f),
							localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlBandit2",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Chest",
							localPos = new UnityEngine.Vector3(-0.18489f, 0.51411f, -0.22578f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 30f),
							localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlScav",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							// This model uses its Backpack child, with scale 9 and large offsets
							// to match the size of that model.
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Backpack",
							localPos = new UnityEngine.Vector3(-5.12407f, 13.03345f, -5.74198f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 45f),
							localScale = new UnityEngine.Vector3(9f, 9f, 9f)
						}
					});
			sagesBookItemDisplayRuleDict.Add("mdlMEL-T2",
					new RoR2.ItemDisplayRule[]
					{
						new RoR2.ItemDisplayRule
						{
							// This entry uses the Body child and the same position, angle and
							// scale values as the mdlLoader rule.
							ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
							followerPrefab = sagesBookDisplay,
							childName = "Body",
							localPos = new UnityEngine.Vector3(-0.25f, 0.5f, -0.5f),
							localAngles = new UnityEngine.Vector3(0f, 0f, 30f),
							localScale = new UnityEngine.Vector3(1.8f, 1.8f, 1.8f)
						}
					});
		}
	}
}
