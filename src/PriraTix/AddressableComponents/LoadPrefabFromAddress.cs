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
        /// Loads synchronously in Awake. The !obj check treats a destroyed cached object as
        /// missing.
        /// </summary>
        private void Awake() {
            if (!alreadyLoaded.TryGetValue(address, out GameObject obj) || !obj) {
                obj = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
                alreadyLoaded.Add(address, obj);
            }

            // The instance is created as a child of this object.
            Object.Instantiate(obj, transform);
        }
    }
}
