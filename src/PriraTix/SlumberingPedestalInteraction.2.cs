/*
 * Drives a pedestal that takes one Relic of Volatility item from an activator and, when the
 * activator is player-controlled, grants the configured unlockable to all participating players.
 * Two synced flags record its state: syncPreActivated is set at Start when the unlock is already
 * owned, and syncActivated after a successful offering. The server invokes the matching UnityEvent
 * directly, while clients invoke it from FixedUpdate when a synced flag first differs from its
 * local copy. The available flag, set through SetAvailable, gates both the prompt and the
 * server-side offering but is not synced.
 */
using RoR2;
using RoR2.Stats;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace PriraTix
{
	public class SlumberingPedestalInteraction : NetworkBehaviour, IInteractable, IDisplayNameProvider
	{
        public UnlockableDef2 unlock;

		/// <summary>
		/// Because available is not a SyncVar, each peer keeps its own value: the server's copy
		/// gates OnInteractionBegin, and each client's copy gates its own prompt.
		/// </summary>
		public bool available = true;

        [SyncVar]
		public bool syncActivated;
		/// <summary>
		/// These local copies let clients detect a change in the synced flag and fire each action
		/// once per change to true.
		/// </summary>
		public bool localActivated;

        [SyncVar]
		public bool syncPreActivated;
		public bool localPreActivated;

        [FormerlySerializedAs("action")]
		public UnityEvent actionActivated;
		public UnityEvent actionPreactivated;

		public void FixedUpdate()
		{
			if (NetworkServer.active)
            {
				return;
            }
			// The event fires only on a change from false to true; a change back to false just
			// updates the copy.
			if (localActivated != syncActivated)
            {
				localActivated = syncActivated;
				if (localActivated)
                {
					if (actionActivated != null)
					{
						actionActivated.Invoke();
					}
				}
			}
			if (localPreActivated != syncPreActivated)
            {
				localPreActivated = syncPreActivated;
				if (localPreActivated)
				{
					if (actionPreactivated != null)
					{
						actionPreactivated.Invoke();
					}
				}
			}
		}

		public void Start()
		{
			// This runs only on the server; clients get the pre-activated state through
			// syncPreActivated and replay actionPreactivated in FixedUpdate.
			if (NetworkServer.active && Run.instance.IsUnlockableUnlocked(unlock))
			{
                PlasmaLog.Log("Pedestal: unlock " + unlock.nameToken + " is already activated");

                //Looks like you already have the effect
                NetworksyncPreActivated = true;
                if (actionPreactivated != null)
                {
                    actionPreactivated.Invoke();
                }
            }
        }

        public void SetAvailable(bool b)
        {
            available = b;
        }

		public string GetContextString([NotNull] Interactor activator)
		{
			return Language.GetString("INTERACTIBLE_SLUMBERINGPEDESTAL_CONTEXT");
		}
		public string GetDisplayName() => Language.GetString("INTERACTIBLE_SLUMBERINGPEDESTAL_NAME");
		public Interactability GetInteractability([NotNull] Interactor activator)
		{
			CharacterBody body = activator.gameObject.GetComponent<CharacterBody>();
			// Needs at least one relic and available true; anything else, including a missing body
			// or inventory, gives ConditionsNotMet.
			if (body && body.inventory && body.inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef.itemIndex) >= 1 && available)
			{
				return Interactability.Available;
			}
			return Interactability.ConditionsNotMet;
		}
		public void OnInteractionBegin([NotNull] Interactor activator)
		{
			// Clients return at once, since state changes reach them only through the synced
			// flags.
			if (!NetworkServer.active)
            {
				return;
            }

			CharacterBody body = activator.gameObject.GetComponent<CharacterBody>();
			if (body && body.inventory && body.inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef.itemIndex) >= 1 && available)
			{
                body.inventory.RemoveItemPermanent(VF2ContentPackProvider.relicOfVolatilityDef, 1);

                //Grant unlocks if it has any
				if (body.isPlayerControlled && body.master && body.master.playerCharacterMasterController && unlock)
                {
                    PlasmaLog.Log("Pedestal: granting unlock " + unlock.nameToken);
                    Run.instance.GrantUnlockToAllParticipatingPlayers(unlock);
                }

                // Setting the synced flag on the server along with the direct invoke makes the
                // action run once on the server and once on each remote client, whose FixedUpdate
                // sees the change.
                NetworksyncActivated = true;
                if (actionActivated != null)
                {
                    actionActivated.Invoke();
                }

                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "INTERACTIBLE_SLUMBERINGPEDESTAL_FINISHED" });
                // Shows the relic item being taken from the activator's core position toward this
                // pedestal.
                PurchaseInteraction.CreateItemTakenOrb(body.corePosition, gameObject, VF2ContentPackProvider.relicOfVolatilityDef.itemIndex);

            }
		}
        public bool ShouldIgnoreSpherecastForInteractibility([NotNull] Interactor activator)
		{
			return false;
		}
		/// <summary>
		/// The pedestal stops appearing on the scanner once it has been activated.
		/// </summary>
		public bool ShouldShowOnScanner() => !syncActivated;
		public bool ShouldProximityHighlight() => true;

        private void UNetVersion()
        {
        }


		/// <summary>
		/// The full form writes both flags with no mask; otherwise the dirty mask comes before the
		/// first changed flag, with bit 1 for syncActivated and bit 2 for syncPreActivated, and a
		/// mask of 0 is still written when nothing changed.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			if (forceAll)
			{
				writer.Write(syncActivated);
				writer.Write(syncPreActivated);
				return true;
			}
			bool flag = false;
			if ((base.syncVarDirtyBits & 1U) != 0U)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write(syncActivated);
			}
			if ((base.syncVarDirtyBits & 2U) != 0U)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write(syncPreActivated);
			}
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (initialState)
			{
				syncActivated = reader.ReadBoolean();
				syncPreActivated = reader.ReadBoolean();
				return;
			}
			// Flags are read in the writer's bit order, and a clear bit keeps the current value.
			int dirtyBits = (int)reader.ReadPackedUInt32();
			if ((dirtyBits & 1) != 0)
			{
				syncActivated = reader.ReadBoolean();
			}
			if ((dirtyBits & 2) != 0)
			{
				syncPreActivated = reader.ReadBoolean();
			}
		}
		public bool NetworksyncActivated
		{
			get
			{
				return syncActivated;
			}
			[param: In]
			set
			{
				SetSyncVar<bool>(value, ref syncActivated, 1U);
			}
		}
		public bool NetworksyncPreActivated
		{
			get
			{
				return syncPreActivated;
			}
			[param: In]
			set
			{
				SetSyncVar<bool>(value, ref syncPreActivated, 2U);
			}
		}

		public override void PreStartClient()
		{
		}
	}
}
