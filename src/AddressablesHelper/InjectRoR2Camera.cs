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
        /// Adds the game's main camera prefab as a child. Nothing removes it, so every Awake adds
        /// another camera.
        /// </summary>
        private void Awake()
        {
            UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Core/Main Camera.prefab").WaitForCompletion(), base.gameObject.transform);
        }
    }
}
