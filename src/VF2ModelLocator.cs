/*
 * A ModelLocator that builds its model on Awake by cloning the model of another body prefab,
 * loaded by path, under modelBaseTransform. The copy is then wired to this object's own input
 * bank, character direction, body and health components. For the default path, the first renderer
 * gets its own copy of its material, tinted with a fixed color. modelTransform is assigned last
 * and points at the new copy.
 */
using RoR2;
using UnityEngine;

public class VF2ModelLocator : ModelLocator
{
    public string prefabBody = "prefabs/characterbodies/LemurianBody";

    private void Awake()
    {
        GameObject model = Object.Instantiate(Resources.Load<GameObject>(prefabBody).GetComponent<ModelLocator>().modelTransform
            .gameObject, modelBaseTransform);
        if (prefabBody == "prefabs/characterbodies/LemurianBody")
        {
            CharacterModel modelBase = model.GetComponent<CharacterModel>();
            // The material is cloned first so that the tint affects only this model and not the
            // source prefab's shared material.
            modelBase.baseRendererInfos[0].defaultMaterial = Object.Instantiate(modelBase.baseRendererInfos[0].defaultMaterial);
            modelBase.baseRendererInfos[0].defaultMaterial.SetColor("_Color", new Color32(0, 138, byte.MaxValue, byte.MaxValue));
        }
        model.GetComponent<AimAnimator>().inputBank = GetComponent<InputBankTest>();
        model.GetComponent<AimAnimator>().directionComponent = GetComponent<CharacterDirection>();
        model.GetComponent<CharacterModel>().body = GetComponent<CharacterBody>();
        // Every hurt box in the copy is pointed at this object's HealthComponent instead of the
        // source prefab's.
        foreach (HurtBox hurtBox in model.GetComponentsInChildren<HurtBox>())
        {
            hurtBox.healthComponent = GetComponent<HealthComponent>();
        }
        // Instantiate already parents the copy; resetting the local position and rotation makes it
        // sit exactly on modelBaseTransform.
        model.transform.SetParent(modelBaseTransform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;
        modelTransform = model.transform;
    }
}
