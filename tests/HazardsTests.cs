/*
 * Checks the stage hazard behaviours on bodies built by TestBodies at a point away from the run's
 * player: the grav mine, lightning rod, goolake zone, inferno projectile zone and spontaneous
 * spawner. TestBodies.Make builds a body with its components on an inactive object so they all
 * wake together. Prefab makes a detached clone to fire or spawn from, and Hits records each server
 * damage report dealt while an action runs. Timing is checked by stepping Engine just short of and
 * just past each expected delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTix.Hazards;
using R2API;
using RoR2;
using RoR2.Projectile;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PriraTix.Tests
{
    /// <summary>Bodies and prefabs made for a test, and the hits they take.</summary>
    public static class TestBodies
    {
        /// <summary>A body of the team at the position, with a collider (what enters triggers) and
        /// a main hurt box, started and at full health.</summary>
        public static CharacterBody Make(TeamIndex team, Vector3 position)
        {
            var go = new GameObject("TestBody " + team);
            // Components are added while the object is inactive, so their Awake and OnEnable run
            // only once all of them, and the team index, are in place at activation.
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<SphereCollider>();
            go.AddComponent<TeamComponent>()._teamIndex = team;
            go.AddComponent<HurtBox>().healthComponent = go.AddComponent<HealthComponent>();
            CharacterBody body = go.AddComponent<CharacterBody>();
            go.SetActive(true);
            Engine.Settle();
            return body;
        }

        /// <summary>A prefab (in no scene) holding the components.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var source = new GameObject(name);
            source.SetActive(false);
            foreach (Type t in components) source.AddComponent(t);
            // Only the clone is kept: the source is destroyed at once, and the clone is activated
            // afterwards.
            GameObject prefab = PrefabAPI.InstantiateClone(source, name, false);
            Object.DestroyImmediate(source);
            prefab.SetActive(true);
            return prefab;
        }

        /// <summary>The hits dealt on the server while the action runs.</summary>
        public static List<DamageReport> Hits(Action action)
        {
            var hits = new List<DamageReport>();
            Action<DamageReport> record = hits.Add;
            GlobalEventManager.onServerDamageDealt += record;
            try { action(); }
            finally { GlobalEventManager.onServerDamageDealt -= record; }
            return hits;
        }
    }

    public class HazardsTests
    {
        // Away from the run's player, who stands at the origin.
        static readonly Vector3 o = new Vector3(0f, 0f, 100f);

        [Fact]
        public void GravMineBlastsEveryTeamUpwardThenRestsFiveSeconds()
        {
            TestHost.NewRun();
            CharacterBody player = TestBodies.Make(TeamIndex.Player, o);
            CharacterBody monster = TestBodies.Make(TeamIndex.Monster, o + new Vector3(10f, 0f, 0f));
            // This monster, 20 units away, is expected to be out of the mine's reach, while the
            // player at 0 and the monster at 10 are inside it.
            TestBodies.Make(TeamIndex.Monster, o + new Vector3(20f, 0f, 0f));
            var mine = new GameObject("GravMine").AddComponent<GravMineBehavior>();
            mine.transform.position = o;
            mine.activeEffect = new GameObject("Effect");
            mine.activeEffect.transform.SetParent(mine.transform);
            Collider enters = player.GetComponent<Collider>();

            // As a client only, the trigger must deal no damage; damage is expected only after
            // hosting starts.
            Network.StartClientOnly();
            Assert.Empty(TestBodies.Hits(() => mine.OnTriggerStay(enters)));
            Network.StartHost();

            float difficulty = Run.instance.difficultyCoefficient;
            List<DamageReport> hits = TestBodies.Hits(() => mine.OnTriggerStay(enters));
            Assert.Equal(new[] { player, monster }, hits.Select(h => h.victimBody).OrderBy(b => b.transform.position.x));
            foreach (DamageReport hit in hits)
            {
                // Each hit is 15 scaled by the difficulty coefficient, e.g. 30 at coefficient 2.
                // It is non-lethal with a one-second stun, and pushes upward by at least 6000.
                Assert.Equal(15f * difficulty, hit.damageInfo.damage, 3);
                Assert.Equal(DamageType.NonLethal | DamageType.Stun1s | DamageType.AOE, hit.damageInfo.damageType.damageType);
                Assert.True(hit.damageInfo.force.y >= 6000f);
            }
            Assert.False(mine.activeEffect.activeSelf);

            // After 4.9 s the mine still rests and deals nothing. Another 0.2 s passes the
            // five-second mark, the effect returns and both bodies are hit again.
            Engine.Run(4.9f);
            Assert.Empty(TestBodies.Hits(() => mine.OnTriggerStay(enters)));
            Engine.Run(0.2f);
            Assert.True(mine.activeEffect.activeSelf);
            Assert.Equal(2, TestBodies.Hits(() => mine.OnTriggerStay(enters)).Count);
        }

        [Fact]
        public void LightningRodStrikesABodyInRangeOrItsDefaultTargetAndRecharges()
        {
            TestHost.NewRun();
            // Seeding Unity's random makes the rod's random cooldown and discharge timers
            // repeatable.
            UnityEngine.Random.InitState(7);
            var rod = new GameObject("LightningRod").AddComponent<LightningRodBehavior>();
            rod.activeEffect = new GameObject("Effect", typeof(ParticleSystem));
            rod.activeEffect.GetComponent<ParticleSystem>().Stop();
            rod.rangeIndicator = new GameObject("Range");
            rod.rangeIndicator.SetActive(false);
            rod.defaultTarget = new GameObject("Target").transform;
            rod.defaultTarget.position = o;
            // nearTarget stands 5 units from the default target, so an automatic strike there has
            // a body to hit. visitor stands 40 units away and is the body that enters.
            CharacterBody nearTarget = TestBodies.Make(TeamIndex.Player, o + new Vector3(5f, 0f, 0f));
            CharacterBody visitor = TestBodies.Make(TeamIndex.Monster, o + new Vector3(40f, 0f, 0f));
            Collider enters = visitor.GetComponent<Collider>();
            // Counts effect objects whose name starts with the given prefix and that sit exactly
            // at the given point.
            int Effects(string name, Vector3 at) => Object.FindObjectsOfType<EffectComponent>().Count(e => e.name.StartsWith(name) && e.transform.position == at);

            // Not charged yet: a body in range does nothing.
            Engine.Run(14.9f);
            Assert.Empty(TestBodies.Hits(() => rod.OnTriggerStay(enters)));
            // Crossing 15 s charges the rod: its effect plays, the range indicator shows and a
            // charge orb appears at the default target.
            Engine.Run(0.2f);
            Assert.True(rod.readyToFire && rod.activeEffect.GetComponent<ParticleSystem>().isPlaying && rod.rangeIndicator.activeSelf);
            Assert.Equal(1, Effects("LightningStrikeOrbEffect", o));

            // Charged: the body in range is struck where its hurt box is, not the default target.
            float difficulty = Run.instance.difficultyCoefficient;
            List<DamageReport> hits = TestBodies.Hits(() => rod.OnTriggerStay(enters));
            Assert.Equal(visitor, hits.Single().victimBody);
            // The strike deals half of 45 scaled by difficulty, e.g. 22.5 at coefficient 1, with a
            // one-second stun and no other damage type.
            Assert.Equal(45f / 2f * difficulty, hits[0].damageInfo.damage, 3);
            Assert.Equal(DamageType.Stun1s, hits[0].damageInfo.damageType.damageType);
            Assert.Equal(1, Effects("LightningStrikeImpact", visitor.transform.position));
            Assert.Equal(o, rod.defaultTarget.position);
            Assert.False(rod.readyToFire || rod.activeEffect.GetComponent<ParticleSystem>().isPlaying || rod.rangeIndicator.activeSelf);

            // Recharges within 15-30 s, then strikes its default target on its own within 10-15 s.
            Assert.InRange(rod.cooldownTimer, 15f, 30f);
            Engine.Run(rod.cooldownTimer + 0.1f);
            Assert.True(rod.readyToFire);
            Assert.InRange(rod.dischargeTimer, 10f, 15f);
            // Running just past the discharge timer fires on the default target unprompted,
            // hitting only nearTarget and spending the charge.
            hits = TestBodies.Hits(() => Engine.Run(rod.dischargeTimer + 0.1f));
            Assert.Equal(nearTarget, hits.Single().victimBody);
            Assert.Equal(1, Effects("LightningStrikeImpact", o));
            Assert.False(rod.readyToFire);
        }

        [Fact]
        public void GoolakeZoneSlowsBodiesInsideForASecondRefreshedWhileTheyStay()
        {
            TestHost.NewRun();
            CharacterBody body = TestBodies.Make(TeamIndex.Player, o);
            var zone = new GameObject("Goo").AddComponent<GoolakeDOTZone>();

            // Each of 100 frames sends a stay message, as a body staying inside would.
            for (int i = 0; i < 100; i++)
            {
                Engine.SendMessage(zone, "OnTriggerStay", body.GetComponent<Collider>());
                Engine.Frame();
            }
            Assert.True(body.HasBuff(RoR2Content.Buffs.ClayGoo));
            // The slow outlives the last stay by about a second: still present at 0.9 s and gone
            // by 1.1 s.
            Engine.Run(0.9f);
            Assert.True(body.HasBuff(RoR2Content.Buffs.ClayGoo));
            Engine.Run(0.2f);
            Assert.False(body.HasBuff(RoR2Content.Buffs.ClayGoo));
        }

        [Fact]
        public void InfernoZoneBlastsWithItsProjectilesDamageOwnerAndTeamEveryFifthOfASecond()
        {
            TestHost.NewRun();
            // The owner stands 50 units away. The monster at 2 shares its team and the player at
            // 11 is beyond the radius, so only victim at 5 should be hit.
            CharacterBody owner = TestBodies.Make(TeamIndex.Monster, o + new Vector3(0f, 0f, 50f));
            TestBodies.Make(TeamIndex.Monster, o + new Vector3(2f, 0f, 0f));
            CharacterBody victim = TestBodies.Make(TeamIndex.Player, o + new Vector3(5f, 0f, 0f));
            TestBodies.Make(TeamIndex.Player, o + new Vector3(11f, 0f, 0f));
            GameObject prefab = TestBodies.Prefab("Inferno", typeof(ProjectileController), typeof(ProjectileDamage), typeof(ProjectileInfernoZone));

            ProjectileManager.instance.FireProjectile(prefab, o, Quaternion.identity, owner.gameObject, 20f, 0f, false);
            // 1.05 s at one blast every 0.2 s gives five hits.
            List<DamageReport> hits = TestBodies.Hits(() => Engine.Run(1.05f));

            Assert.Equal(5, hits.Count);
            Assert.All(hits, h =>
            {
                Assert.Equal(victim, h.victimBody);
                Assert.Equal(owner, h.attackerBody);
                // Damage falls off linearly to zero at 10 units from the fire point, e.g. 20 * (1
                // - 5/10) = 10 at the victim's distance of 5.
                Assert.Equal(20f * (1f - (h.damageInfo.position - o).magnitude / 10f), h.damageInfo.damage, 3);
            });
        }

        [Fact]
        public void SpawnerSpawnsFromItsCardAtItsPointThenStopsAndItsTimerSpawns()
        {
            TestHost.NewRun();
            GameObject master = TestBodies.Prefab("TestMaster", typeof(UnityEngine.Networking.NetworkIdentity), typeof(CharacterMaster), typeof(Inventory));
            master.GetComponent<CharacterMaster>().bodyPrefab = AssetDatabase.Find<GameObject>("prefabs/characterbodies/BellBody");
            var card = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            card.prefab = master;
            int Spawned() => CharacterMaster.readOnlyInstancesList.Count(m => m.name.StartsWith("TestMaster"));

            var spawner = new GameObject("Spawner").AddComponent<SpontaneousCharacterSpawner>();
            spawner.spawnCard = card;
            spawner.spawnPoint = new GameObject("Point").transform;
            spawner.spawnPoint.position = new Vector3(3f, 0f, 4f);
            spawner.toSpawn = 2;
            // Each Begin spawns one master at spawnPoint. After the second of toSpawn 2, the
            // spawner disables itself.
            spawner.Begin();
            Assert.Equal(1, Spawned());
            Assert.Equal(new Vector3(3f, 0f, 4f), CharacterMaster.readOnlyInstancesList.Last().GetBody().transform.position);
            Assert.True(spawner.enabled);
            spawner.Begin();
            Assert.Equal(2, Spawned());
            Assert.False(spawner.enabled);

            // With spawnOnTimer on and no spawn point set, spawns are expected at 1 s and again 5
            // s later. After the last spawn, destroyOnLastSpawn removes the spawner, so its Unity
            // null check reads false.
            var timed = new GameObject("TimedSpawner").AddComponent<SpontaneousCharacterSpawner>();
            timed.spawnCard = card;
            timed.spawnOnTimer = true;
            timed.toSpawn = 2;
            timed.destroyOnLastSpawn = true;
            Engine.Run(1f);
            Assert.Equal(3, Spawned());
            Engine.Run(5f);
            Assert.Equal(4, Spawned());
            Assert.False(timed);
        }
    }
}
