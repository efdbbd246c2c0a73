/*
 * Carries one user's coin count from the server to clients. Deserialize must read in the order
 * Serialize writes, Int32 then UInt64. Only non-server peers apply the value, since the host has
 * already stored it.
 */
using RoR2;
using UnityEngine.Networking;

namespace BribeVel
{
    public class PrimeScrapUpdateNetworkMessage : R2API.Networking.Interfaces.INetMessage
    {
        public int coinCount;

        public ulong netInstanceID;

        public void Deserialize(NetworkReader reader)
        {
            this.coinCount = reader.ReadInt32();
            this.netInstanceID = reader.ReadUInt64();

        }

        public void OnReceived()
        {
            if (!NetworkServer.active)
            {
                PrimeScrapManager.instance.SetIDCoinCount(this.netInstanceID, this.coinCount);
            }
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(this.coinCount);
            writer.Write(this.netInstanceID);
        }
    }
}
