/*
 * Registers LookingGlass stat descriptions for two items. Init waits until the item catalog is
 * available. RegisterItemStats then builds an ItemStatsDef per item from its Line entries and a
 * per-stack value function, and stores it in LookingGlass's definition table under the item's
 * index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using ForgottenRelicsEntityStates.VoidStompers;
using LookingGlass.ItemStatsNameSpace;
using RoR2;
using static LookingGlass.ItemStatsNameSpace.ItemStatsDef;

namespace PriraTix
{
    internal static class LookingGlassCompat
    {
        public const string GUID = "droppod.lookingglass";

        private const float VoidStompersZoneDuration = 15f;
        private const float EssenceOfTarLeechFraction = 0.1f;
        private const float EssenceOfTarGooDuration = 3f;
        /// <summary>
        /// True when BepInEx has loaded a plugin with this GUID.
        /// </summary>
        public static bool IsLookingGlassInstalled => Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>
        /// NoInlining keeps each method its own JIT unit, so LookingGlass types named in its body
        /// are resolved only when that method runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init()
        {
            ItemCatalog.availability.CallWhenAvailable(RegisterItemStats);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ItemStatsDef Create(Line[] lines)
        {
            ItemStatsDef created = new ItemStatsDef();
            foreach (Line line in lines)
            {
                created.descriptions.Add(line.description);
                created.valueTypes.Add(line.valueType);
                created.measurementUnits.Add(line.units);
            }

            return created;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddItem(ItemDef item, Func<int, List<float>> values, params Line[] lines)
        {
            ItemStatsDef created = Create(lines);
            created.calculateValuesFlat = values;
            Register(item, created);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Register(ItemDef item, ItemStatsDef def)
        {
            // Null or unregistered items are skipped; otherwise the stats go in under the item's
            // index, replacing any entry already there.
            if (!item || item.itemIndex == ItemIndex.None)
                return;
            ItemDefinitions.allItemDefinitions[(int) item.itemIndex] = def;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterItemStats()
        {
            // One try block covers both items, so if the first registration throws, the second is
            // skipped and only the error is logged.
            try
            {
                // Five values match the five lines. Recharge is baseDuration divided by the stack
                // count, floored at 1: three stacks give a third of baseDuration, and zero stacks
                // the full value.
                AddItem(
                    VF2ContentPackProvider.voidStompersDef,
                    count => new List<float> { VoidStompersExplode.minimumDamageCoefficient, VoidStompersExplode.maximumDamageCoefficient, VoidStompersExplode.radius, VoidStompersZoneDuration, VoidStompersCooldown.baseDuration / Math.Max(count, 1) },
                    new Line("Min Shockwave Damage: ", ItemStatsDef.ValueType.Damage, MeasurementUnits.Percentage),
                    new Line("Max Shockwave Damage: ", ItemStatsDef.ValueType.Damage, MeasurementUnits.Percentage),
                    new Line("Shockwave Radius: ", ItemStatsDef.ValueType.Utility, MeasurementUnits.Meters),
                    new Line("Anti-Gravity Duration: ", ItemStatsDef.ValueType.Utility, MeasurementUnits.Seconds),
                    new Line("Recharge Time: ", ItemStatsDef.ValueType.Utility, MeasurementUnits.Seconds)
                );

                // Both values are constants, so these stats don't change with stack count.
                AddItem(
                    VF2ContentPackProvider.essenceOfTarDef,
                    count => new List<float> { EssenceOfTarLeechFraction, EssenceOfTarGooDuration },
                    new Line("Damage Leeched as Healing: ", ItemStatsDef.ValueType.Healing, MeasurementUnits.Percentage),
                    new Line("Tar Duration: ", ItemStatsDef.ValueType.Utility, MeasurementUnits.Seconds)
                );
            }
            catch (Exception ex)
            {
                ForgottenRelics.Log.Error($"Failed to register LookingGlass item stats: {ex}");
            }
        }

        private struct Line
        {
            public string description;
            public ItemStatsDef.ValueType valueType;
            public MeasurementUnits units;

            public Line(string description, ItemStatsDef.ValueType valueType, MeasurementUnits units)
            {
                this.description = description;
                this.valueType = valueType;
                this.units = units;
            }
        }
    }
}
