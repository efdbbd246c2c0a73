// Stand-in for the game (RoR2 content): the definition assets (items, equipment, buffs,
// unlockables, expansions, pickups, effects, scenes, skills), the content packs the game collects
// from IContentPackProvider's and the catalogs it builds from them. Not the game (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    /// <summary>
    /// Stands in for the game's content definitions and catalogs. ContentManager.LoadContent
    /// gathers providers through collectContentPackProviders and runs each provider's static-load,
    /// generate and finalize steps in that order. It places their packs after baseGameContent and
    /// then fills the catalogs from all packs. Most catalog Set methods drop null entries and write
    /// each entry's array position back into it as its index. PickupCatalog.Build runs last because
    /// it reads the item and equipment catalogs, and the item and scene catalogs fire their
    /// ResourceAvailability callbacks once set.
    /// </summary>
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum EffectIndex { Invalid = -1 }
    public enum BodyIndex { None = -1 }
    public enum UnlockableIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss }
    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, Scrap, WorldUnique, BrotherBlacklist, CannotSteal, CannotCopy, CannotDuplicate, HoldoutZoneRelated, InteractableRelated, ObliterationRelated, OnStageBeginEffect }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex _itemIndex = ItemIndex.None;
        public string nameToken, pickupToken, descriptionToken;
        public ItemTier tier = ItemTier.NoTier;
        public ItemTag[] tags = new ItemTag[0];
        public GameObject pickupModelPrefab;
        public bool hidden;
        public bool canRemove = true;
        public ItemIndex itemIndex { get => _itemIndex; set => _itemIndex = value; }
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken, pickupToken, descriptionToken;
        public GameObject pickupModelPrefab;
        public AssetReferenceGameObject pickupModelReference;
        public float cooldown;
        public bool isLunar, isBoss, canDrop = true;
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public bool canStack;
        public bool isDebuff;
    }

    public class EliteDef : ScriptableObject
    {
        public Color32 color;
    }

    public class UnlockableDef : ScriptableObject
    {
        public UnlockableIndex index = UnlockableIndex.None;
        public string cachedName;
        public string nameToken;
        public bool hidden;
    }

    [Serializable]
    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public int value;
        public PickupIndex(int value) { this.value = value < 0 ? -1 : value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
        public bool isValid => value >= 0 && value < PickupCatalog.pickupCount;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public bool Equals(PickupIndex o) => value == o.value;
        public override bool Equals(object o) => o is PickupIndex p && Equals(p);
        public override int GetHashCode() => value;
        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "PickupIndex(" + value + ")";
    }

    /// <summary>A pickup with no decay state (the game's newer pickup handle).</summary>
    [Serializable]
    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; }
        public static readonly UniquePickup none = new UniquePickup(PickupIndex.none);
        public bool isValid => pickupIndex.isValid;
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex = PickupIndex.none;
        public string internalName;
        public string nameToken;
        public string interactContextToken;
        public GameObject displayPrefab;
        public GameObject dropletDisplayPrefab;
        public Color baseColor;
        public Color darkColor;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public ItemTier itemTier = ItemTier.NoTier;
        public uint coinValue;
        public bool isLunar, isBoss;
    }

    public static class PickupCatalog
    {
        static PickupDef[] defs = new PickupDef[0];
        static readonly Dictionary<ItemIndex, PickupIndex> byItem = new Dictionary<ItemIndex, PickupIndex>();
        static readonly Dictionary<EquipmentIndex, PickupIndex> byEquipment = new Dictionary<EquipmentIndex, PickupIndex>();
        /// <summary>Lets mods add their own pickups each time the catalog is built.</summary>
        public static event Action<List<PickupDef>> modifyPickups;
        public static int pickupCount => defs.Length;
        public static PickupDef GetPickupDef(PickupIndex index) => index.value >= 0 && index.value < defs.Length ? defs[index.value] : null;
        public static PickupIndex FindPickupIndex(ItemIndex i) => byItem.TryGetValue(i, out var p) ? p : PickupIndex.none;
        public static PickupIndex FindPickupIndex(EquipmentIndex i) => byEquipment.TryGetValue(i, out var p) ? p : PickupIndex.none;
        public static PickupIndex FindPickupIndex(string internalName) => defs.FirstOrDefault(d => d.internalName == internalName)?.pickupIndex ?? PickupIndex.none;

        /// <summary>
        /// Only item and equipment pickups are built here, items first and then equipment, numbered
        /// in that order; the game's pickup catalog also holds other pickups, such as lunar coins.
        /// </summary>
        internal static void Build()
        {
            var list = new List<PickupDef>();
            foreach (ItemDef item in ItemCatalog.allItemDefs)
            {
                list.Add(new PickupDef { internalName = "ItemIndex." + item.name, nameToken = item.nameToken, itemIndex = item.itemIndex, itemTier = item.tier, displayPrefab = item.pickupModelPrefab, baseColor = ColorCatalog.GetColor(TierColor(item.tier)), darkColor = ColorCatalog.GetColor(TierColor(item.tier) + 1), isBoss = item.tier == ItemTier.Boss, isLunar = item.tier == ItemTier.Lunar });
            }
            foreach (EquipmentDef eq in EquipmentCatalog.equipmentDefs)
            {
                // Equipment pickups get no base or dark color in this stub, unlike the game, which
                // gives equipment pickups their own color.
                list.Add(new PickupDef { internalName = "EquipmentIndex." + eq.name, nameToken = eq.nameToken, equipmentIndex = eq.equipmentIndex, displayPrefab = eq.pickupModelPrefab, isBoss = eq.isBoss, isLunar = eq.isLunar });
            }
            modifyPickups?.Invoke(list);
            defs = list.ToArray();
            byItem.Clear(); byEquipment.Clear();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].pickupIndex = new PickupIndex(i);
                if (defs[i].itemIndex != ItemIndex.None) byItem[defs[i].itemIndex] = defs[i].pickupIndex;
                if (defs[i].equipmentIndex != EquipmentIndex.None) byEquipment[defs[i].equipmentIndex] = defs[i].pickupIndex;
            }
        }

        static ColorCatalog.ColorIndex TierColor(ItemTier tier)
        {
            switch (tier)
            {
                case ItemTier.Tier2: case ItemTier.VoidTier2: return ColorCatalog.ColorIndex.Tier2Item;
                case ItemTier.Tier3: case ItemTier.VoidTier3: return ColorCatalog.ColorIndex.Tier3Item;
                case ItemTier.Boss: case ItemTier.VoidBoss: return ColorCatalog.ColorIndex.BossItem;
                case ItemTier.Lunar: return ColorCatalog.ColorIndex.LunarItem;
                default: return ColorCatalog.ColorIndex.Tier1Item;
            }
        }
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, Tier1Item, Tier1ItemDark, Tier2Item, Tier2ItemDark, Tier3Item, Tier3ItemDark, BossItem, BossItemDark, LunarItem, LunarItemDark }
        static readonly Color[] colors =
        {
            Color.white, new Color(1f, 1f, 1f), new Color(0.5f, 0.5f, 0.5f), new Color(0.47f, 0.78f, 0.2f), new Color(0.23f, 0.39f, 0.1f),
            new Color(0.9f, 0.27f, 0.2f), new Color(0.45f, 0.13f, 0.1f), new Color(0.9f, 0.86f, 0.2f), new Color(0.45f, 0.43f, 0.1f),
            new Color(0.19f, 0.6f, 0.89f), new Color(0.1f, 0.3f, 0.45f)
        };
        public static Color32 GetColor(ColorIndex colorIndex) => colors[(int)colorIndex];
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;
        public EffectDef() { }
        public EffectDef(GameObject effectPrefab) { prefab = effectPrefab; }
    }

    public static class EffectCatalog
    {
        static EffectDef[] defs = new EffectDef[0];
        public static EffectDef GetEffectDef(EffectIndex i) => (int)i >= 0 && (int)i < defs.Length ? defs[(int)i] : null;
        public static EffectIndex FindEffectIndexFromPrefab(GameObject prefab)
        {
            for (int i = 0; i < defs.Length; i++) if (defs[i].prefab == prefab) return (EffectIndex)i;
            return EffectIndex.Invalid;
        }
        internal static void Set(IEnumerable<EffectDef> all)
        {
            defs = all.Where(d => d.prefab).ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].index = (EffectIndex)i;
        }
    }

    public static class ItemCatalog
    {
        static ItemDef[] defs = new ItemDef[0];
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static int itemCount => defs.Length;
        public static IEnumerable<ItemDef> allItemDefs => defs;
        public static ItemDef GetItemDef(ItemIndex i) => (int)i >= 0 && (int)i < defs.Length ? defs[(int)i] : null;
        public static ItemIndex FindItemIndex(string name) => defs.FirstOrDefault(d => d.name == name)?.itemIndex ?? ItemIndex.None;
        internal static void Set(IEnumerable<ItemDef> all)
        {
            defs = all.Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].itemIndex = (ItemIndex)i;
            availability.MakeAvailable();
        }
    }

    public static class EquipmentCatalog
    {
        internal static EquipmentDef[] equipmentDefs = new EquipmentDef[0];
        internal static void Set(IEnumerable<EquipmentDef> all)
        {
            equipmentDefs = all.Where(d => d).ToArray();
            for (int i = 0; i < equipmentDefs.Length; i++) equipmentDefs[i].equipmentIndex = (EquipmentIndex)i;
        }
    }

    public static class BuffCatalog
    {
        static BuffDef[] defs = new BuffDef[0];
        public static BuffDef GetBuffDef(BuffIndex i) => (int)i >= 0 && (int)i < defs.Length ? defs[(int)i] : null;
        internal static void Set(IEnumerable<BuffDef> all)
        {
            defs = all.Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].buffIndex = (BuffIndex)i;
        }
    }

    public static class UnlockableCatalog
    {
        static UnlockableDef[] defs = new UnlockableDef[0];
        public static UnlockableDef GetUnlockableDef(string name) => defs.FirstOrDefault(d => d.cachedName == name || d.name == name);
        public static UnlockableDef GetUnlockableDef(UnlockableIndex i) => (int)i >= 0 && (int)i < defs.Length ? defs[(int)i] : null;
        internal static void Set(IEnumerable<UnlockableDef> all)
        {
            defs = all.Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].index = (UnlockableIndex)i;
                if (string.IsNullOrEmpty(defs[i].cachedName)) defs[i].cachedName = defs[i].name;
            }
        }
    }

    public static class BodyCatalog
    {
        static GameObject[] prefabs = new GameObject[0];
        public static int bodyCount => prefabs.Length;
        public static IEnumerable<GameObject> allBodyPrefabs => prefabs;
        public static GameObject GetBodyPrefab(BodyIndex i) => (int)i >= 0 && (int)i < prefabs.Length ? prefabs[(int)i] : null;
        public static BodyIndex FindBodyIndex(string name) { int i = Array.FindIndex(prefabs, p => p.name == name); return (BodyIndex)i; }
        public static BodyIndex FindBodyIndex(GameObject prefab) { int i = Array.IndexOf(prefabs, prefab); return (BodyIndex)i; }
        public static GameObject FindBodyPrefab(string name) => GetBodyPrefab(FindBodyIndex(name));
        internal static void Set(IEnumerable<GameObject> all)
        {
            prefabs = all.Where(p => p).ToArray();
            for (int i = 0; i < prefabs.Length; i++)
            {
                CharacterBody b = prefabs[i].GetComponent<CharacterBody>();
                if (b) b.bodyIndex = (BodyIndex)i;
            }
        }
    }

    public static class MasterCatalog
    {
        static GameObject[] prefabs = new GameObject[0];
        public static IEnumerable<GameObject> allMasters => prefabs;
        internal static void Set(IEnumerable<GameObject> all) => prefabs = all.Where(p => p).ToArray();
    }

    public static class ProjectileCatalog
    {
        static GameObject[] prefabs = new GameObject[0];
        public static int FindProjectileIndex(GameObject prefab) => Array.IndexOf(prefabs, prefab);
        internal static void Set(IEnumerable<GameObject> all) => prefabs = all.Where(p => p).ToArray();
    }

    public static class EntityStateCatalog
    {
        static readonly List<Type> types = new List<Type>();
        public static bool IsRegistered(Type t) => types.Contains(t);
        /// <summary>Creates a state of the given type, as the state machines do.</summary>
        public static EntityStates.EntityState InstantiateState(Type stateType) =>
            stateType != null && typeof(EntityStates.EntityState).IsAssignableFrom(stateType) ? (EntityStates.EntityState)Activator.CreateInstance(stateType) : null;
        /// <summary>
        /// Both overloads only construct the state with its parameterless constructor; no
        /// configured field values are applied, unlike the game, which also initializes the new
        /// state's fields from its state configuration assets.
        /// </summary>
        public static EntityStates.EntityState InstantiateState(EntityStates.SerializableEntityStateType serializable) => InstantiateState(serializable.stateType);
        internal static void Set(IEnumerable<Type> all) { types.Clear(); types.AddRange(all.Distinct()); }
    }

    /// <summary>Lets code wait until a catalog is built.</summary>
    public class ResourceAvailability
    {
        Action onAvailable;
        public bool available { get; private set; }
        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }
        public void MakeAvailable()
        {
            available = true;
            Action a = onAvailable;
            onAvailable = null;
            a?.Invoke();
        }
    }

    public enum SceneType { Invalid = -1, Menu, Stage, Cutscene, Intermission, UntitledStage }

    public class SceneDef : ScriptableObject
    {
        public int sceneDefIndex = -1;
        public string baseSceneNameOverride;
        public string cachedName;
        public SceneType sceneType = SceneType.Stage;
        public string nameToken;
        public Material portalMaterial;
        public GameObject dioramaPrefab;
        public int stageOrder;
        public SceneCollection destinationsGroup;
        public bool validForRandomSelection = true;
        /// <summary>The override, else the cached name (the asset's name, which the game's assets
        /// hold serialized, so it is there before the catalog).</summary>
        public string baseSceneName => !string.IsNullOrEmpty(baseSceneNameOverride) ? baseSceneNameOverride : !string.IsNullOrEmpty(cachedName) ? cachedName : name;
        public bool hasAnyDestinations => destinationsGroup && destinationsGroup.sceneEntries.Length > 0;
        public void AddDestinationsToWeightedSelection(WeightedSelection<SceneDef> dest, Func<SceneDef, bool> canAdd = null)
        {
            if (destinationsGroup) destinationsGroup.AddToWeightedSelection(dest, canAdd);
        }
    }

    public class SceneCollection : ScriptableObject
    {
        [Serializable]
        public struct SceneEntry
        {
            public SceneDef sceneDef;
            public float weightMinusOne;
            public float weight { get => weightMinusOne + 1f; set => weightMinusOne = value - 1f; }
        }
        public SceneEntry[] _sceneEntries = new SceneEntry[0];
        public SceneEntry[] sceneEntries => _sceneEntries;
        public void SetSceneEntries(IList<SceneEntry> entries) => _sceneEntries = entries.ToArray();
        public void AddToWeightedSelection(WeightedSelection<SceneDef> dest, Func<SceneDef, bool> canAdd = null)
        {
            foreach (SceneEntry e in _sceneEntries)
            {
                if (e.sceneDef && (canAdd == null || canAdd(e.sceneDef))) dest.AddChoice(e.sceneDef, e.weight);
            }
        }
    }

    public static class SceneCatalog
    {
        static SceneDef[] defs = new SceneDef[0];
        public static int sceneDefCount => defs.Length;
        public static IReadOnlyList<SceneDef> allSceneDefs => defs;
        public static IEnumerable<SceneDef> allStageSceneDefs => defs.Where(d => d.sceneType == SceneType.Stage);
        public static SceneDef mostRecentSceneDef { get; private set; }
        public static SceneDef currentSceneDef { get; private set; }
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static SceneDef GetSceneDefFromSceneName(string sceneName) => defs.FirstOrDefault(d => d.cachedName == sceneName) ?? defs.FirstOrDefault(d => d.baseSceneName == sceneName);
        internal static void Set(IEnumerable<SceneDef> all)
        {
            defs = all.Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].sceneDefIndex = i;
                if (string.IsNullOrEmpty(defs[i].cachedName)) defs[i].cachedName = defs[i].name;
            }
            availability.MakeAvailable();
        }
        /// <summary>The scene that was just loaded.</summary>
        internal static void OnSceneLoaded(string sceneName)
        {
            currentSceneDef = GetSceneDefFromSceneName(sceneName);
            if (currentSceneDef)
            {
                mostRecentSceneDef = currentSceneDef;
            }
        }
    }

    public static class CostTypeCatalog
    {
        static readonly Dictionary<CostTypeIndex, CostTypeDef> defs = new Dictionary<CostTypeIndex, CostTypeDef>();
        public static CostTypeDef GetCostTypeDef(CostTypeIndex index)
        {
            if (!defs.TryGetValue(index, out var d)) defs[index] = d = new CostTypeDef { index = index };
            return d;
        }
    }

    public enum CostTypeIndex { None, Money, PercentHealth, LunarCoin, WhiteItem, GreenItem, RedItem, Equipment, VolatileBattery, LunarItemOrEquipment, BossItem, ArtifactShellKillerItem, TreasureCacheItem, TreasureCacheVoidItem, VoidCoin, SoulCost, Count }

    public class CostTypeDef
    {
        public class PayCostResults
        {
            public List<ItemIndex> itemsTaken = new List<ItemIndex>();
        }

        /// <summary>Takes the cost from the interactor: money from the master, or that many items
        /// of the tier drawn at random from its inventory.</summary>
        public PayCostResults PayCost(int cost, Interactor activator, GameObject purchasedObject, Xoroshiro128Plus rng)
        {
            // Only money and the white, green, red and boss item costs take anything in this stub.
            // Item costs draw at random among the held items of that tier with no preference for
            // scrap, and purchasedObject is ignored. Other cost types, such as LunarCoin or
            // PercentHealth, return empty results without taking anything. The game spends scrap
            // first and deducts lunar coins or health for those cost types.
            var results = new PayCostResults();
            CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
            CharacterMaster master = body ? body.master : null;
            if (index == CostTypeIndex.Money) { if (master) master.money -= (uint)cost; return results; }
            ItemTier? tier = index == CostTypeIndex.WhiteItem ? ItemTier.Tier1 : index == CostTypeIndex.GreenItem ? ItemTier.Tier2 : index == CostTypeIndex.RedItem ? ItemTier.Tier3 : index == CostTypeIndex.BossItem ? ItemTier.Boss : (ItemTier?)null;
            Inventory inventory = body ? body.inventory : null;
            if (tier == null || !inventory) return results;
            for (int n = 0; n < cost; n++)
            {
                var held = new List<ItemIndex>();
                foreach (ItemIndex i in inventory.itemAcquisitionOrder) if (ItemCatalog.GetItemDef(i)?.tier == tier && inventory.GetItemCount(i) > 0) held.Add(i);
                if (held.Count == 0) break;
                ItemIndex taken = held[rng.RangeInt(0, held.Count)];
                inventory.RemoveItem(taken, 1);
                results.itemsTaken.Add(taken);
            }
            return results;
        }

        public CostTypeIndex index;
        /// <summary>Whether the interactor can pay: money against the master's money, items by tier.</summary>
        public bool IsAffordable(int cost, Interactor activator)
        {
            CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
            CharacterMaster master = body ? body.master : null;
            // Any cost type outside these six cases, including PercentHealth, LunarCoin and
            // Equipment, counts as unaffordable in this stub, while the game accepts those when
            // the interactor has enough health, coins or equipment.
            switch (index)
            {
                case CostTypeIndex.None: return true;
                case CostTypeIndex.Money: return master && master.money >= cost;
                case CostTypeIndex.WhiteItem: return body && body.inventory && body.inventory.HasAtLeastXTotalItemsOfTier(ItemTier.Tier1, cost);
                case CostTypeIndex.GreenItem: return body && body.inventory && body.inventory.HasAtLeastXTotalItemsOfTier(ItemTier.Tier2, cost);
                case CostTypeIndex.RedItem: return body && body.inventory && body.inventory.HasAtLeastXTotalItemsOfTier(ItemTier.Tier3, cost);
                case CostTypeIndex.BossItem: return body && body.inventory && body.inventory.HasAtLeastXTotalItemsOfTier(ItemTier.Boss, cost);
                default: return false;
            }
        }
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject
    {
        public string nameToken, descriptionToken;
        public Sprite disabledIconSprite;
        public GameObject runBehaviorPrefab;
        public int expansionIndex = -1;
    }

    public static class ExpansionCatalog
    {
        static ExpansionDef[] defs = new ExpansionDef[0];
        public static IReadOnlyList<ExpansionDef> expansionDefs => defs;
        internal static void Set(IEnumerable<ExpansionDef> all)
        {
            defs = all.Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].expansionIndex = i;
        }
    }
}

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public int Length => items.Count;
        public int Count => items.Count;
        public T this[int i] => items[i];
        public void Add(T item) => items.Add(item);
        public void Add(T[] newItems) => items.AddRange(newItems);
        public bool Contains(T item) => items.Contains(item);
        public void Clear() => items.Clear();
        public void CopyFrom(NamedAssetCollection<T> other) { items.Clear(); items.AddRange(other.items); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> gameModePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<SceneDef> sceneDefs = new NamedAssetCollection<SceneDef>();
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public readonly NamedAssetCollection<EquipmentDef> equipmentDefs = new NamedAssetCollection<EquipmentDef>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<ExpansionDef> expansionDefs = new NamedAssetCollection<ExpansionDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        /// <summary>Copies every collection of one pack into another.</summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);
            dest.masterPrefabs.CopyFrom(src.masterPrefabs);
            dest.projectilePrefabs.CopyFrom(src.projectilePrefabs);
            dest.gameModePrefabs.CopyFrom(src.gameModePrefabs);
            dest.networkedObjectPrefabs.CopyFrom(src.networkedObjectPrefabs);
            dest.skillDefs.CopyFrom(src.skillDefs);
            dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.sceneDefs.CopyFrom(src.sceneDefs);
            dest.itemDefs.CopyFrom(src.itemDefs);
            dest.equipmentDefs.CopyFrom(src.equipmentDefs);
            dest.buffDefs.CopyFrom(src.buffDefs);
            dest.unlockableDefs.CopyFrom(src.unlockableDefs);
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
            dest.effectDefs.CopyFrom(src.effectDefs);
            dest.expansionDefs.CopyFrom(src.expansionDefs);
            dest.networkSoundEventDefs.CopyFrom(src.networkSoundEventDefs);
        }
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ProgressArgs
    {
        public float progress { get; private set; }
        public void ReportProgress(float value) => progress = value;
    }
    public class LoadStaticContentAsyncArgs : ProgressArgs { }
    public class GetContentPackAsyncArgs : ProgressArgs
    {
        public ContentPack output { get; } = new ContentPack();
    }
    public class FinalizeAsyncArgs : ProgressArgs
    {
        public ContentPack[] peerLoadInfos { get; set; } = new ContentPack[0];
    }

    /// <summary>Collects every provider's content pack and builds the catalogs from the packs.</summary>
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();

        /// <summary>The game's own content, handed in first (the base game's pack).</summary>
        public static readonly ContentPack baseGameContent = new ContentPack { identifier = "RoR2.BaseContent" };

        /// <summary>Runs the load as the game does at boot: collect providers, then each
        /// provider's LoadStatic, Generate and Finalize steps, then the catalogs.</summary>
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => providers.Add(p));
            allLoadedContentPacks.Clear();
            allLoadedContentPacks.Add(baseGameContent);
            foreach (IContentPackProvider p in providers) Drain(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (IContentPackProvider p in providers)
            {
                var args = new GetContentPackAsyncArgs();
                Drain(p.GenerateContentPackAsync(args));
                if (string.IsNullOrEmpty(args.output.identifier)) args.output.identifier = p.identifier;
                allLoadedContentPacks.Add(args.output);
            }
            foreach (IContentPackProvider p in providers) Drain(p.FinalizeAsync(new FinalizeAsyncArgs { peerLoadInfos = allLoadedContentPacks.ToArray() }));
            BuildCatalogs();
        }

        /// <summary>
        /// Runs each step to completion at once on the calling thread, descending into nested
        /// enumerators, instead of spreading the load over frames as the game does; a yielded value
        /// that is not an IEnumerator, such as an async operation, is stepped past without being
        /// waited on.
        /// </summary>
        static void Drain(IEnumerator e)
        {
            if (e == null) return;
            while (e.MoveNext()) { if (e.Current is IEnumerator inner) Drain(inner); }
        }

        static IEnumerable<T> All<T>(Func<ContentPack, NamedAssetCollection<T>> pick) => allLoadedContentPacks.SelectMany(p => pick(p));

        static void BuildCatalogs()
        {
            ItemCatalog.Set(All(p => p.itemDefs));
            EquipmentCatalog.Set(All(p => p.equipmentDefs));
            BuffCatalog.Set(All(p => p.buffDefs));
            UnlockableCatalog.Set(All(p => p.unlockableDefs));
            ExpansionCatalog.Set(All(p => p.expansionDefs));
            BodyCatalog.Set(All(p => p.bodyPrefabs));
            MasterCatalog.Set(All(p => p.masterPrefabs));
            ProjectileCatalog.Set(All(p => p.projectilePrefabs));
            SkillCatalog.Set(All(p => p.skillDefs), All(p => p.skillFamilies));
            EntityStateCatalog.Set(All(p => p.entityStateTypes));
            EffectCatalog.Set(All(p => p.effectDefs));
            SceneCatalog.Set(All(p => p.sceneDefs));
            PickupCatalog.Build();
        }
    }
}
