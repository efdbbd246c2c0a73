/*
 * Tests the Shrine of Tar, which sends orbs that turn a player to tar and marks a master with an
 * essence item and a hidden item. A marked master skips its first death and respawns two seconds
 * later, at a safe node if it died to an unsafe area; losing the essence ends it. TarHelpers
 * builds the shrine with its purchase wired to Begin, a monster master with a body, and the state
 * a tar orb leaves on a master. Each test moves time with Engine.Run and destroys the shrine it
 * built before it ends.
 */
using System.Linq;
using RoR2;
using RoR2.Navigation;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace PriraTix.Tests
{
    public class ShrineOfTarTests
    {
        static ItemDef Essence => VF2ContentPackProvider.essenceOfTarDef;
        static ItemDef Hidden => VF2ContentPackProvider.tarCorruptionHiddenDef;

        [Fact]
        public void ShrineUseSendsAnOrbFromEachStartThatTurnsThePlayerToTar()
        {
            TestHost.NewRun();
            // The first player's master, not its body; the body is replaced when the master
            // respawns.
            CharacterMaster master = TarHelpers.Player();
            CharacterBody body = master.GetBody();
            GameObject shrine = TarHelpers.Shrine();

            // Interacting fires the purchase, and the persistent call added in TarHelpers.Shrine
            // runs the component's Begin.
            body.GetComponent<Interactor>().AttemptInteraction(shrine);

            EffectComponent[] orbs = TarHelpers.Effects("ClayGooOrbEffect");
            Vector3[] starts = shrine.GetComponent<ShrineOfTarComponent>().orbStartPosistions.Select(t => t.position).ToArray();
            // One orb per start point, compared in order, with each orb's origin at its start's
            // world position.
            Assert.Equal(starts, orbs.Select(o => o.effectData.origin).ToArray());
            // Runs past the longest orb's genericFloat, read here as its flight time, plus a 0.1 s
            // margin.
            Engine.Run(orbs.Max(o => o.effectData.genericFloat) + 0.1f);

            Assert.Equal(1, master.inventory.GetItemCount(Essence));
            // The old body is either destroyed, which Unity treats as false, or dead.
            Assert.False(body && body.healthComponent.alive);
            // The controller sits on the master and points at the master itself.
            Assert.Same(master, master.GetComponent<EssenceOfTarController>().target);
            // 2.1 s covers the two-second respawn delay with a margin.
            Engine.Run(2.1f);
            Assert.True(master.GetBody().healthComponent.alive);
            // Removes this test's shrine before the next test builds its own.
            Object.DestroyImmediate(shrine);
        }

        [Fact]
        public void ShrineSendsNoOrbToABodyAlreadyMarked()
        {
            TestHost.NewRun();
            CharacterMaster master = TarHelpers.Player();
            // The hidden mark is given before the shrine is used, so the body already counts as
            // marked.
            master.inventory.GiveItem(Hidden);
            GameObject shrine = TarHelpers.Shrine();

            master.GetBody().GetComponent<Interactor>().AttemptInteraction(shrine);
            // Ten seconds is longer than any orb would need to land.
            Engine.Run(10f);

            Assert.Empty(TarHelpers.Effects("ClayGooOrbEffect"));
            Assert.Equal(0, master.inventory.GetItemCount(Essence));
            Object.DestroyImmediate(shrine);
        }

        [Fact]
        public void MarkedDeathIsSkippedOnceAndTheMasterRespawnsTwoSecondsLater()
        {
            TestHost.NewRun();
            CharacterMaster monster = TarHelpers.TarBorn(TarHelpers.Monster());
            GameObject shrine = TarHelpers.Shrine();

            monster.GetBody().healthComponent.Suicide();
            // At 1.5 s the master has survived without a body, and the mark has been spent.
            Engine.Run(1.5f);
            Assert.True(monster && !monster.GetBody());
            Assert.Equal(0, monster.inventory.GetItemCount(Hidden));
            // 0.6 s more brings the total to 2.1 s, past the two-second respawn.
            Engine.Run(0.6f);
            Assert.True(monster.GetBody().healthComponent.alive);

            // The mark is spent: the next death is the game's own, which ends a monster's master.
            monster.GetBody().healthComponent.Suicide();
            Engine.Run(1.5f);
            // With no mark left, the second death removes the master.
            Assert.False(monster);
            Object.DestroyImmediate(shrine);
        }

        [Fact]
        public void TarBornRespawnsAtASafeSpotWithTheClayEffectAndGoo()
        {
            TestHost.NewRun();
            CharacterMaster master = TarHelpers.TarBorn(TarHelpers.Player());
            GameObject shrine = TarHelpers.Shrine();
            // A node graph with one ground node at (30, 0, 0) leaves the safe-spot search only one
            // answer.
            var graph = ScriptableObject.CreateInstance<NodeGraph>();
            graph.nodes = new[] { new NodeGraph.Node { position = new Vector3(30f, 0f, 0f) } };
            var sceneInfoObject = new GameObject("SceneInfo");
            // SceneInfo is added while its object is inactive, so it starts only after the graph
            // is assigned.
            sceneInfoObject.SetActive(false);
            sceneInfoObject.AddComponent<SceneInfo>().groundNodesAsset = graph;
            sceneInfoObject.SetActive(true);

            // Marking the death as caused by an unsafe area sends the respawn to a ground node.
            master.killedByUnsafeArea = true;
            master.GetBody().healthComponent.Suicide();
            Engine.Run(2.1f);

            CharacterBody body = master.GetBody();
            Assert.Equal(new Vector3(30f, 0f, 0f), body.transform.position);
            // Exactly one clay spawn effect plays, at the new body's position.
            Assert.Equal(body.transform.position, TarHelpers.Effects("ClayBruiserSpawnEffect").Single().effectData.origin);
            Assert.Equal(1, master.inventory.GetItemCount(Essence));
            Assert.True(body.HasBuff(RoR2Content.Buffs.ClayGoo));
            Engine.Run(2f);
            // Two more seconds remove the ClayGoo buff.
            Assert.False(body.HasBuff(RoR2Content.Buffs.ClayGoo));
            Object.DestroyImmediate(shrine);
        }

        [Fact]
        public void LosingTheEssenceEndsTheTarBornMaster()
        {
            TestHost.NewRun();
            CharacterMaster monster = TarHelpers.TarBorn(TarHelpers.Monster());
            CharacterBody body = monster.GetBody();

            monster.inventory.RemoveItem(Essence);
            // One frame is enough for losing the essence to destroy both the master and its body.
            Engine.Frame();

            Assert.False(monster);
            Assert.False(body);
        }
    }

    static class TarHelpers
    {
        /// <summary>
        /// The master of the first player.
        /// </summary>
        public static CharacterMaster Player() => PlayerCharacterMasterController.instances[0].master;

        /// <summary>A shrine as the stage holds it, 20 m from the origin, started: its purchase calls
        /// Begin, and it has two orb start points.</summary>
        public static GameObject Shrine()
        {
            // Built inactive so the component starts only after the purchase call and the orb
            // starts are in place.
            var shrine = new GameObject("ShrineOfTar");
            shrine.SetActive(false);
            // The shrine sits 20 m along z with no rotation, so the orb starts end up at (−5, 10,
            // 20) and (5, 10, 20).
            shrine.transform.position = new Vector3(0f, 0f, 20f);
            shrine.AddComponent<NetworkIdentity>();
            PurchaseInteraction purchase = shrine.AddComponent<PurchaseInteraction>();
            PriraTix.ShrineOfTarComponent component = shrine.AddComponent<PriraTix.ShrineOfTarComponent>();
            // Links the purchase event to Begin by method name.
            purchase.onPurchase.persistentCalls.Add(new UnityEngine.Events.PersistentCall(component, "Begin"));
            component.orbStartPosistions = new[] { -5f, 5f }.Select(x =>
            {
                var start = new GameObject("OrbStart").transform;
                start.SetParent(shrine.transform, false);
                start.localPosition = new Vector3(x, 10f, 0f);
                return start;
            }).ToArray();
            shrine.SetActive(true);
            // One frame runs the shrine's Start before it is returned.
            Engine.Frame();
            return shrine;
        }

        /// <summary>A monster master with a body at the origin.</summary>
        public static CharacterMaster Monster()
        {
            var go = new GameObject("TarMonsterMaster");
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<Inventory>();
            CharacterMaster master = go.AddComponent<CharacterMaster>();
            master.bodyPrefab = AssetDatabase.Find<GameObject>("prefabs/characterbodies/CommandoBody");
            master.teamIndex = TeamIndex.Monster;
            // The master is spawned on the network before its body is made.
            NetworkServer.Spawn(go);
            master.SpawnBody(Vector3.zero, Quaternion.identity);
            return master;
        }

        /// <summary>What a tar orb leaves on a master: the essence, the mark and the controller.</summary>
        public static CharacterMaster TarBorn(CharacterMaster master)
        {
            master.inventory.GiveItem(VF2ContentPackProvider.essenceOfTarDef);
            master.inventory.GiveItem(VF2ContentPackProvider.tarCorruptionHiddenDef);
            // The controller targets its own master, as the orb would set it.
            master.gameObject.AddComponent<EssenceOfTarController>().target = master;
            // One frame starts the controller.
            Engine.Frame();
            return master;
        }

        /// <summary>
        /// Matches by prefix, because Unity adds a suffix to the names of instantiated effects.
        /// </summary>
        public static EffectComponent[] Effects(string prefabName) =>
            Object.FindObjectsOfType<EffectComponent>().Where(e => e.name.StartsWith(prefabName)).ToArray();
    }
}
