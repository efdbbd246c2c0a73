/*
 * Checks the prime scrap coin currency against the test host, each test starting a fresh run. The
 * run's PrimeScrapManager keeps per-user counts in userLookup. Count changes are checked by the
 * rise in queued client messages, or by switching to a client-only host and pumping those
 * messages. Droplet and inventory cases pin RoR2Application.rng to a seed picked by
 * Hooked.SeedWhere so the conversion roll lands as wanted. The HUD case builds a minimal HUD
 * prefab to see PrimeScrapUI attach beside MoneyText.
 */
using System.Linq;
using R2API;
using RoR2;
using RoR2.UI;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace PriraTix.Tests
{
    /// <summary>The prime scrap currency: coin pickups, the run's manager, its client sync, scrap
    /// turning into coins, and the HUD counter.</summary>
    public class PrimeScrapTests
    {
        /// <summary>
        /// Coins and Scraps line up by tier index, 0 to 3 being white, green, red and yellow scrap
        /// with the matching coin, so a theory's tier picks one from each.
        /// </summary>
        static PickupDef[] Coins => new[] { VF2ContentPackProvider.primeScrapDefT1, VF2ContentPackProvider.primeScrapDefT2, VF2ContentPackProvider.primeScrapDefT3, VF2ContentPackProvider.primeScrapDefBoss };
        static ItemDef[] Scraps => new[] { RoR2Content.Items.ScrapWhite, RoR2Content.Items.ScrapGreen, RoR2Content.Items.ScrapRed, RoR2Content.Items.ScrapYellow };

        [Fact]
        public void RunStartSpawnsTheManagerWhoseCountChangesGoToClients()
        {
            Run run = TestHost.NewRun();
            PrimeScrapManager manager = PrimeScrapManager.instance;
            Assert.Same(run.transform, manager.transform.parent);
            Assert.False(manager.GetComponent<NetworkIdentity>().netId.IsEmpty());

            // The four calls on id 5 raise the queued messages by four. The count traces 0, 4, 4 +
            // 3 = 7, 7 - 2 = 5, and one id is used throughout, so userLookup holds a single entry.
            int sent = Network.PendingClientMessages;
            Assert.Equal(0, manager.GetIDCoinCount(5));
            manager.SetIDCoinCount(5, 4);
            manager.AddIDCoinCount(5, 3);
            manager.SubtractIDCoinCount(5, 2);
            Assert.Equal(5, manager.GetIDCoinCount(5));
            Assert.Single(manager.userLookup);
            Assert.Equal(sent + 4, Network.PendingClientMessages);
        }

        [Fact]
        public void CountReachesTheClientsManagerThroughTheNetworkMessage()
        {
            TestHost.NewRun();
            PrimeScrapManager manager = PrimeScrapManager.instance;
            int sent = Network.PendingClientMessages;
            manager.AddIDCoinCount(9, 7);
            // The host's own client got it at once and did not send it on again.
            Assert.Equal(sent + 1, Network.PendingClientMessages);
            // In client-only mode the same manager stands for the remote client's. With userLookup
            // cleared, the 7 read after PumpClient can only come from the queued message.
            // StartHost in finally restores the host for later tests.
            Network.StartClientOnly();
            try
            {
                // The remote client's manager has had no update yet.
                manager.userLookup.Clear();
                Network.PumpClient();
                Assert.Equal(7, manager.GetIDCoinCount(9));
            }
            finally { Network.StartHost(); }
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, true)]
        [InlineData(2, true)]
        [InlineData(3, true)]
        [InlineData(0, false)]
        public void ScrapDropletTurnsIntoTheMatchingCoinOnItsRoll(int tier, bool hit)
        {
            TestHost.NewRun();
            PickupIndex scrap = PickupCatalog.FindPickupIndex(Scraps[tier].itemIndex);
            // SeedWhere returns a seed whose RangeInt(0, 10) falls below 1 exactly when hit is
            // true, so a hit is the one-in-ten outcome.
            RoR2Application.rng = new Xoroshiro128Plus(Hooked.SeedWhere(r => r.RangeInt(0, 10) < 1 == hit));
            PickupDropletController.CreatePickupDroplet(scrap, Vector3.zero, Vector3.up);
            Assert.Equal(hit ? Coins[tier].pickupIndex : scrap, PickupDropletController.instances.Last().pickupIndex);
        }

        [Theory]
        [InlineData(2, true, 20, 0)]
        [InlineData(2, false, 0, 2)]
        [InlineData(1, true, 0, 2)]
        public void GivenScrapTurnsIntoCoinsOfThePlayerWithMoreThanOnePlayer(int players, bool hit, int coins, int scrap)
        {
            // Two red scrap become 20 coins on player 0's id only with two players and a hit. With
            // one player, or on a miss, both scrap stay and no coins are added.
            TestHost.NewRun(players);
            Inventory inventory = TestHost.Player(0).inventory;
            ulong id = Util.LookUpBodyNetworkUser(TestHost.Player(0)).id.value;
            RoR2Application.rng = new Xoroshiro128Plus(Hooked.SeedWhere(r => r.RangeInt(0, 10) < 1 == hit));
            inventory.GiveItem(RoR2Content.Items.ScrapRed, 2);
            Assert.Equal(scrap, inventory.GetItemCount(RoR2Content.Items.ScrapRed));
            Assert.Equal(coins, PrimeScrapManager.instance.GetIDCoinCount(id));
        }

        [Fact]
        public void HudShowsTheCameraTargetsCountOnceItIsPositive()
        {
            TestHost.NewRun();
            ulong id = Util.LookUpBodyNetworkUser(TestHost.Player(0)).id.value;
            var template = new GameObject("HUD");
            HUD hudTemplate = template.AddComponent<HUD>();
            var moneyRoot = new GameObject("MoneyRoot");
            moneyRoot.AddComponent<RectTransform>();
            moneyRoot.transform.SetParent(template.transform);
            var moneyText = new GameObject("MoneyText");
            moneyText.transform.SetParent(moneyRoot.transform);
            hudTemplate.moneyText = moneyText.AddComponent<MoneyText>();
            // The cloned template becomes the HUD prefab the rig instantiates. PrimeScrapUI is
            // then looked up on the copy's MoneyRoot, the parent of MoneyText.
            GameObject hudPrefab = PrefabAPI.InstantiateClone(template, "HUD", false);
            Object.DestroyImmediate(template);

            CameraRigController rig = new GameObject("CameraRig").AddComponent<CameraRigController>();
            rig.hudPrefab = hudPrefab;
            rig.target = TestHost.Player(0).gameObject;
            Engine.Frame();
            PrimeScrapUI ui = rig.hud.moneyText.transform.parent.GetComponent<PrimeScrapUI>();
            Assert.Same(rig, ui.cameraRigController);
            Assert.Equal(id, ui.id);
            Assert.Null(ui.target);

            // The UI has no target while the count is zero. After the count is set to 3 and two
            // frames pass, its counter sits under the UI showing 3.
            PrimeScrapManager.instance.SetIDCoinCount(id, 3);
            Engine.Frame();
            Engine.Frame();
            Assert.Same(ui.transform, ui.target.transform.parent);
            Assert.Equal(3, ui.target.displayAmount);
            Object.Destroy(rig.hud.gameObject);
            Object.Destroy(rig.gameObject);
        }
    }
}
