using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix.AddressableComponents
{
    public class LoadPrefabFromAddress : MonoBehaviour
    {
        public Dictionary<string, GameObject> alreadyLoaded = new Dictionary<string, GameObject>();
        public string address = "";
        /// <summary>
        /// Loads synchronously in Awake. The !prefab check treats a destroyed cached object as
        /// missing.
        /// </summary>
        private void Awake() {
            if (!alreadyLoaded.TryGetValue(address, out GameObject prefab) || !prefab) {
                prefab = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
                alreadyLoaded.Add(address, prefab);
            }

            // The instance is created as a child of this object.
            Object.Instantiate(prefab, transform);
        }
    }
}
