// Stand-in host API for the UNet stand-in (UnityEngine.Networking) and R2API's message transport.
// Not part of Unity or of any game library: hosts and tests use it to say which side of the game
// this process plays, and to deliver what the server sent to remote clients.
//
//   Network.StartHost()            host: NetworkServer.active and NetworkClient.active (a game host
//                                  is also a client). Spawns the scene objects with a NetworkIdentity.
//   Network.StartServer()          dedicated server: NetworkServer.active only (no local client,
//                                  so messages to clients only go to the remote-client queue).
//   Network.StartClientOnly()      a remote client: NetworkServer inactive, NetworkClient active.
//                                  Objects spawned earlier stay known (same table, same objects).
//   Network.Stop()                 both inactive.
//   Network.Reset()                Stop, forget spawned objects and queued messages (registered
//                                  prefabs stay registered, as content does).
//   Network.SpawnSceneObjects()    spawns the active scene objects that have a NetworkIdentity and
//                                  no net id yet (what the game's network manager does after a
//                                  server scene load).
//   Network.SetLocalAuthority(go, true)   the local client owns the object (hasAuthority on it
//                                  also in client mode).
//   Network.PendingClientMessages  messages the server sent to remote clients, not yet delivered.
//   Network.PumpClient()           in client mode, delivers them in order; returns how many.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Network
    {
        static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static readonly Queue<(byte[] bytes, Action<byte[]> deliver)> toRemoteClients = new Queue<(byte[], Action<byte[]>)>();
        static uint nextNetId = 1;

        public static void StartHost() => Start(true);
        public static void StartServer() => Start(false);

        static void Start(bool localClient)
        {
            NetworkServer.active = true;
            NetworkClient.active = localClient;
            SpawnSceneObjects();
        }

        public static void StartClientOnly()
        {
            NetworkServer.active = false;
            NetworkClient.active = true;
        }

        public static void Stop()
        {
            NetworkServer.active = false;
            NetworkClient.active = false;
        }

        public static void Reset()
        {
            Stop();
            foreach (NetworkIdentity identity in spawned.Values.ToArray())
            {
                if (identity) identity.OnUnspawned();
            }
            spawned.Clear();
            toRemoteClients.Clear();
            nextNetId = 1;
        }

        public static void SpawnSceneObjects()
        {
            if (!NetworkServer.active) return;
            foreach (GameObject go in SceneManager.AllSceneObjects().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
                if (identity && identity.netId.IsEmpty()) NetworkServer.Spawn(go);
            }
        }

        public static void SetLocalAuthority(GameObject go, bool value)
        {
            NetworkIdentity identity = go ? go.GetComponent<NetworkIdentity>() : null;
            if (!identity) throw new ArgumentException("SetLocalAuthority: the object has no NetworkIdentity");
            identity.SetLocalClientAuthority(value);
        }

        public static int PendingClientMessages => toRemoteClients.Count;

        public static int PumpClient()
        {
            if (NetworkServer.active || !NetworkClient.active)
            {
                throw new InvalidOperationException("PumpClient delivers to a remote client: switch to client mode with StandIn.Network.StartClientOnly() first.");
            }
            int count = 0;
            while (toRemoteClients.Count > 0)
            {
                var (bytes, deliver) = toRemoteClients.Dequeue();
                deliver(bytes);
                count++;
            }
            return count;
        }

        /// <summary>The server's transport: bytes for the remote clients, delivered by PumpClient.</summary>
        internal static void QueueForRemoteClients(byte[] bytes, Action<byte[]> deliver) => toRemoteClients.Enqueue((bytes, deliver));

        internal static void Register(NetworkIdentity identity)
        {
            uint id = nextNetId++;
            spawned[id] = identity;
            identity.OnSpawned(new NetworkInstanceId(id));
        }

        internal static void Unregister(NetworkIdentity identity)
        {
            if (!identity.netId.IsEmpty()) spawned.Remove(identity.netId.Value);
            identity.OnUnspawned();
        }

        internal static GameObject Find(NetworkInstanceId id)
        {
            if (id.IsEmpty() || !spawned.TryGetValue(id.Value, out var identity)) return null;
            if (!identity)
            {
                spawned.Remove(id.Value);
                return null;
            }
            return identity.gameObject;
        }

        /// <summary>A fresh asset id for a network prefab: derived from its name (so every peer
        /// computes the same id), changed if another prefab already holds it.</summary>
        internal static NetworkHash128 NewAssetId(string name)
        {
            using (var md5 = MD5.Create())
            {
                for (int n = 0; ; n++)
                {
                    string key = n == 0 ? name : name + "#" + n;
                    var id = NetworkHash128.FromBytes(md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? "")));
                    if (!ClientScene.prefabs.ContainsKey(id)) return id;
                }
            }
        }
    }
}
