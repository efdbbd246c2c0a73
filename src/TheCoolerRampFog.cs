/*
 * At Start, builds a RampFog post-processing setting from the inspector values and adds it to the
 * target volume's profile. Each parameter gets overrideState set to true alongside its value.
 * Without that flag, the volume ignores the value and falls back to the effect's defaults.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class TheCoolerRampFog : MonoBehaviour
{
    public PostProcessVolume target;

    public float intensity = 1f;

    public float power = 1f;

    public float fogOne = 0.5f;

    public float fogZero;

    public Color32 startColor = Color.white;

    public Color32 middleColor = Color.grey;

    public Color32 endColor = Color.black;

    public float skyboxPower = 0.1f;

    private void Start()
    {
        // A new setting instance is created on every Start, so each component adds its own.
        RampFog rampFog = ScriptableObject.CreateInstance<RampFog>();
        rampFog.enabled.value = true;
        rampFog.fogIntensity.value = intensity;
        rampFog.fogIntensity.overrideState = true;
        rampFog.fogPower.value = power;
        rampFog.fogPower.overrideState = true;
        rampFog.fogOne.value = fogOne;
        rampFog.fogOne.overrideState = true;
        rampFog.fogZero.value = fogZero;
        rampFog.fogZero.overrideState = true;
        rampFog.fogColorStart.value = startColor;
        rampFog.fogColorStart.overrideState = true;
        rampFog.fogColorMid.value = middleColor;
        rampFog.fogColorMid.overrideState = true;
        rampFog.fogColorEnd.value = endColor;
        rampFog.fogColorEnd.overrideState = true;
        rampFog.skyboxStrength.value = skyboxPower;
        rampFog.skyboxStrength.overrideState = true;
        // Reading target.profile gives the volume its own profile instance, so the shared profile
        // asset is not modified.
        target.profile.AddSettings(rampFog);
    }
}
