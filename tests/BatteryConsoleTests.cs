/*
 * Drives the battery console prefab through a live run: each test starts a fresh run with
 * TestHost, places the console with BatteryWorld.NewConsole, gives the first player items and uses
 * the console through that player's Interactor. It then checks the console's remaining count, its
 * stage order controller, inventories, droplets, the portal and the scene reached. The console
 * starts at four required cells, and each insertion takes one off, so the expected counts below
 * are four minus the cells inserted. Tests that switch to client-only networking or change a
 * global set it back before they end: ShareSuite in a finally, and the Command artifact at the end
 * of its test.
 */
using System.Linq;
using ForgottenRelics;
using RoR2;
using RoR2.UI;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Order = PriraTix.StageOrderController.StageProgressType;

namespace PriraTix.Tests
{
    /// <summary>A run with the battery console placed in its stage, and players with items.</summary>
    public static class BatteryWorld
    {
        /// <summary>
        /// Every use in these tests goes through the player's Interactor, so the console sees the
        /// same interactor argument that GetInteractability and GetContextString receive.
        /// </summary>
        public static Interactor Hands(int i = 0) => TestHost.Player(i).GetComponent<Interactor>();
        /// <summary>
        /// Adds count copies of the item to one player's inventory; with no player given, that is
        /// the first player.
        /// </summary>
        public static void Give(ItemDef item, int count = 1, int player = 0) => TestHost.Player(player).inventory.GiveItem(item, count);

        /// <summary>The console as its stage holds it: under a parent object, spawned, started.</summary>
        public static BatteryContainerInteraction NewConsole()
        {
            // The console is instantiated under a parent object, as in its stage, so effects
            // played on the parent can be checked; the completion sound test looks for its event
            // on console.transform.parent.
            var room = new GameObject("BatteryRoom");
            GameObject go = Object.Instantiate(VF2ContentPackProvider.bundle.LoadAsset<GameObject>("BatterySource"), room.transform);
            // Spawning the scene's network objects and then running one frame leaves the console
            // spawned and started before any test reads or uses it.
            Network.SpawnSceneObjects();
            Engine.Frame();
            return go.GetComponent<BatteryContainerInteraction>();
        }

        /// <summary>
        /// The opened portal is the first child under portalTarget; null means no portal was
        /// spawned, which the client test expects.
        /// </summary>
        public static GameObject Portal(BatteryContainerInteraction c) =>
            c.portalTarget.transform.childCount > 0 ? c.portalTarget.transform.GetChild(0).gameObject : null;
    }

    public class BatteryConsoleTests
    {
        /// <summary>
        /// The Fuel Cell is the EquipmentMagazine item; most tests insert this cell.
        /// </summary>
        static readonly ItemDef Fuel = RoR2Content.Items.EquipmentMagazine;

        // Job 1: each use takes one cell, in order Fuel Cell, Lysate Cell, Egocentrism; the last
        // two shift the stage order console to Void or Lunar.
        [Theory]
        [InlineData("EquipmentMagazine", Order.Normal)]
        [InlineData("EquipmentMagazineVoid", Order.Void)]
        [InlineData("LunarSun", Order.Lunar)]
        public void InsertingTakesOneCellAndShiftsTheOrderForVoidAndLunarCells(string cell, Order order)
        {
            // Each case gives two of one cell, so the checks below show that one use takes exactly
            // one (2 becomes 1) and that required drops from 4 to 3.
            TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            ItemDef def = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(cell));
            BatteryWorld.Give(def, 2);

            BatteryWorld.Hands().AttemptInteraction(console.gameObject);

            Assert.Equal(1, TestHost.Player().inventory.GetItemCount(def));
            Assert.Equal(3, console.required);
            // progressType is stored as an int, so the expected Order value is cast for the
            // comparison.
            Assert.Equal((int)order, console.stageOrderController.progressType);
            // The context string stays the same whichever cell was inserted.
            Assert.Equal("Replace Fuel Cells", console.GetContextString(BatteryWorld.Hands()));
        }

        [Fact]
        public void FuelCellsGoFirstThenLysateThenEgocentrism()
        {
            TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            BatteryWorld.Give(Fuel);
            BatteryWorld.Give(DLC1Content.Items.EquipmentMagazineVoid);
            BatteryWorld.Give(DLC1Content.Items.LunarSun);
            Inventory inv = TestHost.Player().inventory;

            // With one of each cell, the first use takes the Fuel Cell and leaves the others,
            // giving counts 0, 1, 1.
            BatteryWorld.Hands().AttemptInteraction(console.gameObject);
            Assert.Equal(new[] { 0, 1, 1 }, new[] { inv.GetItemCount(Fuel), inv.GetItemCount(DLC1Content.Items.EquipmentMagazineVoid), inv.GetItemCount(DLC1Content.Items.LunarSun) });
            // The second use passes over the spent Fuel Cell and takes the Lysate Cell, and
            // Egocentrism is left; two insertions leave required at 4 - 2 = 2.
            BatteryWorld.Hands().AttemptInteraction(console.gameObject);
            Assert.Equal(0, inv.GetItemCount(DLC1Content.Items.EquipmentMagazineVoid));
            Assert.Equal(1, inv.GetItemCount(DLC1Content.Items.LunarSun));
            Assert.Equal(2, console.required);
        }

        [Fact]
        public void NothingToInsertIsConditionsNotMetAndTakesNothing()
        {
            TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            // Green scrap is not a cell, so without Command there is nothing the console can take.
            BatteryWorld.Give(RoR2Content.Items.ScrapGreen, 3);

            // The console reports ConditionsNotMet rather than Disabled, and a use attempted
            // anyway changes nothing: required stays 4 and all 3 scrap remain.
            Assert.Equal(Interactability.ConditionsNotMet, console.GetInteractability(BatteryWorld.Hands()));
            BatteryWorld.Hands().AttemptInteraction(console.gameObject);
            Assert.Equal(4, console.required);
            Assert.Equal(3, TestHost.Player().inventory.GetItemCount(RoR2Content.Items.ScrapGreen));
        }

        [Fact]
        public void UnderCommandEachSlotTakesTwoGreenItems()
        {
            TestHost.NewRun();
            // Command is enabled before the console is created, so the console exists under
            // Command from the start; it is switched off again at the end of the test.
            RunArtifactManager.instance.SetArtifactEnabledServer(RoR2Content.Artifacts.commandArtifactDef, true);
            var console = BatteryWorld.NewConsole();
            BatteryWorld.Give(RoR2Content.Items.ScrapGreen);
            // A single green item is not enough, because a slot needs two.
            Assert.Equal(Interactability.ConditionsNotMet, console.GetInteractability(BatteryWorld.Hands()));

            // Three greens in total: the slot takes two and leaves one Tier2 item, and required
            // drops to 3.
            BatteryWorld.Give(RoR2Content.Items.ScrapGreen, 2);
            BatteryWorld.Hands().AttemptInteraction(console.gameObject);

            Assert.Equal(3, console.required);
            Assert.Equal(1, TestHost.Player().inventory.GetTotalItemCountOfTier(ItemTier.Tier2));
            RunArtifactManager.instance.SetArtifactEnabledServer(RoR2Content.Artifacts.commandArtifactDef, false);
        }

        [Fact]
        public void VolatileBatteryFillsEverySlotAndDropsOneFuelCellPerSlotAlreadyFilled()
        {
            TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            // One Fuel Cell goes in first, so one slot is already filled when the Volatile Battery
            // is used.
            BatteryWorld.Give(Fuel);
            BatteryWorld.Hands().AttemptInteraction(console.gameObject);
            TestHost.Player().inventory.SetEquipmentIndex(RoR2Content.Equipment.QuestVolatileBattery.equipmentIndex);

            // Holding the Volatile Battery makes the console Available even though the inventory
            // has no cells.
            Assert.Equal(Interactability.Available, console.GetInteractability(BatteryWorld.Hands()));
            BatteryWorld.Hands().AttemptInteraction(console.gameObject);

            // The battery is used up, every slot is filled (required 0) and the console activates;
            // the single droplet is one Fuel Cell, for the one slot that was filled before.
            Assert.Equal(EquipmentIndex.None, TestHost.Player().inventory.currentEquipmentIndex);
            Assert.Equal(0, console.required);
            Assert.True(console.activated);
            PickupDropletController drop = Assert.Single(PickupDropletController.instances);
            Assert.Equal(PickupCatalog.FindPickupIndex(Fuel.itemIndex), drop.pickupIndex);
        }

        [Fact]
        public void TheCountRoundTripsToAnotherInstanceAndAClientActivatesAtZero()
        {
            TestHost.NewRun();
            var server = BatteryWorld.NewConsole();
            var copy = BatteryWorld.NewConsole();
            BatteryWorld.Give(Fuel);
            BatteryWorld.Hands().AttemptInteraction(server.gameObject);

            // A delta write (initialState false) must report a change after the insertion, and the
            // second console reads required 3 from it.
            var delta = new NetworkWriter();
            Assert.True(server.OnSerialize(delta, false));
            copy.OnDeserialize(new NetworkReader(delta.ToArray()), false);
            Assert.Equal(3, copy.required);

            // Networkrequired sets the synced count; 0 is a full console.
            server.Networkrequired = 0;
            // A full-state write read while the network is client-only must activate the copy and
            // show its exit effect by itself, yet leave the portal to the server, so Portal(copy)
            // stays null.
            var full = new NetworkWriter();
            server.OnSerialize(full, true);
            try
            {
                // The finally restarts host mode, so later tests run as a host again.
                Network.StartClientOnly();
                copy.OnDeserialize(new NetworkReader(full.ToArray()), true);
                Engine.Frame();
                Assert.True(copy.activated);
                Assert.True(copy.exitEffect.activeSelf);
                Assert.Null(BatteryWorld.Portal(copy));
            }
            finally { Network.StartHost(); }
        }

        // Job 2: a player who dies out of lives has their cells fed in; the hook lives as long as
        // the console.
        [Fact]
        public void DeadPlayerOutOfLivesFeedsTheirCellsThroughTheDeathHook()
        {
            TestHost.NewRun();
            // Hooks on OnDeathStart are counted before the console exists, so the test can show
            // that creating it adds exactly one hook and destroying it removes that hook.
            int hooks = Hooks.Count("RoR2.CharacterBody::OnDeathStart");
            var console = BatteryWorld.NewConsole();
            Assert.Equal(hooks + 1, Hooks.Count("RoR2.CharacterBody::OnDeathStart"));
            // Two Fuel Cells and one Egocentrism make three cells, so the death should leave
            // required at 4 - 3 = 1 and none of those items in the inventory.
            BatteryWorld.Give(Fuel, 2);
            BatteryWorld.Give(DLC1Content.Items.LunarSun);
            CharacterBody body = TestHost.Player();

            // The frame after Suicide lets the death hook feed the dead player's cells into the
            // console.
            body.healthComponent.Suicide();
            Engine.Frame();

            Assert.Equal(1, console.required);
            Assert.Equal(0, body.inventory.GetItemCount(Fuel) + body.inventory.GetItemCount(DLC1Content.Items.LunarSun));
            // DestroyImmediate removes the console at once, so the hook count can be checked on
            // the next line without waiting for a frame.
            Object.DestroyImmediate(console.gameObject);
            Assert.Equal(hooks, Hooks.Count("RoR2.CharacterBody::OnDeathStart"));
        }

        // Job 3: full, the console opens the static portal to the run's next stage.
        [Fact]
        public void FullConsoleOpensTheStaticPortalToTheNextStage()
        {
            Run run = TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            // Four Fuel Cells and four uses fill every slot.
            BatteryWorld.Give(Fuel, 4);
            for (int i = 0; i < 4; i++) BatteryWorld.Hands().AttemptInteraction(console.gameObject);

            GameObject portal = BatteryWorld.Portal(console);
            // The (Clone) name shows the portal was instantiated from the VF2StaticPortal prefab;
            // it must sit at portalTarget and carry a non-empty netId, so it was network-spawned.
            Assert.Equal("VF2StaticPortal(Clone)", portal.name);
            Assert.Equal(console.portalTarget.transform.position, portal.transform.position);
            Assert.False(portal.GetComponent<NetworkIdentity>().netId.IsEmpty());
            Assert.True(console.exitEffect.activeSelf);
            Assert.True(console.GetComponentInChildren<Animator>().GetBool("Triggered"));
            // The completion sound is posted on the console's parent object, which is why
            // NewConsole places the console under one.
            Assert.Contains(AkSoundEngine.PlayingEvents, e => e.eventName == "Play_UI_teleporter_event_complete" && e.gameObject == console.transform.parent.gameObject);
            // Once full, the console is Disabled rather than ConditionsNotMet.
            Assert.Equal(Interactability.Disabled, console.GetInteractability(BatteryWorld.Hands()));

            // The next stage is read before Begin because entering the exit changes the current
            // scene; the exit must land on the stage the run had already picked.
            SceneDef next = run.nextStageScene;
            portal.GetComponent<SceneExitController>().Begin();
            Assert.Equal(next, SceneCatalog.currentSceneDef);
        }

        // Job 4: the objective panel counts the inserted batteries while the console collects
        // objectives, and drops the line when the console is full.
        [Fact]
        public void ObjectivePanelShowsBatteriesInserted()
        {
            TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            var panel = new GameObject("Objectives").AddComponent<ObjectivePanelController>();
            panel.currentMaster = TestHost.Player().master;
            // OnAddObjective is called directly so the console adds its line; after one insertion
            // the line reads 1/4.
            console.OnAddObjective();
            BatteryWorld.Give(Fuel, 4);
            BatteryWorld.Hands().AttemptInteraction(console.gameObject);

            panel.Refresh();
            Assert.Equal(new[] { "Charge the Fuel Bank (1/4)" }, panel.objectiveStrings);

            // Three more insertions fill the console, and the line is gone after the next refresh.
            for (int i = 0; i < 3; i++) BatteryWorld.Hands().AttemptInteraction(console.gameObject);
            panel.Refresh();
            Assert.Empty(panel.objectiveStrings);
        }

        // Job 5: the old teleporter hands out batteries; with ShareSuite it fills the console.
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 1)]
        [InlineData(true, 2)]
        public void GiveBatteryCountsDownWithShareSuiteAndTwoPlayersElseRaisesItsEvent(bool shareSuite, int players)
        {
            // Only ShareSuite with two players is the direct case, in which GiveBattery fills the
            // console itself instead of raising onBegin; the other two cases raise the event and
            // leave the console alone.
            TestHost.NewRun(players);
            var console = BatteryWorld.NewConsole();
            var source = new GameObject("OldTeleporter");
            var give = source.AddComponent<GiveBattery>();
            give.target = console;
            int raised = 0;
            give.onBegin = new UnityEngine.Events.UnityEvent();
            give.onBegin.AddListener(() => raised++);
            // The hand-in goes through a GenericInteraction whose activation calls
            // GiveBattery.Begin by name, as wired on an object in a stage.
            var activate = source.AddComponent<GenericInteraction>();
            activate.onActivation.persistentCalls.Add(new UnityEngine.Events.PersistentCall(give, "Begin"));
            // isInstalledShareSuite is a static flag and is reset in the finally.
            Main.isInstalledShareSuite = shareSuite;
            try
            {
                bool direct = shareSuite && players > 1;
                // The console is set one short of full, so a single direct battery brings required
                // to 0 and activates it.
                console.Networkrequired = 1;
                BatteryWorld.Hands().AttemptInteraction(source);
                Assert.Equal(direct ? 0 : 1, raised);
                Assert.Equal(direct ? 0 : 1, console.required);
                Assert.Equal(direct, console.activated);
                // A hand-in after the console is full does not begin it again.
                BatteryWorld.Hands().AttemptInteraction(source);
                Assert.Equal(direct ? 0 : 1, console.required);
                // In the direct case the second hand-in still leaves exactly one portal; otherwise
                // the console was never filled and has none.
                Assert.Equal(direct ? 1 : 0, console.portalTarget.transform.childCount);
            }
            finally { Main.isInstalledShareSuite = false; }
        }

        // Job 6: the droplet names its pickup by type, on the server only.
        [Theory]
        [InlineData(DropletTypes.FuelCell, "EquipmentMagazine")]
        [InlineData(DropletTypes.Relic, "RelicOfVolatility")]
        [InlineData(DropletTypes.RelicEmpty, "EmptyRelic")]
        [InlineData(DropletTypes.SagesBook, "SagesBook")]
        [InlineData(DropletTypes.None, null)]
        public void CreatePickupDropletDropsItsTypeAtItsTarget(DropletTypes type, string item)
        {
            TestHost.NewRun();
            var go = new GameObject("Dropper");
            var dropper = go.AddComponent<CreatePickupDroplet>();
            dropper.dropType = type;
            dropper.dropTarget = new GameObject("Target").transform;
            // The target is placed away from the origin, so the position check shows that the
            // droplet was put at the target.
            dropper.dropTarget.position = new Vector3(3f, 1f, 2f);

            // On the host, Begin makes exactly one droplet; type None still makes one, holding
            // PickupIndex.none.
            dropper.Begin(true);

            PickupDropletController drop = Assert.Single(PickupDropletController.instances);
            Assert.Equal(item == null ? PickupIndex.none : PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(item)), drop.pickupIndex);
            Assert.Equal(dropper.dropTarget.position, drop.transform.position);
            try
            {
                // While the network is client-only, Begin makes no droplet, so only the one from
                // the host call remains.
                Network.StartClientOnly();
                dropper.Begin(true);
                Assert.Single(PickupDropletController.instances);
            }
            finally { Network.StartHost(); }
        }

        // Job 7: the stage order console cycles the run's order flags; a Lunar or Void choice
        // sends the exit to moon2 or voidstage.
        [Fact]
        public void StageOrderConsoleCyclesNormalRandomReversedRepeating()
        {
            Run run = TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            GameObject button = console.stageOrderController.gameObject;
            // flags[i] belongs to Order value i + 1, so Normal (0) expects no flag and every other
            // order expects only its own flag; the loop shows that presses cycle Random, Reversed,
            // Repeating and then back to Normal.
            string[] flags = { "VF2RandomRandomOrder", "VF2ReversedStageOrder", "VF2RepeatingStageOrder" };
            foreach (Order expected in new[] { Order.Random, Order.Reversed, Order.Repeating, Order.Normal })
            {
                BatteryWorld.Hands().AttemptInteraction(button);
                Assert.Equal((int)expected, console.stageOrderController.progressType);
                Assert.Equal(flags.Where((f, i) => i + 1 == (int)expected), flags.Where(run.GetEventFlag));
            }
        }

        // Reversed, the exit maps the current stage's order, not the next stage already picked.
        [Fact]
        public void ReversedOrderExitGoesToTheMirroredStage()
        {
            // The run starts on frozenwall, and two presses move the order from Normal through
            // Random to Reversed before the console is filled.
            TestHost.NewRun(1, "frozenwall");
            var console = BatteryWorld.NewConsole();
            for (int i = 0; i < 2; i++) BatteryWorld.Hands().AttemptInteraction(console.stageOrderController.gameObject);
            BatteryWorld.Give(Fuel, 4);
            for (int i = 0; i < 4; i++) BatteryWorld.Hands().AttemptInteraction(console.gameObject);

            BatteryWorld.Portal(console).GetComponent<SceneExitController>().Begin();

            // Stage order 2 is the mirror of the current stage; mirroring the next stage that was
            // already picked would give a different stage.
            Assert.Equal(2, SceneCatalog.currentSceneDef.stageOrder);
        }

        [Theory]
        [InlineData("LunarSun", "moon2")]
        [InlineData("EquipmentMagazineVoid", "voidstage")]
        public void LunarOrVoidChoiceSendsTheExitThere(string cell, string scene)
        {
            TestHost.NewRun();
            var console = BatteryWorld.NewConsole();
            // Four of the same cell are inserted, and the Lunar or Void cell sets the order as the
            // first test shows, so the exit goes to moon2 or voidstage, compared by cachedName.
            BatteryWorld.Give(ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(cell)), 4);
            for (int i = 0; i < 4; i++) BatteryWorld.Hands().AttemptInteraction(console.gameObject);

            BatteryWorld.Portal(console).GetComponent<SceneExitController>().Begin();

            Assert.Equal(scene, SceneCatalog.currentSceneDef.cachedName);
        }
    }
}
