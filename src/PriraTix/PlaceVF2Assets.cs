/*
 * Once, on Start, and only in skyMeadowSkybox mode, parents a copy of an addressable props prefab
 * under this object and repositions its second child. It then replaces RenderSettings.skybox with
 * a tinted copy of an addressable material and refreshes environment lighting. The component then
 * removes itself.
 */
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
			if (placemode != VF2AssetPlaceMode.none && placemode == VF2AssetPlaceMode.skyMeadowSkybox)
			{
				AsyncOperationHandle<GameObject> skyboxPropsHandle 		= Addressables.LoadAssetAsync<GameObject>("e14b7c390081e81458e2e4e7e6735dbd");
				AsyncOperationHandle<Material> skyboxMaterialHandle 		= Addressables.LoadAssetAsync<Material>("0f9e93a289a41484c9ccee7db2081de9");
				// Both loads were started together, and each WaitForCompletion blocks until its
				// asset is ready.
				GameObject skyboxProps = UnityEngine.Object.Instantiate(skyboxPropsHandle.WaitForCompletion(), 		base.transform);
				skyboxProps.transform.GetChild(1).localPosition = new Vector3(0f, 0f, 500f);
				skyboxProps.transform.GetChild(1).Rotate(new Vector3(0f, -20f, 0f));
				skyboxProps.transform.GetChild(1).localScale = Vector3.one;
				skyboxProps.transform.GetChild(1).GetChild(1).GetChild(1).gameObject.SetActive(false);
				// The material is copied so the _Tint change does not alter the loaded asset
				// itself.
				RenderSettings.skybox = UnityEngine.Object.Instantiate(skyboxMaterialHandle.WaitForCompletion());
				RenderSettings.skybox.SetColor("_Tint", new Color32(124, 123, 172, 86));
				// Refreshes ambient lighting and reflections from the new skybox.
				DynamicGI.UpdateEnvironment();
			}
			// Runs in every mode, including none, so the component never outlives its first Start.
			UnityEngine.Object.Destroy(this);
		}
	}
}
