// Stand-in for LookingGlass (another plug-in, GUID "droppod.lookingglass", that shows item stats
// in tooltips): the [BepInPlugin] class, so the stand-in Chainloader lists it as installed only
// when a host or test passes typeof(LookingGlass.LookingGlassPlugin), and the item-stats table
// the plug-in's LookingGlassCompat fills. Not the real library (see README).
using System;
using System.Collections.Generic;
using BepInEx;

namespace LookingGlass
{
    [BepInPlugin(PluginGUID, "LookingGlass", "1.0.0")]
    public sealed class LookingGlassPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "droppod.lookingglass";
    }
}

namespace LookingGlass.ItemStatsNameSpace
{
    /// <summary>An item's stat lines: entry n of each list describes line n, and
    /// calculateValuesFlat(stack count) returns the line values in the same order.</summary>
    public class ItemStatsDef
    {
        public enum ValueType
        {
            Healing,
            Damage,
            Utility,
        }

        public enum MeasurementUnits
        {
            Percentage,
            Meters,
            Seconds,
        }

        public List<string> descriptions = new List<string>();
        public List<ValueType> valueTypes = new List<ValueType>();
        public List<MeasurementUnits> measurementUnits = new List<MeasurementUnits>();
        public Func<int, List<float>> calculateValuesFlat;
    }

    public static class ItemDefinitions
    {
        /// <summary>Stat definitions by item index.</summary>
        public static Dictionary<int, ItemStatsDef> allItemDefinitions = new Dictionary<int, ItemStatsDef>();
    }
}
