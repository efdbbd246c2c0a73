// The frost, incinerator and sanctum wisps and the coil golem: their states run by their body
// state machines, their animation events and the components on their prefabs.
using System.Linq;
using EntityStates;
using ForgottenRelicsEntityStates.FrostWisp;
using ForgottenRelicsEntityStates.IncineratorWisp;
using RoR2;
using RoR2.EntityLogic;
using RoR2.Projectile;
using StandIn;
using ThreeEyedGames;
using UnityEngine;
using VF2PortEntityStates.SanctumWisp;
using Xunit;
using static PriraTix.Tests.Monsters;

namespace PriraTix.Tests
{
    /// <summary>
    /// Spawns or builds the frost, incinerator and sanctum wisps and the coil golem in a fresh run
    /// per test. Each test enters states or sends animation events, advances the engine by fixed
    /// times, and checks the body state machine, fired projectiles, spawned effects, barrier, buffs
    /// and model components. Projectiles and effects are found by prefab name plus the "(Clone)"
    /// suffix Unity gives instantiated copies, and model parts are found through the model's
    /// ChildLocator. Durations are pinned by running just short of and just past the expected end.
    /// Tests that switch to client-only networking restore the host in a finally block, so the next
    /// test starts as host.
    /// </summary>
    public class WispCoilGolemTests
    {
        /// <summary>
        /// Counts only live instantiated copies: a prefab named X shows up as "X(Clone)", so the
        /// prefab asset itself is never matched.
        /// </summary>
        static ProjectileController[] Fired(string prefab) => Live<ProjectileController>().Where(p => p.name == prefab + "(Clone)").ToArray();
        static EffectComponent[] Effects(string prefab) => Live<EffectComponent>().Where(e => e.name == prefab + "(Clone)").ToArray();
        /// <summary>
        /// Requires the body to have a model transform carrying a ChildLocator; it goes through
        /// modelLocator.modelTransform with no null check.
        /// </summary>
        static Transform Child(CharacterBody body, string name) => body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild(name);
        /// <summary>
        /// Compares by distance within 1e-3 rather than exact equality, for positions computed from
        /// a world hit.
        /// </summary>
        static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-3f;

        /// <summary>
        /// Runs once aimed down at the ground and once aimed straight up, where no frost zone is
        /// expected.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FrostPillarDropsTheFrostZoneWhereTheAimHitsTheWorldThenRecovers(bool aimAtGround)
        {
            TestHost.NewRun();
            Ground();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.frostWispMaster, new Vector3(0f, 10f, 0f));
            // The downward aim is (0,-1,1) normalised, a 45 degree drop, so from height 10 it
            // travels ten units along z while falling ten.
            wisp.inputBank.aimDirection = aimAtGround ? new Vector3(0f, -1f, 1f).normalized : Vector3.up;

            Enter(wisp, new FrostPillarCharge());
            // 1.4 s is still inside the charge and 0.2 s more passes its end, which places the
            // charge duration between 1.4 and 1.6 seconds.
            Engine.Run(1.4f);
            Assert.Empty(Fired("FrostZoneProjectile"));
            Engine.Run(0.2f);
            Assert.IsType<FrostPillarRecover>(Machine(wisp).state);
            // The muzzle flash is parented to the model's Muzzle child, so it follows the wisp
            // rather than staying in world space.
            Assert.Same(Child(wisp, "Muzzle"), Assert.Single(Effects("FrostWispMuzzleflash")).transform.parent);
            if (aimAtGround)
            {
                ProjectileController zone = Assert.Single(Fired("FrostZoneProjectile"));
                // Ten along z from the spawn, matching the 45 degree drop of ten, and one unit up
                // in y.
                Assert.True(Near(new Vector3(0f, 1f, 10f), zone.transform.position));
                Assert.Same(wisp.gameObject, zone.owner);
                // Damage is the body's damage times the charge state's static coefficient.
                Assert.Equal(wisp.damage * FrostPillarCharge.damageCoefficient, zone.GetComponent<ProjectileDamage>().damage);
            }
            else Assert.Empty(Fired("FrostZoneProjectile"));
            // The recover state and the return to Idle finish within the next 1.5 s.
            Engine.Run(1.5f);
            Assert.IsType<Idle>(Machine(wisp).state);
        }

        [Fact]
        public void FrostWispSpawnShowsItsEffectThenGoesToMain()
        {
            TestHost.NewRun();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.frostWispMaster, new Vector3(3f, 4f, 5f));

            Assert.IsType<FrostWispSpawn>(Machine(wisp).state);
            Assert.Equal(wisp.transform.position, Assert.Single(Effects("FrostWispSpawnEffect")).effectData.origin);
            Engine.Run(3.5f);
            Assert.IsType<Idle>(Machine(wisp).state);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FrostWispDeathShattersTheModelAndTheServerRemovesTheBody(bool server)
        {
            TestHost.NewRun();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.frostWispMaster, new Vector3(0f, 5f, 0f));
            Transform model = wisp.modelLocator.modelTransform;
            // Switching after the spawn leaves the body in place but makes this process a client
            // for the death.
            if (!server) Network.StartClientOnly();
            try
            {
                // The server goes through a real kill; the client enters the death state directly
                // on the body machine.
                if (server) Kill(wisp);
                else Machine(wisp).SetNextState(new FrostWispDeath());
                Engine.Frame();
                // Unity's bool conversion is false for a destroyed object, so this checks that the
                // model was destroyed in both runs.
                Assert.False(model);
                // Only the server removes the body and spawns the ice explosion effect; the client
                // only shatters the model.
                Assert.Equal(server, !wisp);
                Assert.Equal(server ? 1 : 0, Effects("mageiceexplosion").Length);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests are not left in client-only
                // mode.
                Network.StartHost();
            }
        }

        [Fact]
        public void IncineratorChargesCannonsBehindABarrierThenFiresBoth()
        {
            TestHost.NewRun();
            // The incinerator states run on the sanctum wisp's body.
            CharacterBody wisp = Spawn(VF2ContentPackProvider.sanctumWispMaster, new Vector3(0f, 5f, 0f));
            ParticleSystem[] muzzles = { Child(wisp, "MuzzleLeft").GetComponent<ParticleSystem>(), Child(wisp, "MuzzleRight").GetComponent<ParticleSystem>() };

            Enter(wisp, new IncineratorWispChargeCannons());
            // Entering the charge grants a barrier of half the full combined health, e.g. 200
            // combined health gives 100 barrier.
            Assert.Equal(wisp.healthComponent.fullCombinedHealth / 2f, wisp.healthComponent.barrier);
            Assert.All(muzzles, m => Assert.True(m.isPlaying));
            // Brackets the cannon charge at about 2 s: still charging at 1.9 s and firing by 2.1
            // s.
            Engine.Run(1.9f);
            Assert.IsType<IncineratorWispChargeCannons>(Machine(wisp).state);
            Engine.Run(0.2f);
            Assert.IsType<IncineratorWispFireCannons>(Machine(wisp).state);
            Assert.All(muzzles, m => Assert.False(m.isPlaying));
            ProjectileController[] shots = Fired("SanctumWispProjectile");
            // Compared as ordered sequences, so the shots must be listed left muzzle first, then
            // right.
            Assert.Equal(muzzles.Select(m => m.transform.position), shots.Select(s => s.transform.position));
            // Each cannon shot deals three times the body's damage.
            Assert.All(shots, s => Assert.Equal(wisp.damage * 3f, s.GetComponent<ProjectileDamage>().damage));
            Engine.Run(2f);
            Assert.IsType<Idle>(Machine(wisp).state);
        }

        [Fact]
        public void IncineratorIsStunnedForThreeSecondsWhenItsBarrierBreaks()
        {
            TestHost.NewRun();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.sanctumWispMaster, new Vector3(0f, 5f, 0f));

            Enter(wisp, new IncineratorWispChargeCannons());
            // Damage one above the barrier breaks it completely, which should interrupt the charge
            // before any shot is fired.
            wisp.healthComponent.TakeDamage(new DamageInfo { damage = wisp.healthComponent.barrier + 1f, position = wisp.transform.position });
            Engine.Frame();
            Assert.Equal(3f, Assert.IsType<StunState>(Machine(wisp).state).duration);
            Assert.Empty(Fired("SanctumWispProjectile"));
            // 3.1 s covers the three second stun plus the return to Idle.
            Engine.Run(3.1f);
            Assert.IsType<Idle>(Machine(wisp).state);
        }

        [Fact]
        public void IncineratorOnAClientKeepsChargingWithoutTheAuthoritysBarrier()
        {
            TestHost.NewRun();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.sanctumWispMaster, new Vector3(0f, 5f, 0f));
            // Switched after spawning, so the charge below runs without authority.
            Network.StartClientOnly();
            try
            {
                Enter(wisp, new IncineratorWispChargeCannons());
                Engine.Frame();
                // The barrier is only granted by the authority, but the charge state still holds
                // on the client.
                Assert.Equal(0f, wisp.healthComponent.barrier);
                Assert.IsType<IncineratorWispChargeCannons>(Machine(wisp).state);
            }
            finally
            {
                Network.StartHost();
            }
        }

        [Fact]
        public void IncineratorChargesTheInfernoThenFiresItFromTheMainMuzzle()
        {
            TestHost.NewRun();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.sanctumWispMaster, new Vector3(0f, 5f, 0f));
            ParticleSystem muzzle = Child(wisp, "MuzzleMain").GetComponent<ParticleSystem>();

            Enter(wisp, new IncineratorWispChargeInferno());
            Assert.True(muzzle.isPlaying);
            // Brackets the inferno charge at about 5 s: still charging at 4.9 s and firing by 5.1
            // s.
            Engine.Run(4.9f);
            Assert.IsType<IncineratorWispChargeInferno>(Machine(wisp).state);
            Engine.Run(0.2f);
            Assert.IsType<IncineratorWispFireInferno>(Machine(wisp).state);
            Assert.False(muzzle.isPlaying);
            Assert.Equal(muzzle.transform.position, Assert.Single(Fired("SanctumWispProjectile")).transform.position);
            Engine.Run(2f);
            Assert.IsType<Idle>(Machine(wisp).state);
        }

        [Fact]
        public void SanctumWardBuffsTeammatesWithin30MetresForEightSeconds()
        {
            TestHost.NewRun();
            Vector3 at = new Vector3(50f, 0f, 0f);
            CharacterBody wisp = Spawn(VF2ContentPackProvider.sanctumWispMaster, at);
            // Teammates at 29 and 31 along z bracket the 30 metre radius; the player at 5 is well
            // inside it but on the other team.
            CharacterBody near = TestBodies.Make(TeamIndex.Monster, at + new Vector3(0f, 0f, 29f));
            CharacterBody far = TestBodies.Make(TeamIndex.Monster, at + new Vector3(0f, 0f, 31f));
            CharacterBody enemy = PlayerAt(0, at + new Vector3(0f, 0f, 5f));
            BuffDef ward = VF2ContentPackProvider.sanctumWispWard;

            Enter(wisp, new SanctumWispBuff());
            // The wisp applies the ward to itself as well as to teammates in range.
            Assert.True(near.HasBuff(ward) && wisp.HasBuff(ward));
            Assert.False(far.HasBuff(ward) || enemy.HasBuff(ward));
            // Brackets the buff state at about 8 s, after which the body returns to Idle.
            Engine.Run(7.8f);
            Assert.IsType<SanctumWispBuff>(Machine(wisp).state);
            Engine.Run(0.2f);
            Assert.IsType<Idle>(Machine(wisp).state);
            // The buff outlasts the state: still present at 8 s and gone by 9.1 s from entry.
            Assert.True(near.HasBuff(ward));
            Engine.Run(1.1f);
            Assert.False(near.HasBuff(ward));
        }

        [Fact]
        public void SanctumWispDeathPlaysTheDeathAndLeavesTheModel()
        {
            TestHost.NewRun();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.sanctumWispMaster, new Vector3(0f, 5f, 0f));
            Transform model = wisp.modelLocator.modelTransform;
            Animator animator = model.GetComponent<Animator>();

            Kill(wisp);
            Engine.Run(0.2f);
            Assert.IsType<SanctumWispDeath>(Machine(wisp).state);
            // The death state plays "Death" on the animator's Body layer.
            Assert.True(animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("Body")).IsName("Death"));
            Engine.Run(1f);
            // The body is destroyed after about a second, while the model stays behind with a
            // Corpse component.
            Assert.False(wisp);
            Assert.True(model && model.GetComponent<Corpse>());
        }

        [Fact]
        public void SanctumWispAnimationEventsPlayTheDeathFireChannelAndCorpse()
        {
            TestHost.NewRun();
            CharacterBody wisp = Spawn(VF2ContentPackProvider.sanctumWispMaster, new Vector3(0f, 5f, 0f));
            GameObject model = wisp.modelLocator.modelTransform.gameObject;
            int delayed = 0;
            // Counts each side muzzle's DelayedEvent firing, to show that the channel event
            // schedules both rather than firing them at once.
            foreach (string muzzle in new[] { "MuzzleLeft", "MuzzleRight" }) Child(wisp, muzzle).GetComponent<DelayedEvent>().action.AddListener(() => delayed++);

            // SendMessage calls the method with this name on every component of the model, which
            // is how Unity delivers animation events.
            model.SendMessage("SanctumWispDeath", new AnimationEvent());
            Assert.True(Child(wisp, "DeathFire").GetComponent<ParticleSystem>().isPlaying);
            model.SendMessage("SanctumWispChannel", new AnimationEvent());
            Assert.All(new[] { "MuzzleLeft", "MuzzleRight", "ChannelEffect" }, c => Assert.True(Child(wisp, c).GetComponent<ParticleSystem>().isPlaying));
            // Nothing has fired at the moment of the event; both delayed actions fire within 0.12
            // s.
            Assert.Equal(0, delayed);
            Engine.Run(0.12f);
            Assert.Equal(2, delayed);

            // Taken before the event, because the corpse event destroys the model at the end of
            // the frame.
            Vector3 position = model.transform.position;
            model.SendMessage("SanctumWispCorpse", new AnimationEvent());
            Engine.Frame();
            Assert.False(model);
            // The death effect is left unparented at the model's last position, so it survives the
            // model's destruction.
            Transform effect = Assert.Single(Live<Transform>(), t => t.name == "SanctumWispDeathEffect(Clone)");
            Assert.Null(effect.parent);
            Assert.Equal(position, effect.position);
        }

#pragma warning disable CS0618 // HGMaterialSource is marked obsolete and still on the prefabs
        /// <summary>
        /// One case remaps the fire texture and the other sets a fixed decal colour; both share the
        /// same target setup.
        /// </summary>
        [Theory]
        [InlineData(HGMaterialSource.MaterialModificationType.SanctumWispFire)]
        [InlineData(HGMaterialSource.MaterialModificationType.IceShardDecal)]
        public void MaterialSourceSetsTheRemappedMaterialThenRemovesItself(HGMaterialSource.MaterialModificationType type)
        {
            TestHost.NewRun();
            var go = new GameObject("Fire");
            // Built inactive so the type and both targets are set before the components' Awake and
            // OnEnable run on activation.
            go.SetActive(false);
            var renderer = go.AddComponent<ParticleSystemRenderer>();
            var decal = go.AddComponent<Decal>();
            var source = go.AddComponent<HGMaterialSource>();
            source.modificationType = type;
            source.rendererTarget = renderer;
            source.decalTarget = decal;
            go.SetActive(true);
            Engine.Frame();

            // The component destroys itself once it has applied the material.
            Assert.False(source);
            // The renderer ends with exactly one shared material, and the decal holds that same
            // instance.
            Material material = Assert.Single(renderer.sharedMaterials);
            Assert.Same(material, decal.Material);
            if (type == HGMaterialSource.MaterialModificationType.SanctumWispFire)
                Assert.Same(VF2ContentPackProvider.sanctumWispFireRamp, material.GetTexture("_RemapTex"));
            else
                Assert.Equal((Color)new Color32(111, 161, 255, 255), material.color);
        }
#pragma warning restore CS0618

        [Fact]
        public void CoilGolemDeathRagdollsAndStopsItsFiringSegments()
        {
            TestHost.NewRun();
            // Spawned below the origin, unlike the other golem tests.
            CharacterBody golem = Spawn(VF2ContentPackProvider.coilGolemMaster, new Vector3(0f, -20f, 0f));
            Transform model = golem.modelLocator.modelTransform;

            Kill(golem);
            Engine.Frame();
            Assert.IsType<ForgottenRelicsEntityStates.CoilGolem.DeathState>(Machine(golem).state);
            // Death ragdolls the model and disables every firing segment under it, so none keeps
            // shooting.
            Assert.True(model.GetComponent<RagdollController>().isRagdolled);
            Assert.All(model.GetComponentsInChildren<WormFiringSegment>(), s => Assert.False(s.enabled));
        }

        [Fact]
        public void FiringSegmentsFireAtTheTargetInTurnFasterWithAttackSpeed()
        {
            TestHost.NewRun();
            CharacterBody golem = Spawn(VF2ContentPackProvider.coilGolemMaster, new Vector3(0f, 10f, 0f));
            // Stops the positions driver so the segments stay where the test places them and their
            // shot positions can be compared.
            golem.GetComponent<WormBodyPositionsDriver2>().enabled = false;
            // Attack speed 2 takes effect only after RecalculateStats; the counts below show two
            // shots by 0.55 s and a third only between 4.15 and 4.35 s.
            golem.baseAttackSpeed = 2f;
            golem.RecalculateStats();
            WormFiringSegment[] segments = golem.modelLocator.modelTransform.GetComponentsInChildren<WormFiringSegment>();
            // Moves the second segment away from the first, so its shot can be picked out by
            // position below.
            segments[1].transform.localPosition = new Vector3(0f, 0f, -2f);
            Engine.Run(0.3f);
            ProjectileController first = Assert.Single(Fired("WormEnergyShard"));
            Assert.Equal(segments[0].transform.position, first.transform.position);
            Assert.Equal(golem.damage * 3f, first.GetComponent<ProjectileDamage>().damage);
            Assert.Same(golem.gameObject, first.owner);
            Engine.Run(0.25f);
            ProjectileController second = Assert.Single(Fired("WormEnergyShard"), p => p.transform.position == segments[1].transform.position);
            // The shot leaves facing the segment's target, within 0.1 degree.
            Assert.True(Vector3.Angle(segments[1].target.transform.position - second.transform.position, second.transform.forward) < 0.1f);
            Engine.Run(3.6f);
            // No third shot by 4.15 s; it appears by 4.35 s.
            Assert.Equal(2, Fired("WormEnergyShard").Length);
            Engine.Run(0.2f);
            Assert.Equal(3, Fired("WormEnergyShard").Length);
        }

        [Fact]
        public void CoilGolemSurfacingUsesItsOwnBurrowAndImpactEffects()
        {
            TestHost.NewRun();
            CharacterBody golem = Spawn(VF2ContentPackProvider.coilGolemMaster, new Vector3(0f, 10f, 0f));

            Engine.Run(1.5f);
            EffectComponent burrow = Assert.Single(Effects("CoilGolemBurrow"));
            EffectComponent impact = Assert.Single(Effects("CoilGolemExplosion"));
            // The burrow effect sits at height 0 to three decimal places, and the impact effect
            // shares its origin.
            Assert.Equal(0f, burrow.effectData.origin.y, 3);
            Assert.Equal(burrow.effectData.origin, impact.effectData.origin);
            // The impact effect's scale carries the blast radius from WormBodyPositions3.
            Assert.Equal(golem.GetComponent<WormBodyPositions3>().blastAttackRadius, impact.effectData.scale);
        }

        [Fact]
        public void ModelLocatorClonesTheTintedModelAndWiresItToTheBody()
        {
            TestHost.NewRun();
            // Built inactive with the components the locator wires up, so they already exist when
            // activation runs the locator's setup.
            var go = new GameObject("LizardBody");
            go.SetActive(false);
            CharacterBody body = go.AddComponent<CharacterBody>();
            HealthComponent health = go.AddComponent<HealthComponent>();
            InputBankTest inputBank = go.AddComponent<InputBankTest>();
            CharacterDirection direction = go.AddComponent<CharacterDirection>();
            Transform modelBase = new GameObject("ModelBase").transform;
            modelBase.SetParent(go.transform, false);
            VF2ModelLocator locator = go.AddComponent<VF2ModelLocator>();
            locator.modelBaseTransform = modelBase;
            go.SetActive(true);

            // The reference model is the one on the prefab named by the locator's prefabBody,
            // loaded through Resources.
            Transform source = Resources.Load<GameObject>(locator.prefabBody).GetComponent<ModelLocator>().modelTransform;
            Transform model = locator.modelTransform;
            // The locator makes its own copy rather than reusing the prefab's model, and places it
            // under ModelBase.
            Assert.NotSame(source, model);
            Assert.Same(modelBase, model.parent);
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            Assert.Same(body, characterModel.body);
            // The first renderer's material is a new tinted copy, while the prefab's material
            // keeps its white colour.
            Material tinted = characterModel.baseRendererInfos[0].defaultMaterial;
            Assert.NotSame(source.GetComponent<CharacterModel>().baseRendererInfos[0].defaultMaterial, tinted);
            Assert.Equal((Color)new Color32(0, 138, 255, 255), tinted.color);
            Assert.Equal(Color.white, source.GetComponent<CharacterModel>().baseRendererInfos[0].defaultMaterial.color);
            // The copied AimAnimator and HurtBox are pointed at this body's input bank, direction
            // and health components.
            Assert.Same(inputBank, model.GetComponent<AimAnimator>().inputBank);
            Assert.Same(direction, model.GetComponent<AimAnimator>().directionComponent);
            Assert.Same(health, model.GetComponentInChildren<HurtBox>().healthComponent);
        }
    }
}
