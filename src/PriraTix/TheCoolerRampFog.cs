/*
 * Builds a ramp fog post-processing override from the fields set in the inspector when the
 * component starts, and adds it to the target volume's profile. Each fog setting is copied over
 * and marked as overridden, so the volume shows these colours and strengths instead of the volume
 * defaults.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace PriraTix
{
	public class TheCoolerRampFog : MonoBehaviour
	{
		private void Start()
		{
			RampFog rampFog = ScriptableObject.CreateInstance<RampFog>();
			rampFog.enabled.value = true;
			rampFog.fogIntensity.value = this.intensity;
			// Setting overrideState is what makes the volume apply the value; without it the
			// assigned number stays inert.
			rampFog.fogIntensity.overrideState = true;
			rampFog.fogPower.value = this.power;
			rampFog.fogPower.overrideState = true;
			rampFog.fogOne.value = this.fogOne;
			rampFog.fogOne.overrideState = true;
			rampFog.fogZero.value = this.fogZero;
			rampFog.fogZero.overrideState = true;
			rampFog.fogColorStart.value = this.startColor;
			rampFog.fogColorStart.overrideState = true;
			rampFog.fogColorMid.value = this.middleColor;
			rampFog.fogColorMid.overrideState = true;
			rampFog.fogColorEnd.value = this.endColor;
			rampFog.fogColorEnd.overrideState = true;
			rampFog.skyboxStrength.value = this.skyboxPower;
			rampFog.skyboxStrength.overrideState = true;
			// The target must be assigned before Start runs. Reading profile rather than
			// sharedProfile gives the volume its own profile instance to modify.
			this.target.profile.AddSettings(rampFog);
		}

		public PostProcessVolume target;

		public float intensity = 1f;

		public float power = 1f;

		public float fogOne = 0.5f;

		public float fogZero;

		public Color32 startColor = Color.white;

		public Color32 middleColor = Color.grey;

		public Color32 endColor = Color.black;

		public float skyboxPower = 0.1f;
	}
}
