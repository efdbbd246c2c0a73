/*
 * Tracks a coin count for each user ID in a list. When running as the server, it broadcasts every
 * change to clients as a PrimeScrapUpdateNetworkMessage. Each getter and mutator scans the list
 * for the first entry with a matching ID and appends a new entry through AddUser when none is
 * found, so any access, even a read, registers the ID. Clients receive the broadcast and write it
 * back through SetIDCoinCount, whose own UpdateClients call does nothing there because
 * NetworkServer.active is false. Other classes reach the component through the static instance,
 * which is assigned only once Start has run.
 */
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace BribeVel
{
    public class PrimeScrapManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays unset until the component's first frame, and a manager
        /// that starts later replaces the reference.
        /// </summary>
        public static PrimeScrapManager instance;

        /// <summary>
        /// Entries are structs, so a changed count must be written back by index; editing the copy
        /// that a foreach loop yields would be lost.
        /// </summary>
        public List<PrimeScrapNetworkUser> userLookup = new List<PrimeScrapNetworkUser>();

        /// <summary>
        /// Set by PrimeScrapUI the first time it sees a count above zero; nothing in this class
        /// clears it.
        /// </summary>
        public bool hasDiscovered;
        public struct PrimeScrapNetworkUser
        {
            public int coinCount;

            public ulong netInstanceID;
        }

        private void Start()
        {
            instance = this;
        }
        /// <summary>
        /// On the server, reading an unknown ID adds it with a count of 0 and also sends that 0 to
        /// clients.
        /// </summary>
        public int GetIDCoinCount(ulong id)
        {
            foreach (PrimeScrapNetworkUser user in this.userLookup)
            {
                if (user.netInstanceID == id)
                {
                    return user.coinCount;
                }
            }
            this.AddUser(id, 0);
            this.UpdateClients(id, 0);
            return 0;
        }

        public void SetIDCoinCount(ulong id, int coinCount)
        {
            for (int i = 0; i < this.userLookup.Count; i++)
            {
                if (this.userLookup[i].netInstanceID == id)
                {
                    this.userLookup[i] = new PrimeScrapNetworkUser
                    {
                        coinCount = coinCount,
                        netInstanceID = id
                    };
                    this.UpdateClients(id, coinCount);
                    return;
                }
            }
            this.AddUser(id, coinCount);
            this.UpdateClients(id, coinCount);
        }

        public void SubtractIDCoinCount(ulong id, int coinCount)
        {
            for (int i = 0; i < this.userLookup.Count; i++)
            {
                if (this.userLookup[i].netInstanceID == id)
                {
                    // Broadcasts the new value before storing it: with 10 stored and coinCount 3,
                    // clients receive 7, then the entry is replaced with 7.
                    this.UpdateClients(id, this.userLookup[i].coinCount - coinCount);
                    this.userLookup[i] = new PrimeScrapNetworkUser
                    {
                        coinCount = this.userLookup[i].coinCount - coinCount,
                        netInstanceID = id
                    };
                    return;
                }
            }
            this.AddUser(id, Mathf.Max(0, coinCount));
            this.UpdateClients(id, Mathf.Max(0, coinCount));
        }

        public void AddIDCoinCount(ulong id, int coinCount)
        {
            for (int i = 0; i < this.userLookup.Count; i++)
            {
                if (this.userLookup[i].netInstanceID == id)
                {
                    // Same order as in SubtractIDCoinCount: with 4 stored and coinCount 2, clients
                    // receive 6, then the entry becomes 6.
                    this.UpdateClients(id, this.userLookup[i].coinCount + coinCount);
                    this.userLookup[i] = new PrimeScrapNetworkUser
                    {
                        coinCount = this.userLookup[i].coinCount + coinCount,
                        netInstanceID = id
                    };
                    return;
                }
            }
            this.AddUser(id, coinCount);
            this.UpdateClients(id, coinCount);
        }

        /// <summary>
        /// Appends without checking for an existing entry; the lookups above only read or replace
        /// the first match for an ID.
        /// </summary>
        public void AddUser(ulong id, int coins)
        {
            this.userLookup.Add(new PrimeScrapNetworkUser
            {
                coinCount = coins,
                netInstanceID = id
            });
        }
        public void UpdateClients(ulong id, int coins)
        {
            // Only the server sends, so on a client this call has no effect and a received update
            // is not sent back out.
            if (NetworkServer.active)
            {
                Debug.Log(" [Server] [VF2Plugin]: Sending ScrapUpdateNetworkMessage with ScrapCount " + coins.ToString() + " for ID " + id.ToString());
                new PrimeScrapUpdateNetworkMessage
                {
                    netInstanceID = id,
                    coinCount = coins
                }.Send(R2API.Networking.NetworkDestination.Clients);
            }
        }
    }
}
