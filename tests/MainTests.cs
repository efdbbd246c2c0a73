/*
 * Checks Main's jobs against a started game. These are the CreateMaterialBuilder console command,
 * the run seed taken from the saved Sages Book value, the loose relic on the main menu, the
 * language folder, VertexInstanceStream start per scene, and the magenta static portal prefab.
 * Tests that seed RoR2Application.rng compute expected values from a second generator with the
 * same seed, so both see the same draws.
 */
using System.Collections.Generic;
using System.Linq;
using ForgottenRelics;
using JBooth.VertexPainterPro;
using PriraTix;
using RoR2;
using RoR2.UI.MainMenu;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace PriraTix.Tests
{
    /// <summary>The jobs of the plug-in class Main (issue "Main's own jobs").</summary>
    public class MainTests
    {
        /// <summary>
        /// Finds active objects by exact name, so clones must be matched with their "(Clone)"
        /// suffix.
        /// </summary>
        static GameObject[] Named(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name == name).Select(t => t.gameObject).ToArray();

        [Fact]
        public void CreateMaterialBuilderSpawnsTheBuilderAboveTheSendersBodyOnly()
        {
            TestHost.NewRun();
            NetworkUser user = NetworkUser.readOnlyLocalPlayersList[0];
            user.GetCurrentBody().transform.position = new Vector3(3f, 1f, 4f);
            var errors = new List<string>();
            System.Action<LogType, string> onLog = (type, message) => { if (type == LogType.Error) errors.Add(message); };
            Engine.onLog += onLog;

            Game.SubmitConsoleLine("CreateMaterialBuilder");
            GameObject builder = Assert.Single(Named("MaterialMaker(Clone)"));
            // The builder goes 2 units above the sender's body, so (3, 1, 4) becomes (3, 3, 4).
            Assert.Equal(new Vector3(3f, 3f, 4f), builder.transform.position);

            // A master with no body, then a sender with no master: nothing is made, nothing fails.
            Object.DestroyImmediate(user.GetCurrentBody().gameObject);
            Game.SubmitConsoleLine("CreateMaterialBuilder");
            GameObject masterObject = user.masterObject;
            // The master object is cleared to test a sender with no master, then put back so the
            // run's user is whole again.
            user.masterObject = null;
            Game.SubmitConsoleLine("CreateMaterialBuilder");
            user.masterObject = masterObject;
            Engine.onLog -= onLog;
            Assert.Single(Named("MaterialMaker(Clone)"));
            // Only the first builder exists, and neither failing case logged an error.
            Assert.Empty(errors);
        }

        [Theory]
        [InlineData(0UL)]
        [InlineData(987654321UL)]
        public void NewRunTakesTheSavedSeedOrMakesItsOwn(ulong saved)
        {
            TestHost.EnsureStarted();
            ulong before = VF2ConfigManager.sagesBookSeed.Value;
            VF2ConfigManager.sagesBookSeed.Value = saved;
            RoR2Application.rng = new Xoroshiro128Plus(7UL);
            try
            {
                Run run = TestHost.NewRun();
                // A nonzero saved seed is used as is. Zero means none is saved, so the run takes
                // the first nextUlong of RoR2Application.rng seeded with 7.
                Assert.Equal(saved != 0 ? saved : new Xoroshiro128Plus(7UL).nextUlong, run.seed);
            }
            finally { VF2ConfigManager.sagesBookSeed.Value = before; }
        }

        [Fact]
        public void MainMenuStartPlacesOneTurnedLooseRelic()
        {
            TestHost.EnsureStarted();
            RoR2Application.rng = new Xoroshiro128Plus(42UL);
            Game.OpenMainMenu();
            new GameObject("MainMenu").AddComponent<MainMenuController>();
            Engine.Settle();

            GameObject relic = Assert.Single(Named("LooseRelic(Clone)"));
            Assert.Same(Main.mainMenuRelicInstance, relic);
            Assert.Equal(new Vector3(5.2712f, -7.1436f, 74.463f), relic.transform.position);
            Assert.Equal(Vector3.one * 2.645209f, relic.transform.localScale);
            var rng = new Xoroshiro128Plus(42UL);
            // Three draws from the same seed give turns about up, forward and left, multiplied in
            // that order. Only child 1 is turned; child 0 keeps identity.
            Quaternion turned = Quaternion.AngleAxis(rng.RangeFloat(0f, 360f), Vector3.up) * Quaternion.AngleAxis(rng.RangeFloat(0f, 360f), Vector3.forward) * Quaternion.AngleAxis(rng.RangeFloat(0f, 360f), Vector3.left);
            // Unity's Quaternion == compares with a small tolerance, which Assert.Equal would not.
            Assert.True(turned == relic.transform.GetChild(1).localRotation);
            Assert.True(Quaternion.identity == relic.transform.GetChild(0).localRotation);
        }

        [Fact]
        public void LanguageFolderBesideTheDllIsRead()
        {
            TestHost.EnsureStarted();
            Assert.Equal("Return to the Planet", Language.GetString("INTERACTIBLE_STATICPORTAL_CONTEXT"));
        }

        [Theory]
        [InlineData("drybasin", 0)]
        [InlineData("golemplains", 1)]
        public void VertexPainterStartIsSkippedOnlyInTheModScenes(string scene, int timesApplied)
        {
            TestHost.EnsureStarted();
            SceneManager.LoadScene(scene);
            var painted = new GameObject("Painted");
            // The mesh's three vertices match the three colours given to the stream.
            painted.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[3] };
            VertexInstanceStream stream = painted.AddComponent<VertexInstanceStream>();
            stream.colors = new[] { Color.red, Color.red, Color.red };
            Engine.Settle();
            // In drybasin the stream's start is expected never to apply the colours, while in
            // golemplains it applies them once.
            Assert.Equal(timesApplied, stream.timesApplied);
        }

        [Fact]
        public void StartMakesTheMagentaStaticPortalNetworkPrefab()
        {
            TestHost.EnsureStarted();
            GameObject portal = Main.staticPortalPrefab;
            Assert.Equal("VF2StaticPortal", portal.name);
            // The prefab must be registered with the client scene under its own asset id so
            // clients can spawn it.
            Assert.Same(portal, ClientScene.prefabs[portal.GetComponent<NetworkIdentity>().assetId]);
            Assert.Equal("INTERACTIBLE_STATICPORTAL_CONTEXT", portal.GetComponent<GenericInteraction>().contextToken);
            Transform visuals = portal.transform.GetChild(0);
            Assert.Equal(Color.magenta, visuals.GetChild(1).GetComponent<MeshRenderer>().sharedMaterial.GetColor("_TintColor"));
            Assert.Equal(Color.magenta, visuals.GetChild(2).GetComponent<Light>().color);
            Transform vfx = visuals.GetChild(1).GetChild(0);
            Assert.Equal(Color.magenta, vfx.GetComponent<ParticleSystem>().main.startColor.color);
            Assert.Equal(Color.magenta, vfx.GetComponent<ParticleSystemRenderer>().sharedMaterial.GetColor("_TintColor"));
            // The game's own portal keeps its colours.
            GameObject gamePortal = LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/PortalArtifactworld");
            Assert.NotEqual(Color.magenta, gamePortal.transform.GetChild(0).GetChild(2).GetComponent<Light>().color);
        }
    }
}
