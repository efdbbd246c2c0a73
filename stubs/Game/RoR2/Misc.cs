// Stand-in for the game (RoR2, the rest): the base game's own content that the plug-in names
// (RoR2Content, DLC1Content), sound and surface defs, item body behaviours, delayed events, team
// area indicators and scene spawn points. Not the game (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>The base game's content that the plug-in refers to, made at boot and handed to the
    /// game in its own content pack.</summary>
    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef ExtraLife, ScrapWhite, ScrapGreen, ScrapRed, ScrapYellow, EquipmentMagazine, FallBoots;
        }
        public static class Equipment
        {
            public static EquipmentDef QuestVolatileBattery;
        }
        public static class Buffs
        {
            public static BuffDef ClayGoo, Pulverized;
        }
        public static class Artifacts
        {
            public static ArtifactDef commandArtifactDef;
        }
        public static DirectorCardCategorySelection mixEnemyMonsterCards;

        internal static T Make<T>(string name, Action<T> setup = null) where T : ScriptableObject
        {
            T def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            setup?.Invoke(def);
            return def;
        }

        internal static void Create(ContentPack pack)
        {
            ItemDef Item(string name, ItemTier tier, params ItemTag[] tags)
            {
                ItemDef d = Make<ItemDef>(name, i => { i.tier = tier; i.tags = tags; i.nameToken = "ITEM_" + name.ToUpperInvariant() + "_NAME"; });
                pack.itemDefs.Add(d);
                return d;
            }
            Items.ExtraLife = Item("ExtraLife", ItemTier.Tier3);
            Items.ScrapWhite = Item("ScrapWhite", ItemTier.Tier1, ItemTag.Scrap);
            Items.ScrapGreen = Item("ScrapGreen", ItemTier.Tier2, ItemTag.Scrap);
            Items.ScrapRed = Item("ScrapRed", ItemTier.Tier3, ItemTag.Scrap);
            Items.ScrapYellow = Item("ScrapYellow", ItemTier.Boss, ItemTag.Scrap);
            Items.EquipmentMagazine = Item("EquipmentMagazine", ItemTier.Tier2, ItemTag.EquipmentRelated);
            Items.FallBoots = StandIn.AssetDatabase.Find<ItemDef>("ItemDefs/FallBoots");
            pack.itemDefs.Add(Items.FallBoots);
            DLC1Content.Items.EquipmentMagazineVoid = Item("EquipmentMagazineVoid", ItemTier.VoidTier2, ItemTag.EquipmentRelated);
            DLC1Content.Items.LunarSun = Item("LunarSun", ItemTier.Lunar);
            Equipment.QuestVolatileBattery = Make<EquipmentDef>("QuestVolatileBattery", e => { e.nameToken = "EQUIPMENT_QUESTVOLATILEBATTERY_NAME"; e.canDrop = false; });
            pack.equipmentDefs.Add(Equipment.QuestVolatileBattery);
            Buffs.ClayGoo = Make<BuffDef>("bdClayGoo", b => { b.canStack = false; b.isDebuff = true; });
            Buffs.Pulverized = Make<BuffDef>("bdPulverized", b => { b.canStack = false; b.isDebuff = true; });
            pack.buffDefs.Add(Buffs.ClayGoo);
            pack.buffDefs.Add(Buffs.Pulverized);
            Artifacts.commandArtifactDef = Make<ArtifactDef>("Command", a => a.nameToken = "ARTIFACT_COMMAND_NAME");
            mixEnemyMonsterCards = Make<DirectorCardCategorySelection>("dccsMixEnemy");
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static ItemDef EquipmentMagazineVoid, LunarSun;
        }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public int index = -1;
    }

    public class SurfaceDef : ScriptableObject { }

    public class SurfaceDefProvider : MonoBehaviour
    {
        public SurfaceDef surfaceDef;
    }

    /// <summary>Colours an area by the team of its owner, from its team material pairs.</summary>
    public class TeamAreaIndicator : MonoBehaviour
    {
        [Serializable]
        public struct TeamMaterialPair
        {
            public TeamIndex teamIndex;
            public Material sharedMaterial;
        }
        public TeamComponent teamComponent;
        public TeamFilter teamFilter;
        public TeamMaterialPair[] teamMaterialPairs = new TeamMaterialPair[0];
        public Renderer[] areaIndicatorRenderers = new Renderer[0];

        void Start()
        {
            TeamIndex team = teamComponent ? teamComponent.teamIndex : teamFilter ? teamFilter.teamIndex : TeamIndex.None;
            foreach (TeamMaterialPair pair in teamMaterialPairs)
            {
                if (pair.teamIndex != team) continue;
                foreach (Renderer r in areaIndicatorRenderers) if (r) r.sharedMaterial = pair.sharedMaterial;
            }
        }
    }

    /// <summary>Scales its particle systems' durations to newDuration.</summary>
    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float initialDuration = 1f;
        public ParticleSystem[] particleSystems = new ParticleSystem[0];
        float duration = 1f;
        public float newDuration
        {
            get => duration;
            set
            {
                duration = value;
                foreach (ParticleSystem ps in particleSystems)
                {
                    if (!ps) continue;
                    ParticleSystem.MainModule main = ps.main;
                    main.simulationSpeed = initialDuration / value;
                }
            }
        }
    }

    /// <summary>The game's ramp fog post-processing effect: fog coloured along a ramp by distance.</summary>
    [Serializable]
    public sealed class RampFog : UnityEngine.Rendering.PostProcessing.PostProcessEffectSettings
    {
        public UnityEngine.Rendering.PostProcessing.FloatParameter fogIntensity = new UnityEngine.Rendering.PostProcessing.FloatParameter();
        public UnityEngine.Rendering.PostProcessing.FloatParameter fogPower = new UnityEngine.Rendering.PostProcessing.FloatParameter();
        public UnityEngine.Rendering.PostProcessing.FloatParameter fogZero = new UnityEngine.Rendering.PostProcessing.FloatParameter();
        public UnityEngine.Rendering.PostProcessing.FloatParameter fogOne = new UnityEngine.Rendering.PostProcessing.FloatParameter();
        public UnityEngine.Rendering.PostProcessing.FloatParameter skyboxStrength = new UnityEngine.Rendering.PostProcessing.FloatParameter();
        public UnityEngine.Rendering.PostProcessing.ColorParameter fogColorStart = new UnityEngine.Rendering.PostProcessing.ColorParameter();
        public UnityEngine.Rendering.PostProcessing.ColorParameter fogColorMid = new UnityEngine.Rendering.PostProcessing.ColorParameter();
        public UnityEngine.Rendering.PostProcessing.ColorParameter fogColorEnd = new UnityEngine.Rendering.PostProcessing.ColorParameter();
    }

    /// <summary>A spawn point placed in a stage from the game's addressable assets.</summary>
    public class AddressableGenericSceneSpawnPoint : MonoBehaviour { }
}

/// <summary>The game's renderer helper (in the global namespace, as the game has it).</summary>
public static class RendererSetMaterialsExtension
{
    /// <summary>Sets the renderer's shared materials to the first count of the array.</summary>
    public static void SetMaterials(this Renderer renderer, Material[] materials, int count) => renderer.sharedMaterials = materials.Take(count).ToArray();
}

namespace RoR2.EntityLogic
{
    /// <summary>Calls its event a given time after CallDelayed.</summary>
    public class DelayedEvent : MonoBehaviour
    {
        public UnityEvent action = new UnityEvent();
        public void CallDelayed(float timer) => Invoke(nameof(Call), timer);
        public void Call() => action.Invoke();
    }
}

namespace RoR2.Items
{
    /// <summary>A behaviour on a body for an item it holds, with the item's stack count. The game
    /// adds and removes the behaviours associated with items ([ItemDefAssociation] on a static
    /// method returning the ItemDef, in opted-in assemblies) as the body's stacks change, on the
    /// server or a client as the attribute says; the body is assigned before OnEnable.</summary>
    public abstract class BaseItemBodyBehavior : MonoBehaviour
    {
        public CharacterBody body;
        public int stack;
        static CharacterBody earlyAssignmentBody;
        static List<(MethodInfo itemDef, Type type, ItemDefAssociationAttribute attribute)> associations;

        protected void Awake()
        {
            body = earlyAssignmentBody;
            earlyAssignmentBody = null;
        }

        internal static void UpdateBodyItemBehaviorStacks(CharacterBody body)
        {
            associations = associations ?? HG.Reflection.SearchableAttribute.GetMethodsWith<ItemDefAssociationAttribute>()
                .Select(m => (m, m.DeclaringType, m.GetCustomAttribute<ItemDefAssociationAttribute>())).ToList();
            foreach (var (itemDef, type, attribute) in associations)
            {
                if (!(NetworkServer.active ? attribute.useOnServer : attribute.useOnClient)) continue;
                int count = body.inventory ? body.inventory.GetItemCountEffective((ItemDef)itemDef.Invoke(null, null)) : 0;
                var behavior = (BaseItemBodyBehavior)body.GetComponent(type);
                if (count > 0 && !behavior)
                {
                    earlyAssignmentBody = body;
                    behavior = (BaseItemBodyBehavior)body.gameObject.AddComponent(type);
                    earlyAssignmentBody = null;
                }
                if (!behavior) continue;
                behavior.stack = count;
                if (count <= 0) Destroy(behavior);
            }
        }

        [AttributeUsage(AttributeTargets.Method)]
        public class ItemDefAssociationAttribute : Attribute
        {
            public bool useOnServer = true;
            public bool useOnClient = true;
        }
    }
}
