/*
 * Instantiates a prefab loaded synchronously by address as a child of this object when it wakes,
 * using the dictionary as a cache keyed by address.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace PriraTix.AddressableComponents
{
    public class LoadPrefabFromAddress : MonoBehaviour
    {
        /// <summary>
        /// An instance field, so each component has its own cache rather than one shared by all
        /// instances.
        /// </summary>
        public Dictionary<string, GameObject> alreadyLoaded = new Dictionary<string, GameObject>();
        public string address = "";
        void Awake()
        {
            GameObject prefab;
            if (alreadyLoaded.TryGetValue(address, out prefab))
            {
                if (prefab)
                {
                    GameObject.Instantiate<GameObject>(prefab, this.transform);
                }
                else
                {
                    prefab = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
                    alreadyLoaded.Add(address, prefab);
                    GameObject.Instantiate<GameObject>(prefab, this.transform);
                }
            }
            else
            {
                prefab = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
                alreadyLoaded.Add(address, prefab);
                GameObject.Instantiate<GameObject>(prefab, this.transform);
            }
        }
    }
}
