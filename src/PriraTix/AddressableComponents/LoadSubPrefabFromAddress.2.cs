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
            if (alreadyLoaded.TryGetValue(address + "/" + prefabPath, out GameObject b))
            {

                GameObject.Instantiate<GameObject>(b, this.transform).SetActive(true);
            }
            else
            {
                // Finds the child at prefabPath inside the loaded prefab. Throws if the path does
                // not exist.
                GameObject a = (Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion()).transform.Find(prefabPath).gameObject;
                GameObject g = GameObject.Instantiate<GameObject>(a, Vector3.zero, Quaternion.identity);
                // The inactive copy kept in the cache is a scene object; each instance made from
                // it is switched on.
                g.SetActive(false);
                alreadyLoaded.Add(address + "/" + prefabPath, g);
                GameObject.Instantiate<GameObject>(g, this.transform).SetActive(true);
            }
        }
    }
}
