/*
 * Implements a pedestal that takes one permanent relic item from a player and, on the server,
 * grants an unlockable to every participating player, then fires actionActivated. Two synced flags
 * carry the state: syncActivated for a pedestal just used, and syncPreActivated for one whose
 * unlock the run already had at start. The server invokes each UnityEvent at the point it sets the
 * flag. Clients compare each flag with a local copy in FixedUpdate and invoke the matching event
 * once, when it turns true.
 */
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Runtime.InteropServices;
using UnityEngine.Serialization;
using JetBrains.Annotations;

namespace PriraTix
{
    public class SlumberingPedestalInteraction : NetworkBehaviour, IInteractable, IDisplayNameProvider
    {
        public UnlockableDef2 unlock;

        /// <summary>
        /// Setters go through SetSyncVar so each change sets its dirty bit (1 activated, 2
        /// pre-activated) and reaches clients.
        /// </summary>
        public bool NetworksyncActivated
        {
            get => syncActivated;
            [param: In]
            set => SetSyncVar(value, ref syncActivated, 1u);
        }
        public bool NetworksyncPreActivated
        {
            get => syncPreActivated;
            [param: In]
            set => SetSyncVar(value, ref syncPreActivated, 2u);
        }

        /// <summary>
        /// Gate set from outside through SetAvailable and not synced: each machine reports
        /// interactability from its own value, and the server's value decides whether a purchase
        /// goes through.
        /// </summary>
        public bool available = true;

        [SyncVar]
        public bool syncActivated = false;
        /// <summary>
        /// Client-side copies of the synced flags, used to detect the change to true.
        /// </summary>
        public bool localActivated = false;

        [SyncVar]
        public bool syncPreActivated = false;
        public bool localPreActivated = false;

        [FormerlySerializedAs("action")]
        public UnityEvent actionActivated;
        public UnityEvent actionPreactivated;

        public void FixedUpdate()
        {
            if(NetworkServer.active)
            {
                return;
            }
            // Invokes only when the flag changes to true; a change back to false just updates the
            // copy.
            if(localActivated != syncActivated)
            {
                localActivated = syncActivated;
                if(localActivated)
                {
                    actionActivated?.Invoke();
                }
            }
            if (localPreActivated != syncPreActivated)
            {
                localPreActivated = syncPreActivated;
                if (localPreActivated)
                {
                    actionPreactivated?.Invoke();
                }
            }
        }
        public void Start()
        {
            // On the server, a pedestal whose unlock the run already has starts pre-activated;
            // clients pick this up through the synced flag.
            if(NetworkServer.active && Run.instance.IsUnlockableUnlocked(unlock))
            {
                PlasmaLog.Log("Pedestal: unlock " + unlock.nameToken + " is already activated");
                NetworksyncPreActivated = true;
                actionPreactivated?.Invoke();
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

        public string GetDisplayName()
        {
            return Language.GetString("INTERACTIBLE_SLUMBERINGPEDESTAL_NAME");
        }

        /// <summary>
        /// Needs at least one permanent relic item and available set; anything else, including a
        /// missing body or inventory, reports ConditionsNotMet.
        /// </summary>
        public Interactability GetInteractability([NotNull] Interactor activator)
        {
            CharacterBody cBody = activator.gameObject.GetComponent<CharacterBody>();
            if (cBody && cBody.inventory && cBody.inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef.itemIndex) >= 1 && available)
            {
                return Interactability.Available;
            }
            return Interactability.ConditionsNotMet;
        }

        public void OnInteractionBegin([NotNull] Interactor activator)
        {
            // Purchases run only on the server, which owns the inventory change and the synced
            // flags.
            if(!NetworkServer.active)
            {
                return;
            }
            CharacterBody cBody = activator.gameObject.GetComponent<CharacterBody>();
            if (cBody && cBody.inventory && cBody.inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef.itemIndex) >= 1 && available)
            {
                cBody.inventory.RemoveItemPermanent(VF2ContentPackProvider.relicOfVolatilityDef, 1);
                // The item is spent even when no unlock is granted, for example when the activator
                // is not player-controlled or unlock is unset.
                if (cBody.isPlayerControlled && cBody.master && cBody.master.playerCharacterMasterController && unlock)
                {
                    PlasmaLog.Log("Pedestal: granting unlock " + unlock.nameToken);
                    Run.instance.GrantUnlockToAllParticipatingPlayers(unlock);
                }
                NetworksyncActivated = true;
                actionActivated?.Invoke();
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "INTERACTIBLE_SLUMBERINGPEDESTAL_FINISHED" });
                // Shows the spent item flying from the activator's body to the pedestal.
                PurchaseInteraction.CreateItemTakenOrb(cBody.corePosition, gameObject, VF2ContentPackProvider.relicOfVolatilityDef.itemIndex);
            }
        }

        public bool ShouldIgnoreSpherecastForInteractibility([NotNull] Interactor activator)
        {
            return false;
        }

        public bool ShouldShowOnScanner()
        {
            // The scanner shows the pedestal only until it is activated.
            return !syncActivated;
        }

        public bool ShouldProximityHighlight()
        {
            return true;
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// A full send writes both flags in order; a delta send writes the dirty mask once, before
        /// the first changed flag, then the changed flags in bit order. OnDeserialize reads back in
        /// the same order.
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
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(syncActivated);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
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

        public override void PreStartClient()
        {
        }
    }
}
