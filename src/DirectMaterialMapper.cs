/*
 * On Awake, replaces one material slot of the target renderer with a material loaded from
 * Resources by path.
 */
using RoR2;
using UnityEngine;

public class DirectMaterialMapper : MonoBehaviour
{
    public string path = "materials/matClayGooDebuff";
    public Renderer target;
    public int materialIndex;

    private void Awake()
    {
        // Renderer.materials returns an array copy, so the slot is edited in that array and the
        // whole array is assigned back.
        Material[] materials = target.materials;
        materials[materialIndex] = Resources.Load<Material>(path);
        target.materials = materials;
    }
}
