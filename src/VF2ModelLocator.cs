using RoR2;
using UnityEngine;

/// <summary>
/// Model locator that builds its model from another body prefab's model instead of its own.
/// </summary>
public class VF2ModelLocator : ModelLocator
{
    public string prefabBody = "prefabs/characterbodies/LemurianBody";

    private void Awake()
    {
        // Instantiated under modelBaseTransform; the parent is set again and the pose zeroed
        // below.
        GameObject gameObject = Object.Instantiate(Resources.Load<GameObject>(prefabBody).GetComponent<ModelLocator>().modelTransform
            .gameObject, modelBaseTransform);
        // The tint is only applied for the default Lemurian prefab path.
        if (prefabBody == "prefabs/characterbodies/LemurianBody")
        {
            CharacterModel component = gameObject.GetComponent<CharacterModel>();
            // The material is cloned first so the colour change does not alter the shared material
            // on every Lemurian.
            component.baseRendererInfos[0].defaultMaterial = Object.Instantiate(component.baseRendererInfos[0].defaultMaterial);
            component.baseRendererInfos[0].defaultMaterial.SetColor("_Color", new Color32(0, 138, byte.MaxValue, byte.MaxValue));
        }
        // The copied model still points at its source body's components, so it is rewired to this
        // body's input, direction, body and health.
        gameObject.GetComponent<AimAnimator>().inputBank = GetComponent<InputBankTest>();
        gameObject.GetComponent<AimAnimator>().directionComponent = GetComponent<CharacterDirection>();
        gameObject.GetComponent<CharacterModel>().body = GetComponent<CharacterBody>();
        HurtBox[] componentsInChildren = gameObject.GetComponentsInChildren<HurtBox>();
        foreach (HurtBox obj in componentsInChildren)
        {
            obj.healthComponent = GetComponent<HealthComponent>();
        }
        gameObject.transform.SetParent(modelBaseTransform);
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
        modelTransform = gameObject.transform;
    }
}
