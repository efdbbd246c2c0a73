// Stand-in for the game (RoR2 directors): spawn cards and director cards, card selections and
// their pools, the stage's card rebuild (ClassicStageInfo), the scene director that populates a
// stage, the combat director that spends credit on monsters, combat squads and boss groups, and
// DirectorCore that places spawns. Each does the simple real work its callers need (a spawn
// instantiates the card's prefab at a placement). Not the game (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Spawn cards instantiate their prefab at a position: a character card spawns a master, sets
    /// its team, grants its items and spawns its body. Director cards sit in category selections,
    /// which turn card and category weights into one weighted deck, and pools of such selections
    /// pick one per stage. ClassicStageInfo rebuilds its monster and interactable decks on Start.
    /// The scene director places the teleporter, then spends interactable credit on cards from that
    /// deck, while the combat director spends monster credit and adds each master it spawns to its
    /// combat squad. DirectorCore places each spawn on a node of the SceneInfo graph that the card
    /// allows.
    /// </summary>
    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;
        public bool sendOverNetwork = true;
        public HullClassification hullSize;
        public MapNodeGroup.GraphType nodeGraphType;
        public NodeFlags requiredFlags;
        public NodeFlags forbiddenFlags;
        public int directorCreditCost;

        public struct SpawnResult
        {
            public GameObject spawnedInstance;
            public DirectorSpawnRequest spawnRequest;
            public Vector3 position;
            public Quaternion rotation;
            public bool success;
        }

        /// <summary>Instantiates the prefab at the position and network-spawns it on the server.</summary>
        public virtual SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            GameObject instance = Instantiate(prefab, position, rotation);
            if (sendOverNetwork && NetworkServer.active) NetworkServer.Spawn(instance);
            return new SpawnResult { spawnedInstance = instance, spawnRequest = spawnRequest, position = position, rotation = rotation, success = true };
        }

        public SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            SpawnResult result = DoSpawn(position, rotation, spawnRequest);
            spawnRequest?.onSpawnedServer?.Invoke(result);
            return result;
        }
        public void Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest, ref SpawnResult result) => result = Spawn(position, rotation, spawnRequest);
    }

    public class CharacterSpawnCard : SpawnCard
    {
        public ItemCountPair[] itemsToGrant = new ItemCountPair[0];

        /// <summary>Instantiates the master prefab and spawns its body at the position.</summary>
        public override SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            GameObject masterObject = Instantiate(prefab, position, rotation);
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
            if (NetworkServer.active) NetworkServer.Spawn(masterObject);
            if (master)
            {
                if (spawnRequest != null && spawnRequest.teamIndexOverride.HasValue) master.teamIndex = spawnRequest.teamIndexOverride.Value;
                foreach (ItemCountPair p in itemsToGrant) if (master.inventory && p.itemDef) master.inventory.GiveItem(p.itemDef, p.count);
                master.SpawnBody(position, rotation);
            }
            return new SpawnResult { spawnedInstance = masterObject, spawnRequest = spawnRequest, position = position, rotation = rotation, success = true };
        }
    }

    [Serializable]
    public struct ItemCountPair
    {
        public ItemDef itemDef;
        public int count;
    }

    public class InteractableSpawnCard : SpawnCard { }

    [Serializable]
    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public AssetReferenceT<SpawnCard> spawnCardReference;
        public int selectionWeight = 1;
        public DirectorCore.MonsterSpawnDistance spawnDistance;
        public bool preventOverhead;
        public int minimumStageCompletions;
        public string requiredUnlockable = "";
        public string forbiddenUnlockable = "";
        public UnlockableDef requiredUnlockableDef;
        public UnlockableDef forbiddenUnlockableDef;
        public bool isExclusivelyElite;
        public EliteDef eliteDef;
        public int cost => GetSpawnCard() ? GetSpawnCard().directorCreditCost : 0;
        /// <summary>The card's spawn card, loaded from its reference when none is set.</summary>
        public SpawnCard GetSpawnCard()
        {
            if (!spawnCard && spawnCardReference != null && spawnCardReference.RuntimeKeyIsValid()) spawnCard = spawnCardReference.LoadAssetAsync().WaitForCompletion();
            return spawnCard;
        }
        public bool IsAvailable()
        {
            if (!GetSpawnCard()) return false;
            Run run = Run.instance;
            if (run)
            {
                if (run.stageClearCount < minimumStageCompletions) return false;
                UnlockableDef required = requiredUnlockableDef ? requiredUnlockableDef : UnlockableCatalog.GetUnlockableDef(requiredUnlockable);
                if (required && !run.IsUnlockableUnlocked(required)) return false;
                UnlockableDef forbidden = forbiddenUnlockableDef ? forbiddenUnlockableDef : UnlockableCatalog.GetUnlockableDef(forbiddenUnlockable);
                if (forbidden && run.IsUnlockableUnlocked(forbidden)) return false;
            }
            return true;
        }
    }

    public class DirectorCardCategorySelection : ScriptableObject
    {
        [Serializable]
        public struct Category
        {
            public string name;
            public DirectorCard[] cards;
            public float selectionWeight;
        }
        public Category[] categories = new Category[0];

        public int AddCategory(string name, float selectionWeight)
        {
            var c = new Category { name = name, cards = new DirectorCard[0], selectionWeight = selectionWeight };
            HG.ArrayUtils.ArrayAppend(ref categories, in c);
            return categories.Length - 1;
        }
        public int AddCard(int categoryIndex, DirectorCard card)
        {
            HG.ArrayUtils.ArrayAppend(ref categories[categoryIndex].cards, in card);
            return categories[categoryIndex].cards.Length - 1;
        }
        public void Clear() => categories = new Category[0];
        public void CopyFrom(DirectorCardCategorySelection src) => categories = src.categories.Select(c => new Category { name = c.name, selectionWeight = c.selectionWeight, cards = (DirectorCard[])c.cards.Clone() }).ToArray();
        public float SumAllWeightsInCategory(Category category) => category.cards.Where(c => c.IsAvailable()).Sum(c => (float)c.selectionWeight);
        public bool IsAvailable() => true;

        /// <summary>Each available card weighted by its category's share of the category weights.</summary>
        public virtual WeightedSelection<DirectorCard> GenerateDirectorCardWeightedSelection()
        {
            var selection = new WeightedSelection<DirectorCard>();
            foreach (Category c in categories)
            {
                float sum = SumAllWeightsInCategory(c);
                if (sum <= 0f) continue;
                foreach (DirectorCard card in c.cards) if (card.IsAvailable()) selection.AddChoice(card, card.selectionWeight / sum * c.selectionWeight);
            }
            return selection;
        }

        /// <summary>Called when a stage picks this selection from its pool.</summary>
        public virtual void OnSelected(ClassicStageInfo stageInfo) { }
    }

    public class FamilyDirectorCardCategorySelection : DirectorCardCategorySelection
    {
        public string selectionChatString;
        public override void OnSelected(ClassicStageInfo stageInfo)
        {
            if (NetworkServer.active && !string.IsNullOrEmpty(selectionChatString)) Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = selectionChatString });
        }
    }

    public class DccsPool : ScriptableObject
    {
        [Serializable]
        public class PoolEntry
        {
            public DirectorCardCategorySelection dccs;
            public float weight = 1f;
        }
        [Serializable]
        public class ConditionalPoolEntry : PoolEntry
        {
            public ExpansionDef[] requiredExpansions = new ExpansionDef[0];
        }
        [Serializable]
        public class Category
        {
            public string name;
            public float categoryWeight = 1f;
            public PoolEntry[] alwaysIncluded = new PoolEntry[0];
            public ConditionalPoolEntry[] includedIfConditionsMet = new ConditionalPoolEntry[0];
            public PoolEntry[] includedIfNoConditionsMet = new PoolEntry[0];
        }
        public Category[] poolCategories = new Category[0];

        protected bool AreConditionsMet(ConditionalPoolEntry entry) => Run.instance && entry.requiredExpansions.All(e => Run.instance.IsExpansionEnabled(e));

        /// <summary>Every entry that applies, weighted by its own weight times its category's. An
        /// entry with conditions applies when its expansions are enabled; the fallback entries only
        /// when no conditional entry of the category applied.</summary>
        public WeightedSelection<DirectorCardCategorySelection> GenerateWeightedSelection()
        {
            var selection = new WeightedSelection<DirectorCardCategorySelection>();
            foreach (Category c in poolCategories)
            {
                float total = 0f;
                var entries = new List<PoolEntry>();
                entries.AddRange(c.alwaysIncluded.Where(e => e.dccs && e.dccs.IsAvailable()));
                var conditional = c.includedIfConditionsMet.Where(e => e.dccs && e.dccs.IsAvailable() && AreConditionsMet(e)).ToList();
                entries.AddRange(conditional);
                if (conditional.Count == 0) entries.AddRange(c.includedIfNoConditionsMet.Where(e => e.dccs && e.dccs.IsAvailable()));
                total = entries.Sum(e => e.weight);
                if (total <= 0f) continue;
                foreach (PoolEntry e in entries) selection.AddChoice(e.dccs, e.weight / total * c.categoryWeight);
            }
            return selection;
        }
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate, ApproximateSimple, NearestNode, Random, RandomNormalized }
        public PlacementMode placementMode;
        public Transform spawnOnTarget;
        public Vector3 position;
        public float minDistance;
        public float maxDistance;
        public bool preventOverhead;
        public Vector3 targetPosition => spawnOnTarget ? spawnOnTarget.position : position;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;
        public Action<SpawnCard.SpawnResult> onSpawnedServer;
        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    /// <summary>Places spawns: Direct at the target; the other modes on a node of the stage's
    /// node graph that the card allows (its required and forbidden flags, and the rule's
    /// distances from the target), or beside the target when the stage has no nodes.</summary>
    public class DirectorCore : MonoBehaviour
    {
        public enum MonsterSpawnDistance { Standard, Close, Far }
        public static DirectorCore instance { get; private set; }
        void OnEnable() { instance = this; }
        void OnDisable() { if (instance == this) instance = null; }

        public GameObject TrySpawnObject(DirectorSpawnRequest request)
        {
            if (!request.spawnCard || !request.spawnCard.prefab) return null;
            DirectorPlacementRule rule = request.placementRule ?? new DirectorPlacementRule();
            Xoroshiro128Plus rng = request.rng ?? RoR2Application.rng;
            Vector3? position = ChoosePosition(request.spawnCard, rule, rng);
            if (!position.HasValue) return null;
            Quaternion rotation = Quaternion.Euler(0f, rng.RangeFloat(0f, 360f), 0f);
            SpawnCard.SpawnResult result = request.spawnCard.Spawn(position.Value, rotation, request);
            return result.success ? result.spawnedInstance : null;
        }

        /// <summary>
        /// This stub never records or skips nodes that earlier spawns took, unlike the game's
        /// DirectorCore, which keeps a list of occupied nodes so that two placements do not share
        /// one.
        /// </summary>
        static Vector3? ChoosePosition(SpawnCard card, DirectorPlacementRule rule, Xoroshiro128Plus rng)
        {
            if (rule.placementMode == DirectorPlacementRule.PlacementMode.Direct) return rule.targetPosition;
            NodeGraph graph = SceneInfo.instance ? SceneInfo.instance.GetNodeGraph(card.nodeGraphType) : null;
            if (graph == null || graph.nodes.Length == 0)
            {
                float r = rule.maxDistance > 0f ? rng.RangeFloat(rule.minDistance, rule.maxDistance) : 0f;
                float a = rng.RangeFloat(0f, 360f) * Mathf.Deg2Rad;
                return rule.targetPosition + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
            }
            bool aroundTarget = rule.placementMode != DirectorPlacementRule.PlacementMode.Random && rule.placementMode != DirectorPlacementRule.PlacementMode.RandomNormalized;
            var candidates = new List<Vector3>();
            foreach (NodeGraph.Node n in graph.nodes)
            {
                if ((n.flags & card.requiredFlags) != card.requiredFlags || (n.flags & card.forbiddenFlags) != 0) continue;
                if (((int)n.forbiddenHulls & (1 << (int)card.hullSize)) != 0) continue;
                if (aroundTarget)
                {
                    float d = Vector3.Distance(n.position, rule.targetPosition);
                    if (d < rule.minDistance || (rule.maxDistance > 0f && d > rule.maxDistance)) continue;
                }
                candidates.Add(n.position);
            }
            if (candidates.Count == 0) return null;
            if (rule.placementMode == DirectorPlacementRule.PlacementMode.NearestNode) return candidates.OrderBy(p => Vector3.Distance(p, rule.targetPosition)).First();
            return candidates[rng.RangeInt(0, candidates.Count)];
        }
    }

    /// <summary>The stage's card source: on Start it rebuilds its cards, drawing a monster and an
    /// interactable selection from its pools (or using the fixed ones).</summary>
    public class ClassicStageInfo : MonoBehaviour
    {
        public static ClassicStageInfo instance { get; private set; }
        public DccsPool monsterDccsPool;
        public DccsPool interactableDccsPool;
        public DirectorCardCategorySelection monsterCategories;
        public DirectorCardCategorySelection interactableCategories;
        public int sceneDirectorInteractibleCredits = 200;
        public Xoroshiro128Plus rng;
        public WeightedSelection<DirectorCard> monsterSelection { get; private set; }
        public WeightedSelection<DirectorCard> interactableSelection { get; private set; }

        public void SetMonsterDCCSP(DccsPool dccsPool) => monsterDccsPool = dccsPool;
        public void SetInteractableDCCSP(DccsPool dccsPool) => interactableDccsPool = dccsPool;

        void Awake() { instance = this; }
        void OnDestroy() { if (instance == this) instance = null; }

        void Start() => StandIn.Hooks.Chain<On.RoR2.ClassicStageInfo.orig_Start>("RoR2.ClassicStageInfo::Start", s => s.StartOrig())(this);
        void StartOrig()
        {
            rng = new Xoroshiro128Plus(Run.instance ? Run.instance.stageRng.nextUlong : RoR2Application.rng.nextUlong);
            RebuildCards(null, null);
        }

        public void RebuildCards(DirectorCardCategorySelection forcedMonsterCategory = null, DirectorCardCategorySelection forcedInteractableCategory = null) =>
            StandIn.Hooks.Chain<On.RoR2.ClassicStageInfo.orig_RebuildCards>("RoR2.ClassicStageInfo::RebuildCards", (s, m, i) => s.RebuildCardsOrig(m, i))(this, forcedMonsterCategory, forcedInteractableCategory);
        void RebuildCardsOrig(DirectorCardCategorySelection forcedMonsterCategory, DirectorCardCategorySelection forcedInteractableCategory)
        {
            if (rng == null) rng = new Xoroshiro128Plus(RoR2Application.rng.nextUlong);
            if (forcedMonsterCategory) monsterCategories = forcedMonsterCategory;
            else if (monsterDccsPool) monsterCategories = Draw(monsterDccsPool) ?? monsterCategories;
            if (forcedInteractableCategory) interactableCategories = forcedInteractableCategory;
            else if (interactableDccsPool) interactableCategories = Draw(interactableDccsPool) ?? interactableCategories;
            if (monsterCategories)
            {
                monsterCategories.OnSelected(this);
                monsterSelection = monsterCategories.GenerateDirectorCardWeightedSelection();
            }
            if (interactableCategories)
            {
                interactableCategories.OnSelected(this);
                interactableSelection = interactableCategories.GenerateDirectorCardWeightedSelection();
            }
        }

        DirectorCardCategorySelection Draw(DccsPool pool)
        {
            WeightedSelection<DirectorCardCategorySelection> selection = pool.GenerateWeightedSelection();
            return selection.Count > 0 ? selection.Evaluate(rng.nextNormalizedFloat) : null;
        }
    }

    /// <summary>Populates a stage on the server when it starts: the teleporter, then the
    /// interactables bought with its credit from the stage's card selection.</summary>
    public class SceneDirector : MonoBehaviour
    {
        public SpawnCard teleporterSpawnCard;
        public int interactableCredit;
        public Xoroshiro128Plus rng;
        public GameObject teleporterInstance { get; private set; }
        public static event Action<SceneDirector> onPostPopulateSceneServer;
        public static event Action<SceneDirector, DirectorCardCategorySelection> onGenerateInteractableCardSelection;

        void Start()
        {
            if (!NetworkServer.active) return;
            rng = new Xoroshiro128Plus(Run.instance ? Run.instance.stageRng.nextUlong : RoR2Application.rng.nextUlong);
            ClassicStageInfo info = ClassicStageInfo.instance;
            if (info) interactableCredit = info.sceneDirectorInteractibleCredits;
            PopulateScene();
        }

        /// <summary>
        /// This stub places only the teleporter and the interactables; the game's scene director
        /// also spends a monster credit on the monsters a stage starts with.
        /// </summary>
        public void PopulateScene()
        {
            PlaceTeleporter();
            WeightedSelection<DirectorCard> cards = GenerateInteractableCardSelection();
            int guard = 100;
            while (interactableCredit > 0 && cards.Count > 0 && guard-- > 0)
            {
                DirectorCard card = SelectCard(cards, interactableCredit);
                if (card == null) break;
                interactableCredit -= card.cost;
                DirectorCore.instance?.TrySpawnObject(new DirectorSpawnRequest(card.spawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng));
            }
            onPostPopulateSceneServer?.Invoke(this);
        }

        /// <summary>A card drawn from those the credit can pay for, or null when none can be paid.</summary>
        public DirectorCard SelectCard(WeightedSelection<DirectorCard> deck, int maxCost)
        {
            var affordable = new WeightedSelection<DirectorCard>();
            for (int i = 0; i < deck.Count; i++)
            {
                WeightedSelection<DirectorCard>.ChoiceInfo choice = deck.GetChoice(i);
                if (choice.value.cost <= maxCost) affordable.AddChoice(choice);
            }
            return affordable.Count > 0 ? affordable.Evaluate(rng.nextNormalizedFloat) : null;
        }

        void PlaceTeleporter()
        {
            if (!teleporterSpawnCard || !DirectorCore.instance) return;
            teleporterInstance = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(teleporterSpawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng));
        }

        /// <summary>The stage's interactable cards, after the listeners of
        /// onGenerateInteractableCardSelection have edited a copy of them.</summary>
        WeightedSelection<DirectorCard> GenerateInteractableCardSelection()
        {
            ClassicStageInfo info = ClassicStageInfo.instance;
            if (!info || !info.interactableCategories) return new WeightedSelection<DirectorCard>();
            DirectorCardCategorySelection copy = Instantiate(info.interactableCategories);
            onGenerateInteractableCardSelection?.Invoke(this, copy);
            return copy.GenerateDirectorCardWeightedSelection();
        }
    }

    /// <summary>Spends its monster credit on cards from its selection, spawning them near its
    /// current spawn target and adding them to its combat squad.</summary>
    public class CombatDirector : MonoBehaviour
    {
        public float monsterCredit;
        public bool shouldSpawnOneWave;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public DirectorCardCategorySelection monsterCards;
        public CombatSquad combatSquad;
        public GameObject currentSpawnTarget;
        public bool hasStartedWave { get; set; }
        public Xoroshiro128Plus rng;
        bool nextSpawnAsBoss;
        public CombatDirectorSpawnEvent onSpawnedServer = new CombatDirectorSpawnEvent();

        [Serializable] public class CombatDirectorSpawnEvent : UnityEngine.Events.UnityEvent<GameObject> { }

        void Awake() { rng = new Xoroshiro128Plus(Run.instance && Run.instance.stageRng != null ? Run.instance.stageRng.nextUlong : RoR2Application.rng.nextUlong); }

        public void SetNextSpawnAsBoss() => nextSpawnAsBoss = true;

        /// <summary>
        /// This stub never adds monster credit and has no spawn timer, so it can spawn on every
        /// tick until its credit runs out, and it never makes a spawn elite; the game's combat
        /// director earns credit over time from the run's difficulty, waits between spawns and can
        /// pick an elite type for a spawn.
        /// </summary>
        void FixedUpdate()
        {
            if (!NetworkServer.active || (shouldSpawnOneWave && hasStartedWave && monsterCredit <= 0f)) return;
            DirectorCardCategorySelection cards = monsterCards ? monsterCards : ClassicStageInfo.instance ? ClassicStageInfo.instance.monsterCategories : null;
            if (!cards) return;
            WeightedSelection<DirectorCard> selection = cards.GenerateDirectorCardWeightedSelection();
            if (selection.Count == 0) return;
            DirectorCard card = selection.Evaluate(rng.nextNormalizedFloat);
            if (card.cost <= 0 || card.cost > monsterCredit) return;
            Transform target = currentSpawnTarget ? currentSpawnTarget.transform : transform;
            var request = new DirectorSpawnRequest(card.spawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, spawnOnTarget = target, minDistance = 0f, maxDistance = 30f }, rng) { teamIndexOverride = teamIndex };
            GameObject spawned = DirectorCore.instance ? DirectorCore.instance.TrySpawnObject(request) : card.spawnCard.Spawn(target.position, Quaternion.identity, request).spawnedInstance;
            if (!spawned) return;
            monsterCredit -= card.cost;
            hasStartedWave = true;
            CharacterMaster master = spawned.GetComponent<CharacterMaster>();
            if (master)
            {
                master.isBoss = nextSpawnAsBoss;
                if (combatSquad) combatSquad.AddMember(master);
            }
            onSpawnedServer.Invoke(spawned);
        }
    }

    public class CombatSquad : NetworkBehaviour
    {
        readonly List<CharacterMaster> members = new List<CharacterMaster>();
        public IReadOnlyList<CharacterMaster> readOnlyMembersList => members;
        public bool defeatedServer { get; private set; }
        public event Action onDefeatedServer;

        public void AddMember(CharacterMaster member)
        {
            if (members.Contains(member)) return;
            members.Add(member);
            member.onBodyDeath.AddListener(() => OnMemberDeath(member));
        }

        void OnMemberDeath(CharacterMaster member)
        {
            if (!defeatedServer && members.All(m => !m || m.lostBodyToDeath))
            {
                defeatedServer = true;
                onDefeatedServer?.Invoke();
            }
        }
    }

    /// <summary>A group of bosses; raises onBossGroupDefeatedServer when its squad is defeated.</summary>
    public class BossGroup : MonoBehaviour
    {
        public CombatSquad combatSquad;
        public static event Action<BossGroup> onBossGroupDefeatedServer;

        void Awake() { if (!combatSquad) combatSquad = GetComponent<CombatSquad>(); }
        void Start()
        {
            if (combatSquad) combatSquad.onDefeatedServer += OnDefeatedServer;
        }
        /// <summary>
        /// This stub only raises the event; the game's boss group also drops its item rewards when
        /// its squad is defeated.
        /// </summary>
        void OnDefeatedServer() => onBossGroupDefeatedServer?.Invoke(this);
    }

    /// <summary>The stage's node graphs.</summary>
    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance { get; private set; }
        public NodeGraph groundNodesAsset;
        public NodeGraph airNodesAsset;
        public NodeGraph groundNodes { get; private set; }
        public NodeGraph airNodes { get; private set; }
        public SceneDef sceneDef => SceneCatalog.currentSceneDef;
        protected void Awake()
        {
            groundNodes = groundNodesAsset;
            airNodes = airNodesAsset;
        }
        void OnEnable() { instance = this; }
        void OnDisable() { if (instance == this) instance = null; }
        public NodeGraph GetNodeGraph(MapNodeGroup.GraphType type) => type == MapNodeGroup.GraphType.Air ? airNodes : groundNodes;
    }

    [Serializable]
    public class GameObjectToggleGroup
    {
        public GameObject[] objects = new GameObject[0];
        public int minEnabled;
        public int maxEnabled;
    }

    /// <summary>On the server, keeps a random number (between each group's minimum and maximum) of
    /// each group's objects active and turns the rest off.</summary>
    public class SceneObjectToggleGroup : NetworkBehaviour
    {
        public GameObjectToggleGroup[] toggleGroups = new GameObjectToggleGroup[0];

        void Awake() => StandIn.Hooks.Chain<On.RoR2.SceneObjectToggleGroup.orig_Awake>("RoR2.SceneObjectToggleGroup::Awake", s => s.AwakeOrig())(this);
        void AwakeOrig()
        {
            if (!NetworkServer.active) return;
            Xoroshiro128Plus rng = new Xoroshiro128Plus(Run.instance && Run.instance.stageRng != null ? Run.instance.stageRng.nextUlong : RoR2Application.rng.nextUlong);
            foreach (GameObjectToggleGroup group in toggleGroups)
            {
                GameObject[] objects = group.objects.Where(o => o).ToArray();
                Util.ShuffleArray(objects, rng);
                int count = Mathf.Clamp(rng.RangeInt(group.minEnabled, group.maxEnabled + 1), 0, objects.Length);
                for (int i = 0; i < objects.Length; i++) objects[i].SetActive(i < count);
            }
        }
    }
}

namespace RoR2.Navigation
{
    [Flags] public enum NodeFlags : byte { None = 0, NoCeiling = 1, TeleporterOK = 2, NoCharacterSpawn = 4, NoChestSpawn = 8, NoShrineSpawn = 16, Unused1 = 32, Unused2 = 64, Unused3 = 128 }

    public static class MapNodeGroup
    {
        public enum GraphType { Ground, Air, Rail }
    }

    [Serializable]
    public struct NodeIndex
    {
        public int nodeIndex;
        public NodeIndex(int nodeIndex) { this.nodeIndex = nodeIndex; }
        public static readonly NodeIndex invalid = new NodeIndex(-1);
    }

    [Serializable]
    public struct LinkListIndex
    {
        public int index;
        public uint size;
    }

    /// <summary>Nodes and the links between them, as the stage's graph asset holds them.</summary>
    public class NodeGraph : ScriptableObject
    {
        [Serializable]
        public struct Node
        {
            public Vector3 position;
            public LinkListIndex linkListIndex;
            public HullMask forbiddenHulls;
            public NodeFlags flags;
            public byte gateIndex;
        }
        [Serializable]
        public struct Link
        {
            public NodeIndex nodeIndexA;
            public NodeIndex nodeIndexB;
            public float distanceScore;
            public float minJumpHeight;
            public int hullMask;
            public int jumpHullMask;
            public byte gateIndex;
        }
        public Node[] nodes = new Node[0];
        public Link[] links = new Link[0];
        public List<string> gateNames = new List<string> { "" };
        readonly Dictionary<Vector3Int, List<int>> blockMap = new Dictionary<Vector3Int, List<int>>();
        const float blockSize = 15f;

        public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position)
        {
            bool ok = nodeIndex.nodeIndex >= 0 && nodeIndex.nodeIndex < nodes.Length;
            position = ok ? nodes[nodeIndex.nodeIndex].position : Vector3.zero;
            return ok;
        }

        protected void Clear()
        {
            nodes = new Node[0];
            links = new Link[0];
            gateNames = new List<string> { "" };
            OnNodeCountChanged();
        }

        /// <summary>Index of a gate name, added if new (gate 0 is the unnamed gate).</summary>
        public byte RegisterGateName(string gateName)
        {
            if (string.IsNullOrEmpty(gateName)) return 0;
            int i = gateNames.IndexOf(gateName);
            if (i < 0) { gateNames.Add(gateName); i = gateNames.Count - 1; }
            return (byte)i;
        }

        /// <summary>Per-node state follows the node count.</summary>
        protected void OnNodeCountChanged() => blockMap.Clear();

        protected void RebuildBlockMap()
        {
            blockMap.Clear();
            for (int i = 0; i < nodes.Length; i++)
            {
                Vector3Int key = Vector3Int.FloorToInt(nodes[i].position / blockSize);
                if (!blockMap.TryGetValue(key, out var list)) blockMap[key] = list = new List<int>();
                list.Add(i);
            }
        }

        public List<NodeIndex> FindNodesInRange(Vector3 position, float minRange, float maxRange, HullMask hullMask)
        {
            var result = new List<NodeIndex>();
            for (int i = 0; i < nodes.Length; i++)
            {
                float d = Vector3.Distance(nodes[i].position, position);
                if (d >= minRange && d <= maxRange && (nodes[i].forbiddenHulls & hullMask) == 0) result.Add(new NodeIndex(i));
            }
            return result;
        }

        public NodeIndex FindClosestNode(Vector3 position, HullClassification hullClassification, float maxDistance = float.PositiveInfinity)
        {
            int best = -1; float bestD = maxDistance;
            for (int i = 0; i < nodes.Length; i++)
            {
                float d = Vector3.Distance(nodes[i].position, position);
                if (d <= bestD && ((int)nodes[i].forbiddenHulls & (1 << (int)hullClassification)) == 0) { best = i; bestD = d; }
            }
            return new NodeIndex(best);
        }
    }
}

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen, Count }
    [Flags] public enum HullMask { None = 0, Human = 1, Golem = 2, BeetleQueen = 4 }
}
