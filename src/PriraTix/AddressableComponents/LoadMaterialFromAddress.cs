/*
 * Swaps materials in when the object wakes. Awake builds a list from one of two sources. It uses
 * the modifications, one CreateMaterial result per non-null entry, or else the single material at
 * materialAddress. It then hands that list to the trail, to the character model's base renderer
 * infos and to each assigned renderer, and finally invokes action.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

namespace PriraTix.AddressableComponents
{
    public class LoadMaterialFromAddress : MonoBehaviour
    {
        public Renderer[] targetRenderers = new Renderer[0];
        public CharacterModel targetCharacterModel;
        public ParticleSystemRenderer targetTrail;
        [SerializeField]
        public MaterialModificationSet[] modifications = new MaterialModificationSet[0];
        public string materialAddress = "";
        public UnityEvent action;

        private void Awake() {
            List<Material> materialList = new List<Material>();
            // A non-empty modifications array takes precedence. materialAddress is then ignored
            // even if every entry is null, and in that case the list stays empty.
            if (modifications.Length > 0) {
                for (int i = 0; i < modifications.Length; i++) {
                    if (modifications[i] == null) {
                        PlasmaLog.LogError("Modification is null on LoadMaterialFromAddress attached to " + gameObject.name + "!");
                        continue;
                    }
                    materialList.Add(modifications[i].CreateMaterial());
                }
            } else if (materialAddress != "") {
                materialList = new List<Material> { Addressables.LoadAssetAsync<Material>(materialAddress).WaitForCompletion() };
            }

            if (targetTrail)
                targetTrail.SetMaterials(materialList);

            if (targetCharacterModel) {
                // Assigns by index up to the shorter of the two lengths. With three materials and
                // two renderer infos, only the first two infos change.
                for (int i = 0; i < materialList.Count && i < targetCharacterModel.baseRendererInfos.Length; i++) {
                    targetCharacterModel.baseRendererInfos[i].defaultMaterial = materialList[i];
                }
            }

            foreach (var renderer in targetRenderers) {
                // Null renderers are logged and skipped, so the remaining renderers still receive
                // the list.
                if (renderer == null) {
                    PlasmaLog.LogError("Renderer is null on LoadMaterialFromAddress attached to " + gameObject.name + "!");
                    continue;
                }
                renderer.SetMaterials(materialList);
            }
            action.Invoke();
        }
    }
}
