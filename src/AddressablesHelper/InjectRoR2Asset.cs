using System;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace AddressablesHelper
{
    /// <summary>
    /// ExecuteAlways makes this work in edit mode too. It instantiates the addressable prefab named
    /// by Key as a child, for previewing scenes.
    /// </summary>
    [ExecuteAlways]
    public class InjectRoR2Asset : MonoBehaviour
    {
        public string Key;

        private GameObject instance;

        private void OnEnable()
        {
            this.Refresh();
        }

        private void OnDisable()
        {
            if (this.instance)
            {
                // DestroyImmediate is needed because Destroy is not allowed in edit mode.
                UnityEngine.Object.DestroyImmediate(this.instance);
            }
        }

        private bool refreshPending;

        private void OnValidate()
        {
            // Destroying immediately is not permitted during OnValidate, so the refresh waits for
            // the next Update.
            this.refreshPending = true;
        }

        private void Update()
        {
            if (this.refreshPending)
            {
                this.refreshPending = false;
                this.Refresh();
            }
        }

        /// <summary>
        /// The previous copy is removed first so OnEnable and OnValidate don't stack copies, and the
        /// copy is never saved with the scene, so reopening it doesn't add another. WaitForCompletion
        /// blocks until the asset loads.
        /// </summary>
        private void Refresh()
        {
            if (this.instance)
            {
                UnityEngine.Object.DestroyImmediate(this.instance);
            }
            this.instance = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>(this.Key).WaitForCompletion(), base.gameObject.transform);
            this.instance.hideFlags = HideFlags.DontSaveInEditor;
        }
    }
}
