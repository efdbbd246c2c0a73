/*
 * Registers stat descriptions for two items with the LookingGlass mod once the item catalog is
 * ready. Each stat is a Line of label, value type and unit. AddItem turns the lines into an
 * ItemStatsDef, attaches a function that computes the values from the stack count, and stores it
 * in LookingGlass's table at the item's index. Each value list must match its Lines in count and
 * order.
 */
using BepInEx;
using BepInEx.Bootstrap;
using ForgottenRelicsEntityStates.VoidStompers;
using LookingGlass.ItemStatsNameSpace;
using R2API.Utils;
using RoR2;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PriraTix
{
	/// Builds LookingGlass ItemStatsDefs for FR items.
	internal static class LookingGlassCompat
	{
		public const string GUID = "droppod.lookingglass";

		private const float VoidStompersZoneDuration = 15f;
		private const float EssenceOfTarLeechFraction = 0.1f;
		private const float EssenceOfTarGooDuration = 3f;

		public static bool IsLookingGlassInstalled => Chainloader.PluginInfos.ContainsKey(GUID);

		/// <summary>
		/// NoInlining keeps the code that touches LookingGlass types in separate methods, so those
		/// types are loaded only when these methods actually run.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Init()
		{
			ItemCatalog.availability.CallWhenAvailable(RegisterItemStats);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ItemStatsDef Create(Line[] lines)
		{
			var def = new ItemStatsDef();
			foreach (var line in lines)
			{
				// The three lists are filled in step, so index k of each belongs to the k-th line.
				def.descriptions.Add(line.description);
				def.valueTypes.Add(line.valueType);
				def.measurementUnits.Add(line.units);
			}

			return def;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AddItem(ItemDef item, Func<int, List<float>> values, params Line[] lines)
		{
			var def = Create(lines);
			def.calculateValuesFlat = values;
			Register(item, def);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Register(ItemDef item, ItemStatsDef def)
		{
			// Items that are missing or have no catalog index are skipped; a registered item
			// replaces any entry already at its index.
			if (!item || item.itemIndex == ItemIndex.None)
				return;
			ItemDefinitions.allItemDefinitions[(int)item.itemIndex] = def;
		}

		private struct Line
		{
			public string description;
			public ItemStatsDef.ValueType valueType;
			public ItemStatsDef.MeasurementUnits units;

			public Line(string description, ItemStatsDef.ValueType valueType,
				ItemStatsDef.MeasurementUnits units)
			{
				this.description = description;
				this.valueType = valueType;
				this.units = units;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RegisterItemStats()
		{
			try
			{
				// Values follow the five Lines in order; only the recharge time depends on stacks,
				// e.g. 2 stacks give half of baseDuration, and a count of 0 is treated as 1.
				AddItem(VF2ContentPackProvider.voidStompersDef,
					count => new List<float>
					{
						VoidStompersExplode.minimumDamageCoefficient,
						VoidStompersExplode.maximumDamageCoefficient,
						VoidStompersExplode.radius,
						VoidStompersZoneDuration,
						VoidStompersCooldown.baseDuration / Math.Max(count, 1),
					},
					new Line("Min Shockwave Damage: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
					new Line("Max Shockwave Damage: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
					new Line("Shockwave Radius: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Meters),
					new Line("Anti-Gravity Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds),
					new Line("Recharge Time: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

				// Both values are constants, so stacking does not change them.
				AddItem(VF2ContentPackProvider.essenceOfTarDef,
					count => new List<float> { EssenceOfTarLeechFraction, EssenceOfTarGooDuration },
					new Line("Damage Leeched as Healing: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.Percentage),
					new Line("Tar Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));
			}
			catch (Exception e)
			{
				// A failure during registration is logged, and the catalog callback returns
				// normally.
				ForgottenRelics.Log.Error($"Failed to register LookingGlass item stats: {e}");
			}
		}
	}
}
