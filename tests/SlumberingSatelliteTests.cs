/*
 * Tests the slumbering pedestals and the relic infuser. Paying a relic grants a profile unlock to
 * every player and replicates an activation that clients replay. An owned unlock makes a pedestal
 * start preactivated. An island rolls its rotation from the stage rng and spawns a pedestal for
 * the event, and four active pedestals end the event with a chat message. SatelliteHelpers caches
 * a network-registered pedestal prefab, spawns copies on the server, and pays one relic into each
 * pedestal. Two tests switch to client-only mode and back to host by hand.
 */
using System.Linq;
using System.Xml.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace PriraTix.Tests
{
    public class SlumberingSatelliteTests
    {
        static ItemDef Relic => VF2ContentPackProvider.relicOfVolatilityDef;

        [Fact]
        public void PayingARelicGrantsTheUnlockToEveryPlayerAndClientsReplayTheActivation()
        {
            // Two players, so the grant is checked on every network user and not only the payer.
            TestHost.NewRun(players: 2);
            SlumberingPedestalInteraction pedestal = SatelliteHelpers.Pedestal();
            int activated = 0;
            pedestal.actionActivated.AddListener(() => activated++);

            SatelliteHelpers.PayRelics(pedestal);

            Assert.Equal(0, TestHost.Player().inventory.GetItemCount(Relic));
            Assert.All(NetworkUser.readOnlyInstancesList, u => Assert.True(u.localUser.userProfile.HasUnlockable(pedestal.unlock)));
            // The activation event fires exactly once on the server.
            Assert.Equal(1, activated);
            Assert.Equal(Language.GetString("INTERACTIBLE_SLUMBERINGPEDESTAL_FINISHED"), Chat.log.Last());

            var state = new NetworkWriter();
            // A delta write, as a client already joined would receive it.
            pedestal.OnSerialize(state, false);
            Network.StartClientOnly();
            // A fresh client-side copy from the same prefab, with no state of its own yet.
            var clientCopy = Object.Instantiate(SatelliteHelpers.PedestalPrefab).GetComponent<SlumberingPedestalInteraction>();
            int replayed = 0;
            clientCopy.actionActivated.AddListener(() => replayed++);
            clientCopy.OnDeserialize(new NetworkReader(state.ToArray()), false);
            Engine.Frame();
            // Two frames give the client copy time to act on what it read.
            Engine.Frame();
            Network.StartHost();
            Assert.Equal(1, replayed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void APedestalWhoseUnlockIsOwnedStartsPreactivated(bool owned)
        {
            TestHost.NewRun();
            GameObject prefab = SatelliteHelpers.PedestalPrefab;
            // The unlock is granted before the pedestal exists, so the pedestal sees it in its
            // first frame.
            if (owned) LocalUserManager.GetFirstLocalUser().userProfile.GrantUnlockable(prefab.GetComponent<SlumberingPedestalInteraction>().unlock);
            var pedestal = Object.Instantiate(prefab).GetComponent<SlumberingPedestalInteraction>();
            int preactivated = 0;
            pedestal.actionPreactivated.AddListener(() => preactivated++);

            // The owned case is expected to produce exactly one preactivation and a synced flag;
            // the other case produces neither.
            Engine.Frame();

            Assert.Equal(owned, pedestal.syncPreActivated);
            Assert.Equal(owned ? 1 : 0, preactivated);
        }

        [Fact]
        public void IslandRollsItsRotationFromTheStageRngAndSpawnsItsPedestalForTheEvent()
        {
            TestHost.NewRun();
            // A fixed seed for the stage rng.
            Run.instance.stageRng = new Xoroshiro128Plus(42UL);
            // A second generator with the same seed gives the first value the island is expected
            // to draw.
            float expected = new Xoroshiro128Plus(42UL).RangeFloat(0f, 360f);
            var eventController = new GameObject("SatelliteEvent").AddComponent<SatelliteEventController>();
            var spawnTarget = new GameObject("PedestalSpot");
            spawnTarget.transform.position = new Vector3(4f, 5f, 6f);
            var island = new GameObject("Island").AddComponent<RandomIslandController>();
            island.eventController = eventController;
            island.pedestalPrefab = SatelliteHelpers.PedestalPrefab;
            island.spawnTarget = spawnTarget;

            Engine.Frame();

            Assert.Equal(expected, island.rotation);
            // Both sides go through eulerAngles, which puts angles in [0, 360); they are compared
            // to 3 decimal places.
            Assert.Equal(Quaternion.Euler(0f, 0f, expected).eulerAngles.z, island.transform.localEulerAngles.z, 3);
            SlumberingPedestalInteraction pedestal = Assert.Single(eventController.pedestals);
            Assert.Equal(spawnTarget.transform.position, pedestal.transform.position);
            // A non-empty netId shows the pedestal was spawned on the network, not only
            // instantiated.
            Assert.False(pedestal.netId.IsEmpty());

            var state = new NetworkWriter();
            // The island's initial state has to carry the rotation to a client island that has
            // never rolled.
            island.OnSerialize(state, true);
            Network.StartClientOnly();
            var clientIsland = new GameObject("Island").AddComponent<RandomIslandController>();
            clientIsland.OnDeserialize(new NetworkReader(state.ToArray()), true);
            Engine.Frame();
            Network.StartHost();
            Assert.Equal(island.transform.localEulerAngles.z, clientIsland.transform.localEulerAngles.z, 3);
        }

        [Theory]
        [InlineData(3, false)]
        [InlineData(4, true)]
        public void TheEventAnnouncesItselfOnceFourPedestalsAreActivated(int activatedCount, bool announced)
        {
            TestHost.NewRun();
            var eventController = new GameObject("SatelliteEvent").AddComponent<SatelliteEventController>();
            for (int i = 0; i < 4; i++) eventController.pedestals.Add(SatelliteHelpers.Pedestal());
            // Pays into the first activatedCount pedestals only.
            SatelliteHelpers.PayRelics(eventController.pedestals.Take(activatedCount).ToArray());
            // Notes how long the chat log is, so only the messages from the next frame are
            // searched.
            int chatBefore = Chat.log.Count;

            Engine.Frame();

            Assert.Equal(announced, Chat.log.Skip(chatBefore).Contains(Language.GetString("FORGOTTENRELICS_WIPMESSAGE")));
            Assert.Equal(!announced, eventController.enabled);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AGrantedPedestalUnlockIsSavedInTheProfileAndGrantedAgainOnLoad(bool granted)
        {
            TestHost.NewRun();
            SlumberingPedestalInteraction pedestal = SatelliteHelpers.Pedestal();
            if (granted) SatelliteHelpers.PayRelics(pedestal);
            UserProfile profile = LocalUserManager.GetFirstLocalUser().userProfile;

            // The profile is saved to XML text and parsed back, so the unlock has to survive both
            // directions.
            string saved = XmlUtility.ToXml(profile).ToString();
            UserProfile loaded = XmlUtility.FromXml(XDocument.Parse(saved));

            Assert.Equal(granted, loaded.HasUnlockable(pedestal.unlock));
        }

        [Fact]
        public void InfuserPedestalsOpenThePickerWhenEmptyDropTheirItemWhenFullAndTheInfuserBeginsWhenAllAreFull()
        {
            TestHost.NewRun();
            Interactor interactor = TestHost.Player().GetComponent<Interactor>();
            // An empty pedestal, a full one, and an infuser whose only pedestal is also full.
            RelicInfuserPedestal empty = SatelliteHelpers.Infuser<RelicInfuserPedestal>(ItemIndex.None);
            RelicInfuserPedestal full = SatelliteHelpers.Infuser<RelicInfuserPedestal>(Relic.itemIndex);
            RelicInfuser infuser = SatelliteHelpers.Infuser<RelicInfuser>(Relic.itemIndex);
            infuser.pedestals = new[] { SatelliteHelpers.Infuser<RelicInfuserPedestal>(Relic.itemIndex) };
            Engine.Frame();

            // Each object gets one interaction, in this order.
            foreach (Component c in new Component[] { empty, full, infuser }) interactor.AttemptInteraction(c.gameObject);

            // The empty pedestal opens its picker for the interactor.
            Assert.Same(interactor, empty.networkUIPromptController);
            Assert.Null(full.networkUIPromptController);
            // The full pedestal drops its relic as a pickup and becomes empty again, without
            // opening the picker.
            Assert.Equal(ItemIndex.None, full.placedItem);
            PickupDropletController droplet = Assert.Single(PickupDropletController.instances);
            Assert.Equal(PickupCatalog.FindPickupIndex(Relic.itemIndex), droplet.pickupIndex);
            // The infuser with every pedestal full keeps its item and opens no picker.
            Assert.Equal(Relic.itemIndex, infuser.placedItem);
            Assert.Null(infuser.networkUIPromptController);
            Assert.Equal("Relic Infuser", infuser.GetComponent<IDisplayNameProvider>().GetDisplayName());

            RelicInfuser emptyInfuser = SatelliteHelpers.Infuser<RelicInfuser>(ItemIndex.None);
            emptyInfuser.pedestals = new[] { SatelliteHelpers.Infuser<RelicInfuserPedestal>(Relic.itemIndex) };
            Engine.Frame();
            interactor.AttemptInteraction(emptyInfuser.gameObject);
            // An empty infuser opens the picker like an empty pedestal, even though its own
            // pedestal is full.
            Assert.Same(interactor, emptyInfuser.networkUIPromptController);
        }
    }

    static class SatelliteHelpers
    {

        /// <summary>
        /// Cached across tests; the Unity truth test treats a destroyed prefab as missing, so it is
        /// rebuilt.
        /// </summary>
        static GameObject pedestalPrefab;
        /// <summary>A pedestal prefab as the stage's islands hold it, granting the bundle's unlock.</summary>
        public static GameObject PedestalPrefab
        {
            get
            {
                if (pedestalPrefab) return pedestalPrefab;
                var built = new GameObject("SlumberingPedestal");
                built.AddComponent<NetworkIdentity>();
                built.AddComponent<SlumberingPedestalInteraction>().unlock = VF2ContentPackProvider.bundle.LoadAsset<UnlockableDef2>("SlumberingPedestalUnlock");
                // Passing true registers the clone for networking, which NetworkServer.Spawn and
                // the client copies need.
                pedestalPrefab = R2API.PrefabAPI.InstantiateClone(built, "SlumberingPedestal", true);
                Object.DestroyImmediate(built);
                return pedestalPrefab;
            }
        }

        /// <summary>The bundle's pedestal, spawned on the server and started.</summary>
        public static SlumberingPedestalInteraction Pedestal()
        {
            // Each call makes a new copy of the cached prefab and spawns it on the server.
            GameObject go = Object.Instantiate(SatelliteHelpers.PedestalPrefab);
            NetworkServer.Spawn(go);
            // One frame runs the pedestal's Start.
            Engine.Frame();
            return go.GetComponent<SlumberingPedestalInteraction>();
        }

        /// <summary>The first player pays one relic into each pedestal.</summary>
        public static void PayRelics(params SlumberingPedestalInteraction[] pedestals)
        {
            CharacterBody body = TestHost.Player();
            foreach (SlumberingPedestalInteraction p in pedestals)
            {
                // Gives one relic before each interaction, so each pedestal takes exactly one.
                body.inventory.GiveItem(VF2ContentPackProvider.relicOfVolatilityDef);
                body.GetComponent<Interactor>().AttemptInteraction(p.gameObject);
            }
        }

        /// <summary>
        /// The constraint allows RelicInfuser here as well, because it is a RelicInfuserPedestal.
        /// </summary>
        public static T Infuser<T>(ItemIndex placedItem) where T : RelicInfuserPedestal
        {
            // The GameObject takes the type's name.
            T pedestal = new GameObject(typeof(T).Name).AddComponent<T>();
            pedestal.placedItem = placedItem;
            return pedestal;
        }
    }
}
