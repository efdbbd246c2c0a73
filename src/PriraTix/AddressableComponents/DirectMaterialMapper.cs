/*
 * Replaces one material slot on a renderer when the object wakes, loading the replacement
 * synchronously from Addressables. Because target.materials returns a copy of the array, the
 * edited array is assigned back.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

namespace PriraTix.AddressableComponents
{
    public class DirectMaterialMapper : MonoBehaviour
    {
        public Renderer target;
        public int materialIndex = 0;
        public string address = "ef32089d63eac6e44b07d9b3d1b0b4d6";
        private void Awake() {
            Material[] materials = target.materials;
            materials[materialIndex] = Addressables.LoadAssetAsync<Material>(address).WaitForCompletion();
            target.materials = materials;
        }
    }
}
