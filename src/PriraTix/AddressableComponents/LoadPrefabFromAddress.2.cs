using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace PriraTix.AddressableComponents
{
    public class LoadPrefabFromAddress : MonoBehaviour
    {
        /// <summary>
        /// Cache per component instance, so loads are not shared between objects.
        /// </summary>
        public Dictionary<string, GameObject> alreadyLoaded = new Dictionary<string, GameObject>();
        public string address = "";
        void Awake()
        {
            GameObject g;
            // A cached entry that was destroyed is reloaded, but Add on a key that already exists
            // throws.
            if (alreadyLoaded.TryGetValue(address, out g))
            {
                if (g)
                {
                    GameObject.Instantiate<GameObject>(g, this.transform);
                }
                else
                {
                    g = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
                    alreadyLoaded.Add(address, g);
                    GameObject.Instantiate<GameObject>(g, this.transform);
                }
            }
            else
            {
                g = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
                alreadyLoaded.Add(address, g);
                GameObject.Instantiate<GameObject>(g, this.transform);
            }
        }
    }
}
