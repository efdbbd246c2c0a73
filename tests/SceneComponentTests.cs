/*
 * Tests scene components built the way a stage holds them. StageObjects.Make creates an inactive
 * object, lets the test add components and set fields, then activates it and settles the engine so
 * Awake, OnEnable and Start see those fields. Errors gathers Unity and BepInEx error logs raised
 * during an action. GameMaterial loads the game's own material by address so results can be
 * compared by reference. Tests that change RenderSettings.skybox or the network mode restore it in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddressablesHelper;
using EntityStates.Loader;
using PriraTix.AddressableComponents;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Object = UnityEngine.Object;

namespace PriraTix.Tests
{
    /// <summary>Objects made as a stage holds them: the components and their fields are in place
    /// before the object wakes, then the engine runs Awake/OnEnable/Start.</summary>
    static class StageObjects
    {
        /// <summary>
        /// Addressable keys shared by several tests. The first loads a material; the second loads a
        /// prefab whose clone is named SMSkybox(Clone) and holds a Child1/Child1 path, as the tests
        /// below check.
        /// </summary>
        public const string MaterialAddress = "ef32089d63eac6e44b07d9b3d1b0b4d6";
        public const string SkyboxPrefabAddress = "e14b7c390081e81458e2e4e7e6735dbd";

        public static GameObject Make(string name, Action<GameObject> build, Vector3 position = default)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            // Keeping the object inactive while build runs stops Awake and OnEnable from firing on
            // default field values. Activating it afterwards runs them with the test's values, and
            // Settle lets Start and later work finish.
            go.SetActive(false);
            build(go);
            go.SetActive(true);
            Engine.Settle();
            return go;
        }

        /// <summary>
        /// Gathers BepInEx events logged at Error level; an event with null data adds a null entry.
        /// </summary>
        sealed class ErrorListener : BepInEx.Logging.ILogListener
        {
            public readonly List<string> errors = new List<string>();
            public void LogEvent(object sender, BepInEx.Logging.LogEventArgs e) { if (e.Level == BepInEx.Logging.LogLevel.Error) errors.Add(e.Data?.ToString()); }
            public void Dispose() { }
        }

        /// <summary>The errors logged (by the engine or a log source) while run runs.</summary>
        public static List<string> Errors(Action run)
        {
            var listener = new ErrorListener();
            // Engine errors land in the same list, so the result mixes both sources in logging
            // order. The finally block unhooks both even when run throws, so later tests don't
            // write into this list.
            Action<LogType, string> onLog = (type, message) => { if (type == LogType.Error) listener.errors.Add(message); };
            Engine.onLog += onLog;
            BepInEx.Logging.Logger.Listeners.Add(listener);
            try { run(); }
            finally
            {
                Engine.onLog -= onLog;
                BepInEx.Logging.Logger.Listeners.Remove(listener);
            }
            return listener.errors;
        }

        public static Transform OnlyChild(Transform parent)
        {
            // Asserting a single child makes a loader that spawned nothing, or spawned twice, fail
            // here.
            Assert.Equal(1, parent.childCount);
            return parent.GetChild(0);
        }

        /// <summary>
        /// WaitForCompletion blocks until the load ends and returns the game's shared asset, which
        /// the tests compare by reference.
        /// </summary>
        public static Material GameMaterial(string key) => UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Material>(key).WaitForCompletion();
    }

    public class SceneComponentTests
    {
        // --- src/PriraTix/AddressableComponents, src/AddressablesHelper ---

        [Fact]
        public void LoadMaterialFromAddressAppliesTheBuiltMaterialsThenItsEvent()
        {
            TestHost.EnsureStarted();
            // One modification set holding one colour, one float and one texture replacement. The
            // texture comes from textureReplacementAdress, since textureReplacements holds only an
            // empty slot.
            var set = ScriptableObject.CreateInstance<MaterialModificationSet>();
            set.matAddress = StageObjects.MaterialAddress;
            set.colorReplacements = new[] { Color.red };
            set.colorReplacementsNames = new[] { "_TintColor" };
            set.floatReplacements = new[] { 2f };
            set.floatReplacementsNames = new[] { "_Boost" };
            set.textureReplacementAdress = new[] { "RoR2/Base/Common/texCloudOrganic1.png" };
            set.textureReplacements = new Texture[1];
            set.textureReplacementsNames = new[] { "_MainTex" };
            set.textureScaleReplacements = new[] { new Vector2(2f, 3f) };
            set.textureOffsetReplacements = new[] { new Vector2(0.5f, 0f) };
            MeshRenderer renderer = null;
            CharacterModel model = null;
            ParticleSystemRenderer trail = null;
            int invoked = 0;
            List<string> errors = StageObjects.Errors(() => StageObjects.Make("Dressed", go =>
            {
                renderer = go.AddComponent<MeshRenderer>();
                model = go.AddComponent<CharacterModel>();
                model.baseRendererInfos = new CharacterModel.RendererInfo[1];
                trail = go.AddComponent<ParticleSystemRenderer>();
                var loader = go.AddComponent<LoadMaterialFromAddress>();
                // The trailing nulls in modifications and targetRenderers are each expected to log
                // one "is null" error and be skipped, while the real entries still apply.
                loader.modifications = new[] { set, null };
                loader.targetRenderers = new Renderer[] { renderer, null };
                loader.targetCharacterModel = model;
                loader.targetTrail = trail;
                loader.action = new UnityEvent();
                loader.action.AddListener(() => invoked++);
            }));

            // The renderer gets a newly built material rather than the game's shared one, carrying
            // every replacement; the same instance also goes to the trail and to the model's first
            // default material.
            Material made = Assert.Single(renderer.sharedMaterials);
            Assert.NotSame(StageObjects.GameMaterial(StageObjects.MaterialAddress), made);
            Assert.Equal(Color.red, made.GetColor("_TintColor"));
            Assert.Equal(2f, made.GetFloat("_Boost"));
            Assert.Equal("texCloudOrganic1", made.GetTexture("_MainTex").name);
            Assert.Equal(new Vector2(2f, 3f), made.GetTextureScale("_MainTex"));
            Assert.Same(made, Assert.Single(trail.sharedMaterials));
            Assert.Same(made, model.baseRendererInfos[0].defaultMaterial);
            Assert.Equal(1, invoked);
            Assert.Equal(2, errors.Count(e => e.Contains("is null on LoadMaterialFromAddress")));
        }

        [Theory]
        [InlineData(StageObjects.MaterialAddress, 1)]
        [InlineData("", 0)]
        public void LoadMaterialFromAddressWithoutSetsTakesTheAddressedMaterial(string address, int materials)
        {
            // With no modification sets, the renderer takes the material at materialAddress
            // itself. With an empty address, the placeholder material is removed and the renderer
            // ends with no materials.
            TestHost.EnsureStarted();
            MeshRenderer renderer = null;
            StageObjects.Make("Dressed", go =>
            {
                renderer = go.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = new Material((Shader)null);
                var loader = go.AddComponent<LoadMaterialFromAddress>();
                loader.materialAddress = address;
                loader.targetRenderers = new Renderer[] { renderer };
                loader.action = new UnityEvent();
            });
            Assert.Equal(materials, renderer.sharedMaterials.Length);
            if (materials == 1) Assert.Same(StageObjects.GameMaterial(address), renderer.sharedMaterial);
        }

        [Theory]
        [InlineData(StageObjects.SkyboxPrefabAddress, 1)]
        [InlineData("RoR2/Missing/NoSuch.prefab", 0)]
        public void LoadPrefabFromAddressSpawnsTheGamePrefabAsAChild(string address, int children)
        {
            // A missing address leaves the holder without children and logs an error naming that
            // address.
            TestHost.EnsureStarted();
            GameObject holder = null;
            List<string> errors = StageObjects.Errors(() => holder = StageObjects.Make("Holder", go => go.AddComponent<LoadPrefabFromAddress>().address = address));
            Assert.Equal(children, holder.transform.childCount);
            if (children == 1) Assert.Equal("SMSkybox(Clone)", holder.transform.GetChild(0).name);
            else Assert.Contains(errors, e => e.Contains("RoR2/Missing/NoSuch.prefab"));
        }

        [Fact]
        public void LoadSubPrefabFromAddressSpawnsTheNamedChildActive()
        {
            // Only the sub-object at prefabPath is copied, and it comes out active with its two
            // children. The template is cached in alreadyLoaded under address + "/" + prefabPath
            // and stays inactive.
            TestHost.EnsureStarted();
            GameObject holder = StageObjects.Make("Holder", go =>
            {
                var loader = go.AddComponent<LoadSubPrefabFromAddress>();
                loader.address = StageObjects.SkyboxPrefabAddress;
                loader.prefabPath = "Child1/Child1";
            });
            Transform copy = StageObjects.OnlyChild(holder.transform);
            Assert.True(copy.gameObject.activeSelf);
            Assert.Equal(2, copy.childCount);
            GameObject template = holder.GetComponent<LoadSubPrefabFromAddress>().alreadyLoaded[StageObjects.SkyboxPrefabAddress + "/Child1/Child1"];
            Assert.False(template.activeSelf);
        }

        [Fact]
        public void DirectMaterialMapperSwapsOneMaterialSlot()
        {
            // The test sets only the target and slot 1, yet slot 1 ends as the game material at
            // MaterialAddress. Slot 0 keeps its material as a per-renderer copy, which Unity names
            // with "(Instance)".
            TestHost.EnsureStarted();
            var first = new Material((Shader)null) { name = "first" };
            MeshRenderer renderer = null;
            StageObjects.Make("Mapped", go =>
            {
                renderer = go.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = new[] { first, new Material((Shader)null) { name = "second" } };
                var mapper = go.AddComponent<DirectMaterialMapper>();
                mapper.target = renderer;
                mapper.materialIndex = 1;
            });
            Assert.Equal("first (Instance)", renderer.sharedMaterials[0].name);
            Assert.Same(StageObjects.GameMaterial(StageObjects.MaterialAddress), renderer.sharedMaterials[1]);
        }

        [Fact]
        public void InjectRoR2AssetKeepsOneCopyWhileEnabled()
        {
            TestHost.EnsureStarted();
            // Disabling the component removes its clone and enabling it makes exactly one again.
            GameObject holder = StageObjects.Make("Injected", go => go.AddComponent<InjectRoR2Asset>().Key = StageObjects.SkyboxPrefabAddress);
            var inject = holder.GetComponent<InjectRoR2Asset>();
            Assert.Equal("SMSkybox(Clone)", StageObjects.OnlyChild(holder.transform).name);
            inject.enabled = false;
            Assert.Equal(0, holder.transform.childCount);
            inject.enabled = true;
            StageObjects.OnlyChild(holder.transform);
        }

        [Fact]
        public void InjectRoR2CameraAddsTheGamesMainCamera()
        {
            TestHost.EnsureStarted();
            GameObject holder = StageObjects.Make("Camera", go => go.AddComponent<InjectRoR2Camera>());
            Assert.Equal("Main Camera(Clone)", StageObjects.OnlyChild(holder.transform).name);
        }

        // --- src/PriraTix ---

        [Theory]
        [InlineData(false, 5)]
        [InlineData(true, 0)]
        public void PlantPlacerPlacesOnGroundFlatterThanTheLimit(bool steep, int placed)
        {
            // The flat case is a box 40 by 1 by 40 centred at (7, 0, 0), so its top is at y = 0.5
            // under the placer at (7, 12, 0). In the steep case every ray hits the sphere's flank.
            TestHost.NewRun();
            var ground = new GameObject("Ground");
            if (steep)
            {
                // Every ray meets the sphere's flank, 37 to 53 degrees from level.
                ground.AddComponent<SphereCollider>().radius = 10f;
            }
            else
            {
                ground.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
                ground.transform.position = new Vector3(7f, 0f, 0f);
            }
            var plant = new GameObject("Plant");
            // A local factory builds a placer with a fixed seed, so a second build can be compared
            // with the first.
            PlantPlacer MakePlacer() => StageObjects.Make("Plants", go =>
            {
                var p = go.AddComponent<PlantPlacer>();
                p.seed = 1234UL;
                p.plantPrefab = plant;
                p.radius = 1f;
            }, new Vector3(7f, 12f, 0f)).GetComponent<PlantPlacer>();
            PlantPlacer placer = MakePlacer();

            // Five plants land on the flat box and none on the sphere. Each plant is parented to
            // the placer, sunk placementDepth below the 0.5 surface, within radius 1 of the
            // placer's column and tilted at most 7.1 degrees.
            Assert.Equal(placed, placer.placedObjects.Count);
            if (placed == 0) return;
            foreach (GameObject p in placer.placedObjects)
            {
                Assert.Same(placer.transform, p.transform.parent);
                Assert.Equal(0.5f - placer.placementDepth, p.transform.position.y, 4);
                Assert.True(new Vector2(p.transform.position.x - 7f, p.transform.position.z).magnitude <= 1f);
                Assert.True(Vector3.Angle(p.transform.up, Vector3.up) <= 7.1f);
            }
            // At least two different rounded yaws show that plants are turned at random.
            Assert.True(placer.placedObjects.Select(p => Mathf.Round(p.transform.eulerAngles.y)).Distinct().Count() > 1);
            // The same seed lays out the same plants.
            Assert.Equal(placer.placedObjects.Select(p => p.transform.position), MakePlacer().placedObjects.Select(p => p.transform.position));

            GameObject[] plants = placer.placedObjects.ToArray();
            // Unity's Destroy takes effect at the end of the frame, hence the frame before
            // destroyed plants compare as false. The list itself is emptied.
            placer.DestroyChildren();
            Engine.Frame();
            Assert.Empty(placer.placedObjects);
            Assert.All(plants, p => Assert.False(p));
        }

        [Fact]
        public void RandomizedScaleScalesByARandomFactorInItsRange()
        {
            TestHost.EnsureStarted();
            // Seeding Unity's Random with 99 and drawing once predicts the factor; reseeding lets
            // the component's first draw match it. The 2 x 2 x 2 scale must become 2 x factor on
            // each axis.
            UnityEngine.Random.InitState(99);
            float factor = UnityEngine.Random.Range(0.75f, 1.25f);
            UnityEngine.Random.InitState(99);
            GameObject rock = StageObjects.Make("Rock", go =>
            {
                go.transform.localScale = new Vector3(2f, 2f, 2f);
                go.AddComponent<RandomizedScale>();
            });
            Assert.Equal(Vector3.one * 2f * factor, rock.transform.localScale);
        }

        [Fact]
        public void TheCoolerRampFogOverridesTheVolumesRampFog()
        {
            TestHost.EnsureStarted();
            // The fog settings are expected on the volume's own profile, not on the shared profile
            // asset, which stays without a RampFog.
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            PostProcessVolume volume = null;
            StageObjects.Make("PP", go =>
            {
                volume = go.AddComponent<PostProcessVolume>();
                volume.sharedProfile = profile;
                var fog = go.AddComponent<TheCoolerRampFog>();
                fog.target = volume;
                fog.intensity = 0.8f;
                fog.startColor = new Color32(10, 20, 30, 255);
            });
            Assert.False(profile.HasSettings<RampFog>());
            RampFog rampFog = volume.profile.GetSetting<RampFog>();
            Assert.True(rampFog.enabled.value);
            Assert.True(rampFog.fogIntensity.overrideState);
            Assert.Equal(0.8f, rampFog.fogIntensity.value);
            // The Color32 channels convert to Color by dividing by 255, so the start colour must
            // match exactly after conversion.
            Assert.Equal((Color)new Color32(10, 20, 30, 255), rampFog.fogColorStart.value);
            Assert.True(rampFog.skyboxStrength.overrideState);
        }

        [Theory]
        [InlineData(PlaceVF2Assets.VF2AssetPlaceMode.skyMeadowSkybox)]
        [InlineData(PlaceVF2Assets.VF2AssetPlaceMode.none)]
        public void PlaceVF2AssetsDressesTheSkyMeadowSkybox(PlaceVF2Assets.VF2AssetPlaceMode mode)
        {
            TestHost.EnsureStarted();
            Material skyboxBefore = RenderSettings.skybox;
            try
            {
                // After one frame the component has removed itself in both modes. In none mode it
                // leaves no children and the skybox unchanged.
                GameObject holder = StageObjects.Make("Sky", go => go.AddComponent<PlaceVF2Assets>().placemode = mode);
                Engine.Frame();
                Assert.False(holder.GetComponent<PlaceVF2Assets>());
                if (mode == PlaceVF2Assets.VF2AssetPlaceMode.none)
                {
                    Assert.Equal(0, holder.transform.childCount);
                    Assert.Same(skyboxBefore, RenderSettings.skybox);
                    return;
                }
                // The placed object's second child holds the props at local (0, 0, 500), turned
                // -20 degrees. DeltaAngle maps the stored 340 to -20, and the props' grandchild at
                // [1][1] ends up inactive.
                Transform props = StageObjects.OnlyChild(holder.transform).GetChild(1);
                Assert.Equal(new Vector3(0f, 0f, 500f), props.localPosition);
                Assert.Equal(-20f, Mathf.DeltaAngle(0f, props.localEulerAngles.y), 3);
                Assert.False(props.GetChild(1).GetChild(1).gameObject.activeSelf);
                // RenderSettings.skybox becomes a copy of the game's skybox material with its own
                // _Tint. The NotEqual check shows the tint was written, not inherited.
                Material gameSkybox = StageObjects.GameMaterial("0f9e93a289a41484c9ccee7db2081de9");
                Assert.NotSame(gameSkybox, RenderSettings.skybox);
                Assert.Equal((Color)new Color32(124, 123, 172, 86), RenderSettings.skybox.GetColor("_Tint"));
                Assert.NotEqual((Color)new Color32(124, 123, 172, 86), gameSkybox.GetColor("_Tint"));
            }
            finally { RenderSettings.skybox = skyboxBefore; }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ForceSyncTransformsSendsTheTargetsToClientsOnce(bool afterPopulation)
        {
            TestHost.NewRun();
            // A dedicated server: what it sends waits for the remote client.
            Network.StartServer();
            var target = new GameObject("Platform");
            target.AddComponent<NetworkIdentity>();
            NetworkServer.Spawn(target);
            // Position and scale change after spawning, so only the forced sync can carry them to
            // the client.
            target.transform.position = new Vector3(1f, 2f, 3f);
            target.transform.localScale = Vector3.one * 2f;
            var sync = StageObjects.Make("Sync", go =>
            {
                var s = go.AddComponent<ForceSyncTransforms>();
                s.targets.Add(target.transform);
                s.runOnPostPopulateSceneServer = afterPopulation;
                s.baseStopwatch = 2f;
            }).GetComponent<ForceSyncTransforms>();

            // baseStopwatch is 2, so nothing is sent in the first second. Without population,
            // another 1.1 s makes 2.1 s and the send follows. With population, creating a
            // SceneDirector sets it off.
            int queued = Network.PendingClientMessages;
            Engine.Run(1f);
            Assert.Equal(queued, Network.PendingClientMessages);
            if (afterPopulation) new GameObject("SceneDirector").AddComponent<SceneDirector>();
            else Engine.Run(1.1f);
            Engine.Settle();
            Assert.Equal(queued + 1, Network.PendingClientMessages);
            // Exactly one message goes out, the component disables itself, and five more seconds
            // send nothing further.
            Assert.False(sync.enabled);
            Engine.Run(5f);
            Assert.Equal(queued + 1, Network.PendingClientMessages);

            // The client's copy is elsewhere until the message arrives.
            target.transform.position = Vector3.zero;
            // Resetting the local transform before pumping shows the position and scale come from
            // the message.
            target.transform.localScale = Vector3.one;
            Network.StartClientOnly();
            try
            {
                Network.PumpClient();
                Assert.Equal(new Vector3(1f, 2f, 3f), target.transform.position);
                Assert.Equal(Vector3.one * 2f, target.transform.localScale);
            }
            finally { Network.StartHost(); }
        }

        // --- root components ---

        [Fact]
        public void SkyboxMaterialControllerMirrorsAndWritesTheSkybox()
        {
            TestHost.EnsureStarted();
            Material skyboxBefore = RenderSettings.skybox;
            try
            {
                // The controller matches on the shader name, so a bare shader named
                // Skybox/Panoramic is enough. A _Mapping of 1 reads back as LatitudeLongitude.
                var sky = new Material(new Shader { name = "Skybox/Panoramic" });
                sky.SetFloat("_Exposure", 1.5f);
                sky.SetFloat("_Mapping", 1f);
                var controller = StageObjects.Make("Sky", go => go.AddComponent<SkyboxMaterialControllerComponent>().OverrideMaterial = sky).GetComponent<SkyboxMaterialControllerComponent>();
                Assert.Same(sky, RenderSettings.skybox);
                // On start the controller copies the material's values into its fields, and on
                // later frames writes its fields back, as the _Rotation of 90 shows.
                Assert.Equal(1.5f, controller._Exposure);
                Assert.Equal(SkyboxMaterialControllerComponent.MappingType.LatitudeLongitude, controller.Panoramic_Mapping);
                controller._Rotation = 90f;
                Engine.Frame();
                Assert.Equal(90f, sky.GetFloat("_Rotation"));

                // A skybox of another shader: an error and the controller stops.
                RenderSettings.skybox = new Material(new Shader { name = "Standard" });
                // Two frames with a skybox of another shader still yield one error, because the
                // controller disables itself after the first.
                List<string> errors = StageObjects.Errors(() => { Engine.Frame(); Engine.Frame(); });
                Assert.False(controller.enabled);
                Assert.Single(errors);
            }
            finally { RenderSettings.skybox = skyboxBefore; }
        }

        [Fact]
        public void SoundProvidersFillTheWwiseReferencesFromResources()
        {
            TestHost.EnsureStarted();
            // Each provider loads a Resources path and fills its Wwise component's reference. The
            // loaded reference carries the last path segment as its name.
            GameObject holder = StageObjects.Make("Ambience", go =>
            {
                var bank = go.AddComponent<SoundBankProvider>();
                bank.target = go.AddComponent<AkBank>();
                bank.path = "Wwise/Banks/Init";
                var sound = go.AddComponent<SoundEventProvider>();
                sound.target = go.AddComponent<AkEvent>();
                sound.path = "Wwise/Events/Play_env_wind";
            });
            Assert.Equal("Init", holder.GetComponent<AkBank>().data.WwiseObjectReference.name);
            Assert.Equal("Play_env_wind", holder.GetComponent<AkEvent>().data.WwiseObjectReference.name);
        }

        [Fact]
        public void SurfaceDefMapperSetsTheSurfaceAndRemovesItself()
        {
            TestHost.EnsureStarted();
            // The surface def is loaded from a Resources path. The mapper destroys itself, which
            // shows after the deferred destroy completes in the next frame.
            GameObject rock = StageObjects.Make("Rock", go =>
            {
                var mapper = go.AddComponent<SurfaceDefMapper>();
                mapper.surfaceDefProvider = go.AddComponent<SurfaceDefProvider>();
                mapper.path = "surfacedefs/sdStone";
            });
            Engine.Frame();
            Assert.Equal("sdStone", rock.GetComponent<SurfaceDefProvider>().surfaceDef.name);
            Assert.False(rock.GetComponent<SurfaceDefMapper>());
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void VF2ServerSpawnerSpawnsItsPrefabOnTheServerOnly(bool server, int spawned)
        {
            // The spawner removes itself either way. Only on the server does it spawn the portal,
            // network-spawned with a netId, at the spawner's position (4, 0, 0). Client-only mode
            // spawns nothing.
            TestHost.NewRun();
            if (!server) Network.StartClientOnly();
            try
            {
                GameObject spawner = StageObjects.Make("Spawner", go => go.AddComponent<VF2ServerSpawner>().prefabPath = "prefabs/networkedobjects/PortalArtifactworld", new Vector3(4f, 0f, 0f));
                Engine.Frame();
                Assert.False(spawner.GetComponent<VF2ServerSpawner>());
                GameObject[] portals = Object.FindObjectsOfType<SceneExitController>().Select(s => s.gameObject).Where(g => g.name == "PortalArtifactworld(Clone)").ToArray();
                Assert.Equal(spawned, portals.Length);
                if (spawned == 1)
                {
                    Assert.False(portals[0].GetComponent<NetworkIdentity>().netId.IsEmpty());
                    Assert.Equal(new Vector3(4f, 0f, 0f), portals[0].transform.position);
                }
            }
            finally { Network.StartHost(); }
        }

        [Fact]
        public void TeamAreaIndicatorTakesTheTitanFistsTeamMaterials()
        {
            TestHost.EnsureStarted();
            // Lunar and Void teams share the monster material; only Player gets its own.
            var indicator = StageObjects.Make("Indicator", go => go.AddComponent<TeamAreaIndicator>()).GetComponent<TeamAreaIndicator>();
            var pairs = indicator.teamMaterialPairs.ToDictionary(p => p.teamIndex, p => p.sharedMaterial.name);
            Assert.Equal("matTeamAreaIndicatorMonster", pairs[TeamIndex.Monster]);
            Assert.Equal("matTeamAreaIndicatorPlayer", pairs[TeamIndex.Player]);
            Assert.Equal("matTeamAreaIndicatorMonster", pairs[TeamIndex.Lunar]);
            Assert.Equal("matTeamAreaIndicatorMonster", pairs[TeamIndex.Void]);
        }

        [Fact]
        public void TestMonsterAssignmentGivesTheLemuriansCameraParams()
        {
            TestHost.EnsureStarted();
            GameObject body = StageObjects.Make("Body", go => go.AddComponent<TestMonsterAssignment>().cameraTargetParamsTarget = go.AddComponent<CameraTargetParams>());
            Assert.Equal("ccpStandard", body.GetComponent<CameraTargetParams>().cameraParams.name);
        }

        // --- src/EntityStates/Loader: the Megaton Punch skill ---

        [Fact]
        public void MegatonPunchChargesThenSwingsWithItsCharge()
        {
            TestHost.NewRun();
            var hitBoxGroups = new List<HitBoxGroup>();
            // A minimal loader body with attack speed 2 and no crit chance. The Punch box is 2
            // long at x = 0; the PunchLollypop box is 40 long at x = 6. The Weapon machine runs
            // the utility skill set to megatonPunchDef.
            GameObject loader = StageObjects.Make("LoaderBody", go =>
            {
                go.AddComponent<NetworkIdentity>();
                go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
                go.AddComponent<HealthComponent>();
                var body = go.AddComponent<CharacterBody>();
                body.baseAttackSpeed = 2f;
                body.baseCrit = 0f;
                go.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
                go.AddComponent<CharacterMotor>();
                go.AddComponent<CharacterDirection>();
                go.AddComponent<InputBankTest>();
                var model = new GameObject("Model");
                model.transform.SetParent(go.transform, false);
                go.AddComponent<ModelLocator>().modelTransform = model.transform;
                // The lollypop box reaches to the side, where the punch box never does.
                foreach (var (group, x, length) in new[] { ("Punch", 0f, 2f), ("PunchLollypop", 6f, 40f) })
                {
                    var box = new GameObject(group + "Box");
                    box.transform.SetParent(model.transform, false);
                    box.transform.localPosition = new Vector3(x, 0f, 1f);
                    box.transform.localScale = new Vector3(2f, 2f, length);
                    var g = model.AddComponent<HitBoxGroup>();
                    g.groupName = group;
                    g.hitBoxes = new[] { box.AddComponent<HitBox>() };
                    hitBoxGroups.Add(g);
                }
                var esm = go.AddComponent<EntityStateMachine>();
                esm.customName = "Weapon";
                var skill = go.AddComponent<GenericSkill>();
                skill.skillOverride = VF2ContentPackProvider.megatonPunchDef;
                go.AddComponent<SkillLocator>().utility = skill;
            });
            // The near monster at (0, 0, 1) lies in both boxes. The far one at (6, 0, 1) lies only
            // in the lollypop box.
            HealthComponent near = MakeMonster(new Vector3(0f, 0f, 1f)), far = MakeMonster(new Vector3(6f, 0f, 1f));
            var reports = new List<DamageReport>();
            Action<DamageReport> onDamage = reports.Add;
            GlobalEventManager.onServerDamageDealt += onDamage;
            try
            {
                var input = loader.GetComponent<InputBankTest>();
                var weapon = loader.GetComponent<EntityStateMachine>();
                // Holding skill3 and executing the utility enters ChargeMegatonPunch on the Weapon
                // machine.
                input.skill3.PushState(true);
                Assert.True(loader.GetComponent<SkillLocator>().utility.ExecuteIfReady());
                Engine.Run(0.5f);
                var charging = Assert.IsType<ChargeMegatonPunch>(weapon.state);
                // At attack speed 2 the charge takes 1.25 s, and charge equals fixedAge / 1.25.
                // After 1.5 s in total it holds at 1.
                Assert.Equal(1.25f, charging.chargeDuration);
                Assert.Equal(charging.fixedAge / 1.25f, charging.charge, 4);
                Engine.Run(1f);
                Assert.Equal(1f, charging.charge);

                // The forward speed of 20 set before release feeds the swing's damage and force.
                loader.GetComponent<CharacterMotor>().velocity = new Vector3(0f, 0f, 20f);
                input.skill3.PushState(false);
                Engine.Frame();
                var swing = Assert.IsType<SwingMegatonPunch>(weapon.state);
                Assert.Equal(1f, swing.charge);
                // 30 x damage, plus 0.3 x damage per unit of launch speed.
                float damage = 30f * 12f + 20f * 0.3f * 12f;
                // With the body's damage at 12, this is 360 + 20 x 0.3 x 12 = 360 + 72 = 432.
                Assert.Equal(damage, swing.CalcDamage(), 3);

                // The first 0.2 s gives one report, on the near monster, for the full 432. Its
                // force is the velocity of 20 plus 1500 along z.
                Engine.Run(0.2f);
                DamageReport first = Assert.Single(reports);
                Assert.Same(near, first.victim);
                Assert.Equal(damage, first.damageDealt, 3);
                Assert.Equal(new Vector3(0f, 0f, 20f + 1500f), first.damageInfo.force);
                // Only the last tick hits with the lollypop hit box.
                Engine.Run(0.2f);
                // The far monster is hit once only, by the last tick's lollypop box, and the swing
                // state has ended. The handler is removed in finally so later tests don't collect
                // reports.
                Assert.Single(reports, r => r.victim == far);
                Assert.IsNotType<SwingMegatonPunch>(weapon.state);
            }
            finally { GlobalEventManager.onServerDamageDealt -= onDamage; }
        }

        /// <summary>
        /// Monster-team targets with 10000 health, so a 432 hit leaves them alive and the report
        /// shows the full damage.
        /// </summary>
        static HealthComponent MakeMonster(Vector3 position) => StageObjects.Make("Monster", go =>
        {
            go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            go.AddComponent<HealthComponent>();
            go.AddComponent<CharacterBody>().baseMaxHealth = 10000f;
        }, position).GetComponent<HealthComponent>();
    }
}
