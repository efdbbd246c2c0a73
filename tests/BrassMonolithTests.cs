// The Brass Monolith boss: its states run by its body state machine, its projectiles, beams,
// minion AI, animation events and elite displays.
using System;
using System.Collections.Generic;
using System.Linq;
using BellTowerCSharp;
using BTEntityStates.BellTower;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using StandIn;
using UnityEngine;
using Xunit;
using static PriraTix.Tests.Monsters;

namespace PriraTix.Tests
{
    /// <summary>
    /// Each test starts a run, spawns the boss and its minions with the Monsters helpers, puts a
    /// state on a body state machine with Enter or SetInterruptState, advances time with Engine.Run
    /// and then checks projectiles, effects and the state that follows. Tests that switch to
    /// client-only mode or change shared prefabs or card pools restore them in finally.
    /// </summary>
    public class BrassMonolithTests
    {
        /// <summary>
        /// The boss is spawned 100 units along x, away from the origin, so offsets in the tests are
        /// measured from it and the laser test's origin check stays distinct.
        /// </summary>
        static readonly Vector3 At = new Vector3(100f, 0f, 0f);
        const DeployableSlot BellSlot = (DeployableSlot)1219;

        /// <summary>
        /// Without a position the Brass Monolith master spawns at At.
        /// </summary>
        static CharacterBody Monolith(Vector3? position = null) => Spawn(VF2ContentPackProvider.masterMonsterBellTower, position ?? At);
        static CharacterBody Bell(Vector3 position) => Spawn(VF2ContentPackProvider.masterMonsterBellMinion, position);
        /// <summary>
        /// Named children such as muzzles, Portal, Stomp and SpawnDust are found through the
        /// model's ChildLocator.
        /// </summary>
        static Transform Child(CharacterBody body, string name) => body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild(name);
        /// <summary>
        /// Positions of live hovering balls; tests sort them by x before comparing, because the
        /// order of spawns is not asserted.
        /// </summary>
        static Vector3[] Balls() => Live<DelayedProjectileSimple>().Select(b => b.transform.position).ToArray();

        [Fact]
        public void SpawnPlaysTheDustAndShakeThenGoesToMain()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            Transform dust = Child(monolith, "SpawnDust");

            // The spawn state starts its dust and shake at once; it is still running at 6.9 s and
            // has become Idle by 7.1 s, so the spawn ends between those times.
            Assert.IsType<BTSpawn>(Machine(monolith).state);
            Assert.True(dust.GetComponent<ParticleSystem>().isPlaying);
            Assert.True(dust.GetComponent<ShakeEmitter>().isShaking);
            Engine.Run(6.9f);
            Assert.IsType<BTSpawn>(Machine(monolith).state);
            Engine.Run(0.2f);
            Assert.IsType<Idle>(Machine(monolith).state);
        }

        [Fact]
        public void FireBasicFiresTheMuzzlesInTurnAndABallOverEachBellInRange()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            // This bell at 20 units is in range; the one at 80 units along z is not and gets no
            // ball.
            CharacterBody bell = Bell(At + new Vector3(20f, 0f, 0f));
            Bell(At + new Vector3(0f, 0f, 80f));
            PlayerAt(0, At + new Vector3(10f, 0f, 0f));
            Transform[] muzzles = BTFireBasic.muzzleList.Take(7).Select(m => Child(monolith, m)).ToArray();
            // The seven muzzles are moved to x = 0..6, so each ball's position names its muzzle.
            for (int i = 0; i < muzzles.Length; i++) muzzles[i].localPosition = new Vector3(i, 10f, 0f);

            Enter(monolith, new BTFireBasic());
            // After 0.4 s there are two balls: one from the first muzzle and one 5 units above the
            // bell in range.
            Engine.Run(0.4f);
            Assert.Equal(new[] { muzzles[0].position, bell.transform.position + Vector3.up * 5f }.OrderBy(p => p.x), Balls().OrderBy(p => p.x));
            // By 2.5 s every muzzle has fired, giving 7 muzzle balls plus the bell's ball, 8 in
            // all, all owned by the monolith.
            Engine.Run(2.1f);
            Vector3[] balls = Balls();
            Assert.Equal(8, balls.Length);
            Assert.All(muzzles, m => Assert.Contains(m.position, balls));
            Assert.All(Live<ProjectileController>(), p => Assert.Same(monolith.gameObject, p.owner));
            // At 5 s the attack has ended and the state is back to Idle.
            Engine.Run(2.5f);
            Assert.IsType<Idle>(Machine(monolith).state);
        }

        [Fact]
        public void FireBallChargeDropsABallOverEachEnemyAndBellInRange()
        {
            TestHost.NewRun(3);
            CharacterBody monolith = Monolith();
            // The players at 10 units and 50 units along z and the bell at 15 units are targets;
            // the player at 70 units is out of range, and the nearby frost wisp gets no ball.
            CharacterBody[] targets = { PlayerAt(0, At + new Vector3(10f, 0f, 0f)), PlayerAt(1, At + new Vector3(0f, 0f, 50f)), Bell(At + new Vector3(-15f, 0f, 0f)) };
            PlayerAt(2, At + new Vector3(70f, 0f, 0f));
            Spawn(VF2ContentPackProvider.frostWispMaster, At + new Vector3(5f, 0f, 5f));

            BTFireBallCharge state = Enter(monolith, new BTFireBallCharge());
            // At 0.4 s only one ball has dropped; by 1.4 s there is one ball per target, 5 units
            // above each, and the state is Idle.
            Engine.Run(0.4f);
            Assert.Single(Balls());
            Engine.Run(1f);
            Assert.Equal(targets.Select(t => t.transform.position + Vector3.up * 5f).OrderBy(p => p.x), Balls().OrderBy(p => p.x));
            // Each ball deals the monolith's damage times BTFireBallCharge.damageCoef.
            Assert.All(Live<ProjectileDamage>(), d => Assert.Equal(monolith.damage * BTFireBallCharge.damageCoef, d.damage));
            Assert.IsType<Idle>(Machine(monolith).state);
        }

        [Fact]
        public void FireBallChargeWithNoTargetInRangeEndsWithoutFiring()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            // At 61 units the player is outside range, while the previous test's target at 50
            // units was inside it, so the charge ends in Idle after firing nothing.
            PlayerAt(0, At + new Vector3(61f, 0f, 0f));

            Enter(monolith, new BTFireBallCharge());
            Engine.Run(0.4f);
            Assert.Empty(Balls());
            Assert.IsType<Idle>(Machine(monolith).state);
        }

        [Fact]
        public void BallsHoverTurningToTheNearestEnemyThenLaunch()
        {
            TestHost.NewRun();
            // The ball starts at (0,10,0) facing +x; the player at z = 40 is farther than the wisp
            // at z = -5, yet the ball turns to +z, so the wisp is not treated as its enemy.
            CharacterBody enemy = PlayerAt(0, new Vector3(0f, 10f, 40f));
            Spawn(VF2ContentPackProvider.frostWispMaster, new Vector3(0f, 10f, -5f));
            Vector3 start = new Vector3(0f, 10f, 0f);

            // teamIndexGrab is a static read when the ball is fired, so it is set before
            // FireProjectile.
            DelayedProjectileSimple.teamIndexGrab = TeamIndex.Monster;
            ProjectileManager.instance.FireProjectile(VF2ContentPackProvider.projectileBTBallSimple, start, Quaternion.Euler(0f, 90f, 0f), null, 10f, 0f, false);
            DelayedProjectileSimple ball = Live<DelayedProjectileSimple>().Single();
            Rigidbody rigidbody = ball.GetComponent<Rigidbody>();
            // Up to 2.9 s the ball hovers in place without gravity, facing the player.
            Engine.Run(2.9f);
            Assert.Equal(start, ball.transform.position);
            Assert.True(Vector3.Angle(Vector3.forward, ball.transform.forward) < 0.1f);
            Assert.False(rigidbody.useGravity);

            // By 3.1 s it has launched: gravity is on, its speed is 30 toward +z, and it has moved
            // forward.
            Engine.Run(0.2f);
            Assert.True(rigidbody.useGravity);
            Assert.True(Vector3.Angle(Vector3.forward, rigidbody.velocity) < 0.1f && Mathf.Abs(rigidbody.velocity.magnitude - 30f) < 0.01f);
            Assert.True(ball.transform.position.z > 1f);
        }

        [Fact]
        public void LaserBallAimedAtNothingBlastsAtTheEndOfItsAimNotTheWorldOrigin()
        {
            TestHost.NewRun();
            CharacterBody player = PlayerAt(0, Vector3.zero);
            DelayedProjectileSimple prefab = VF2ContentPackProvider.projectileBTBallSimple.GetComponent<DelayedProjectileSimple>();
            // laserMode is set on the shared prefab and turned off in the finally, so other tests
            // fire ordinary balls.
            prefab.laserMode = true;
            try
            {
                DelayedProjectileSimple.teamIndexGrab = TeamIndex.Player;
                DelayedProjectileSimple.ownerGrab = player;
                // The Player-team ball owned by the player has nothing to aim at; the player
                // stands at the origin, so unchanged health after 3.1 s shows that the blast did
                // not land there.
                ProjectileManager.instance.FireProjectile(VF2ContentPackProvider.projectileBTBallSimple, new Vector3(0f, 10f, 50f), Quaternion.identity, null, 10f, 0f, false);
                Engine.Run(3.1f);
                Assert.Equal(player.healthComponent.fullCombinedHealth, player.healthComponent.combinedHealth);
            }
            finally
            {
                prefab.laserMode = false;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StompReleasesTheShockwaveOnExitOnTheServerAndParticlesEverywhere(bool server)
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            Transform stomp = Child(monolith, "Stomp");
            // The shockwave is found among live projectiles by its name prefix.
            ProjectileController[] Waves() => Live<ProjectileController>().Where(p => p.name.StartsWith("BellTowerShockwaveLarge")).ToArray();
            if (!server) Network.StartClientOnly();
            try
            {
                Enter(monolith, new BTStomp());
                // No shockwave exists before the state exits (3.9 s); by 4.1 s it is Idle, and the
                // stomp particles appear on both server and client.
                Engine.Run(3.9f);
                Assert.Empty(Waves());
                Engine.Run(0.2f);
                Assert.IsType<Idle>(Machine(monolith).state);
                Assert.Single(stomp.GetComponentsInChildren<ParticleSystem>(), p => p.name == "StompParticles(Clone)");
                if (!server)
                {
                    Assert.Empty(Waves());
                    return;
                }
                // Only the server fires the shockwave, at the monolith's feet, owned by it and
                // dealing damage times BTStomp.damageCoef.
                ProjectileController wave = Assert.Single(Waves());
                Assert.Equal(monolith.footPosition, wave.transform.position);
                Assert.Same(monolith.gameObject, wave.owner);
                Assert.Equal(monolith.damage * BTStomp.damageCoef, wave.GetComponent<ProjectileDamage>().damage);
            }
            finally
            {
                Network.StartHost();
            }
        }

        [Fact]
        public void SummonOpensThePortalAndSummonsTwoBellDeployablesUntilBothDie()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            var given = new List<(Inventory, ItemIndex)>();
            // Items given while the state is entered are recorded so each bell can be shown to
            // receive the temporary stun item; the handler is removed in the finally so later
            // tests record nothing.
            Action<Inventory, ItemIndex, int> onGiven = (inventory, item, count) => given.Add((inventory, item));
            Inventory.onServerItemGiven += onGiven;
            BTSummon state;
            try { state = Enter(monolith, new BTSummon()); }
            finally { Inventory.onServerItemGiven -= onGiven; }

            Assert.True(Child(monolith, "Portal").GetComponent<ParticleSystem>().isPlaying);
            Assert.True(Child(monolith, "PortalLight").gameObject.activeSelf);
            // Both bells are counted under BellSlot on the monolith's master.
            Assert.Equal(2, monolith.master.GetDeployableCount(BellSlot));
            foreach (var (minion, point) in new[] { (state.characterMasterLeft, "SpawnPointLeft"), (state.characterMasterRight, "SpawnPointRight") })
            {
                Assert.Equal("BELL_BODY_NAME", minion.GetBody().baseNameToken);
                Assert.Equal(Child(monolith, point).position, minion.GetBody().transform.position);
                Assert.Equal(TeamIndex.Monster, minion.teamIndex);
                Assert.Same(monolith.master, minion.minionOwnership.ownerMaster);
                Assert.Contains((minion.inventory, VF2ContentPackProvider.itemTempStun.itemIndex), given);
            }

            // Killing one bell leaves the summon state running; killing the second returns the
            // monolith to Idle and shuts the portal particles and light.
            Kill(state.characterMasterLeft.GetBody());
            Engine.Frame();
            Assert.Same(state, Machine(monolith).state);
            Kill(state.characterMasterRight.GetBody());
            Engine.Frame();
            Assert.IsType<Idle>(Machine(monolith).state);
            Assert.False(Child(monolith, "Portal").GetComponent<ParticleSystem>().isPlaying);
            Assert.False(Child(monolith, "PortalLight").gameObject.activeSelf);
        }

        [Fact]
        public void SummonPastTheSlotLimitKillsTheOldestBells()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            var summoned = new List<CharacterMaster>();
            // Three summons make six bells, in order of spawn.
            for (int i = 0; i < 3; i++)
            {
                BTSummon state = Enter(monolith, new BTSummon());
                summoned.Add(state.characterMasterLeft);
                summoned.Add(state.characterMasterRight);
            }
            Engine.Frame();

            // kept is the smaller of 6 and the slot limit; the oldest extra bells are destroyed
            // (false under Unity's destroyed-object test) and the newest stay alive.
            int kept = Math.Min(summoned.Count, monolith.master.GetDeployableSameSlotLimit(BellSlot));
            Assert.Equal(kept, monolith.master.GetDeployableCount(BellSlot));
            Assert.All(summoned.Take(summoned.Count - kept), m => Assert.False(m));
            Assert.All(summoned.Skip(summoned.Count - kept), m => Assert.True(m.GetBody().healthComponent.alive));
        }

        [Fact]
        public void SummonAnyBringsTwoCheapMonstersTetheredByBeamsToThePortal()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            DirectorCardCategorySelection cards = RoR2Content.mixEnemyMonsterCards;
            // The mix enemy pool is replaced with one category of two cards and restored in the
            // finally; seed 3 makes the pick repeatable, and the test expects two frost wisps.
            var saved = cards.categories;
            cards.Clear();
            int category = cards.AddCategory("Monsters", 1f);
            cards.AddCard(category, new DirectorCard { spawnCard = VF2ContentPackProvider.cscBellTower });
            cards.AddCard(category, new DirectorCard { spawnCard = VF2ContentPackProvider.cscFrostWisp });
            UnityEngine.Random.InitState(3);
            try
            {
                BTSummonAny state = Enter(monolith, new BTSummonAny());
                Engine.Frame();
                Transform portal = Child(monolith, "Portal");
                // Each beam is parented to its minion's main hurtbox and ends at the Portal child.
                foreach (var (minion, beam) in new[] { (state.characterMasterLeft, state.beamLeft), (state.characterMasterRight, state.beamRight) })
                {
                    Assert.Equal("FROSTWISP_BODY_NAME", minion.GetBody().baseNameToken);
                    Assert.Same(minion.GetBody().mainHurtBox.transform, beam.transform.parent);
                    Assert.Equal(portal.position, beam.GetComponent<BeamController>().endPoint.position);
                }

                // After 10 s the state is Idle, both beams are destroyed and the minion is still
                // alive.
                Engine.Run(10f);
                Assert.IsType<Idle>(Machine(monolith).state);
                Assert.False(state.beamLeft);
                Assert.False(state.beamRight);
                Assert.True(state.characterMasterLeft.GetBody().healthComponent.alive);
            }
            finally
            {
                cards.categories = saved;
            }
        }

        [Fact]
        public void BeamFollowsBothEnds()
        {
            TestHost.NewRun();
            var start = new GameObject("Start");
            var end = new GameObject("End");
            GameObject beam = UnityEngine.Object.Instantiate(VF2ContentPackProvider.beamEffect, start.transform);
            BeamController controller = beam.GetComponent<BeamController>();
            // The beam's end point copies the End object through CopyTransform, while the beam
            // itself sits under Start.
            controller.endPoint.GetComponent<CopyTransform>().target = end;

            start.transform.position = new Vector3(1f, 2f, 3f);
            end.transform.position = new Vector3(-4f, 8f, 0f);
            end.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            // Two frames run before the checks; the end point must then match End's position and
            // rotation, and the line must run from Start to End.
            Engine.Frame();
            Engine.Frame();
            Assert.Equal(end.transform.position, controller.endPoint.position);
            Assert.Equal(end.transform.rotation, controller.endPoint.rotation);
            Assert.Equal(new[] { start.transform.position, end.transform.position }, new[] { controller.lineRenderer.GetPosition(0), controller.lineRenderer.GetPosition(1) });
        }

        [Fact]
        public void MinionDelayedSpawnWeakensATetheredBellAndHealsItForTenSeconds()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            CharacterBody bell = Summon(monolith, VF2ContentPackProvider.masterMonsterBellMinion);
            // Death priority lets the interrupt replace whatever state the bell is in; one frame
            // enters the state and the next applies its effects.
            Machine(bell).SetInterruptState(new BTMinionDelayedSpawn(), InterruptPriority.Death);
            Engine.Frame();
            var state = Assert.IsType<BTMinionDelayedSpawn>(Machine(bell).state);
            Engine.Frame();

            Assert.True(state.isBell);
            // The bell is cut to between 1 and 1 plus 1% of its max health and Pulverized, and a
            // beam ties it to the portal.
            Assert.InRange(bell.healthComponent.health, 1f, 1f + bell.maxHealth * 0.01f);
            Assert.True(bell.HasBuff(RoR2Content.Buffs.Pulverized));
            Assert.Same(bell.mainHurtBox.transform, state.beamEffect.transform.parent);
            Assert.Equal(Child(monolith, "Portal").position, state.beamEffect.GetComponent<BeamController>().endPoint.position);
            // The state is still running at 9.8 s and Idle by 10 s, with health back above 99% of
            // max and the beam destroyed.
            Engine.Run(9.8f);
            Assert.Same(state, Machine(bell).state);
            Engine.Run(0.2f);
            Assert.IsType<Idle>(Machine(bell).state);
            Assert.InRange(bell.healthComponent.health, bell.maxHealth * 0.99f, bell.maxHealth);
            Assert.False(state.beamEffect);
        }

        [Fact]
        public void MinionDelayedSpawnHalvesOtherMinionsForFiveSecondsAndEndsWhenTheOwnerDies()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            CharacterBody wisp = Summon(monolith, VF2ContentPackProvider.frostWispMaster);
            CharacterBody bell = Summon(monolith, VF2ContentPackProvider.masterMonsterBellMinion);
            // Full health is recorded first, so the halving can be checked: health must lie
            // between half and half plus 1% of that value.
            float full = wisp.healthComponent.health;
            Machine(wisp).SetInterruptState(new BTMinionDelayedSpawn(), InterruptPriority.Death);
            Engine.Frame();

            Assert.False(((BTMinionDelayedSpawn)Machine(wisp).state).isBell);
            Assert.InRange(wisp.healthComponent.health, full / 2f, full / 2f + full * 0.01f);
            // For a non-bell minion the state lasts between 4.9 and 5.1 s.
            Engine.Run(4.9f);
            Assert.IsType<BTMinionDelayedSpawn>(Machine(wisp).state);
            Engine.Run(0.2f);
            Assert.IsNotType<BTMinionDelayedSpawn>(Machine(wisp).state);

            Machine(bell).SetInterruptState(new BTMinionDelayedSpawn(), InterruptPriority.Death);
            Engine.Frame();
            // With the bell in the state, killing the monolith ends it before its timer.
            Kill(monolith);
            Engine.Frame();
            Assert.IsNotType<BTMinionDelayedSpawn>(Machine(bell).state);
        }

        static CharacterBody Summon(CharacterBody owner, GameObject masterPrefab)
        {
            // The minion spawns 5 units to the owner's right with the owner as summoner, so
            // ownership is set; ignoreTeamMemberLimit keeps the team limit from blocking it, and
            // the frame lets the body spawn.
            CharacterMaster master = new MasterSummon { masterPrefab = masterPrefab, position = owner.transform.position + Vector3.right * 5f, summonerBodyObject = owner.gameObject, ignoreTeamMemberLimit = true }.Perform();
            Engine.Frame();
            return master.GetBody();
        }

        [Fact]
        public void DeathFallsWithParticlesThenTheBodyGoes()
        {
            TestHost.NewRun();
            CharacterBody monolith = Monolith();
            Animator animator = monolith.modelLocator.modelTransform.GetComponent<Animator>();
            // The foot position is read while the monolith is alive, because the death particles
            // must appear there.
            Vector3 foot = monolith.footPosition;

            Kill(monolith);
            Engine.Frame();
            Assert.IsType<BTDeath>(Machine(monolith).state);
            EffectComponent particles = Assert.Single(Live<EffectComponent>(), e => e.name == "BrassMonolithDeathParticles(Clone)");
            Assert.Equal(foot, particles.effectData.origin);
            // On death the Main layer plays Death and the Gesture layer is cleared to Empty; the
            // body is gone after 1.1 s.
            Assert.True(animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("Main")).IsName("Death"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("Gesture")).IsName("Empty"));
            Engine.Run(1.1f);
            Assert.False(monolith);
        }

        [Fact]
        public void AnimationEventsPlayTheSpawnDustAndTheStompBlastsEnemiesOnly()
        {
            TestHost.NewRun(2);
            CharacterBody monolith = Monolith();
            GameObject model = monolith.modelLocator.modelTransform.gameObject;
            Transform dust = Child(monolith, "SpawnDust");
            Transform stomp = Child(monolith, "Stomp");
            // The dust is stopped first, so the enable event has to start it again.
            dust.GetComponent<ParticleSystem>().Stop();
            // The near player is 6 units from the stomp and the far one 12; the bell at 3 units is
            // on the monolith's side.
            CharacterBody enemy = PlayerAt(0, stomp.position + new Vector3(6f, 0f, 0f));
            CharacterBody farEnemy = PlayerAt(1, stomp.position + new Vector3(12f, 0f, 0f));
            CharacterBody bell = Bell(stomp.position + new Vector3(-3f, 0f, 0f));

            model.SendMessage("BellTowerSpawnEffectEnable", new AnimationEvent());
            Assert.True(dust.GetComponent<ParticleSystem>().isPlaying);
            Assert.True(dust.GetComponent<ShakeEmitter>().isShaking);
            model.SendMessage("BellTowerSpawnEffectDisable", new AnimationEvent());
            Assert.False(dust.GetComponent<ParticleSystem>().isEmitting);

            // Random is seeded so the stomp's damage repeats across runs.
            UnityEngine.Random.InitState(1);
            model.SendMessage("BellTowerStomp", new AnimationEvent());
            // Only the near player takes the stomp's damage (checked to 3 decimals); the far
            // player, the bell and the monolith keep full health.
            Assert.Equal(enemy.maxHealth - monolith.damage * BTStomp.damageCoef, enemy.healthComponent.health, 3);
            Assert.Equal(farEnemy.maxHealth, farEnemy.healthComponent.health);
            Assert.Equal(bell.maxHealth, bell.healthComponent.health);
            Assert.Equal(monolith.maxHealth, monolith.healthComponent.health);
            Assert.Single(stomp.GetComponentsInChildren<ParticleSystem>(), p => p.name == "StompParticles(Clone)");
        }

        [Fact]
        public void MinionAIRebindsToTheNearestLiveMonolith()
        {
            TestHost.NewRun();
            var go = new GameObject("MinionMaster");
            // The object stays inactive while its components are added, so all of them exist when
            // it is enabled.
            go.SetActive(false);
            go.AddComponent<CharacterMaster>().teamIndex = TeamIndex.Monster;
            BaseAI ai = go.AddComponent<BaseAI>();
            BellAutomaticAIOwnership ownership = go.AddComponent<BellAutomaticAIOwnership>();
            go.SetActive(true);
            Engine.Frame();
            Assert.Null(ownership.ownerMaster);

            // The monolith at 5 units is nearest but dead, so the AI binds to the live one at 20
            // units as both owner and leader.
            Kill(Monolith(new Vector3(5f, 0f, 0f)));
            CharacterBody near = Monolith(new Vector3(20f, 0f, 0f));
            CharacterBody far = Monolith(new Vector3(60f, 0f, 0f));
            Engine.Frame();
            Assert.Same(near.master, ownership.ownerMaster);
            Assert.Same(near.gameObject, ai.leader.gameObject);

            Kill(near);
            // Within 0.04 s of the near monolith dying, the AI rebinds to the one at 60 units.
            Engine.Run(0.04f);
            Assert.Same(far.master, ownership.ownerMaster);
            Assert.Same(far.gameObject, ai.leader.gameObject);
        }

        [Theory]
        [InlineData("BodyBellTower", "idrsBrassMonolith", 7)]
        [InlineData("FrostWispBody", "idrsFrostWisp", 5)]
        [InlineData("SanctumWispBody", "idrsSanctumWisp", 5)]
        public void EliteDisplaysAreSetOnTheModel(string bodyName, string ruleSetName, int elites)
        {
            // Only catalogs are needed here, so the host is started without beginning a run.
            TestHost.EnsureStarted();
            GameObject body = BodyCatalog.FindBodyPrefab(bodyName);
            ItemDisplayRuleSet set = body.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet;

            Assert.Equal(ruleSetName, set.name);
            // Each rule group is keyed by an EquipmentDef, every rule has a follower prefab and a
            // child name, and the AffixRed group uses only DisplayEliteHorn.
            Assert.Equal(elites, set.keyAssetRuleGroups.Length);
            Assert.All(set.keyAssetRuleGroups, g => Assert.IsType<EquipmentDef>(g.keyAsset));
            Assert.All(set.keyAssetRuleGroups.SelectMany(g => g.displayRuleGroup.rules), r => Assert.True(r.followerPrefab && r.childName != null));
            ItemDisplayRule[] red = set.GetDisplayRuleGroup(LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixRed")).rules;
            Assert.All(red, r => Assert.Equal("DisplayEliteHorn", r.followerPrefab.name));
        }
    }
}
