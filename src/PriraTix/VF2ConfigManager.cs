/*
 * Declares the mod's user settings as static BepInEx config entries kept in their own file in the
 * BepInEx config folder. C# runs static initializers in textual order, so the file object exists
 * before any entry binds to it, and all of this happens the first time the class is touched.
 * Entries are grouped by section names for stages, enemies, interactables, items, hazards,
 * compatibility and save data. Each entry exposes its current setting through its Value property.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace PriraTix
{
	public class VF2ConfigManager
	{
		/// <summary>
		/// Instances hold nothing; every setting is static.
		/// </summary>
		public VF2ConfigManager()
		{
		}

		/// <summary>
		/// With the save-on-init flag set to true, the file is written at once if it is missing, so
		/// users have a file to edit after the first launch.
		/// </summary>
		public static ConfigFile CustomConfigFile = new ConfigFile(Path.Combine(Paths.ConfigPath, "SyneRel.ForgottenRelics.cfg"), true);

		/// <summary>
		/// Bind returns the value saved under this section and key if one exists. Otherwise it
		/// registers the default false, so renaming a key orphans earlier saved choices.
		/// </summary>
		public static ConfigEntry<bool> disableDryBasin = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Stages", "Disable Dry Basin", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableForgottenHaven = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Stages", "Disable Forgotten Haven", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableSlumberingSatellite = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Stages", "Disable Slumbering Satellite", false, "Prevents this content from loading, or appearing in a run.");

		/// <summary>
		/// This is off by default, so Slumbering Satellite keeps its own stage slot unless the user
		/// opts in.
		/// </summary>
		public static ConfigEntry<bool> slumberingSatelliteAsSkyMeadowVariant = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Stages", "Slumbering Satellite as Sky Meadow Variant", false, "Makes Slumbering Satellite a variant of Sky Meadow, like Titanic Plains and Distant Roost variants: they share one slot in the stage 5 pool and split it 50/50, instead of Slumbering Satellite being its own stage.");

		public static ConfigEntry<bool> disableWelkinSanctum = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Stages", "Disable Welkin Sanctum", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableFrostWisp = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Enemies", "Disable Frost Wisp", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableCoilGolem = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Enemies", "Disable Coil Golem", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableBrassMonolith = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Enemies", "Disable Brass Monolith", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableSanctumWisp = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Enemies", "Disable Sanctum Wisp", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableSagesShrine = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Interactibles", "Disable Sages Shrine", false, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> disableShrineOfTar = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Interactibles", "Disable Shrine of Tar", false, "Prevents the Shrine of Tar from ever appearing on Dry Basin.");

		/// <summary>
		/// The field name and the key users see differ. Only the key string decides which saved
		/// value is loaded.
		/// </summary>
		public static ConfigEntry<bool> disableVoidStompers = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Items", "Disable Empyrean Braces", false, "Prevents this content from loading, or appearing in a run.");

		/// <summary>
		/// Unlike the other toggles, this defaults to true, so hazards stay disabled unless the
		/// user turns them on.
		/// </summary>
		public static ConfigEntry<bool> disableHazards = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Hazards", "Disable Hazards", true, "Prevents this content from loading, or appearing in a run.");

		public static ConfigEntry<bool> enableLookingGlassCompat = VF2ConfigManager.CustomConfigFile.Bind<bool>("ForgottenRelics.Compatibility", "Enable LookingGlass Compatibility", true, "Add item stats to LookingGlass (if installed).");

		/// <summary>
		/// The seed is an unsigned 64-bit number, so it ranges from 0 to 18446744073709551615, and
		/// the default of 0 leaves the effect off.
		/// </summary>
		public static ConfigEntry<ulong> sagesBookSeed = VF2ConfigManager.CustomConfigFile.Bind<ulong>("ForgottenRelics.Save", "Sages Book Seed", 0UL, "Set to 0 to disable effect");
	}
}
