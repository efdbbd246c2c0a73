/*
 * Instantiates one child object of an addressable prefab, found by its transform path, under this
 * object. On first use the child is copied into an inactive template and cached, and every
 * instance is cloned from that template and then activated.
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
        void Awake()
        {
            // The key joins the address and the path with "/", so the same path under different
            // prefabs gets separate entries.
            if (alreadyLoaded.TryGetValue(address + "/" + prefabPath, out GameObject cachedChild))
            {

                GameObject.Instantiate<GameObject>(cachedChild, this.transform).SetActive(true);
            }
            else
            {
                GameObject prefabChild = (Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion()).transform.Find(prefabPath).gameObject;
                GameObject child = GameObject.Instantiate<GameObject>(prefabChild, Vector3.zero, Quaternion.identity);
                // The cached template is kept inactive so it neither runs nor shows in the scene.
                // Clones of an inactive object start inactive, which is why each clone is set
                // active after it is instantiated.
                child.SetActive(false);
                alreadyLoaded.Add(address + "/" + prefabPath, child);
                GameObject.Instantiate<GameObject>(child, this.transform).SetActive(true);
            }
        }
    }
}
