/*
 * Tests the shattered teleporter event, the volatility relic's death blast, the boss squad
 * populator and the loose relic that hands out the relic item. ShatteredWorld builds the shared
 * pieces: a cached boss card selection, direct placement of spawn cards, and a teleporter whose
 * combat director draws only from that selection. Each test first calls TestHost.NewRun and then
 * builds its objects. The tests move time forward only with Engine.Frame, so their asserts are
 * written against state after a known number of frames. The third test switches the network to
 * client-only mode and restores host mode in a finally block.
 */
using System.Linq;
using R2API;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace PriraTix.Tests
{
    /// <summary>The shattered teleporter placed as the stage hooks place it, with a boss card of its
    /// own for its director.</summary>
    public static class ShatteredWorld
    {
        static DirectorCardCategorySelection bossCards;

        /// <summary>One boss card (a 600-credit master with a plain body) for the event's director.</summary>
        public static DirectorCardCategorySelection BossCards()
        {
            if (bossCards) return bossCards;
            // The source stays inactive while its components are added, so their Awake is deferred
            // and none of them runs on a half-built master.
            var source = new GameObject("TestBossMaster");
            source.SetActive(false);
            source.AddComponent<NetworkIdentity>();
            source.AddComponent<CharacterMaster>().bodyPrefab = AssetDatabase.Find<GameObject>("prefabs/characterbodies/CommandoBody");
            source.AddComponent<Inventory>();
            var card = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            // Passing false to InstantiateClone keeps the clone out of network registration. The
            // card holds the clone and not the source.
            card.prefab = PrefabAPI.InstantiateClone(source, "TestBossMaster", false);
            // The clone takes the source's inactive state, so it is switched on here; otherwise
            // masters spawned from it would also start inactive.
            card.prefab.SetActive(true);
            // At a difficulty coefficient of 1, the event's 900 credits cover one 600 card but not
            // two. The single-boss assert in the first test relies on this.
            card.directorCreditCost = 600;
            // Only the clone is needed after this point, so the inactive source is destroyed right
            // away.
            Object.DestroyImmediate(source);
            bossCards = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            // With one category of weight 1 holding one card, the director can pick nothing but
            // this boss.
            bossCards.AddCard(bossCards.AddCategory("Champions", 1f), new DirectorCard { spawnCard = card });
            return bossCards;
        }

        /// <summary>
        /// Direct placement spawns at the exact position given, with no node search. The request
        /// draws from the application's rng.
        /// </summary>
        public static GameObject Place(SpawnCard card, Vector3 at) =>
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(card, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = at }, RoR2Application.rng));

        public static ShatteredTeleporterInteractible NewTeleporter()
        {
            // The teleporter goes 30 m along x.
            GameObject go = Place(VF2ContentPackProvider.iscShatteredTeleporter, new Vector3(30f, 0f, 0f));
            // The monster cards must be swapped before the first frame, so the director starts
            // with the test boss pool instead of the card's own.
            go.GetComponent<CombatDirector>().monsterCards = BossCards();
            // One frame runs the new objects' Start.
            Engine.Frame();
            return go.GetComponent<ShatteredTeleporterInteractible>();
        }

        public static void KillBosses(ShatteredTeleporterInteractible tp)
        {
            // The squad is copied to an array first, so the deaths cannot change the list while
            // the loop runs over it.
            foreach (CharacterMaster boss in tp.GetComponent<CombatSquad>().readOnlyMembersList.ToArray()) boss.GetBody().healthComponent.Suicide();
            // One frame lets the deaths be processed before the caller checks the event state.
            Engine.Frame();
        }
    }

    public class ShatteredTeleporterTests
    {
        /// <summary>
        /// Shorthand for the relic item that both starts the event and is paid by hand.
        /// </summary>
        static ItemDef Relic => VF2ContentPackProvider.relicOfVolatilityDef;

        // Job 1: a relic starts the boss wave with the relic as an ally; beating the boss completes
        // the event and the exit can then be used once.
        [Fact]
        public void RelicStartsTheBossEventAndBeatingTheBossOpensTheExitOnce()
        {
            Run run = TestHost.NewRun();
            var tp = ShatteredWorld.NewTeleporter();
            Interactor hands = BatteryWorld.Hands();
            // Without the relic in the inventory, the teleporter reports its conditions as not
            // met.
            Assert.Equal(Interactability.ConditionsNotMet, tp.GetInteractability(hands));
            BatteryWorld.Give(Relic);

            // A single interaction takes the relic and starts the event.
            hands.AttemptInteraction(tp.gameObject);

            Assert.Equal(0, TestHost.Player().inventory.GetItemCount(Relic));
            Assert.Equal(Interactability.Disabled, tp.GetInteractability(hands));
            // The director's credit is 900 × √coefficient, truncated by the int cast. For example,
            // a coefficient of 2.25 gives 900 × 1.5 = 1350.
            Assert.Equal((int)(900f * Mathf.Sqrt(run.compensatedDifficultyCoefficient)), tp.GetComponent<CombatDirector>().monsterCredit);
            // The relic is spawned as a player-team ally, and the teleporter keeps it in
            // relicInstance.
            CharacterMaster relic = tp.relicInstance.GetComponent<CharacterMaster>();
            Assert.Equal(TeamIndex.Player, relic.GetBody().teamComponent.teamIndex);
            // One more frame lets the director spend its credit on the boss.
            Engine.Frame();
            CharacterMaster boss = Assert.Single(tp.GetComponent<CombatSquad>().readOnlyMembersList);
            Assert.True(boss.isBoss);

            ShatteredWorld.KillBosses(tp);

            Assert.True(tp.complete);
            Assert.True(tp.endEffect.activeSelf);
            // Completing the event also kills the relic ally.
            Assert.True(relic.lostBodyToDeath);
            // The only drop is the empty relic.
            Assert.Equal(PickupCatalog.FindPickupIndex(VF2ContentPackProvider.emptyRelicDef.itemIndex), Assert.Single(PickupDropletController.instances).pickupIndex);
            Assert.Equal(Interactability.Available, tp.GetInteractability(hands));
            // The next stage is read before the interaction, because the interaction moves the run
            // onward.
            SceneDef next = run.nextStageScene;
            hands.AttemptInteraction(tp.gameObject);
            Assert.Equal(next, SceneCatalog.currentSceneDef);
            // After the exit is used, it reports Disabled, so it works only once.
            Assert.Equal(Interactability.Disabled, tp.GetInteractability(hands));
        }

        /// <summary>
        /// Killing the relic during the fight breaks the event. A boss death afterwards gives no
        /// completion and no drop.
        /// </summary>
        [Fact]
        public void RelicDeathBreaksTheEventAndTheBossNoLongerCompletesIt()
        {
            TestHost.NewRun();
            var tp = ShatteredWorld.NewTeleporter();
            BatteryWorld.Give(Relic);
            BatteryWorld.Hands().AttemptInteraction(tp.gameObject);
            Engine.Frame();

            // The relic's body is killed by hand, and a frame later the teleporter has marked
            // itself broken.
            tp.relicInstance.GetComponent<CharacterMaster>().GetBody().healthComponent.Suicide();
            Engine.Frame();
            Assert.True(tp.broken);
            // The failure is announced in chat; the check is on the newest chat line.
            Assert.Contains("INTERACTIBLE_BROKENTELEPORTER_FAILED", Chat.log.Last());

            ShatteredWorld.KillBosses(tp);
            Assert.False(tp.complete);
            Assert.Empty(PickupDropletController.instances);
            // A broken teleporter stays Disabled for players.
            Assert.Equal(Interactability.Disabled, tp.GetInteractability(BatteryWorld.Hands()));
        }

        /// <summary>
        /// Checks the network state both ways: a delta write after the event starts, and a full
        /// initial-state write after it completes, read on a client.
        /// </summary>
        [Fact]
        public void StateRoundTripsToAnotherInstanceAndAClientShowsTheEnd()
        {
            TestHost.NewRun();
            var tp = ShatteredWorld.NewTeleporter();
            var copy = ShatteredWorld.NewTeleporter();
            BatteryWorld.Give(Relic);
            BatteryWorld.Hands().AttemptInteraction(tp.gameObject);

            var delta = new NetworkWriter();
            // A non-initial write returns true only when there is state to send, which starting
            // the event has produced.
            Assert.True(tp.OnSerialize(delta, false));
            copy.OnDeserialize(new NetworkReader(delta.ToArray()), false);
            // The state as a tuple (locked, complete, broken): starting the event locks the
            // teleporter and sets neither complete nor broken.
            Assert.Equal((true, false, false), (copy.locked, copy.complete, copy.broken));

            Engine.Frame();
            ShatteredWorld.KillBosses(tp);
            Engine.Frame();
            var full = new NetworkWriter();
            // Passing true writes the full initial state, as a newly joined client would receive
            // it.
            tp.OnSerialize(full, true);
            try
            {
                // In client-only mode, the copy reacts to the read as a client. The finally block
                // restores host mode even when an assert fails.
                Network.StartClientOnly();
                copy.OnDeserialize(new NetworkReader(full.ToArray()), true);
                Engine.Frame();
                Assert.Equal((false, true, false), (copy.locked, copy.complete, copy.broken));
                // The client turns on the end effect from the synced complete flag alone.
                Assert.True(copy.endEffect.activeSelf);
            }
            finally { Network.StartHost(); }
        }

        // Job 2: the relic's death state (set by its DeathStateSwapper) blows it up.
        [Fact]
        public void RelicDiesInAVolatilityBlast()
        {
            TestHost.NewRun();
            // The relic master is placed from its bundle spawn card, 5 m along x.
            GameObject master = ShatteredWorld.Place(VF2ContentPackProvider.bundle.LoadAsset<CharacterSpawnCard>("cscRelicOfVolatility"), new Vector3(5f, 0f, 0f));
            CharacterBody relic = master.GetComponent<CharacterMaster>().GetBody();
            Engine.Frame();
            HealthComponent player = TestHost.Player().healthComponent;
            float before = player.health;
            ChildLocator parts = relic.GetComponent<ChildLocator>();

            relic.healthComponent.Suicide();
            Engine.Frame();

            // The death swaps the body's state machine into VolatilityBlast.
            Assert.IsType<VolatilityBlast>(relic.GetComponent<EntityStateMachine>().state);
            Assert.True(parts.FindChild("ExplosionEffect").gameObject.activeSelf);
            // The Model child is gone: it is destroyed, or it was never found, and Unity treats
            // both as false.
            Assert.False(parts.FindChild("Model"));
            // The expected hit is 3 × damage, scaled down linearly over 15 m at 5 m from the
            // centre, so 3 × (1 − 5/15) = 2 × damage. For example, damage 12 gives a hit of 24.
            float hit = relic.damage * 3f * (1f - 5f / 15f);
            float lost = before - player.health;
            // Either one or two such hits is accepted.
            Assert.True(Mathf.Abs(lost - hit) < 0.01f || Mathf.Abs(lost - 2f * hit) < 0.01f, $"lost {lost}, expected {hit}");
        }

        // Job 3: the boss squad populator adds credit to its director and sounds the end.
        [Fact]
        public void BossSquadPopulatorAddsCreditByDifficultyAndPlaysItsEndSound()
        {
            Run run = TestHost.NewRun();
            var go = new GameObject("BossSquad");
            go.AddComponent<CreatePickupDroplet>();
            var populator = go.AddComponent<BossSquadPopulator>();
            populator.target = go.AddComponent<CombatDirector>();
            // The coefficient is set after the run starts and before Begin reads it. With 4, the
            // expected credit is 1200.
            run.compensatedDifficultyCoefficient = 4f;

            populator.Begin();
            // Begin is followed at once by End, so both the credit and the end sound come out of
            // one call pair.
            populator.End();

            Assert.Equal(1200f, populator.target.monsterCredit);
            // The last posted sound event must be the completion sound.
            Assert.Equal("Play_UI_teleporter_event_complete", AkSoundEngine.PostedEvents.Last());
        }

        // Job 4: the loose relic placed on stages gives the relic item, once.
        [Fact]
        public void LooseRelicGivesTheRelicItemWhenPickedUp()
        {
            TestHost.NewRun();
            // The loose relic goes 4 m along z.
            GameObject loose = ShatteredWorld.Place(VF2ContentPackProvider.iscLooseRelic, new Vector3(0f, 0f, 4f));
            Interactor hands = BatteryWorld.Hands();
            Assert.Equal("Investigate", loose.GetComponent<GenericInteraction>().GetContextString(hands));

            // The second interaction must not give a second drop; the single-drop check below
            // depends on it.
            hands.AttemptInteraction(loose);
            hands.AttemptInteraction(loose);

            PickupDropletController drop = Assert.Single(PickupDropletController.instances);
            // Land finishes the droplet's flight, and AttemptGrant hands its pickup to the first
            // player.
            drop.Land().AttemptGrant(TestHost.Player());
            Assert.Equal(1, TestHost.Player().inventory.GetItemCount(Relic));
            // The relic model on the loose relic is hidden after it has been taken.
            Assert.False(loose.transform.Find("Relic").gameObject.activeSelf);
        }
    }
}
