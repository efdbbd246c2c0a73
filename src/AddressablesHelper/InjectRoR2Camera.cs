using System;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace AddressablesHelper
{
    [ExecuteAlways]
    public class InjectRoR2Camera : MonoBehaviour
    {
        /// <summary>
        /// Adds the game's main camera prefab as a child. The copy is never saved with the scene, so
        /// reopening the scene in the editor doesn't pile up cameras.
        /// </summary>
        private void Awake()
        {
            UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Core/Main Camera.prefab").WaitForCompletion(), base.gameObject.transform).hideFlags = HideFlags.DontSaveInEditor;
        }
    }
}
