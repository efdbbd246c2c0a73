using System;
using UnityEngine;

/// <summary>
/// Mirrors the scene skybox material's properties into these fields and writes them back every
/// frame. Only the three built-in skybox shaders named below are handled; any other shader logs an
/// error and disables the component.
/// </summary>
public class SkyboxMaterialControllerComponent : MonoBehaviour
{
    public enum MappingType
    {
        SixFrames,
        LatitudeLongitude
    }
    public enum ImageType
    {
        ThreeSixtyDegrees,
        OneEightyDegrees
    }
    public enum ThreeDimensionalLayoutType
    {
        None,
        SideBySide,
        OverUnder
    }

    /// <summary>
    /// When set, it is installed as RenderSettings.skybox on the next grab and then cleared, so
    /// each assignment takes effect once. Its values then replace the fields.
    /// </summary>
    public Material OverrideMaterial;
    /// <summary>
    /// The range only limits the inspector. Values read back from the material are not clamped.
    /// </summary>
    [Range(0, 360)]
    public float _Rotation;

    //Six Side Variables handling the Six Side Skybox
    public Texture SixSided_FrontTex;
    public Texture SixSided_BackTex;
    public Texture SixSided_LeftTex;
    public Texture SixSided_RightTex;
    public Texture SixSided_UpTex;
    public Texture SixSided_DownTex;
    
    //Panoramic Skybox Variables
    public Texture Panoramic_MainTex;
    /// <summary>
    /// The enum order fixes the number sent to the shader (SixFrames = 0, LatitudeLongitude = 1).
    /// Reordering members changes what the shader receives.
    /// </summary>
    public MappingType Panoramic_Mapping;
    public ImageType Panoramic_ImageType;
    public float Panoramic_MirrorOnBack;
    public ThreeDimensionalLayoutType Panoramic_Layout;
    
    //Cubemap Skybox
    public Texture Cubemap_Tex;

    //Global Skybox Variables
    public Color32 _Tint = Color.white;
    /// <summary>
    /// Like rotation, this range only applies in the inspector.
    /// </summary>
    [Range(0, 5)]
    public float _Exposure = 0.5f;
    
    //Enabling the entire script
    public void OnEnable()
    {
        //First Grab all the material values. Load at the First frame the scripts are called, otherwise OnEnable() Update() will looped in if the changed material is directly set to be the skybox in RenderSettings
        GrabMaterialValues();
    }
    
    //Called when the Script Update
    //Basically called every frame as long as its enabled
    public void Update()
    {
        //---if there is a material inside the OverrideMaterial variable---
        if (OverrideMaterial != null)
        {
            //Grab all its values as the SkyboxMaterialController, to simplely the process, even though this will be an extra step for checking the skybox material
            GrabMaterialValues();
        }

        //Depands on the shader name of the skybox and call differnt functions
        switch (RenderSettings.skybox.shader.name)
        {
            // Every frame this writes to the shared skybox material and refreshes environment
            // lighting, even when nothing changed.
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
                // The enums are cast to float because the shader stores these options as float
                // properties.
                RenderSettings.skybox.SetFloat("_Mapping", (float)Panoramic_Mapping);
                RenderSettings.skybox.SetFloat("_ImageType", (float)Panoramic_ImageType);
                RenderSettings.skybox.SetFloat("_MirrorOnBack", Panoramic_MirrorOnBack);
                RenderSettings.skybox.SetFloat("_Layout", (float)Panoramic_Layout);

                RenderSettings.skybox.SetColor("_Tint", _Tint);
                RenderSettings.skybox.SetFloat("_Exposure", _Exposure);
                RenderSettings.skybox.SetFloat("_Rotation", _Rotation);
                DynamicGI.UpdateEnvironment();
                break;
            // Disabling stops the same error from being logged every frame.
            default:
                PlasmaLog.LogError("SkyboxMaterialControllerComponent: Skybox material uses an invalid shader: " + RenderSettings.skybox.shader.name);
                this.enabled = false;
                break;
        }
    }

    //Handling the GrabMaterialValues function that get the value usable for the scipts
    public void GrabMaterialValues()
    {
        //---if there is a material inside the OverrideMaterial variable---
        if (OverrideMaterial)
        {
            //Set the skybox material
            RenderSettings.skybox = OverrideMaterial;
            //Set the OverrideMaterial to none, so that we don't need to set it to null anymore lel
            OverrideMaterial = null;
        }

        //Depands on the shader name of the skybox and grab differnt values
        switch (RenderSettings.skybox.shader.name)
        {
            // Only the fields used by the current shader are read. Fields for the other shaders
            // keep whatever they held before.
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
                // The float-to-enum cast truncates: 1.0 gives LatitudeLongitude. A value outside
                // the enum yields an unnamed enum value.
                Panoramic_Mapping = (MappingType)RenderSettings.skybox.GetFloat("_Mapping");
                Panoramic_ImageType = (ImageType)RenderSettings.skybox.GetFloat("_ImageType");
                Panoramic_MirrorOnBack = RenderSettings.skybox.GetFloat("_MirrorOnBack");
                Panoramic_Layout = (ThreeDimensionalLayoutType)RenderSettings.skybox.GetFloat("_Layout");
                break;
            default:
                PlasmaLog.LogError("SkyboxMaterialControllerComponent: Skybox material uses an invalid shader!");
                this.enabled = false;
                break;
        }
    }
}
