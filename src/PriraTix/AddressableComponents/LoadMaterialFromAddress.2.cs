/*
 * Replaces materials on several targets when the object wakes. One list of materials is built,
 * either from the modification sets in order or, when there are none, from a single material
 * loaded synchronously by address. That list then goes to the trail renderer, to the character
 * model's base renderer infos by index, and to every target renderer. The action event runs last.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix.AddressableComponents
{
    public class LoadMaterialFromAddress : MonoBehaviour
    {
        public Renderer[] targetRenderers = new Renderer[0];
        public RoR2.CharacterModel targetCharacterModel;
        public ParticleSystemRenderer targetTrail;
        [SerializeField]
        public MaterialModificationSet[] modifications = new MaterialModificationSet[0];
        public string materialAddress = "";
        public UnityEngine.Events.UnityEvent action;

        private void Awake()
        {
            List<Material> materials = new List<Material>();
            // Whenever the modifications array is non-empty the address is ignored, even if every
            // entry is null and the list ends up empty. With no modifications and an empty address
            // the list also stays empty.
            if(modifications.Length != 0)
            {
                for (int i = 0; i < modifications.Length; i++)
                {
                    if (modifications[i] == null)
                    {
                        PlasmaLog.LogError("Modification is null on LoadMaterialFromAddress attached to " + this.gameObject.name + "!");
                        continue;
                    }
                    else
                    {
                        materials.Add(modifications[i].CreateMaterial());
                    }
                }
            } else if (materialAddress != "")
            {
                materials = new List<Material>() { Addressables.LoadAssetAsync<Material>(materialAddress).WaitForCompletion() };
            } 
            if (targetTrail)
            {
                targetTrail.SetMaterials(materials);
            }
            if (targetCharacterModel)
            {
                for(int i = 0; i < materials.Count; i++)
                {
                    // Materials beyond the number of base renderer infos are dropped. With 3
                    // materials and 2 infos, infos 0 and 1 get materials 0 and 1, and material 2
                    // is unused.
                    if (i >= targetCharacterModel.baseRendererInfos.Length)
                    {
                        continue;
                    }
                    targetCharacterModel.baseRendererInfos[i].defaultMaterial = materials[i];
                }
            }
            for (int i = 0; i < targetRenderers.Length; i++)
            {
                if (targetRenderers[i] == null)
                {
                    PlasmaLog.LogError("Renderer is null on LoadMaterialFromAddress attached to " + this.gameObject.name + "!");
                    continue;
                } else
                {
                    targetRenderers[i].SetMaterials(materials);
                }

            }
            // Runs after the trail, the character model and the renderers have all been given the
            // new materials, so listeners see the finished result.
            action.Invoke();
        }
    }
}
