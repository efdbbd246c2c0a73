// Stand-in for R2API (modding API for the game): PrefabAPI. Not the real library (see README).
using StandIn;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>A copy of the object that is a prefab: in no scene, so it gets no lifecycle
        /// messages, and named nameToSet. With registerNetwork it gets a NetworkIdentity (if it
        /// has none) with a fresh asset id and is registered with ClientScene.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject prefab = Cloner.CloneAsAsset(g);
            prefab.name = nameToSet;
            if (registerNetwork)
            {
                NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>() ?? prefab.AddComponent<NetworkIdentity>();
                identity.SetAssetId(Network.NewAssetId(nameToSet));
                ClientScene.RegisterPrefab(prefab);
            }
            return prefab;
        }
    }
}
