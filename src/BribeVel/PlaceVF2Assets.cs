/*
 * Places scene assets once, in Start, then removes this component.
 */
using System;
using UnityEngine;
using EntityStates;
using RoR2;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace BribeVel
{
	public class PlaceVF2Assets : MonoBehaviour
	{
		private void Start()
		{
			// Sky meadow mode instantiates both skybox prefabs at the scene root; none places
			// nothing.
			if (this.placemode == PlaceVF2Assets.VF2AssetPlaceMode.skyMeadowSkybox)
			{
				UnityEngine.Object.Instantiate<GameObject>(VF2ContentPackProvider.SMSkyboxClose);
				UnityEngine.Object.Instantiate<GameObject>(VF2ContentPackProvider.SMSkyboxMain);
			}
			// Runs in every mode, so the placement never repeats.
			UnityEngine.Object.Destroy(this);
		}

		public PlaceVF2Assets.VF2AssetPlaceMode placemode = PlaceVF2Assets.VF2AssetPlaceMode.none;

		public enum VF2AssetPlaceMode
		{
			none = -1,
			skyMeadowSkybox
		}
	}
}
