using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix.AddressableComponents
{
    public class DirectMaterialMapper : MonoBehaviour
    {
        public Renderer target;
        public int materialIndex;
        public string address = "ef32089d63eac6e44b07d9b3d1b0b4d6";

        private void Awake()
        {
            // Renderer.materials returns a copy of the array, so assigning into that copy's
            // element does not change the renderer.
            target.materials[materialIndex] = Addressables.LoadAssetAsync<Material>(address).WaitForCompletion();
        }
    }
}
