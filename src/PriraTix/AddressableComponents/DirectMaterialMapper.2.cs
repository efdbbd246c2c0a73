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
            // Renderer.materials returns a copy of the array, so the copy is edited and then
            // assigned back.
            Material[] materials = target.materials;
            materials[materialIndex] = Addressables.LoadAssetAsync<Material>(address).WaitForCompletion();
            target.materials = materials;
        }
    }
}
