// Stand-in for the game (RoR2 characters): bodies, masters, health, inventories, teams, models
// and the components that wire them together. Each does the simple real work its callers need
// (an inventory counts items, a heal raises health up to the maximum, damage lowers it and kills
// at zero). Not the game (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Character parts meet through components on one object. A master owns the inventory and
    /// spawns a body, and the body's stats come from its base values and its level. Inventory
    /// changes reach the body through the master's event. Damage wears down barrier, then shield,
    /// then health. A kill is passed on in the next fixed step, through the death behavior or the
    /// body, and from there to the master.
    /// </summary>
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }

    public class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent>[] members = Enumerable.Range(0, (int)TeamIndex.Count).Select(_ => new List<TeamComponent>()).ToArray();
        public TeamIndex _teamIndex = TeamIndex.None;
        public CharacterBody body { get; private set; }
        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set
            {
                if (isActiveAndEnabled && _teamIndex >= 0) members[(int)_teamIndex].Remove(this);
                _teamIndex = value;
                if (isActiveAndEnabled && _teamIndex >= 0) members[(int)_teamIndex].Add(this);
            }
        }
        void Awake() { body = GetComponent<CharacterBody>(); }
        void OnEnable() { if (_teamIndex >= 0) members[(int)_teamIndex].Add(this); }
        void OnDisable() { if (_teamIndex >= 0) members[(int)_teamIndex].Remove(this); }
        public static IReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count ? members[(int)teamIndex].ToArray() : new TeamComponent[0];
        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            TeamComponent t = gameObject.GetComponent<TeamComponent>();
            return t ? t.teamIndex : TeamIndex.None;
        }
    }

    public static class FriendlyFireManager
    {
        /// <summary>
        /// A hit on the attacker's own team never proceeds here. In the game, this manager also
        /// lets such hits through when friendly fire is on (as with the Artifact of Chaos), which
        /// this stub never does.
        /// </summary>
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam) =>
            victim && (attackerTeam == TeamIndex.None || TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeam);
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam) => ShouldDirectHitProceed(victim, attackerTeam);
    }

    public class CharacterBody : NetworkBehaviour
    {
        public string baseNameToken;
        public float baseMaxHealth = 100f, levelMaxHealth, baseRegen, baseMaxShield, baseMoveSpeed = 7f, baseAcceleration = 80f, baseJumpPower = 15f;
        public float baseDamage = 12f, levelDamage, baseAttackSpeed = 1f, baseCrit = 1f, baseArmor;
        public int baseJumpCount = 1;
        public HullClassification hullClassification;
        public Transform aimOriginTransform;

        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;
        public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instancesList;

        public BodyIndex bodyIndex = BodyIndex.None;
        readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        readonly List<(BuffIndex buff, float until)> timedBuffs = new List<(BuffIndex, float)>();
        GameObject masterObjectRef;

        public CharacterMaster master => masterObjectRef ? masterObjectRef.GetComponent<CharacterMaster>() : null;
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public ModelLocator modelLocator { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public CharacterDirection characterDirection { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public EquipmentSlot equipmentSlot { get; private set; }
        public RigidbodyMotor rigidbodyMotor { get; private set; }
        public SfxLocator sfxLocator { get; private set; }
        public HurtBox mainHurtBox { get; private set; }
        public HurtBoxGroup hurtBoxGroup { get; private set; }
        public Transform coreTransform { get; set; }
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public bool isSprinting { get; set; }
        public float radius { get; set; } = 1f;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 footPosition => transform.position + Vector3.down * radius;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public string GetDisplayName() => Language.GetString(baseNameToken);
        public string GetUserName() { NetworkUser u = Util.LookUpBodyNetworkUser(this); return u ? u.userName : GetDisplayName(); }

        // Stats, set by RecalculateStats from the base values and the level.
        public float level { get; private set; } = 1f;
        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float regen { get; private set; }
        public float moveSpeed { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public int maxJumpCount { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; } = 1f;
        public float crit { get; set; }
        public float armor { get; set; }
        public float maxBarrier => maxHealth + maxShield;

        protected virtual void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            modelLocator = GetComponent<ModelLocator>();
            characterMotor = GetComponent<CharacterMotor>();
            characterDirection = GetComponent<CharacterDirection>();
            inputBank = GetComponent<InputBankTest>();
            skillLocator = GetComponent<SkillLocator>();
            equipmentSlot = GetComponent<EquipmentSlot>();
            rigidbodyMotor = GetComponent<RigidbodyMotor>();
            sfxLocator = GetComponent<SfxLocator>();
            hurtBoxGroup = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
            mainHurtBox = hurtBoxGroup ? hurtBoxGroup.mainHurtBox : GetComponentInChildren<HurtBox>();
            if (!coreTransform) coreTransform = transform;
            RecalculateStats();
        }

        protected virtual void Start()
        {
            RecalculateStats();
            if (healthComponent && NetworkServer.active && healthComponent.health <= 0f && healthComponent.alive) healthComponent.health = maxHealth;
        }

        void OnEnable() { instancesList.Add(this); }
        void OnDisable() { instancesList.Remove(this); }

        void FixedUpdate()
        {
            bool changed = timedBuffs.RemoveAll(t => t.until <= Time.fixedTime && RemoveOneBuff(t.buff)) > 0;
            if (changed) RecalculateStats();
        }

        bool RemoveOneBuff(BuffIndex b) { RemoveBuff(b); return true; }

        /// <summary>Binds the body to its master (the master does this when it spawns the body).</summary>
        internal void SetMaster(CharacterMaster m)
        {
            masterObjectRef = m ? m.gameObject : null;
            if (teamComponent && m) teamComponent.teamIndex = m.teamIndex;
            OnInventoryChanged();
        }

        internal void OnInventoryChanged()
        {
            RecalculateStats();
            Items.BaseItemBodyBehavior.UpdateBodyItemBehaviorStacks(this);
            onBodyInventoryChangedGlobal?.Invoke(this);
        }

        public void RecalculateStats() => StandIn.Hooks.Chain<On.RoR2.CharacterBody.orig_RecalculateStats>("RoR2.CharacterBody::RecalculateStats", b => b.RecalculateStatsOrig())(this);
        /// <summary>
        /// Only the base values and the level feed the stats here. The game also folds in items and
        /// buffs, so in this stub the inventory and buff changes that call this leave every stat
        /// except level-driven ones as they were.
        /// </summary>
        void RecalculateStatsOrig()
        {
            level = master ? 1f + master.level : 1f;
            float l = level - 1f;
            float oldMax = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * l;
            maxShield = baseMaxShield;
            regen = baseRegen;
            moveSpeed = baseMoveSpeed;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * l;
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            armor = baseArmor;
            if (healthComponent && oldMax > 0f && maxHealth > oldMax) healthComponent.health += maxHealth - oldMax;
        }

        public int GetBuffCount(BuffIndex b) => buffs.TryGetValue(b, out int n) ? n : 0;
        public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
        public bool HasBuff(BuffIndex b) => GetBuffCount(b) > 0;
        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;
        public void AddBuff(BuffIndex b)
        {
            if (b == BuffIndex.None) return;
            BuffDef def = BuffCatalog.GetBuffDef(b);
            int n = GetBuffCount(b);
            buffs[b] = def && !def.canStack && n > 0 ? 1 : n + 1;
            RecalculateStats();
        }
        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
        public void RemoveBuff(BuffIndex b)
        {
            int n = GetBuffCount(b);
            if (n <= 1) buffs.Remove(b); else buffs[b] = n - 1;
            RecalculateStats();
        }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }
        /// <summary>A buff that wears off after duration seconds; a non-stacking buff has its timer refreshed.</summary>
        public void AddTimedBuff(BuffIndex b, float duration)
        {
            if (b == BuffIndex.None) return;
            BuffDef def = BuffCatalog.GetBuffDef(b);
            if (def && !def.canStack && HasBuff(b))
            {
                for (int i = 0; i < timedBuffs.Count; i++)
                    if (timedBuffs[i].buff == b) timedBuffs[i] = (b, Mathf.Max(timedBuffs[i].until, Time.fixedTime + duration));
                return;
            }
            AddBuff(b);
            timedBuffs.Add((b, Time.fixedTime + duration));
        }
        public void AddTimedBuff(BuffDef def, float duration) { if (def) AddTimedBuff(def.buffIndex, duration); }

        public bool RollCrit() => Util.CheckRoll(crit, master);

        float aimTimer;
        public void SetAimTimer(float duration) => aimTimer = Mathf.Max(aimTimer, duration);
        public float spreadBloomAngle { get; private set; }
        /// <summary>
        /// The bloom angle never decays here, unlike the game, where it falls back over time. The
        /// aim timer above is likewise only stored and never read or counted down.
        /// </summary>
        public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom = true) => spreadBloomAngle = canOnlyIncreaseBloom ? Mathf.Max(spreadBloomAngle, value) : value;

        public void OnDeathStart() => StandIn.Hooks.Chain<On.RoR2.CharacterBody.orig_OnDeathStart>("RoR2.CharacterBody::OnDeathStart", b => b.OnDeathStartOrig())(this);
        void OnDeathStartOrig()
        {
            if (NetworkServer.active && master) master.OnBodyDeath(this);
        }
    }

    public class CharacterMaster : NetworkBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        public bool spawnOnStart;
        public bool destroyOnBodyDeath = true;
        public bool isBoss;
        public uint money;
        public float level = 0f;

        public static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static IReadOnlyList<CharacterMaster> readOnlyInstancesList => instancesList;

        GameObject bodyInstanceObjectRef;
        readonly List<DeployableInfo> deployables = new List<DeployableInfo>();
        struct DeployableInfo { public Deployable deployable; public DeployableSlot slot; }

        public Inventory inventory { get; private set; }
        public PlayerCharacterMasterController playerCharacterMasterController { get; private set; }
        public MinionOwnership minionOwnership { get; private set; }
        public CharacterAI.BaseAI[] aiComponents { get; private set; } = new CharacterAI.BaseAI[0];
        public GameObject bodyInstanceObject => bodyInstanceObjectRef;
        public bool hasBody => bodyInstanceObjectRef;
        public bool lostBodyToDeath { get; set; }
        public Vector3 deathFootPosition { get; set; }
        public bool killedByUnsafeArea { get; set; }
        public float currentLifeStopwatch { get; private set; }
        public event Action<CharacterBody> onBodyStart;
        public UnityEngine.Events.UnityEvent onBodyDeath = new UnityEngine.Events.UnityEvent();

        void Awake()
        {
            inventory = GetComponent<Inventory>();
            playerCharacterMasterController = GetComponent<PlayerCharacterMasterController>();
            minionOwnership = GetComponent<MinionOwnership>();
            aiComponents = GetComponents<CharacterAI.BaseAI>();
            if (inventory) inventory.onInventoryChanged += OnInventoryChanged;
        }
        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);
        void Start()
        {
            if (spawnOnStart && NetworkServer.active && !bodyInstanceObjectRef) SpawnBody(transform.position, transform.rotation);
        }

        void OnInventoryChanged()
        {
            CharacterBody b = GetBody();
            if (b) b.OnInventoryChanged();
        }

        public CharacterBody GetBody() => bodyInstanceObjectRef ? bodyInstanceObjectRef.GetComponent<CharacterBody>() : null;
        public GameObject GetBodyObject() => bodyInstanceObjectRef;

        /// <summary>Instantiates the body prefab at a spot and binds it to this master.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            GameObject bodyObject = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            bodyInstanceObjectRef = bodyObject;
            lostBodyToDeath = false;
            body.SetMaster(this);
            NetworkServer.Spawn(bodyObject);
            onBodyStart?.Invoke(body);
            return body;
        }

        public void Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
        {
            if (bodyInstanceObjectRef) UnityEngine.Object.Destroy(bodyInstanceObjectRef);
            SpawnBody(footPosition, rotation);
        }

        public void OnBodyDeath(CharacterBody body) => StandIn.Hooks.Chain<On.RoR2.CharacterMaster.orig_OnBodyDeath>("RoR2.CharacterMaster::OnBodyDeath", (m, b) => m.OnBodyDeathOrig(b))(this, body);
        /// <summary>
        /// Nothing revives here: in the game, a master holding ExtraLife uses one up and respawns
        /// its body. This stub only records the death, runs onBodyDeath and may destroy the master.
        /// </summary>
        void OnBodyDeathOrig(CharacterBody body)
        {
            if (!NetworkServer.active) return;
            lostBodyToDeath = true;
            deathFootPosition = body ? body.footPosition : transform.position;
            onBodyDeath.Invoke();
            if (destroyOnBodyDeath && !playerCharacterMasterController) UnityEngine.Object.Destroy(gameObject, 1f);
        }

        public bool IsDeadAndOutOfLivesServer() => NetworkServer.active && lostBodyToDeath && !(GetBody() && GetBody().healthComponent && GetBody().healthComponent.alive) && (!inventory || inventory.GetItemCountEffective(RoR2Content.Items.ExtraLife) == 0);

        public void TrueKill() => TrueKill(null, null, DamageType.Generic);
        public void TrueKill(GameObject killerOverride, GameObject inflictorOverride, DamageTypeCombo damageTypeOverride)
        {
            if (inventory) inventory.ResetItemPermanent(RoR2Content.Items.ExtraLife);
            CharacterBody b = GetBody();
            if (b && b.healthComponent) b.healthComponent.Suicide(killerOverride, inflictorOverride, damageTypeOverride);
            lostBodyToDeath = true;
            if (bodyInstanceObjectRef) UnityEngine.Object.Destroy(bodyInstanceObjectRef);
            UnityEngine.Object.Destroy(gameObject);
        }

        public void ResetLifeStopwatch() => currentLifeStopwatch = 0f;
        void FixedUpdate() { if (hasBody) currentLifeStopwatch += Time.fixedDeltaTime; }

        public int GetDeployableSameSlotLimit(DeployableSlot slot) => StandIn.Hooks.Chain<On.RoR2.CharacterMaster.orig_GetDeployableSameSlotLimit>("RoR2.CharacterMaster::GetDeployableSameSlotLimit", (m, s) => m.GetDeployableSameSlotLimitOrig(s))(this, slot);
        int GetDeployableSameSlotLimitOrig(DeployableSlot slot)
        {
            switch (slot)
            {
                case DeployableSlot.EngiMine: return 4;
                case DeployableSlot.EngiTurret: return 2;
                default: return 1;
            }
        }
        public int GetDeployableCount(DeployableSlot slot) => deployables.Count(d => d.slot == slot && d.deployable);
        /// <summary>Adds a deployable in a slot; past the slot's limit the oldest one is undeployed.</summary>
        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            deployables.RemoveAll(d => !d.deployable);
            deployable.ownerMaster = this;
            deployables.Add(new DeployableInfo { deployable = deployable, slot = slot });
            int limit = GetDeployableSameSlotLimit(slot);
            while (GetDeployableCount(slot) > limit)
            {
                DeployableInfo oldest = deployables.First(d => d.slot == slot);
                deployables.Remove(oldest);
                oldest.deployable.onUndeploy?.Invoke();
            }
        }
        public void RemoveDeployable(Deployable deployable) => deployables.RemoveAll(d => d.deployable == deployable);
    }

    public enum DeployableSlot
    {
        EngiMine, EngiTurret, BeetleGuardAlly, EngiBubbleShield, LoaderPylon, EngiSpiderMine, RoboBallMini, ParentPodAlly, ParentAlly, PowerWard, CrippleWard, DeathProjectile, MinorConstructOnKill, CaptainSupplyDrop, VoidMegaCrabItem, DroneWeaponsDrone, LunarSunBomb, VendingMachine, None
    }

    public class Deployable : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
        public UnityEngine.Events.UnityEvent onUndeploy = new UnityEngine.Events.UnityEvent();
        void OnDestroy() { if (ownerMaster) ownerMaster.RemoveDeployable(this); }
    }

    /// <summary>Where a piece of equipment is held: its slot and set.</summary>
    public struct EquipmentLocation
    {
        public EquipmentIndex equipmentIndex;
        public byte slot;
        public byte set;
    }

    public class MinionOwnership : NetworkBehaviour
    {
        public CharacterMaster ownerMaster { get; private set; }
        public void SetOwner(CharacterMaster newOwner) => ownerMaster = newOwner;
    }

    public class Inventory : NetworkBehaviour
    {
        int[] itemStacks = new int[0];
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        public event Action onInventoryChanged;
        public static event Action<Inventory, ItemIndex, int> onServerItemGiven;
        public EquipmentIndex currentEquipmentIndex => activeEquipmentLocation.equipmentIndex;
        public EquipmentLocation activeEquipmentLocation { get; private set; } = new EquipmentLocation { equipmentIndex = EquipmentIndex.None };

        void EnsureSize(ItemIndex i)
        {
            if ((int)i >= itemStacks.Length) Array.Resize(ref itemStacks, Math.Max((int)i + 1, ItemCatalog.itemCount));
        }

        public int GetItemCount(ItemIndex i) => (int)i >= 0 && (int)i < itemStacks.Length ? itemStacks[(int)i] : 0;
        public int GetItemCount(ItemDef def) => def ? GetItemCount(def.itemIndex) : 0;
        public int GetItemCountPermanent(ItemIndex i) => GetItemCount(i);
        public int GetItemCountPermanent(ItemDef def) => GetItemCount(def);
        /// <summary>The count that takes effect: here the permanent stacks (no temporary items).</summary>
        public int GetItemCountEffective(ItemIndex i) => GetItemCount(i);
        public int GetItemCountEffective(ItemDef def) => GetItemCount(def);
        public int GetTotalItemCountOfTier(ItemTier tier)
        {
            int n = 0;
            for (int i = 0; i < itemStacks.Length; i++) if (ItemCatalog.GetItemDef((ItemIndex)i)?.tier == tier) n += itemStacks[i];
            return n;
        }
        public bool HasAtLeastXTotalItemsOfTier(ItemTier tier, int x) => GetTotalItemCountOfTier(tier) >= x;
        public void WriteItemStacks(int[] output) => Array.Copy(itemStacks, output, Math.Min(itemStacks.Length, output.Length));

        public void GiveItem(ItemIndex itemIndex, int count = 1) => StandIn.Hooks.Chain<On.RoR2.Inventory.orig_GiveItem_ItemIndex_int>("RoR2.Inventory::GiveItem_ItemIndex_int", (inv, i, c) => inv.GiveItemOrig(i, c))(this, itemIndex, count);
        void GiveItemOrig(ItemIndex itemIndex, int count)
        {
            if (itemIndex == ItemIndex.None || count <= 0) return;
            EnsureSize(itemIndex);
            itemStacks[(int)itemIndex] += count;
            if (!itemAcquisitionOrder.Contains(itemIndex)) itemAcquisitionOrder.Add(itemIndex);
            onServerItemGiven?.Invoke(this, itemIndex, count);
            onInventoryChanged?.Invoke();
        }
        public void GiveItem(ItemDef def, int count = 1) { if (def) GiveItem(def.itemIndex, count); }
        public void GiveItemPermanent(ItemIndex itemIndex, int count = 1) => GiveItem(itemIndex, count);
        public void GiveItemPermanent(ItemDef def, int count = 1) => GiveItem(def, count);

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            if (itemIndex == ItemIndex.None || count <= 0) return;
            EnsureSize(itemIndex);
            itemStacks[(int)itemIndex] = Math.Max(0, itemStacks[(int)itemIndex] - count);
            if (itemStacks[(int)itemIndex] == 0) itemAcquisitionOrder.Remove(itemIndex);
            onInventoryChanged?.Invoke();
        }
        public void RemoveItem(ItemDef def, int count = 1) { if (def) RemoveItem(def.itemIndex, count); }
        public void RemoveItemPermanent(ItemIndex itemIndex, int count = 1) => RemoveItem(itemIndex, count);
        public void RemoveItemPermanent(ItemDef def, int count = 1) => RemoveItem(def, count);
        public void ResetItem(ItemIndex itemIndex) => RemoveItem(itemIndex, GetItemCount(itemIndex));
        public void ResetItem(ItemDef def) { if (def) ResetItem(def.itemIndex); }
        public void ResetItemPermanent(ItemIndex itemIndex) => ResetItem(itemIndex);
        public void ResetItemPermanent(ItemDef def) => ResetItem(def);
        public void CopyItemsFrom(Inventory other)
        {
            itemStacks = (int[])other.itemStacks.Clone();
            itemAcquisitionOrder.Clear();
            itemAcquisitionOrder.AddRange(other.itemAcquisitionOrder);
            onInventoryChanged?.Invoke();
        }

        public void SetEquipmentIndex(EquipmentIndex index)
        {
            EquipmentLocation location = activeEquipmentLocation;
            SetEquipmentIndex(index, ref location);
        }
        /// <summary>Sets the equipment held at a location (here the one active slot).</summary>
        public void SetEquipmentIndex(EquipmentIndex index, ref EquipmentLocation location)
        {
            location.equipmentIndex = index;
            activeEquipmentLocation = location;
            onInventoryChanged?.Invoke();
        }
    }

    public class HealthComponent : NetworkBehaviour
    {
        /// <summary>
        /// Nothing here changes these values over time. The body's regen is never applied, shield
        /// starts at zero and never recharges, and barrier never decays; the game does all of these
        /// as time passes.
        /// </summary>
        public float health;
        public float shield;
        public float barrier;
        public CharacterBody body { get; private set; }
        public bool alive => health > 0f && !killed;
        public float fullHealth => body ? body.maxHealth : health;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;
        public bool godMode { get; set; }
        public float lastHitTime { get; private set; } = float.NegativeInfinity;
        public GameObject lastHitAttacker { get; private set; }
        bool killed, deathStarted;

        public static readonly List<HealthComponent> instancesList = new List<HealthComponent>();
        public static IReadOnlyList<HealthComponent> readOnlyInstancesList => instancesList;

        /// <summary>A new body is alive at full health from the start (its stats are computed in its Awake).</summary>
        void Awake()
        {
            body = GetComponent<CharacterBody>();
            if (health <= 0f && body) health = body.maxHealth;
        }
        void Start() { if (health <= 0f && !killed && body) health = body.maxHealth; }
        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true) =>
            StandIn.Hooks.Chain<On.RoR2.HealthComponent.orig_Heal>("RoR2.HealthComponent::Heal", (h, a, p, n) => h.HealOrig(a, p, n))(this, amount, procChainMask, nonRegen);
        /// <summary>
        /// procChainMask and nonRegen are ignored, and healing items do not scale the amount, as
        /// they do in the game.
        /// </summary>
        float HealOrig(float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            if (!NetworkServer.active || !alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(health + amount, fullHealth);
            return health - before;
        }
        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);

        public void AddBarrier(float value)
        {
            if (!NetworkServer.active || !alive) return;
            barrier = Mathf.Min(barrier + value, body ? body.maxBarrier : barrier + value);
        }
        public void AddBarrierAuthority(float value) => AddBarrier(value);

        /// <summary>Lowers barrier, shield, then health by the damage (less armor); at zero health
        /// the kill is reported, and the body dies (its death state machine goes to its death
        /// state) in the next fixed step.</summary>
        public void TakeDamage(DamageInfo damageInfo) => StandIn.Hooks.Chain<On.RoR2.HealthComponent.orig_TakeDamage>("RoR2.HealthComponent::TakeDamage", (h, d) => h.TakeDamageOrig(d))(this, damageInfo);
        /// <summary>
        /// Armor is applied even when damageType carries BypassArmor, unlike the game. The item and
        /// buff effects the game applies here, such as block chance and one-shot protection, are
        /// absent.
        /// </summary>
        void TakeDamageOrig(DamageInfo damageInfo)
        {
            if (!NetworkServer.active || !alive || godMode || damageInfo.rejected) return;
            float amount = damageInfo.damage;
            if (damageInfo.crit) amount *= 2f;
            float armor = body ? body.armor : 0f;
            amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            if ((damageInfo.damageType & DamageType.NonLethal) != 0) amount = Mathf.Min(amount, health - 1f);
            lastHitTime = Time.fixedTime;
            lastHitAttacker = damageInfo.attacker;
            float remaining = amount;
            float fromBarrier = Mathf.Min(barrier, remaining); barrier -= fromBarrier; remaining -= fromBarrier;
            float fromShield = Mathf.Min(shield, remaining); shield -= fromShield; remaining -= fromShield;
            health -= remaining;
            var report = new DamageReport(damageInfo, this, amount, health + remaining);
            if (damageInfo.attacker) GlobalEventManager.instance?.OnHitEnemy(damageInfo, gameObject);
            GlobalEventManager.ServerDamageDealt(report);
            if (health <= 0f) Die(report);
        }

        void Die(DamageReport report)
        {
            health = 0f;
            killed = true;
            GlobalEventManager.instance?.OnCharacterDeath(report);
        }

        /// <summary>As in the game, the body's death (its death state, the master told) starts in
        /// the fixed step after its health ran out, not inside the killing call.</summary>
        void FixedUpdate()
        {
            if (!killed || deathStarted) return;
            deathStarted = true;
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            else if (body) { body.OnDeathStart(); Destroy(gameObject); }
        }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!NetworkServer.active || !alive) return;
            var info = new DamageInfo { damage = health + shield + barrier, attacker = killerOverride, inflictor = inflictorOverride, position = transform.position, damageType = damageType | DamageType.BypassArmor };
            Die(new DamageReport(info, this, info.damage, health));
        }

    }

    /// <summary>On death, sets the death state on the body's death state machine and stuns the others.</summary>
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public EntityStates.SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void OnDeath()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            if (body) body.OnDeathStart();
            if (deathStateMachine)
            {
                EntityStates.EntityState state = EntityStateCatalog.InstantiateState(deathState.stateType);
                if (state != null) deathStateMachine.SetNextState(state);
            }
            else Destroy(gameObject);
            foreach (EntityStateMachine esm in idleStateMachine) if (esm) esm.SetNextState(new EntityStates.Idle());
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform _modelTransform;
        public Transform modelBaseTransform;
        public bool noCorpse;
        public bool dontReleaseModelOnDeath;
        public Transform modelTransform { get => _modelTransform; set => _modelTransform = value; }
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public int Count => transformPairs.Length;
        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public int FindChildIndex(Transform childTransform) => Array.FindIndex(transformPairs, p => p.transform == childTransform);
        public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
        public Transform FindChild(int childIndex) => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isBullseye;
        public short indexInGroup = -1;
        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
        public Collider collider => GetComponent<Collider>();

        static readonly List<HurtBox> bullseyes = new List<HurtBox>();
        public static IReadOnlyList<HurtBox> readOnlyBullseyesList => bullseyes;
        void OnEnable() { if (isBullseye) bullseyes.Add(this); }
        void OnDisable() => bullseyes.Remove(this);
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox mainHurtBox;
    }

    public class CharacterMotor : MonoBehaviour
    {
        public float mass = 100f;
        public Vector3 velocity;
        public Vector3 moveDirection;
        public float walkSpeedPenaltyCoefficient = 1f;
        public bool isGrounded = true;
        public KinematicCharacterController.KinematicCharacterMotor Motor => GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
        /// <summary>
        /// The position moves only by the stored velocity: no gravity, collision or ground check
        /// runs, and isGrounded stays as set. The game's motor does all of these.
        /// </summary>
        void FixedUpdate() => transform.position += velocity * Time.fixedDeltaTime;
    }

    public class RigidbodyMotor : MonoBehaviour
    {
        public Vector3 moveVector;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Vector3 forward { get => transform.forward; set { if (value != Vector3.zero) transform.forward = value; } }
        public float yaw { get => transform.eulerAngles.y; set => transform.eulerAngles = new Vector3(0f, value, 0f); }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection { get; set; } = Vector3.forward;
        public Vector3 aimOrigin => GetComponent<CharacterBody>() ? GetComponent<CharacterBody>().aimOrigin : transform.position;
        public Vector3 moveVector { get; set; }
        public ButtonState skill1, skill2, skill3, skill4, jump;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
        public struct ButtonState
        {
            public bool down;
            public void PushState(bool newState) => down = newState;
        }
    }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound;
    }

    public class EquipmentSlot : NetworkBehaviour { }
}
