/*
 * Instantiates one named descendant of an Addressables prefab under this object. Awake loads the
 * prefab synchronously and copies the object at prefabPath into an inactive template. It caches
 * that template under address + "/" + prefabPath and then creates an active child copy from it. A
 * cache hit skips the load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix.AddressableComponents
{
    public class LoadSubPrefabFromAddress : MonoBehaviour
    {
        public string address = "";
        public string prefabPath = "";
        public Dictionary<string, GameObject> alreadyLoaded = new Dictionary<string, GameObject>();
        private void Awake() {
            if (alreadyLoaded.TryGetValue(address + "/" + prefabPath, out GameObject cachedChild)) {
                Object.Instantiate(cachedChild, transform).SetActive(true);
                return;
            }

            GameObject original = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();

            GameObject child = Object.Instantiate(original.transform.Find(prefabPath).gameObject, Vector3.zero, Quaternion.identity);

            // The template stays inactive so its own components do not run. Copies made from it
            // start inactive as well, which is why each copy is activated.
            child.SetActive(false);

            alreadyLoaded.Add(address + "/" + prefabPath, child);

            Object.Instantiate(child, transform).SetActive(true);
        }
    }
}
