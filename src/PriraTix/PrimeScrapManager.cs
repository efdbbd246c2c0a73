/*
 * Keeps a Prime Scrap count for each user, keyed by a network user ID, and pushes every change to
 * clients while a server is running. Entries are structs in a list, so each change replaces the
 * whole element. The UI and the network message reach the manager through instance, which is set
 * in Start.
 */
using RoR2;
using R2API.Networking.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix
{
	public class PrimeScrapManager : MonoBehaviour
	{
		void Start() => instance = this;

		public List<PrimeScrapNetworkUser> userLookup = new List<PrimeScrapNetworkUser>();

		public bool hasDiscovered = false;

		/// <summary>
		/// An unknown ID is added with zero and announced, so merely reading a count creates an
		/// entry.
		/// </summary>
		public int GetIDCoinCount(ulong id)
		{
			foreach (PrimeScrapNetworkUser user in userLookup)
			{
				if (user.netInstanceID == id)
				{
					return user.coinCount;
				}
			}
			AddUser(id, 0);
			UpdateClients(id, 0);
			return 0;
		}

		public void SetIDCoinCount(ulong id, int coinCount)
		{
			for (int i = 0; i < userLookup.Count; i++)
			{
				if (userLookup[i].netInstanceID == id)
				{
					userLookup[i] = new PrimeScrapNetworkUser
					{
						coinCount = coinCount,
						netInstanceID = id
					};
					UpdateClients(id, coinCount);
					return;
				}
			}
			AddUser(id, coinCount);
			UpdateClients(id, coinCount);
		}
		public void SubtractIDCoinCount(ulong id, int coinCount)
		{
			for (int i = 0; i < userLookup.Count; i++)
			{
				if (userLookup[i].netInstanceID == id)
				{
					UpdateClients(id, userLookup[i].coinCount - coinCount);
					userLookup[i] = new PrimeScrapNetworkUser
					{
						coinCount = userLookup[i].coinCount - coinCount,
						netInstanceID = id
					};
					return;
				}
			}
			// An unknown ID starts at the negated amount floored at zero, e.g. subtracting 3 gives
			// 0 and subtracting -3 gives 3. An existing count has no floor.
			AddUser(id, Mathf.Max(0, -coinCount));
			UpdateClients(id, Mathf.Max(0, -coinCount));
		}
		public void AddIDCoinCount(ulong id, int coinCount)
		{
			for (int i = 0; i < userLookup.Count; i++)
			{
				if (userLookup[i].netInstanceID == id)
				{
					UpdateClients(id, userLookup[i].coinCount + coinCount);
					userLookup[i] = new PrimeScrapNetworkUser
					{
						coinCount = userLookup[i].coinCount + coinCount,
						netInstanceID = id
					};
					return;
				}
			}
			AddUser(id, coinCount);
			UpdateClients(id, coinCount);
		}
		public void AddUser(ulong id, int coins)
		{
			userLookup.Add(new PrimeScrapNetworkUser
			{
				coinCount = coins,
				netInstanceID = id
			});
		}
		public void UpdateClients(ulong id, int coins)
		{
			// Only the server broadcasts. On clients this call does nothing, so a client's
			// SetIDCoinCount does not send the value back out.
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

		public struct PrimeScrapNetworkUser
		{
			public ulong netInstanceID;
			public int coinCount;
		}

		public static PrimeScrapManager instance;
	}
}
