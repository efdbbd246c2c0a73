using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;

namespace AddressablesHelper
{
    /// <summary>
    /// Loads the addressable Key synchronously and parents a copy under this object. Each refresh
    /// destroys the previous copy first, so at most one exists, and the copy is never saved with
    /// the scene. DestroyImmediate also works in edit mode, but not during OnValidate, so a
    /// change there refreshes on the next Update.
    /// </summary>
    [ExecuteAlways]
    public class InjectRoR2Asset : MonoBehaviour
    {
        public string Key;
        private GameObject instance;

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDisable()
        {
            if (instance)
            {
                DestroyImmediate(instance);
            }
        }

        private bool refreshPending;

        private void OnValidate()
        {
            refreshPending = true;
        }

        private void Update()
        {
            if (refreshPending)
            {
                refreshPending = false;
                Refresh();
            }
        }

        private void Refresh()
        {
            if (instance)
            {
                DestroyImmediate(instance);
            }

            instance = Instantiate(Addressables.LoadAssetAsync<GameObject>(Key).WaitForCompletion(), this.gameObject.transform);
            instance.hideFlags = HideFlags.DontSaveInEditor;
        }
    }

    /// <summary>
    /// Adds a game camera copy on every Awake, including in the editor; the copy is never saved
    /// with the scene.
    /// </summary>
    [ExecuteAlways]
    public class InjectRoR2Camera : MonoBehaviour
    {
        private void Awake()
        {
            Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Core/Main Camera.prefab").WaitForCompletion(), this.gameObject.transform).hideFlags = HideFlags.DontSaveInEditor;
        }
    }
}
