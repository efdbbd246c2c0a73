/*
 * Serves as the mod's BepInEx plugin entry point. Awake initialises the content pack first. Start
 * then checks whether ShareSuite is loaded, registers PrimeScrapUpdateNetworkMessage with
 * NetworkingAPI, adds English text for the content's language tokens, and builds a magenta copy of
 * the artifact-world portal as a new networked prefab. The public static fields hold state that
 * other classes read, such as VF2Def, which ShatteredTeleporterInteractible.Start uses as its exit
 * destination.
 */
using BepInEx;
using UnityEngine;
using R2API.Utils;
using R2API;
using System;
using BepInEx.Bootstrap;
using R2API.Networking;
using R2API.Networking.Interfaces;
using static RoR2.UI.MainMenu.BaseMainMenuScreen;
using RoR2.ExpansionManagement;
using static R2API.RecalculateStatsAPI;
using RoR2.UI;
using RoR2;

namespace BribeVel
{
    /// <summary>
    /// The compatibility attribute makes R2API require every player to run this mod at the same
    /// version, since peers must agree on the registered message and synced fields.
    /// </summary>
    [BepInPlugin("SyneRel.VF2Port", "VF2Port", "1.1.5")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [R2APISubmoduleDependency("PrefabAPI", "LanguageAPI", "SoundAPI", "DirectorAPI", "NetworkingAPI", "ItemAPI")]
    [BepInDependency("com.funkfrog_sipondo.sharesuite-r2", dependencyFlags: BepInDependency.DependencyFlags.SoftDependency)]
    public class VF2Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Filled in Start by looking up ShareSuite's GUID; the soft dependency only orders loading
        /// and does not require that plugin.
        /// </summary>
        public static bool isInstalledShareSuite = false;
        public static float blueLemTimer = -2f;

        public static bool isHealTar;

        public static GameObject staticPortalPrefab;
        /// <summary>
        /// Exit destination for ShatteredTeleporterInteractible; it must be assigned before that
        /// component's Start runs, or the exit scene is set to null.
        /// </summary>
        public static SceneDef VF2Def;
        public static SceneDef DBDef;
        public static SceneDef WSDef;
        public static AsyncOperation syncOperation;

        public static GameObject mainMenuRelicInstance;

        /// <summary>
        /// Unity calls Awake before Start, so the content pack is initialised before the tokens,
        /// message type and prefab below are set up.
        /// </summary>
        private void Awake()
        {
            VF2ContentPackProvider.Init();
        }

        private void Start()
        {
            // PluginInfos is keyed by plugin GUID, the same string passed to BepInDependency
            // above.
            if (Chainloader.PluginInfos.ContainsKey("com.funkfrog_sipondo.sharesuite-r2"))
            {
                isInstalledShareSuite = true;
            }
            PlasmaLog.Log("isInstalledShareSuite: " + isInstalledShareSuite.ToString());
            // Registration lets NetworkingAPI route PrimeScrapManager's broadcasts and call
            // OnReceived on clients; every peer registers the type because every peer runs this
            // Start.
            NetworkingAPI.RegisterMessageType<PrimeScrapUpdateNetworkMessage>();
            #region Language

            // Each LanguageAPI.Add maps a token to the English text the game shows wherever that
            // token is referenced.
            LanguageAPI.Add("EXPANSION_FORGOTTENRELICS_NAME", "Forgotten Relics");
            LanguageAPI.Add("EXPANSION_FORGOTTENRELICS_DESC", "Adds content from the 'Forgotten Relics' mod to the game.");


            //bodies

            LanguageAPI.Add("BLUELEMURIAN_BODY_NAME", "Lunar Disciple");

            LanguageAPI.Add("SANCTUMWISP_BODY_NAME", "Sanctum Wisp");

            // Body tokens follow the NAME, SUBTITLE and LORE pattern, where SUBTITLE is the line
            // shown under a boss's name.
            LanguageAPI.Add("BELLTOWER_BODY_NAME", "Bell Tower");
            LanguageAPI.Add("BELLTOWER_BODY_SUBTITLE", "Steadfast Watcher");
            // A verbatim string, so its line breaks and blank lines appear in the log exactly as
            // written; the style tags are rich-text markup.
            LanguageAPI.Add("BELLTOWER_BODY_LORE", @"<style=cMono>
Audio transcription complete from signal echoes. Assigning generic tokens.</style>

Man 1: Do you see it now? A massive tower, over near the cliff? Yeah, so I've been watching it from a distance, and it started to move! I wanted to have a closer look, but those brass contraptions haven't stopped swarming around it, and I don't feel like ending up like Tharson...

[A loud, deep bell echos across the landscape]

Man 2: Shoot, do you think that means it found us?

Man 1: Nah, we're hidden pretty well here. It would've seen me sooner.

[The sound of a spiked ball whizzing by]

Man 1: Never mind, they found us! Run!

[The sound of ruffling folliage, heavy footsteps and laboured breath]

[The sound of a few spiked balls flying through the air]

Man 1: What!?! How are there so many of them?! There were not this many of the around the tower!!!

Man 2: Duck! They're about to fire again!

[The sound of many spiked balls quickly flying past]

[A metalic crunch]

[1:21:46.167 of static.]

<style=cMono>End of requested transcript. </style>
");

            LanguageAPI.Add("COILGOLEM_BODY_NAME", "Coil Golem");
            LanguageAPI.Add("COILGOLEM_BODY_SUBTITLE", "Terrakinetic Burrower");
            // Also verbatim; the curly quotation marks at both ends are part of the text.
            LanguageAPI.Add("COILGOLEM_BODY_LORE", @"”The earth rumbles beneath your feet. Suddenly, a hole opens in the rock before you, as if the earth is flowing away. Then it appears! A massive worm, formed of deep stone bursts forth! It's body is made up of large chunks of rocks, and stone rings, all floating around a centeral stone pillar.

They seem to be able to temporarily shove the rock in front of them asside as though it were a liquid, to make a path. When they sustain enough damage, they shed the outer layer of rocks, and retreat back into the earth. Unfortunatly, this meaning we've never really had a chance to properly look one over. We're not really sure at the moment what their purpose is. The fact that they abandon their outer shell when damaged, and a brief analasis of the stones they leave behind has lead to the theory that they are some sort of mining equipment, perhaps used to get components for their humanoid brethren?”

- The Mysteries of Petrichor V, First Draft");

            LanguageAPI.Add("FROSTWISP_BODY_NAME", "Frost Wisp");


            //Items

            LanguageAPI.Add("ITEM_RELICENERGY_NAME", "Relic of Energy");
            // Item tokens share a prefix per item: PICKUP is the short line shown on pickup, DESC
            // the full logbook description and LORE the log story.
            LanguageAPI.Add("ITEM_RELICENERGY_PICKUP", "Seems to do nothing...");
            LanguageAPI.Add("ITEM_RELICENERGY_DESC", "Seems to do nothing. <style=cIsUtility>Might be useful somehow...?</style>");
            LanguageAPI.Add("ITEM_RELICENERGY_LORE", @"Some things have been left, forgotten in the past.<style=cStack> Some things were probably best left that way.</style>");
            LanguageAPI.Add("CHARACTER_RELICENERGY_SUBTITLE", "Ancient Battery");

            LanguageAPI.Add("ITEM_SUNBLADE_NAME", "Sun Blade");
            LanguageAPI.Add("ITEM_SUNBLADE_PICKUP", "Attacks <style=cIsDamage>ignite</style> enemies, and <style=cIsDamage>increase fire damage</style>.\nIgnite does more damage to close targets.");
            // cIsDamage, cIsUtility and cStack are the game's style names for colouring damage,
            // utility and stacking text, and each \n escape starts a new line.
            LanguageAPI.Add("ITEM_SUNBLADE_DESC", "Attacks <style=cIsDamage>ignite</style> enemies for <style=cIsDamage>50%</style> base damage, and sometimes <style=cIsUtility>apply 1</style> <style=cStack>(+1 per stack)</style> <style=cIsUtility>overheat</style>, <style=cIsDamage>increasing all fire damage</style>.\n<style=cIsDamage>Ignite damage is doubled if within 16.4m.</style>");
            LanguageAPI.Add("ITEM_SUNBLADE_LORE", "To Albert \nThis is it. The sword used by the Sun Empress Priscilla. It was designed so, in the hands of one radiant like the sun, even a small scratch results in the total immolation of the one injured. My brother was kind enough to give it to me after her death, but to be honest, this thing is a piece of history. It really belongs in a museum. Please take good care of it, and be careful - it's still sharp.");

            LanguageAPI.Add("ITEM_SAGESBOOK_NAME", "Sage's Book");
            LanguageAPI.Add("ITEM_SAGESBOOK_PICKUP", "Deja Vu");
            LanguageAPI.Add("ITEM_SAGESBOOK_DESC", "Your next attempt will be familiar...");
            LanguageAPI.Add("ITEM_SAGESBOOK_LORE", "theguywiththelore");

            LanguageAPI.Add("ITEM_ESSENCEOFTAR_NAME", "Essence of Tar");
            LanguageAPI.Add("ITEM_ESSENCEOFTAR_PICKUP", "You have become Tar. <style=cDeath>There is no going back now.</style>");
            LanguageAPI.Add("ITEM_ESSENCEOFTAR_DESC", "Become tar, <style=cDeath>disabling normal healing</style>. Attacking enemies <style=cIsHealing>leaches their health</style>. <style=cDeath>Removing will result in instantaneous death</style>");
            LanguageAPI.Add("ITEM_ESSENCEOFTAR_LORE", @"<style=cMono>
Welcome to DataScraper (v3.1.53 – beta branch)
$ Scraping memory... done.
$ Resolving... done.
$ Combing for relevant data... done.
Complete!
Outputting local audio transcriptions...
</style>

<style=cMono>Day 13</style>
I saw them creeping in the hills again. At this point I'm not sure weather this damn planet has driven me mad, or if they're actually there. Water's running out. I was hoping these waterways might lead to water, but I've found only tar... 

...Bad luck, landing in a desert...

...I don't have much left in me. The water is running out... 

Listen. If anyone actually reads this log, please. Save yourself. There is nothing for you here but sand and tar.

<style=cMono>Local audio transcriptions complete.</style>
");

            // {0} is filled with the dying player's name; the _2P variants are the second-person
            // lines and take no argument.
            LanguageAPI.Add("PLAYER_TARCORRUPTION_QUOTE", "{0} was lost to the tar.");
            LanguageAPI.Add("PLAYER_TARCORRUPTION_QUOTE_2P", "You are lost to the tar.");
            LanguageAPI.Add("PLAYER_TARDEATH_QUOTE", "{0}'s tar-corrupted body was laid to rest.");
            LanguageAPI.Add("PLAYER_TARDEATH_QUOTE_2P", "Your tar-corrupted body was laid to rest.");

            //Interactibles
            LanguageAPI.Add("INTERACTIBLE_BATTERYBANK_NAME", "Battery Bank");
            // CONTEXT tokens are the prompt shown when looking at an interactable, and NAME tokens
            // are its displayed name.
            LanguageAPI.Add("INTERACTIBLE_BATTERYBANK_CONTEXT", "Replace Fuel Cells");
            LanguageAPI.Add("INTERACTIBLE_BATTERYSOURCE_NAME", "Old Teleporter");
            LanguageAPI.Add("INTERACTIBLE_BATTERYSOURCE_CONTEXT", "Activate");
            // Used by the portal prefab built at the end of Start, which sets this token as its
            // contextToken.
            LanguageAPI.Add("INTERACTIBLE_STATICPORTAL_CONTEXT", "Return to the Planet");
            LanguageAPI.Add("INTERACTIBLE_STAGEORDERBUTTON_CONTEXT", "Shift Teleporter Network");
            LanguageAPI.Add("INTERACTIBLE_RELICENERGY_NAME", "???");
            LanguageAPI.Add("INTERACTIBLE_RELICENERGY_CONTEXT", "Investigate");

            // ShatteredTeleporterInteractible returns its name and prompts as literal strings, so
            // this token is not what that component shows.
            LanguageAPI.Add("INTERACTIBLE_BROKENTELEPORTER_NAME", "Broken Teleporter");

            LanguageAPI.Add("INTERACTIBLE_SHRINE_TAR_NAME", "Shrine of Tar");
            LanguageAPI.Add("INTERACTIBLE_SHRINE_TAR_CONTEXT", "Offer to the shrine.");

            //Hazards
            LanguageAPI.Add("HAZARD_GRAVMINE_NAME", "Gravity Mine");


            //Stages
            LanguageAPI.Add("STAGE_FORGOTTENHAVEN_NAME", "Hidden Realm: Forgotten Haven");
            // Stage tokens share a prefix per stage: NAME and SUBTITLE form the stage title, and
            // LORE fills its environment log entry.
            LanguageAPI.Add("STAGE_FORGOTTENHAVEN_SUBTITLE", "Abandoned Creations");
            LanguageAPI.Add("STAGE_FORGOTTENHAVEN_LORE", "SoonTM");
            LanguageAPI.Add("STAGE_FORGOTTENHAVEN_DREAM", "You dream of nowhere.");

            LanguageAPI.Add("STAGE_DRYBASIN_NAME", "Dry Basin");
            LanguageAPI.Add("STAGE_DRYBASIN_SUBTITLE", "Empty Channels");
            // A regular string literal, so each \n escape becomes a line break in the log text.
            LanguageAPI.Add("STAGE_DRYBASIN_LORE", "<style=cMono>\n========================================\n====   MyBabel Machine Translator   ====\n====     [Version 12.45.1.013 ]   ======\n========================================\nTraining… <100000000 cycles>\nTraining… <100000000 cycles>\nTraining… <100000000 cycles>\nTraining… <52072734 cycles>\nPaused…\nDisplay partial result? Y/N\nY\n================================</style>\n-and the basin was prosperous. Then the [tar worshipers] arrived, and brought with them a great clay pot. What they did, I cannot describe. Monsters. I found a way to escape. I found a [shrine] which could cure my affliction, but my kin have not. They do not have long before they also become monsters. It seems I am alone, now, in this hostile desert with no home...\n\n<style=cMono>\n================================\nContinue training? Y/N\nY</style>\n");
            LanguageAPI.Add("STAGE_DRYBASIN_DREAM", "You dream of tar.");


            LanguageAPI.Add("STAGE_WEATHEREDSATELLITE_NAME", "Slumbering Satellite");
            LanguageAPI.Add("STAGE_WEATHEREDSATELLITE_SUBTITLE", "Elevated Monolith");
            LanguageAPI.Add("STAGE_WEATHEREDSATELLITE_LORE", "SoonTM");
            LanguageAPI.Add("STAGE_WEATHEREDSATELLITE_DREAM", "You dream of sky and stone.");


            //Logs

            LanguageAPI.Add("UNLOCKABLE_LOG_VF2PORT", "Environment Log: Forgotten Haven");
            // UNLOCKABLE_LOG_ tokens name the logbook entries unlocked for each environment or
            // monster.
            LanguageAPI.Add("UNLOCKABLE_LOG_DRYBASIN", "Environment Log: Dry Basin");
            LanguageAPI.Add("UNLOCKABLE_LOG_SLUMBERINGSATELLITE", "Environment Log: Slumbering Satellite");
            LanguageAPI.Add("UNLOCKABLE_LOG_WELKINSANCTUM", "Environment Log: Welkin Sanctum");
            LanguageAPI.Add("UNLOCKABLE_LOG_SANCTUMWISP", "Monster Log: Sanctum Wisp");
            LanguageAPI.Add("UNLOCKABLE_LOG_BELLTOWER", "Monster Log: Sanctum Wisp");
            LanguageAPI.Add("UNLOCKABLE_LOG_NODEGOLEM", "Monster Log: Node Golem");

            LanguageAPI.Add("UNLOCKABLE_LOG_COILGOLEM", "Monster Log: Coil Golem");

            LanguageAPI.Add("UNLOCKABLE_LOG_FROSTWISP", "Monster Log: Frost Wisp");

            //Miscllaneous
            LanguageAPI.Add("LOADER_UTILITY_MEGATONPUNCH_NAME", "Megaton Punch");
            // Name and description for a Loader utility skill.
            LanguageAPI.Add("LOADER_UTILITY_MEGATONPUNCH_DESC", "Charge and release a stationary punch for 3000% damage.");
            // Prime scrap is the coin counted by PrimeScrapManager; these two tokens name it and
            // its pickup prompt.
            LanguageAPI.Add("PICKUP_PRIMESCRAP_COIN", "Prime Scrap");
            LanguageAPI.Add("PRIMESCRAP_PICKUP_CONTEXT", "Pick up Prime Scrap");

            //Objectives

            LanguageAPI.Add("OBJECTIVE_BATTERIES_INSERTED_TOKEN", "Charge the Fuel Bank ({0}/{1})");


            #endregion language

            // Instantiate makes a scene copy of the loaded portal, so the edits below change the
            // copy and not the loaded asset.
            staticPortalPrefab = Instantiate<GameObject>(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/PortalArtifactworld"));
            staticPortalPrefab.GetComponent<GenericInteraction>().contextToken = "INTERACTIBLE_STATICPORTAL_CONTEXT";
            // Each GetChild index must exist in the portal's hierarchy, or Unity throws; the
            // renderer's material getter returns a per-renderer material, so the tint stays on
            // this copy.
            staticPortalPrefab.transform.GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.SetColor("_TintColor", Color.magenta);
            staticPortalPrefab.transform.GetChild(0).GetChild(2).GetComponent<Light>().color = Color.magenta;
            staticPortalPrefab.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<ParticleSystem>().startColor = Color.magenta;
            staticPortalPrefab.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", Color.magenta);
            staticPortalPrefab.SetActive(true);
            // PrefabAPI.InstantiateClone copies the edited object under the name VF2StaticPortal
            // and, with this overload, registers it for networking; the field then points to the
            // clone.
            staticPortalPrefab = PrefabAPI.InstantiateClone(staticPortalPrefab, "VF2StaticPortal");
            PlasmaLog.Log("Registered prefab: " + staticPortalPrefab.name);
        }
    }
}
