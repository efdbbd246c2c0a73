using System;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

using ForgottenRelics;

namespace PriraTix
{
	public class PlaceVF2Assets : MonoBehaviour
	{
		public enum VF2AssetPlaceMode
		{
			none = -1,
			skyMeadowSkybox
		}

		public VF2AssetPlaceMode placemode = VF2AssetPlaceMode.none;

		private void Start()
		{
			VF2AssetPlaceMode vF2AssetPlaceMode = placemode;
			// Only skyMeadowSkybox does any work. Every other value simply removes the component.
			if (vF2AssetPlaceMode != VF2AssetPlaceMode.none && vF2AssetPlaceMode == VF2AssetPlaceMode.skyMeadowSkybox)
			{
				AsyncOperationHandle<GameObject> asyncOperationHandle 		= Addressables.LoadAssetAsync<GameObject>("e14b7c390081e81458e2e4e7e6735dbd");
				AsyncOperationHandle<Material> asyncOperationHandle2 		= Addressables.LoadAssetAsync<Material>("0f9e93a289a41484c9ccee7db2081de9");
				// Parented to this object, so the skybox props follow its transform.
				GameObject gameObject1 = UnityEngine.Object.Instantiate(asyncOperationHandle.WaitForCompletion(), 		base.transform);
				gameObject1.transform.GetChild(1).localPosition = new Vector3(0f, 0f, 500f);
				gameObject1.transform.GetChild(1).Rotate(new Vector3(0f, -20f, 0f));
				gameObject1.transform.GetChild(1).localScale = Vector3.one;
				gameObject1.transform.GetChild(1).GetChild(1).GetChild(1).gameObject.SetActive(false);
				// The skybox material is instantiated so that the tint change does not alter the
				// shared asset.
				RenderSettings.skybox = UnityEngine.Object.Instantiate(asyncOperationHandle2.WaitForCompletion());
				RenderSettings.skybox.SetColor("_Tint", new Color32(124, 123, 172, 86));
				// Refreshes ambient lighting so it matches the new skybox.
				DynamicGI.UpdateEnvironment();
			}
			UnityEngine.Object.Destroy(this);
		}
	}
}
