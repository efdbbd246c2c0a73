/*
 * At Awake, clones the model of the body prefab named by prefabBody under modelBaseTransform,
 * wires it to this object's input bank, direction, body and health components, and stores it as
 * the locator's model. The default prefab's first renderer also gets a blue-tinted material copy.
 */
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;

namespace PriraTix
{
    public class VF2ModelLocator : ModelLocator
    {

        public string prefabBody = "prefabs/characterbodies/LemurianBody";

        void Awake()
        {
            // Get Refs
            var model = Object.Instantiate(Resources.Load<GameObject>(prefabBody).GetComponent<ModelLocator>().modelTransform.gameObject, modelBaseTransform);
            
            // The tint applies only while prefabBody keeps its default path; any other prefab
            // keeps its own materials.
            if (prefabBody == "prefabs/characterbodies/LemurianBody")
            {
                CharacterModel modelBase = model.GetComponent<CharacterModel>();
                var mat = modelBase.baseRendererInfos[0].defaultMaterial;
                // Copying the material first leaves the shared source asset unchanged.
                var newMat = Object.Instantiate(mat);
                newMat.SetColor("_Color", new Color32(0, 138, 255, 255));
                modelBase.baseRendererInfos[0].defaultMaterial = newMat;
                
            }
            
            model.GetComponent<AimAnimator>().inputBank = GetComponent<InputBankTest>();
            model.GetComponent<AimAnimator>().directionComponent = GetComponent<CharacterDirection>();

            model.GetComponent<CharacterModel>().body = GetComponent<CharacterBody>();

            // Each active hurt box in the clone's hierarchy reports damage to this object's health
            // component.
            foreach (HurtBox hurtBox in model.GetComponentsInChildren<HurtBox>())
            {
                hurtBox.healthComponent = GetComponent<HealthComponent>();
            }

            model.transform.SetParent(modelBaseTransform);
            // Zeroing the local position and rotation puts the clone exactly at
            // modelBaseTransform.
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;

            modelTransform = model.transform;
        }
    }
}
