/*
 * Carries one user's scrap count from the server to clients, where it overwrites the local manager
 * entry. The host's server side ignores it.
 */
using RoR2;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace PriraTix;
/// <summary>
/// Server -> Client message to synchronize Scrap counts.
/// </summary>
public class PrimeScrapUpdateNetworkMessage : INetMessage, ISerializableObject
{
	public ulong netInstanceID;
	public int coinCount;
		
	/// <summary>
	/// Reads fields in the order Serialize writes them: count, then ID.
	/// </summary>
	public void Deserialize(NetworkReader reader)
	{
		coinCount = reader.ReadInt32();
		netInstanceID = reader.ReadUInt64();
	}
	
	public void OnReceived()
	{		
		if (!NetworkServer.active)
		{
			PrimeScrapManager.instance.SetIDCoinCount(netInstanceID, coinCount);
		}
	}
	
	public void Serialize(NetworkWriter writer)
	{
		writer.Write(coinCount);
		writer.Write(netInstanceID);
	}
}
