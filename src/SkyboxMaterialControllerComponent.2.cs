/*
 * Mirrors the current skybox material's properties into inspector fields and writes them back
 * every frame, so editing the fields changes the live sky. OnEnable reads the material once.
 * Update first rereads if an override material is pending, then pushes the fields that match the
 * shader into the skybox and refreshes environment lighting. Only the six-sided, cubemap and
 * panoramic skybox shaders are handled; any other shader logs an error and disables the component.
 */
using UnityEngine;
using UnityEngine.Rendering;
using RoR2;

public class SkyboxMaterialControllerComponent : MonoBehaviour
{
    /// <summary>
    /// When set, this becomes the scene skybox on the next OnEnable or Update and is then cleared,
    /// so each assignment is applied once.
    /// </summary>
    public Material OverrideMaterial;
    public Color32 _Tint = Color.white;
    /// <summary>
    /// The range only bounds the inspector slider; values read from the material are not clamped.
    /// </summary>
    [Range(0.0f, 5.0f)]
    public float _Exposure = 0.5f;
    [Range(0.0f, 360.0f)]
    public float _Rotation;
    public Texture SixSided_FrontTex;
    public Texture SixSided_BackTex;
    public Texture SixSided_LeftTex;
    public Texture SixSided_RightTex;
    public Texture SixSided_UpTex;
    public Texture SixSided_DownTex;
    public Texture Panoramic_MainTex;
    public MappingType Panoramic_Mapping;
    public ImageType Panoramic_ImageType;
    /// <summary>
    /// Kept as the raw shader float rather than as an enum.
    /// </summary>
    public float Panoramic_MirrorOnBack;
    public ThreeDimensionalLayoutType Panoramic_Layout;
    public Texture Cubemap_Tex;

    /// <summary>
    /// Enum values are the numbers the panoramic shader stores as floats, which lets these fields
    /// round-trip through the GetFloat and SetFloat casts.
    /// </summary>
    public enum MappingType
    {
        SixFrames = 0,
        LatitudeLongitude = 1,
    }

    public enum ImageType
    {
        ThreeSixtyDegrees = 0,
        OneEightyDegrees = 1,
    }

    public enum ThreeDimensionalLayoutType
    {
        None = 0,
        SideBySide = 1,
        OverUnder = 2,
    }

    public void OnEnable()
    {
        GrabMaterialValues();
    }

    public void Update()
    {
        // A pending override has to be read in first, or this frame would write the old fields
        // onto the new material.
        if (OverrideMaterial != null)
        {
            GrabMaterialValues();
        }

        // The shader name decides which properties apply; fields belonging to other shaders are
        // ignored.
        switch (RenderSettings.skybox.shader.name)
        {
            case "Skybox/6 Sided":
                RenderSettings.skybox.SetTexture("_FrontTex", SixSided_FrontTex);
                RenderSettings.skybox.SetTexture("_BackTex", SixSided_BackTex);
                RenderSettings.skybox.SetTexture("_LeftTex", SixSided_LeftTex);
                RenderSettings.skybox.SetTexture("_RightTex", SixSided_RightTex);
                RenderSettings.skybox.SetTexture("_UpTex", SixSided_UpTex);
                RenderSettings.skybox.SetTexture("_DownTex", SixSided_DownTex);
                RenderSettings.skybox.SetColor("_Tint", _Tint);
                RenderSettings.skybox.SetFloat("_Exposure", _Exposure);
                RenderSettings.skybox.SetFloat("_Rotation", _Rotation);
                // Recomputes ambient and reflection lighting from the skybox so the lighting
                // follows the edited values; this runs on every frame that a supported shader is
                // active.
                DynamicGI.UpdateEnvironment();
                break;

            case "Skybox/Cubemap":
                RenderSettings.skybox.SetTexture("_Tex", Cubemap_Tex);
                RenderSettings.skybox.SetColor("_Tint", _Tint);
                RenderSettings.skybox.SetFloat("_Exposure", _Exposure);
                RenderSettings.skybox.SetFloat("_Rotation", _Rotation);
                DynamicGI.UpdateEnvironment();
                break;

            case "Skybox/Panoramic":
                RenderSettings.skybox.SetTexture("_MainTex", Panoramic_MainTex);
                RenderSettings.skybox.SetFloat("_Mapping", (float)Panoramic_Mapping);
                RenderSettings.skybox.SetFloat("_ImageType", (float)Panoramic_ImageType);
                RenderSettings.skybox.SetFloat("_MirrorOnBack", Panoramic_MirrorOnBack);
                RenderSettings.skybox.SetFloat("_Layout", (float)Panoramic_Layout);
                RenderSettings.skybox.SetColor("_Tint", _Tint);
                RenderSettings.skybox.SetFloat("_Exposure", _Exposure);
                RenderSettings.skybox.SetFloat("_Rotation", _Rotation);
                DynamicGI.UpdateEnvironment();
                break;

            default:
                PlasmaLog.LogError("SkyboxMaterialControllerComponent: Skybox material uses an invalid shader: " + RenderSettings.skybox.shader.name);
                // Disabling stops Update, so this error is logged once instead of every frame.
                this.enabled = false;
                break;
        }
    }

    public void GrabMaterialValues()
    {
        if (OverrideMaterial)
        {
            RenderSettings.skybox = OverrideMaterial;
            // Clearing the field stops Update from reapplying and rereading the material every
            // frame, which would overwrite inspector edits.
            OverrideMaterial = null;
        }
        // Only the active shader's properties are read; fields for the other shaders keep their
        // previous values.
        switch (RenderSettings.skybox.shader.name)
        {
            case "Skybox/6 Sided":
                _Tint = RenderSettings.skybox.GetColor("_Tint");
                _Exposure = RenderSettings.skybox.GetFloat("_Exposure");
                _Rotation = RenderSettings.skybox.GetFloat("_Rotation");
                SixSided_FrontTex = RenderSettings.skybox.GetTexture("_FrontTex");
                SixSided_BackTex = RenderSettings.skybox.GetTexture("_BackTex");
                SixSided_LeftTex = RenderSettings.skybox.GetTexture("_LeftTex");
                SixSided_RightTex = RenderSettings.skybox.GetTexture("_RightTex");
                SixSided_UpTex = RenderSettings.skybox.GetTexture("_UpTex");
                SixSided_DownTex = RenderSettings.skybox.GetTexture("_DownTex");
                break;

            case "Skybox/Cubemap":
                _Tint = RenderSettings.skybox.GetColor("_Tint");
                _Exposure = RenderSettings.skybox.GetFloat("_Exposure");
                _Rotation = RenderSettings.skybox.GetFloat("_Rotation");
                Cubemap_Tex = RenderSettings.skybox.GetTexture("_Tex");
                break;

            case "Skybox/Panoramic":
                _Tint = RenderSettings.skybox.GetColor("_Tint");
                _Exposure = RenderSettings.skybox.GetFloat("_Exposure");
                _Rotation = RenderSettings.skybox.GetFloat("_Rotation");
                Panoramic_MainTex = RenderSettings.skybox.GetTexture("_MainTex");
                // The cast truncates toward zero, so a stored 1.0 maps to LatitudeLongitude and a
                // stored 0.9 maps to SixFrames.
                Panoramic_Mapping = (MappingType)RenderSettings.skybox.GetFloat("_Mapping");
                Panoramic_ImageType = (ImageType)RenderSettings.skybox.GetFloat("_ImageType");
                Panoramic_MirrorOnBack = RenderSettings.skybox.GetFloat("_MirrorOnBack");
                Panoramic_Layout = (ThreeDimensionalLayoutType)RenderSettings.skybox.GetFloat("_Layout");
                break;

            default:
                PlasmaLog.LogError("SkyboxMaterialControllerComponent: Skybox material uses an invalid shader!");
                // Disabling here also stops Update from running on an unsupported material right
                // after OnEnable.
                this.enabled = false;
                break;
        }
    }
}
