using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using DralaTo;
using ForgottenRelics;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;
using P = PriraTix.VF2ContentPackProvider;

namespace PriraTix.Tests
{
    public class ContentPackTests
    {
        static SceneCollection Pool(int stage) => ContentPackRerun.Pool(stage);
        static float Weight(SceneCollection pool, string scene) => pool.sceneEntries.Single(e => e.sceneDef.baseSceneName == scene).weight;

        [Fact]
        public void InitWithEverySwitchOffRegistersEveryKindIntoTheGamesCatalogs()
        {
            TestHost.EnsureStarted();

            foreach (ItemDef item in new[] { P.emptyRelicDef, P.sagesBookDef, P.voidStompersDef, P.itemTempStun }) Assert.Contains(item, ItemCatalog.allItemDefs);
            foreach (GameObject body in new[] { P.frostWispBody, P.sanctumWispBody, P.coilGolemBody, P.bodyBellTower }) Assert.Contains(body, BodyCatalog.allBodyPrefabs);
            foreach (GameObject master in new[] { P.frostWispMaster, P.sanctumWispMaster, P.coilGolemMaster, P.masterMonsterBellTower }) Assert.Contains(master, MasterCatalog.allMasters);
            foreach (SkillFamily family in new[] { P.skfmFrostWispPrimary, P.skfmSanctumWispPrimary, P.skfmSanctumWispSecondary, P.skfmBTUtility, P.skfmBTSpecial }) Assert.Contains(family, SkillCatalog.allSkillFamilies);
            foreach (SkillDef skill in new[] { P.megatonPunchDef, P.skdfBTBallCharge, P.skdfBTSummon, P.skdfFrostWispFrostBlast }) Assert.Contains(skill, SkillCatalog.allSkillDefs);
            foreach (Type state in new[] { typeof(ForgottenRelicsEntityStates.FrostWisp.FrostPillarCharge), typeof(ForgottenRelicsEntityStates.IncineratorWisp.IncineratorWispFireInferno), typeof(ForgottenRelicsEntityStates.CoilGolem.DeathState), typeof(VF2PortEntityStates.SanctumWisp.SanctumWispBuff), typeof(BTEntityStates.BellTower.BTSummonAny), typeof(VolatilityBlast), typeof(EntityStates.Loader.SwingMegatonPunch), typeof(ForgottenRelicsEntityStates.VoidStompers.VoidStompersExplode) })
                Assert.True(EntityStateCatalog.IsRegistered(state), state.FullName);
            Assert.All(new[] { 0, 1, 2, 3 }, i => Assert.True(PickupCatalog.FindPickupIndex("PrimeScrap.Coin" + i).isValid));
            Assert.NotEqual(-1, ProjectileCatalog.FindProjectileIndex(P.projectileBTShockwaveLarge));
            foreach (GameObject effect in new[] { P.frostWispMuzzleflash, P.brassMonolithDeathParticles }) Assert.NotEqual(EffectIndex.Invalid, EffectCatalog.FindEffectIndexFromPrefab(effect));
            foreach (GameObject prefab in new[] { P.voidStompersController, P.iscSagesShrine.prefab }) Assert.Contains(prefab, ClientScene.prefabs.Values);
            Assert.Same(Addressables.LoadAssetAsync<RoR2.ExpansionManagement.ExpansionDef>("d4f30c23b971a9b428e2796dc04ae099").WaitForCompletion(), P.SoTV);

            // The stages: in the scene catalog, in the stage pool their stage order names, and
            // patched by the scene-def loop.
            foreach (string scene in new[] { "drybasin", "slumberingsatellite", "forgottenhaven", "welkinsanctum" }) Assert.NotNull(SceneCatalog.GetSceneDefFromSceneName(scene));
            Assert.Equal(1f, Weight(Pool(2), "drybasin"));
            Assert.Equal(1f, Weight(Pool(5), "slumberingsatellite"));
            Assert.Equal(1f, Weight(Pool(5), "skymeadow"));
            Shader cloudRemap = LegacyResourcesAPI.Load<Shader>("shaders/fx/hgcloudremap");
            foreach (string scene in new[] { "drybasin", "slumberingsatellite", "forgottenhaven" }) Assert.Same(cloudRemap, SceneCatalog.GetSceneDefFromSceneName(scene).portalMaterial.shader);
        }

        [Fact]
        public void EachKindOfSwitchLeavesItsContentOut()
        {
            ContentPackRerun.Init(new[] { VF2ConfigManager.disableFrostWisp, VF2ConfigManager.disableVoidStompers, VF2ConfigManager.disableDryBasin, VF2ConfigManager.slumberingSatelliteAsSkyMeadowVariant }, pack =>
            {
                // A monster: no body, master, states, skills or director card; the others stay.
                Assert.DoesNotContain(pack.bodyPrefabs, b => b.name == "FrostWispBody");
                Assert.DoesNotContain(pack.masterPrefabs, m => m.name == "FrostWispMonsterMaster");
                Assert.DoesNotContain(typeof(ForgottenRelicsEntityStates.FrostWisp.FrostPillarCharge), pack.entityStateTypes);
                Assert.DoesNotContain(pack.skillFamilies, f => f.name == "skfmFrostWisp");
                Assert.DoesNotContain(SpikestripExpansionDirectorHelper.monsterRequestDictionary.Values.SelectMany(c => c.Values).SelectMany(l => l), c => c.spawnCard.name == "cscFrostWisp");
                Assert.Contains(SpikestripExpansionDirectorHelper.monsterRequestDictionary["golemplains"]["Minibosses"], c => c.spawnCard.name == "cscCoilGolem");
                Assert.Contains(pack.bodyPrefabs, b => b.name == "CoilGolemBody");
                // An item: neither the item, its states nor its network controller.
                Assert.DoesNotContain(pack.itemDefs, i => i.name == "VoidStompers");
                Assert.DoesNotContain(typeof(ForgottenRelicsEntityStates.VoidStompers.VoidStompersCharge), pack.entityStateTypes);
                Assert.DoesNotContain(ClientScene.prefabs.Values, p => p && p.name == "VoidStompersController" && p != P.voidStompersController);
                Assert.Contains(pack.itemDefs, i => i.name == "SagesBook");
                // A stage: out of the pack and its stage pool.
                Assert.DoesNotContain(pack.sceneDefs, s => s.name == "drybasin");
                Assert.Equal(1, Pool(2).sceneEntries.Count(e => e.sceneDef.baseSceneName == "drybasin")); // the first Init's
                Assert.Contains(pack.sceneDefs, s => s.name == "forgottenhaven");
                // The variant: Slumbering Satellite splits Sky Meadow's slot 50/50.
                Assert.Equal(0.5f, Weight(Pool(5), "skymeadow"));
                Assert.Equal(new[] { 0.5f, 1f }, Pool(5).sceneEntries.Where(e => e.sceneDef.baseSceneName == "slumberingsatellite").Select(e => e.weight).OrderBy(w => w));
            });
            Assert.Equal(1f, Weight(Pool(5), "skymeadow"));
        }
    }

    /// <summary>
    /// Init runs once per process, at the plug-in's Awake, with every switch off. To see a switch
    /// work, Init runs a second time as Main.Awake calls it, with the switches on, and everything it
    /// writes is put back afterwards, so the shared host is as it was:
    /// - the bundle: the stand-in AssetBundle (as the engine) refuses to load one file twice, so
    ///   Main.PluginDirectory points at a temporary folder holding a copy of fhresources; the copy
    ///   is unloaded with its assets at the end;
    /// - static state of the provider, the director helper, the item-display classes, Main and the
    ///   two content events Init subscribes to: saved, collections swapped for empty ones during the
    ///   run (so the check sees only what this run registered), then restored;
    /// - what Init writes outside them: the game's five stage pools, ClientScene's network prefabs,
    ///   R2API's effects; saved and restored;
    /// - objects Init made outside the bundle (the burrow clone) are destroyed.
    /// The game's own catalogs are not rebuilt: the check reads the pack Init filled.
    /// </summary>
    static class ContentPackRerun
    {
        const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly string[] poolAddresses = { "f29d26a41a237d442b128887018341d3", "d44f256f31b98be45bbaeab9a6629b22", "b51820fb42ac86548a66eed8e8116cdc", "9bbbffc3a699dee4a88a283b8421d6a8", "bc7ac47b4f9fefe4581293809704fcb9" };
        static readonly Type[] owners = { typeof(P), typeof(SpikestripExpansionDirectorHelper), typeof(SanctumWispItemDisplays), typeof(FrostWispItemDisplays), typeof(BellTowerItemDisplays), typeof(Main), typeof(ContentManager), typeof(PickupCatalog) };

        public static SceneCollection Pool(int stage) => Addressables.LoadAssetAsync<SceneCollection>(poolAddresses[stage - 1]).WaitForCompletion();

        public static void Init(ConfigEntry<bool>[] switchesOn, Action<ContentPack> check)
        {
            TestHost.EnsureStarted();
            FieldInfo[] fields = owners.SelectMany(t => t.GetFields(Statics)).Where(f => !f.IsInitOnly && !f.IsLiteral).ToArray();
            object[] saved = fields.Select(f => f.GetValue(null)).ToArray();
            bool[] switches = switchesOn.Select(s => s.Value).ToArray();
            AssetBundle bundle = P.bundle;
            SceneCollection.SceneEntry[][] entries = Enumerable.Range(1, 5).Select(s => Pool(s).sceneEntries).ToArray();
            var prefabs = ClientScene.prefabs.Keys.ToList();
            var r2api = (ContentPack)typeof(R2API.ContentAddition).Assembly.GetType("R2API.R2APIContentPackProvider").GetField("pack", Statics).GetValue(null);
            var effects = new NamedAssetCollection<EffectDef>();
            effects.CopyFrom(r2api.effectDefs);
            string folder = Path.Combine(Path.GetTempPath(), "PriraTixRerun-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Main.PluginDirectory, "fhresources"), Path.Combine(folder, "fhresources"));
            foreach (FieldInfo f in fields.Where(f => f.FieldType == typeof(ContentPack) || typeof(IDictionary).IsAssignableFrom(f.FieldType) || typeof(IList).IsAssignableFrom(f.FieldType) && !f.FieldType.IsArray))
                f.SetValue(null, Activator.CreateInstance(f.FieldType));
            typeof(Main).GetProperty(nameof(Main.PluginDirectory)).SetValue(null, folder);
            foreach (ConfigEntry<bool> s in switchesOn) s.Value = true;
            try
            {
                typeof(P).GetMethod("Init", Statics).Invoke(null, null);
                check((ContentPack)typeof(P).GetField("contentPack", Statics).GetValue(null));
            }
            finally
            {
                for (int i = 0; i < switchesOn.Length; i++) switchesOn[i].Value = switches[i];
                if (P.bundle && P.bundle != bundle) P.bundle.Unload(true);
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].GetValue(null) is UnityEngine.Object made && made && !ReferenceEquals(made, saved[i])) UnityEngine.Object.DestroyImmediate(made);
                    fields[i].SetValue(null, saved[i]);
                }
                for (int s = 1; s <= 5; s++) Pool(s).SetSceneEntries(entries[s - 1]);
                foreach (var id in ClientScene.prefabs.Keys.Except(prefabs).ToList()) ClientScene.prefabs.Remove(id);
                r2api.effectDefs.CopyFrom(effects);
                Directory.Delete(folder, true);
            }
        }
    }
}
