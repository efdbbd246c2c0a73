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
        // Builds a RampFog at runtime; each field's overrideState must be true or the profile's
        // values win over the set value.
        RampFog rampFog = ScriptableObject.CreateInstance<RampFog>();
        ((ParameterOverride<bool>)(object)rampFog.enabled).value = true;
        ((ParameterOverride<float>)(object)rampFog.fogIntensity).value = intensity;
        ((ParameterOverride)rampFog.fogIntensity).overrideState = true;
        ((ParameterOverride<float>)(object)rampFog.fogPower).value = power;
        ((ParameterOverride)rampFog.fogPower).overrideState = true;
        ((ParameterOverride<float>)(object)rampFog.fogOne).value = fogOne;
        ((ParameterOverride)rampFog.fogOne).overrideState = true;
        ((ParameterOverride<float>)(object)rampFog.fogZero).value = fogZero;
        ((ParameterOverride)rampFog.fogZero).overrideState = true;
        ((ParameterOverride<Color>)(object)rampFog.fogColorStart).value = startColor;
        ((ParameterOverride)rampFog.fogColorStart).overrideState = true;
        ((ParameterOverride<Color>)(object)rampFog.fogColorMid).value = middleColor;
        ((ParameterOverride)rampFog.fogColorMid).overrideState = true;
        ((ParameterOverride<Color>)(object)rampFog.fogColorEnd).value = endColor;
        ((ParameterOverride)rampFog.fogColorEnd).overrideState = true;
        ((ParameterOverride<float>)(object)rampFog.skyboxStrength).value = skyboxPower;
        ((ParameterOverride)rampFog.skyboxStrength).overrideState = true;
        // Adds to the shared profile asset; if that profile already holds a RampFog, Unity's
        // post-processing AddSettings throws.
        target.profile.AddSettings((PostProcessEffectSettings)(object)rampFog);
    }
}
