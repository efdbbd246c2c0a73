// Stand-in for Unity's UNet high-level API (UnityEngine.Networking): NetworkInstanceId,
// NetworkHash128, NetworkIdentity, NetworkServer, NetworkClient, ClientScene. Not the real
// library (see README). Server and client run in one process: the host switches them with
// StandIn.Network (StartServer / StartClientOnly / Stop), spawned objects live in one table that
// both sides look up, and messages for remote clients go through StandIn.Network's queue.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine.Networking
{
    /// <summary>The id the server gives a spawned object; 0 means not spawned.</summary>
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        [SerializeField] uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        /// <summary>The id that names no object.</summary>
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public uint Value => m_Value;
        public bool IsEmpty() => m_Value == 0;
        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId o && Equals(o);
        public override int GetHashCode() => (int)m_Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
        public override string ToString() => m_Value.ToString();
    }

    /// <summary>A 128-bit asset id naming a network prefab (all zero: no id).</summary>
    [Serializable]
    public struct NetworkHash128 : IEquatable<NetworkHash128>
    {
        [SerializeField] ulong m_High;
        [SerializeField] ulong m_Low;

        public bool IsValid() => m_High != 0 || m_Low != 0;
        internal static NetworkHash128 FromBytes(byte[] b) => new NetworkHash128 { m_High = BitConverter.ToUInt64(b, 0), m_Low = BitConverter.ToUInt64(b, 8) };
        internal ulong High => m_High;
        internal ulong Low => m_Low;

        public bool Equals(NetworkHash128 other) => m_High == other.m_High && m_Low == other.m_Low;
        public override bool Equals(object obj) => obj is NetworkHash128 o && Equals(o);
        public override int GetHashCode() => m_High.GetHashCode() ^ m_Low.GetHashCode();
        public static bool operator ==(NetworkHash128 a, NetworkHash128 b) => a.Equals(b);
        public static bool operator !=(NetworkHash128 a, NetworkHash128 b) => !a.Equals(b);
        public override string ToString() => m_High.ToString("x16") + m_Low.ToString("x16");
    }

    /// <summary>Marks an object as networked: it gets a net id when the server spawns it, and a
    /// prefab's asset id lets clients create their copy.</summary>
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        // Serialized, so an instance of a registered prefab keeps the prefab's asset id.
        [SerializeField] NetworkHash128 m_AssetId;
        // Not serialized: a copy of a spawned object is a new, unspawned object.
        NetworkInstanceId m_NetId;
        bool m_SpawnedOnServer;
        bool m_LocalClientAuthority;

        public NetworkInstanceId netId => m_NetId;
        public NetworkHash128 assetId => m_AssetId;
        internal void SetAssetId(NetworkHash128 id) => m_AssetId = id;

        /// <summary>Spawned by the server, and the server is running.</summary>
        public bool isServer => m_SpawnedOnServer && NetworkServer.active;
        /// <summary>The server has authority over what it spawned, unless the local client was
        /// given authority (StandIn.Network.SetLocalAuthority), which it then holds in client mode too.</summary>
        public bool hasAuthority => m_LocalClientAuthority ? NetworkClient.active : isServer;

        internal void SetLocalClientAuthority(bool value) => m_LocalClientAuthority = value;

        internal void OnSpawned(NetworkInstanceId id)
        {
            m_NetId = id;
            m_SpawnedOnServer = true;
        }
        internal void OnUnspawned()
        {
            m_NetId = default;
            m_SpawnedOnServer = false;
        }

        internal NetworkBehaviour[] Behaviours => gameObject.GetComponents<NetworkBehaviour>();
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }

        /// <summary>Gives the object a net id and makes it known to clients. Needs an active
        /// server and a NetworkIdentity on the object.</summary>
        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + (obj ? obj.name : "null") + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            if (!obj)
            {
                Debug.LogError("SpawnObject: the object is null.");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (!identity)
            {
                Debug.LogError("SpawnObject " + obj.name + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj.name);
                return;
            }
            if (!identity.netId.IsEmpty() && Network.Find(identity.netId) == obj) return;
            Network.Register(identity);
            foreach (NetworkBehaviour b in identity.Behaviours) b.OnStartServer();
            if (NetworkClient.active)
            {
                // A host is also a client: its local client starts the object too.
                foreach (NetworkBehaviour b in identity.Behaviours)
                {
                    b.PreStartClient();
                    b.OnStartClient();
                }
            }
        }

        /// <summary>Unspawns the object on server and clients and destroys it.</summary>
        public static void Destroy(GameObject obj)
        {
            if (!obj) return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity) Network.Unregister(identity);
            Object.Destroy(obj);
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
    }

    public static class ClientScene
    {
        static readonly Dictionary<NetworkHash128, GameObject> registered = new Dictionary<NetworkHash128, GameObject>();

        /// <summary>The registered network prefabs by asset id.</summary>
        public static Dictionary<NetworkHash128, GameObject> prefabs => registered;

        /// <summary>Registers a prefab so that clients can create the objects the server spawns
        /// from it. The prefab needs a NetworkIdentity with an asset id.</summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            if (!prefab)
            {
                Debug.LogError("ClientScene.RegisterPrefab: the prefab is null.");
                return;
            }
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            if (!identity)
            {
                Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
                return;
            }
            if (!identity.assetId.IsValid())
            {
                Debug.LogError("Could not register '" + prefab.name + "': its NetworkIdentity has no asset id.");
                return;
            }
            registered[identity.assetId] = prefab;
        }
    }
}
