// Stand-in host for the game: what the game does at boot (its own assets and content, the
// content packs of every provider, the catalogs, language, [SystemInitializer]s), the main menu,
// starting a run with players and its first stage, and the console. Hosts and tests drive it; it
// is not part of the game's API.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI.MainMenu;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Game
    {
        /// <summary>The game's own placeholder assets, shipped beside the stand-in assembly.</summary>
        public static string GameAssetsPath => Path.Combine(Path.GetDirectoryName(typeof(Game).Assembly.Location), "GameAssets.txt");

        /// <summary>The game process starts: its own assets are there before any plug-in loads.</summary>
        public static void Launch() => AssetDatabase.LoadFile(GameAssetsPath);

        /// <summary>Boots the game once the plug-ins have loaded: collects and loads every content
        /// pack, builds the catalogs, reads the language files and runs the initializers.</summary>
        public static void Boot()
        {
            var app = new GameObject("RoR2Application");
            Object.DontDestroyOnLoad(app);
            app.AddComponent<RoR2Application>();
            app.AddComponent<RoR2.Orbs.OrbManager>();
            app.AddComponent<RoR2.Projectile.ProjectileManager>();
            app.AddComponent<GlobalEventManager>();
            RoR2Content.Create(ContentManager.baseGameContent);
            foreach (SceneDef scene in AssetDatabase.FindAll<SceneDef>()) ContentManager.baseGameContent.sceneDefs.Add(scene);
            foreach (EquipmentDef equipment in AssetDatabase.FindAll<EquipmentDef>()) ContentManager.baseGameContent.equipmentDefs.Add(equipment);
            foreach (GameObject body in AssetDatabase.FindAll<GameObject>("prefabs/characterbodies")) ContentManager.baseGameContent.bodyPrefabs.Add(body);
            foreach (GameObject effect in AssetDatabase.FindAll<GameObject>()) if (effect.GetComponent<EffectComponent>()) ContentManager.baseGameContent.effectDefs.Add(new EffectDef(effect));
            ContentManager.LoadContent();
            Language.LoadAll();
            SystemInitializerAttribute.ExecuteAll();
            Drain(ItemDisplayRuleSet.Init());
            app.AddComponent<RoR2.Console>();
            RoR2Application.FinishLoad();
        }

        static void Drain(IEnumerator e)
        {
            while (e.MoveNext()) if (e.Current is IEnumerator inner) Drain(inner);
        }

        /// <summary>Loads the title scene and starts its main menu.</summary>
        public static MainMenuController OpenMainMenu()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("title");
            SceneCatalog.OnSceneLoaded("title");
            MainMenuController menu = new GameObject("MainMenu").AddComponent<MainMenuController>();
            Engine.Settle();
            return menu;
        }

        /// <summary>Starts a run as the host, with the given number of players, on the given first
        /// stage (a SceneDef name), each player's body spawned at the origin.</summary>
        public static Run StartRun(int playerCount = 1, string firstStage = "golemplains")
        {
            if (!NetworkServer.active) Network.StartHost();
            var runObject = new GameObject("Run");
            Object.DontDestroyOnLoad(runObject);
            runObject.AddComponent<NetworkIdentity>();
            Run run = runObject.AddComponent<Run>();
            NetworkServer.Spawn(runObject);
            for (int i = 0; i < playerCount; i++) AddPlayer("Player" + (i + 1));
            Stage.LoadStage(SceneCatalog.GetSceneDefFromSceneName(firstStage));
            new GameObject("Director").AddComponent<DirectorCore>();
            foreach (PlayerCharacterMasterController p in PlayerCharacterMasterController.instances) p.master.SpawnBody(Vector3.zero, Quaternion.identity);
            Engine.Settle();
            return run;
        }

        /// <summary>Ends the run: the run object, the players' masters and network users and the
        /// local users are gone.</summary>
        public static void EndRun()
        {
            if (Run.instance) Object.DestroyImmediate(Run.instance.gameObject);
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList.ToArray())
            {
                if (user.masterObject) Object.DestroyImmediate(user.masterObject);
                Object.DestroyImmediate(user.gameObject);
            }
            LocalUserManager.ClearUsers();
        }

        /// <summary>A player: a network user with a local user profile, and a player master.</summary>
        public static NetworkUser AddPlayer(string name)
        {
            var userObject = new GameObject("NetworkUser " + name);
            Object.DontDestroyOnLoad(userObject);
            userObject.AddComponent<NetworkIdentity>();
            NetworkUser user = userObject.AddComponent<NetworkUser>();
            user.userName = name;
            user.localUser = LocalUserManager.AddUser(new UserProfile { name = name });
            user.localUser.currentNetworkUser = user;
            GameObject masterObject = Object.Instantiate(AssetDatabase.Find<GameObject>("prefabs/charactermasters/CommandoMaster"));
            Object.DontDestroyOnLoad(masterObject);
            masterObject.GetComponent<PlayerCharacterMasterController>().networkUser = user;
            user.masterObject = masterObject;
            NetworkServer.Spawn(masterObject);
            NetworkServer.Spawn(userObject);
            return user;
        }

        /// <summary>A line typed into the console by the first local player.</summary>
        public static void SubmitConsoleLine(string line)
        {
            NetworkUser sender = NetworkUser.readOnlyInstancesList.FirstOrDefault(u => u.isLocalPlayer);
            RoR2.Console.instance.SubmitCmd(sender, line);
        }
    }
}
