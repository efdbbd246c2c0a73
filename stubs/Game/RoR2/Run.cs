// Stand-in for the game (RoR2 application and run): the application object and its rng, the run
// (seed, rngs, stage order, event flags, expansions' run behaviours), players and their network
// users, chat, the console and its commands, [SystemInitializer]s, language tokens, user profiles
// and their XML save, game over. Not the game (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>The game's seeded random generator (xoroshiro128+).</summary>
    public class Xoroshiro128Plus
    {
        ulong s0, s1;
        public Xoroshiro128Plus(ulong seed) { ResetSeed(seed); }
        public Xoroshiro128Plus(Xoroshiro128Plus other) { s0 = other.s0; s1 = other.s1; }
        public void ResetSeed(ulong seed)
        {
            ulong x = seed;
            s0 = SplitMix(ref x);
            s1 = SplitMix(ref x);
        }
        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
        public ulong nextUlong
        {
            get
            {
                ulong a = s0, b = s1, result = a + b;
                b ^= a;
                s0 = ((a << 55) | (a >> 9)) ^ b ^ (b << 14);
                s1 = (b << 36) | (b >> 28);
                return result;
            }
        }
        public ulong Next() => nextUlong;
        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1UL << 24);
        public float RangeFloat(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * nextNormalizedFloat;
        public int RangeInt(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
    }

    /// <summary>A weighted draw: each choice is picked with probability weight / total.</summary>
    public class WeightedSelection<T>
    {
        public struct ChoiceInfo
        {
            public T value;
            public float weight;
        }
        ChoiceInfo[] choices;
        public int Count { get; private set; }
        public float totalWeight { get; private set; }
        public WeightedSelection(int capacity = 8) { choices = new ChoiceInfo[capacity]; }
        public void AddChoice(T value, float weight) => AddChoice(new ChoiceInfo { value = value, weight = weight });
        public void AddChoice(ChoiceInfo choice)
        {
            if (Count == choices.Length) Array.Resize(ref choices, Math.Max(1, Count * 2));
            choices[Count++] = choice;
            totalWeight += choice.weight;
        }
        public void RemoveChoice(int index)
        {
            totalWeight -= choices[index].weight;
            for (int i = index; i < Count - 1; i++) choices[i] = choices[i + 1];
            Count--;
        }
        public void Clear() { Count = 0; totalWeight = 0f; }
        public ChoiceInfo GetChoice(int i) => choices[i];
        public int EvaluateToChoiceIndex(float normalizedIndex)
        {
            if (Count == 0) throw new InvalidOperationException("Cannot evaluate an empty selection.");
            float target = normalizedIndex * totalWeight, sum = 0f;
            for (int i = 0; i < Count; i++)
            {
                sum += choices[i].weight;
                if (target < sum) return i;
            }
            return Count - 1;
        }
        public T Evaluate(float normalizedIndex) => choices[EvaluateToChoiceIndex(normalizedIndex)].value;
    }

    public class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance { get; private set; }
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus((ulong)DateTime.Now.Ticks);
        public static event Action onLoad;
        public static bool loadFinished { get; private set; }
        void Awake() { instance = this; }
        /// <summary>Boot is complete (content loaded, catalogs built, initializers run).</summary>
        internal static void FinishLoad()
        {
            loadFinished = true;
            onLoad?.Invoke();
        }
    }

    public class ArtifactDef : ScriptableObject
    {
        public string nameToken;
    }

    public class RunArtifactManager : MonoBehaviour
    {
        public static RunArtifactManager instance { get; private set; }
        readonly HashSet<ArtifactDef> enabledArtifacts = new HashSet<ArtifactDef>();
        void Awake() { instance = this; }
        void OnDestroy() { if (instance == this) instance = null; }
        public bool IsArtifactEnabled(ArtifactDef def) => def && enabledArtifacts.Contains(def);
        public void SetArtifactEnabledServer(ArtifactDef def, bool value) { if (value) enabledArtifacts.Add(def); else enabledArtifacts.Remove(def); }
    }

    public class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }
        public string nameToken = "GAMEMODE_CLASSIC_RUN_NAME";

        public ulong seed { get; set; }
        public Xoroshiro128Plus runRNG, nextStageRng, stageRngGenerator, stageRng, bossRewardRng, treasureRng, spawnRng, randomSurvivorOnRespawnRng;
        public int stageClearCount { get; set; }
        public float fixedTime { get; set; }
        public float difficultyCoefficient { get; set; } = 1f;
        public float compensatedDifficultyCoefficient { get; set; } = 1f;
        public int participatingPlayerCount => PlayerCharacterMasterController.instances.Count;
        public SceneDef nextStageScene { get; set; }
        public bool isGameOverServer { get; private set; }
        readonly HashSet<string> eventFlags = new HashSet<string>();
        readonly HashSet<string> unlockablesUnlockedByAnyUser = new HashSet<string>();
        readonly HashSet<ExpansionDef> disabledExpansions = new HashSet<ExpansionDef>();
        public readonly List<GameObject> runBehaviourInstances = new List<GameObject>();

        void Awake() => StandIn.Hooks.Chain<On.RoR2.Run.orig_Awake>("RoR2.Run::Awake", r => r.AwakeOrig())(this);
        void AwakeOrig()
        {
            instance = this;
            if (NetworkServer.active)
            {
                seed = GenerateSeedForNewRun();
                runRNG = new Xoroshiro128Plus(seed);
                nextStageRng = new Xoroshiro128Plus(runRNG.nextUlong);
                stageRngGenerator = new Xoroshiro128Plus(runRNG.nextUlong);
                GenerateStageRNG();
            }
            if (!GetComponent<RunArtifactManager>()) gameObject.AddComponent<RunArtifactManager>();
        }

        void Start()
        {
            foreach (ExpansionDef e in ExpansionCatalog.expansionDefs) if (IsExpansionEnabled(e) && e.runBehaviorPrefab)
            {
                GameObject rb = Instantiate(e.runBehaviorPrefab, transform);
                runBehaviourInstances.Add(rb);
                if (NetworkServer.active) NetworkServer.Spawn(rb);
            }
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        void FixedUpdate()
        {
            fixedTime += Time.fixedDeltaTime;
            float players = Mathf.Max(1, participatingPlayerCount);
            float playerFactor = 1f + 0.3f * (players - 1f);
            float timeFactor = 0.0506f * 2f * Mathf.Pow(players, 0.2f);
            float stageFactor = Mathf.Pow(1.15f, stageClearCount);
            // The scaling value of the difficulty is fixed at 2 here (the 0.0506f * 2f term). The
            // game reads it from the run's chosen difficulty, so harder difficulties ramp faster.
            // The compensated coefficient is also simply copied. Worked example with 1 player, 10
            // minutes and no stages cleared: playerFactor is 1, timeFactor is 0.1012 and
            // stageFactor is 1, giving 1 + 1.012 = 2.012.
            compensatedDifficultyCoefficient = difficultyCoefficient = (playerFactor + timeFactor * (fixedTime / 60f)) * stageFactor;
        }

        public ulong GenerateSeedForNewRun() => StandIn.Hooks.Chain<On.RoR2.Run.orig_GenerateSeedForNewRun>("RoR2.Run::GenerateSeedForNewRun", r => r.GenerateSeedForNewRunOrig())(this);
        ulong GenerateSeedForNewRunOrig() => RoR2Application.rng.nextUlong;

        public void GenerateStageRNG()
        {
            stageRng = new Xoroshiro128Plus(stageRngGenerator.nextUlong);
            bossRewardRng = new Xoroshiro128Plus(stageRng.nextUlong);
            treasureRng = new Xoroshiro128Plus(stageRng.nextUlong);
            spawnRng = new Xoroshiro128Plus(stageRng.nextUlong);
            randomSurvivorOnRespawnRng = new Xoroshiro128Plus(stageRng.nextUlong);
        }

        public bool GetEventFlag(string name) => eventFlags.Contains(name);
        public void SetEventFlag(string name) => eventFlags.Add(name);
        public void ResetEventFlag(string name) => eventFlags.Remove(name);

        /// <summary>Every expansion is on unless the run's rules turned it off.</summary>
        public bool IsExpansionEnabled(ExpansionDef def) => def && !disabledExpansions.Contains(def);
        public void SetExpansionEnabled(ExpansionDef def, bool value) { if (value) disabledExpansions.Remove(def); else disabledExpansions.Add(def); }

        public bool IsUnlockableUnlocked(UnlockableDef def) => def && (unlockablesUnlockedByAnyUser.Contains(def.cachedName) || LocalUserManager.readOnlyLocalUsersList.Any(u => u.userProfile != null && u.userProfile.HasUnlockable(def)));
        public void GrantUnlockToAllParticipatingPlayers(UnlockableDef def)
        {
            if (!def) return;
            unlockablesUnlockedByAnyUser.Add(def.cachedName);
            foreach (NetworkUser u in NetworkUser.readOnlyInstancesList) u.ServerHandleUnlock(def);
        }

        public int GetDifficultyScaledCost(int baseCost) => GetDifficultyScaledCost(baseCost, difficultyCoefficient);
        public int GetDifficultyScaledCost(int baseCost, float difficulty) => (int)(baseCost * Mathf.Pow(difficulty, 1.25f));

        /// <summary>Picks the next stage from the current scene's destinations.</summary>
        public void PickNextStageSceneFromCurrentSceneDestinations() => StandIn.Hooks.Chain<On.RoR2.Run.orig_PickNextStageSceneFromCurrentSceneDestinations>("RoR2.Run::PickNextStageSceneFromCurrentSceneDestinations", r => r.PickNextStageSceneFromCurrentSceneDestinationsOrig())(this);
        void PickNextStageSceneFromCurrentSceneDestinationsOrig()
        {
            var selection = new WeightedSelection<SceneDef>();
            SceneCatalog.currentSceneDef?.AddDestinationsToWeightedSelection(selection, d => d.validForRandomSelection);
            PickNextStageScene(selection);
        }
        public void PickNextStageScene(WeightedSelection<SceneDef> choices)
        {
            if (choices.Count == 0) return;
            nextStageScene = choices.Evaluate(nextStageRng.nextNormalizedFloat);
        }

        /// <summary>Moves the run to its next stage scene.</summary>
        public void AdvanceStage(SceneDef nextScene)
        {
            stageClearCount++;
            GenerateStageRNG();
            Stage.LoadStage(nextScene);
        }

        public void BeginGameOver(GameEndingDef gameEndingDef)
        {
            if (isGameOverServer) return;
            isGameOverServer = true;
            RunReport report = RunReport.Generate(this, gameEndingDef);
            GameObject go = new GameObject("GameOverController");
            go.AddComponent<GameOverController>().SetRunReport(report);
        }
    }

    public class GameEndingDef : ScriptableObject { }

    /// <summary>The stage that is loaded: loading a stage makes its scene (engine scenes are not
    /// written, so the scene starts empty) and a Stage object, and tells the scene catalog.</summary>
    public class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public SceneDef sceneDef;
        void Awake() { instance = this; }
        /// <summary>On the server the run picks the next stage as this one begins.</summary>
        void Start()
        {
            if (NetworkServer.active && Run.instance) Run.instance.PickNextStageSceneFromCurrentSceneDestinations();
        }
        public static Stage LoadStage(SceneDef sceneDef)
        {
            string name = sceneDef ? sceneDef.cachedName : "stage";
            UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            SceneCatalog.OnSceneLoaded(name);
            var go = new GameObject("Stage");
            Stage stage = go.AddComponent<Stage>();
            stage.sceneDef = sceneDef;
            return stage;
        }
    }

    public class NetworkUserId
    {
        public ulong value;
        public NetworkUserId(ulong value) { this.value = value; }
    }

    public class NetworkUser : NetworkBehaviour
    {
        static ulong nextId = 1;
        public static readonly List<NetworkUser> instancesList = new List<NetworkUser>();
        public static IReadOnlyList<NetworkUser> readOnlyInstancesList => instancesList;
        public static IReadOnlyList<NetworkUser> readOnlyLocalPlayersList => instancesList.Where(u => u.isLocalPlayer).ToList();
        public NetworkUserId id = new NetworkUserId(nextId++);
        public string userName = "Player";
        public GameObject masterObject;
        public LocalUser localUser;
        public CharacterMaster master => masterObject ? masterObject.GetComponent<CharacterMaster>() : null;
        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
        public bool isLocalPlayer => localUser != null;
        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);
        public void ServerHandleUnlock(UnlockableDef def) => localUser?.userProfile?.GrantUnlockable(def);
    }

    public class PlayerCharacterMasterController : NetworkBehaviour
    {
        public static readonly List<PlayerCharacterMasterController> _instances = new List<PlayerCharacterMasterController>();
        public static IReadOnlyList<PlayerCharacterMasterController> instances => _instances;
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;
        /// <summary>The game's own reaction to a player's death (camera, input) is not simulated.</summary>
        public void OnBodyDeath() { }
        void OnEnable() => _instances.Add(this);
        void OnDisable() => _instances.Remove(this);
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
    }

    public static class LocalUserManager
    {
        static readonly List<LocalUser> users = new List<LocalUser>();
        public static IReadOnlyList<LocalUser> readOnlyLocalUsersList => users;
        public static LocalUser GetFirstLocalUser() => users.FirstOrDefault();
        public static LocalUser AddUser(UserProfile profile) { var u = new LocalUser { userProfile = profile }; users.Add(u); return u; }
        public static void ClearUsers() => users.Clear();
    }

    /// <summary>A player's profile: unlockables and achievements, saved as XML by XmlUtility.</summary>
    public class UserProfile
    {
        public string name = "Player";
        public readonly List<string> achievementsList = new List<string>();
        readonly List<string> unlockables = new List<string>();
        public IReadOnlyList<string> unlockableNames => unlockables;
        public bool HasUnlockable(UnlockableDef def) => def && unlockables.Contains(def.cachedName);
        public bool HasUnlockable(string name) => unlockables.Contains(name);
        public void GrantUnlockable(UnlockableDef def) { if (def && !unlockables.Contains(def.cachedName)) unlockables.Add(def.cachedName); }
        internal void AddUnlockableName(string n) { if (!unlockables.Contains(n)) unlockables.Add(n); }
    }

    /// <summary>Writes a profile to XML and reads it back (the profile save format).</summary>
    public static class XmlUtility
    {
        public static XDocument ToXml(UserProfile userProfile) => StandIn.Hooks.Chain<On.RoR2.XmlUtility.orig_ToXml>("RoR2.XmlUtility::ToXml", ToXmlOrig)(userProfile);
        static XDocument ToXmlOrig(UserProfile p) => new XDocument(new XElement("UserProfile",
            new XElement("name", p.name),
            new XElement("achievementsList", string.Join(" ", p.achievementsList)),
            new XElement("unlocks", p.unlockableNames.Select(u => new XElement("unlock", u)))));

        public static UserProfile FromXml(XDocument doc) => StandIn.Hooks.Chain<On.RoR2.XmlUtility.orig_FromXml>("RoR2.XmlUtility::FromXml", FromXmlOrig)(doc);
        static UserProfile FromXmlOrig(XDocument doc)
        {
            XElement root = doc.Root;
            var p = new UserProfile { name = (string)root.Element("name") ?? "Player" };
            string achievements = (string)root.Element("achievementsList") ?? "";
            p.achievementsList.AddRange(achievements.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            // As the game reads a saved profile: an unlock the unlockable catalog does not know is dropped.
            foreach (XElement u in root.Element("unlocks")?.Elements("unlock") ?? Enumerable.Empty<XElement>()) if (UnlockableCatalog.GetUnlockableDef(u.Value)) p.AddUnlockableName(u.Value);
            return p;
        }
    }

    public class RunReport
    {
        public class PlayerInfo
        {
            public string name;
            public ItemIndex[] itemAcquisitionOrder = new ItemIndex[0];
            public int[] itemStacks = new int[0];
            public CharacterMaster master;
        }
        public ulong seed;
        public GameEndingDef gameEnding;
        public PlayerInfo[] playerInfos = new PlayerInfo[0];
        public int playerInfoCount => playerInfos.Length;
        public static RunReport Generate(Run run, GameEndingDef ending)
        {
            var report = new RunReport { seed = run.seed, gameEnding = ending };
            report.playerInfos = PlayerCharacterMasterController.instances.Select(p =>
            {
                var info = new PlayerInfo { name = p.networkUser ? p.networkUser.userName : p.name, master = p.master, itemStacks = new int[ItemCatalog.itemCount] };
                if (p.master && p.master.inventory)
                {
                    info.itemAcquisitionOrder = p.master.inventory.itemAcquisitionOrder.ToArray();
                    p.master.inventory.WriteItemStacks(info.itemStacks);
                }
                return info;
            }).ToArray();
            return report;
        }
    }

    public class GameOverController : NetworkBehaviour
    {
        public static GameOverController instance { get; private set; }
        public RunReport runReport { get; private set; }
        void Awake() { instance = this; }
        public void SetRunReport(RunReport newRunReport) => StandIn.Hooks.Chain<On.RoR2.GameOverController.orig_SetRunReport>("RoR2.GameOverController::SetRunReport", (g, r) => g.SetRunReportOrig(r))(this, newRunReport);
        void SetRunReportOrig(RunReport newRunReport) => runReport = newRunReport;
    }

    public static class Chat
    {
        public abstract class ChatMessageBase
        {
            public abstract string ConstructChatString();
        }
        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public string[] paramTokens;
            public override string ConstructChatString() => paramTokens == null ? Language.GetString(baseToken) : Language.GetStringFormatted(baseToken, paramTokens);
        }
        public class SubjectChatMessage : ChatMessageBase
        {
            public string baseToken;
            public NetworkUser subjectAsNetworkUser;
            public CharacterBody subjectAsCharacterBody;
            public string GetSubjectName() => subjectAsNetworkUser ? subjectAsNetworkUser.userName : subjectAsCharacterBody ? subjectAsCharacterBody.GetDisplayName() : "";
            public override string ConstructChatString() => Language.GetStringFormatted(baseToken, GetSubjectName());
        }
        public class SubjectFormatChatMessage : SubjectChatMessage { }
        public class PlayerDeathChatMessage : SubjectFormatChatMessage { }

        public static readonly List<string> log = new List<string>();
        public static void SendBroadcastChat(ChatMessageBase message)
        {
            // In this stub the message is only built and logged on this machine. The game sends a
            // broadcast chat message over the network to every client.
            log.Add(message.ConstructChatString());
            Debug.Log("[Chat] " + log[log.Count - 1]);
        }
        public static void AddMessage(string message) => log.Add(message);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public string helpText;
        public ConVarFlags flags;
    }
    [Flags] public enum ConVarFlags { None = 0, ExecuteOnServer = 1, SenderMustBeServer = 2, Cheat = 4 }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;
        public string commandName;
        public string this[int i] => userArgs[i];
        public int Count => userArgs.Count;
        public CharacterMaster senderMaster => sender ? sender.master : null;
        public CharacterMaster GetSenderMaster() => senderMaster;
    }

    /// <summary>The game console: finds [ConCommand] methods in searchable assemblies and runs a
    /// typed line as the named command with its arguments.</summary>
    public class Console : MonoBehaviour
    {
        public static Console instance { get; private set; }
        readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        void Awake()
        {
            instance = this;
            foreach (MethodInfo m in HG.Reflection.SearchableAttribute.GetMethodsWith<ConCommandAttribute>())
            {
                var a = m.GetCustomAttribute<ConCommandAttribute>();
                commands[a.commandName] = m;
            }
        }
        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            string[] parts = cmd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            if (!commands.TryGetValue(parts[0], out MethodInfo m))
            {
                Debug.Log("\"" + parts[0] + "\" is not a recognized ConCommand or ConVar.");
                return;
            }
            // The attribute's flags are not checked in this stub, so Cheat, ExecuteOnServer and
            // SenderMustBeServer commands all run locally. The game refuses Cheat commands while
            // cheats are off and forwards ExecuteOnServer commands to the server.
            var args = new ConCommandArgs { sender = sender, commandName = parts[0], userArgs = parts.Skip(1).ToList() };
            try { m.Invoke(null, new object[] { args }); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException?.Message ?? e.Message); }
        }
    }

    /// <summary>Marks a static method that the game runs once at boot, after the named systems.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SystemInitializerAttribute : Attribute
    {
        public Type[] dependencies;
        public SystemInitializerAttribute(params Type[] dependencies) { this.dependencies = dependencies; }

        /// <summary>Runs every initializer of the searchable assemblies. The catalogs are built by
        /// then, so a dependency on a catalog is met; initializers that name another initializer's
        /// type run after it.</summary>
        internal static void ExecuteAll()
        {
            var pending = HG.Reflection.SearchableAttribute.GetMethodsWith<SystemInitializerAttribute>().ToList();
            var done = new HashSet<Type>();
            while (pending.Count > 0)
            {
                MethodInfo next = pending.FirstOrDefault(m => m.GetCustomAttribute<SystemInitializerAttribute>().dependencies.All(d => done.Contains(d) || !pending.Any(p => p.DeclaringType == d)));
                if (next == null) throw new InvalidOperationException("SystemInitializer dependency cycle among " + string.Join(", ", pending.Select(p => p.DeclaringType.Name)));
                pending.Remove(next);
                next.Invoke(null, null);
                done.Add(next.DeclaringType);
            }
        }
    }

    /// <summary>Language tokens: read from the language folders (the game's own and those added
    /// through collectLanguageRootFolders), each a folder of per-language subfolders holding JSON
    /// files of the form { "strings": { "TOKEN": "text" } }.</summary>
    public class Language
    {
        public static event Action<List<string>> collectLanguageRootFolders;
        public static string currentLanguageName = "en";
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void LoadAll()
        {
            strings.Clear();
            var roots = new List<string>();
            collectLanguageRootFolders?.Invoke(roots);
            foreach (string root in roots)
            {
                string folder = Path.Combine(root, currentLanguageName);
                if (!Directory.Exists(folder)) continue;
                foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f)) foreach (var pair in StandIn.TokenFile.Read(file)) strings[pair.Key] = pair.Value;
            }
        }
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string s) ? s : token;
        public static string GetStringFormatted(string token, params object[] args)
        {
            string format = GetString(token);
            try { return string.Format(format, args); } catch (FormatException) { return format; }
        }
    }

    public static class Util
    {
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            // In this stub luck and effectOriginMaster are ignored, so the result is one uniform
            // roll against percentChance. The game also applies luck, which it takes from the
            // argument or from the origin master, by rolling more than once.
            if (percentChance <= 0f) return false;
            float roll = UnityEngine.Random.Range(0f, 100f);
            return roll < percentChance;
        }
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => CheckRoll(percentChance, 0f, effectOriginMaster);
        public static uint PlaySound(string soundString, GameObject gameObject) => string.IsNullOrEmpty(soundString) ? 0u : AkSoundEngine.PostEvent(soundString, gameObject);
        public static uint PlaySound(string soundString, GameObject gameObject, string RTPCstring, float RTPCvalue)
        {
            uint id = PlaySound(soundString, gameObject);
            AkSoundEngine.SetRTPCValueByPlayingID(RTPCstring, RTPCvalue, id);
            return id;
        }
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => PlaySound(soundString, gameObject, "attackSpeed", attackSpeedStat);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward, upwards);
        public static void ShuffleArray<T>(T[] array, Xoroshiro128Plus rng)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = rng.RangeInt(0, i + 1);
                T t = array[i]; array[i] = array[j]; array[j] = t;
            }
        }
        public static void ShuffleArray<T>(T[] array) => ShuffleArray(array, RoR2Application.rng);
        public static void ShuffleList<T>(List<T> list, Xoroshiro128Plus rng)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rng.RangeInt(0, i + 1);
                T t = list[i]; list[i] = list[j]; list[j] = t;
            }
        }
        public static void ShuffleList<T>(List<T> list) => ShuffleList(list, RoR2Application.rng);
        public static NetworkUser LookUpBodyNetworkUser(CharacterBody body) => body && body.master && body.master.playerCharacterMasterController ? body.master.playerCharacterMasterController.networkUser : null;
        public static NetworkUser LookUpBodyNetworkUser(GameObject bodyObject) => bodyObject ? LookUpBodyNetworkUser(bodyObject.GetComponent<CharacterBody>()) : null;
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => StandIn.AssetDatabase.Find<T>(path);
    }
}
