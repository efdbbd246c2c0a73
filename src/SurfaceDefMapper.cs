/*
 * At Start, loads a SurfaceDef by path into the given provider, then removes this component and
 * leaves the GameObject in place.
 */
using RoR2;
using UnityEngine;

public class SurfaceDefMapper : MonoBehaviour
{
    public SurfaceDefProvider surfaceDefProvider;

    public string path;

    private void Start()
    {
        surfaceDefProvider.surfaceDef = Resources.Load<SurfaceDef>(path);
        Destroy(this);
    }
}
