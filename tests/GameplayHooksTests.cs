/*
 * Drives FRHooks' handlers through the game calls they hook, and checks each outcome on a fresh
 * run from TestHost.NewRun. Several tests change static VF2ConfigManager entries or shared content
 * such as the hazards card selection. They restore these in finally blocks, because the values
 * outlive the test and the next test reads them. Stage population goes through Hooked: it finds an
 * rng seed that gives the wanted rolls, then lets a SceneDirector populate the stage over two
 * frames.
 */
using System;
using System.Linq;
using BTEntityStates.BellTower;
using EntityStates;
using ForgottenRelics;
using RoR2;
using RoR2.UI;
using StandIn;
using UnityEngine;
using Xunit;

namespace PriraTix.Tests
{
    /// <summary>FRHooks' handlers, reached through the game methods and events they hook, on the
    /// FRHooks that joins each run as the expansion's run behaviour.</summary>
    public class GameplayHooksTests
    {
        /// <summary>
        /// Scrap is given in both cases, so only the Sages Book differs. With the book, the run's
        /// own seed is expected in sagesBookSeed after BeginGameOver. Without it the value stays 0,
        /// which the finally block also restores for later tests.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GameOverSavesTheSeedOnlyWhenAPlayerHoldsTheSagesBook(bool holdsBook)
        {
            Run run = TestHost.NewRun();
            VF2ConfigManager.sagesBookSeed.Value = 42;
            try
            {
                TestHost.Player(0).inventory.GiveItem(RoR2Content.Items.ScrapWhite, 1);
                if (holdsBook) TestHost.Player(0).inventory.GiveItem(VF2ContentPackProvider.sagesBookDef, 1);
                run.BeginGameOver(ScriptableObject.CreateInstance<GameEndingDef>());
                Assert.Equal(holdsBook ? run.seed : 0UL, VF2ConfigManager.sagesBookSeed.Value);
            }
            finally { VF2ConfigManager.sagesBookSeed.Value = 0; }
        }

        [Theory]
        [InlineData("", "golemplains", "goolake foggyswamp drybasin")]
        [InlineData("VF2RepeatingStageOrder", "golemplains", "golemplains")]
        [InlineData("VF2ReversedStageOrder VF2RepeatingStageOrder", "golemplains", "skymeadow slumberingsatellite")]
        [InlineData("VF2ReversedStageOrder", "goolake", "golemplains blackbeach")]
        [InlineData("VF2RandomRandomOrder VF2ReversedStageOrder VF2RepeatingStageOrder", "golemplains", "*")]
        public void StagePickFollowsTheRunsEventFlags(string flags, string stage, string expected)
        {
            Run run = TestHost.NewRun(1, stage);
            foreach (string flag in flags.Split(' ', StringSplitOptions.RemoveEmptyEntries)) run.SetEventFlag(flag);
            // A fixed seed makes the 60 picks repeatable. From golemplains, the plain order is
            // expected to give goolake, foggyswamp and drybasin, while the repeating flag gives
            // golemplains itself. The RandomRandom flag is expected to cover every valid stage.
            run.nextStageRng = new Xoroshiro128Plus(7);
            var picked = new System.Collections.Generic.HashSet<string>();
            for (int i = 0; i < 60; i++)
            {
                // As at the stage's start: the scene the run went to is still its next stage scene.
                run.nextStageScene = SceneCatalog.currentSceneDef;
                // Because nextStageScene is reset before each call, every pick starts from the
                // same state instead of chaining from the previous pick.
                run.PickNextStageSceneFromCurrentSceneDestinations();
                picked.Add(run.nextStageScene.cachedName);
            }
            // For the '*' case, a valid stage is one that has destinations and may be picked at
            // random. Both sides are sorted because a HashSet keeps no order.
            var allValid = SceneCatalog.allStageSceneDefs.Where(s => s.hasAnyDestinations && s.validForRandomSelection).Select(s => s.cachedName);
            Assert.Equal((expected == "*" ? allValid : expected.Split(' ')).OrderBy(n => n), picked.OrderBy(n => n));
        }

        /// <summary>
        /// Cases: a tar holder healed by 30 gets nothing, and a plain holder gets the full 30. A
        /// tar holder that lands a 100-damage hit at proc 0.5 is expected to gain 5, and only that
        /// lifesteal case puts ClayGoo on the victim. isHealTar must be false again after either
        /// path.
        /// </summary>
        [Theory]
        [InlineData(true, false, 0f)]
        [InlineData(false, false, 30f)]
        [InlineData(true, true, 5f)]
        public void HealsOnATarHolderAreCutToZeroButItsOwnLifesteal(bool holdsTar, bool lifesteal, float healed)
        {
            TestHost.NewRun(2);
            CharacterBody holder = TestHost.Player(0), other = TestHost.Player(1);
            if (holdsTar) holder.inventory.GiveItem(VF2ContentPackProvider.essenceOfTarDef, 1);
            holder.healthComponent.health = 50f;
            if (lifesteal) other.healthComponent.TakeDamage(new DamageInfo { attacker = holder.gameObject, damage = 100f, procCoefficient = 0.5f });
            else holder.healthComponent.Heal(30f, default);
            Assert.Equal(50f + healed, holder.healthComponent.health, 3);
            Assert.Equal(lifesteal, other.HasBuff(RoR2Content.Buffs.ClayGoo));
            Assert.False(Main.isHealTar);
        }

        [Fact]
        public void TarOverlayFollowsTheItemOnTheModel()
        {
            TestHost.NewRun();
            CharacterBody body = TestHost.Player(0);
            CharacterModel model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            body.inventory.GiveItem(VF2ContentPackProvider.essenceOfTarDef, 1);
            // Only the first activeOverlayCount entries of currentOverlays are live, so the array
            // is cut to that count before comparing. Removing the single stack should leave no
            // overlay.
            Assert.Equal(new[] { VF2ContentPackProvider.essenceOfTarOverlay }, model.currentOverlays.Take(model.activeOverlayCount));
            body.inventory.RemoveItem(VF2ContentPackProvider.essenceOfTarDef, 1);
            Assert.Equal(0, model.activeOverlayCount);
        }

        [Theory]
        [InlineData(false, "PLAYER_TARDEATH_QUOTE")]
        [InlineData(true, "PLAYER_TARCORRUPTION_QUOTE")]
        public void TarBornPlayerGetsTarHealthBarAndDeathQuote(bool corrupted, string quote)
        {
            TestHost.NewRun(2);
            CharacterBody body = TestHost.Player(0);
            body.inventory.GiveItem(VF2ContentPackProvider.essenceOfTarDef, 1);
            if (corrupted) body.inventory.GiveItem(VF2ContentPackProvider.tarCorruptionHiddenDef, 1);
            // The name is read before the body dies, since the quote is checked to be formatted
            // with it and to start with it.
            string name = body.GetUserName();
            HealthBar bar = new GameObject("HealthBar").AddComponent<HealthBar>();
            bar.source = body.healthComponent;
            // One frame lets the bar take its colour from the source. The bar is then destroyed so
            // it does not linger into the damage step.
            Engine.Frame();
            Assert.Equal((Color)new Color32(90, 0, 0, 255), bar.barInfoCollection.instantHealthbarInfo.color);
            UnityEngine.Object.Destroy(bar.gameObject);

            // 1000 damage from the other player kills the body, which must post a tar quote as the
            // newest chat line. The corruption item switches it from the death quote to the
            // corruption quote.
            body.healthComponent.TakeDamage(new DamageInfo { attacker = TestHost.Player(1).gameObject, damage = 1000f });
            Assert.Equal(Language.GetStringFormatted(quote, name), Chat.log.Last());
            Assert.StartsWith(name, Chat.log.Last());
        }

        /// <summary>
        /// Worked cases: proc 1 on a warded body drops to 0.25, an unwarded body keeps 1, and proc
        /// 0 stays 0. The assert reads the same DamageInfo object that was passed in, so the
        /// handler is expected to change it in place.
        /// </summary>
        [Theory]
        [InlineData(true, 1f, 0.25f)]
        [InlineData(false, 1f, 1f)]
        [InlineData(true, 0f, 0f)]
        public void HitsOnASanctumWardedBodyKeepAQuarterOfTheirProcCoefficient(bool warded, float proc, float kept)
        {
            TestHost.NewRun(2);
            CharacterBody victim = TestHost.Player(1);
            if (warded) victim.AddBuff(VF2ContentPackProvider.sanctumWispWard);
            var hit = new DamageInfo { attacker = TestHost.Player(0).gameObject, damage = 1f, procCoefficient = proc };
            victim.healthComponent.TakeDamage(hit);
            Assert.Equal(kept, hit.procCoefficient);
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 2)]
        public void TempStunInterruptsIntoDelayedSpawnAndLosesTwoStacks(bool disabled, int left)
        {
            TestHost.NewRun();
            CharacterBody body = Monsters.Spawn(VF2ContentPackProvider.frostWispMaster, Vector3.zero);
            EntityStateMachine machine = Monsters.Machine(body);
            // The config value is restored in finally because it is static and shared with other
            // tests. With the monolith enabled, both stacks are expected to be consumed and the
            // state machine queued into BTMinionDelayedSpawn. With it disabled, both stacks stay.
            bool was = VF2ConfigManager.disableBrassMonolith.Value;
            VF2ConfigManager.disableBrassMonolith.Value = disabled;
            try { body.inventory.GiveItem(VF2ContentPackProvider.itemTempStun, 2); }
            finally { VF2ConfigManager.disableBrassMonolith.Value = was; }
            Assert.Equal(left, body.inventory.GetItemCount(VF2ContentPackProvider.itemTempStun));
            Assert.Equal(!disabled, machine.nextState is BTMinionDelayedSpawn);
        }

        [Fact]
        public void DeployableSlot1219IsCappedAtFour()
        {
            TestHost.NewRun();
            CharacterMaster master = TestHost.Player(0).master;
            // Five deployables go into the same slot, but the count is expected to stop at four.
            for (int i = 0; i < 5; i++) master.AddDeployable(new GameObject("Deployable").AddComponent<Deployable>(), (DeployableSlot)1219);
            Assert.Equal(4, master.GetDeployableCount((DeployableSlot)1219));
        }

        /// <summary>
        /// With no clears nothing rolls. With one clear, a haven roll of 11 places the shattered
        /// teleporter and loose relic, while 12 does not. With two clears, a shrine roll of 4
        /// places the Sages shrine at a cost of 25 scaled by difficulty, and 5 does not. A nonzero
        /// saved seed blocks the shrine even on a roll of 4.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, 0UL, false, false)]
        [InlineData(1, 11, 0, 0UL, true, false)]
        [InlineData(1, 12, 0, 0UL, false, false)]
        [InlineData(2, 50, 4, 0UL, false, true)]
        [InlineData(2, 50, 5, 0UL, false, false)]
        [InlineData(2, 50, 4, 99UL, false, false)]
        public void PopulatedStageGetsHavenEntranceAndSagesShrineOnTheirRolls(int clears, int havenRoll, int shrineRoll, ulong savedSeed, bool haven, bool shrine)
        {
            Run run = TestHost.NewRun();
            run.stageClearCount = clears;
            VF2ConfigManager.sagesBookSeed.Value = savedSeed;
            // SceneDirector seeds its own rng from the stage rng, then FRHooks rolls the stage rng.
            run.stageRng = new Xoroshiro128Plus(Hooked.SeedWhere(r =>
            {
                // This draw matches the director's own draw, so the RangeInt calls that follow see
                // the same values the hooks will roll.
                r.Next();
                // The haven roll is checked only from one clear and the shrine roll only from two,
                // matching which rolls each case expects to happen.
                return (clears < 1 || r.RangeInt(0, 100) == havenRoll) && (clears < 2 || r.RangeInt(0, 100) == shrineRoll);
            }));
            try { Hooked.PopulateStage(); }
            finally { VF2ConfigManager.sagesBookSeed.Value = 0; }
            Assert.Equal(haven, GameObject.Find("ShatteredTeleporter(Clone)") != null);
            Assert.Equal(haven, GameObject.Find("LooseRelic(Clone)") != null);
            PurchaseInteraction sages = GameObject.Find("SagesShrine(Clone)")?.GetComponent<PurchaseInteraction>();
            Assert.Equal(shrine, sages != null);
            if (shrine) Assert.Equal(run.GetDifficultyScaledCost(25), sages.cost);
        }

        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, true, false)]
        [InlineData(false, false, false)]
        public void PopulatedStageGetsHazardsUnlessDisabledOrWithoutTeleporter(bool disabled, bool teleporterCard, bool placed)
        {
            // Seed 3 fixes the stage rng. The test card costs 10 credits and is the only addition
            // to category 0 of dccsHazards. The original card array is put back in finally, so
            // later tests see the shared selection unchanged.
            TestHost.NewRun().stageRng = new Xoroshiro128Plus(3);
            new GameObject("StageInfo").AddComponent<ClassicStageInfo>();
            var card = ScriptableObject.CreateInstance<InteractableSpawnCard>();
            card.prefab = TestBodies.Prefab("TestHazard", typeof(UnityEngine.Networking.NetworkIdentity));
            card.directorCreditCost = 10;
            DirectorCardCategorySelection hazards = VF2ContentPackProvider.dccsHazards;
            DirectorCard[] before = hazards.categories[0].cards;
            hazards.AddCard(0, new DirectorCard { spawnCard = card, selectionWeight = 1 });
            bool was = VF2ConfigManager.disableHazards.Value;
            VF2ConfigManager.disableHazards.Value = disabled;
            try { Hooked.PopulateStage(teleporterCard); }
            finally
            {
                VF2ConfigManager.disableHazards.Value = was;
                hazards.categories[0].cards = before;
            }
            // The hazard is expected only when hazards are enabled and the director had a
            // teleporter card.
            Assert.Equal(placed, GameObject.Find("TestHazard(Clone)") != null);
        }

        /// <summary>
        /// With aim weight 0.5 and angles of pitch 35 and yaw -67.5, a golem model is expected to
        /// read 0.375 for both cycles after a frame, while mdlCommandoDualies keeps 0.25.
        /// </summary>
        [Theory]
        [InlineData("mdlGolem", 0.375f)]
        [InlineData("mdlCommandoDualies", 0.25f)]
        public void AimAnimatorRemapsPitchAndYawForEveryModelButCommandoDualies(string model, float cycle)
        {
            TestHost.NewRun();
            var go = new GameObject(model);
            Animator animator = go.AddComponent<Animator>();
            animator.SetFloat(AimAnimator.aimWeightHash, 0.5f);
            AimAnimator aim = go.AddComponent<AimAnimator>();
            aim.enableAimWeight = true;
            aim.currentLocalAngles = new AimAnimator.AimAngles { pitch = 35f, yaw = -67.5f };
            Engine.Frame();
            Assert.Equal(cycle, animator.GetFloat(AimAnimator.aimPitchCycleHash), 4);
            Assert.Equal(cycle, animator.GetFloat(AimAnimator.aimYawCycleHash), 4);
            UnityEngine.Object.Destroy(go);
        }
    }

    /// <summary>Seeds and stage population for the hook tests.</summary>
    static class Hooked
    {
        /// <summary>
        /// Tries seeds from 1 upward, giving the predicate a fresh generator for each, and returns
        /// the first seed that passes. It loops without end if no seed ever does.
        /// </summary>
        public static ulong SeedWhere(Func<Xoroshiro128Plus, bool> rolls)
        {
            for (ulong seed = 1; ; seed++) if (rolls(new Xoroshiro128Plus(seed))) return seed;
        }

        /// <summary>The server's scene director populates the stage (with a teleporter card or not).</summary>
        public static void PopulateStage(bool teleporterCard = true)
        {
            // The first frame lets pending run setup finish before the director exists. The second
            // lets the director start and populate the stage with whatever teleporter card it was
            // given.
            Engine.Frame();
            SceneDirector director = new GameObject("SceneDirector").AddComponent<SceneDirector>();
            if (teleporterCard)
            {
                var card = ScriptableObject.CreateInstance<InteractableSpawnCard>();
                card.prefab = TestBodies.Prefab("Teleporter", typeof(UnityEngine.Networking.NetworkIdentity));
                director.teleporterSpawnCard = card;
            }
            Engine.Frame();
        }
    }
}
