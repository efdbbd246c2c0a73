// Stand-in for R2API (modding API for the game): R2API.Networking, custom network messages.
// Not the real library (see README). Send really serializes: the message's type code and its
// Serialize output go into NetworkWriter bytes, and every receiver runs OnReceived on a fresh
// instance Deserialize'd from those bytes. Sent to Clients by the server, a message is delivered
// at once to the host's own client (when the server is also a client) and queued for the remote
// clients in StandIn.Network's transport (StandIn.Network.PumpClient in client mode delivers it).
// Sending or receiving a message type that was not registered is an error, as in R2API.
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Logging;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte
    {
        Clients = 1,
    }

    public static class NetworkingAPI
    {
        static readonly Dictionary<uint, Func<INetMessage>> messageTypes = new Dictionary<uint, Func<INetMessage>>();
        static ManualLogSource log;
        internal static ManualLogSource Log => log ?? (log = Logger.CreateLogSource("R2API.Networking"));

        /// <summary>Registers a message type so that it can be sent and received; each peer
        /// registers the same types.</summary>
        public static void RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            uint code = TypeCode(typeof(TMessage));
            if (messageTypes.ContainsKey(code))
            {
                // Registering again (e.g. a plug-in started a second time by a test host) changes nothing.
                Log.LogDebug("Message type " + typeof(TMessage).FullName + " is already registered.");
                return;
            }
            messageTypes[code] = () => new TMessage();
        }

        internal static bool IsRegistered(Type type) => messageTypes.ContainsKey(TypeCode(type));

        /// <summary>A stable code for the type (FNV-1a of its full name), the same on every peer.</summary>
        internal static uint TypeCode(Type type)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(type.FullName ?? type.Name))
            {
                hash ^= b;
                hash *= 16777619;
            }
            return hash;
        }

        internal static byte[] Write(INetMessage message)
        {
            var writer = new NetworkWriter();
            writer.WritePackedUInt32(TypeCode(message.GetType()));
            message.Serialize(writer);
            return writer.ToArray();
        }

        /// <summary>A receiver's side: a fresh message read from the bytes, then OnReceived.</summary>
        internal static void Receive(byte[] bytes)
        {
            var reader = new NetworkReader(bytes);
            uint code = reader.ReadPackedUInt32();
            if (!messageTypes.TryGetValue(code, out Func<INetMessage> create))
            {
                Log.LogError("Received a message of unregistered type code " + code + "; it is dropped.");
                return;
            }
            INetMessage message = create();
            message.Deserialize(reader);
            message.OnReceived();
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (!NetworkingAPI.IsRegistered(message.GetType()))
            {
                NetworkingAPI.Log.LogError("Cannot send " + message.GetType().FullName + ": the message type is not registered (NetworkingAPI.RegisterMessageType).");
                return;
            }
            if ((destination & NetworkDestination.Clients) == 0) return;
            if (!NetworkServer.active)
            {
                NetworkingAPI.Log.LogError("Cannot send " + message.GetType().FullName + " to clients: NetworkServer is not active.");
                return;
            }
            byte[] bytes = NetworkingAPI.Write(message);
            StandIn.Network.QueueForRemoteClients(bytes, NetworkingAPI.Receive);
            if (NetworkClient.active) NetworkingAPI.Receive(bytes);
        }
    }
}
