// Stand-in for Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement): a
// load looks the key up among the game assets (StandIn.AssetDatabase) and completes at once.
// An unknown key gives a failed handle with a null result, as the library does. Not the library
// (see README).
using System;
using System.Collections;
using StandIn;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly bool valid;
        readonly TObject result;
        readonly AsyncOperationStatus status;
        readonly Exception exception;

        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception exception)
        {
            valid = true;
            this.result = result;
            this.status = status;
            this.exception = exception;
        }

        public bool IsDone => valid;
        public TObject WaitForCompletion() => result;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>Where the stand-in's loads come from: the registered game assets.</summary>
    internal static class AssetDatabaseProvider
    {
        public static AsyncOperationHandle<T> Load<T>(object key)
        {
            string k = key is AddressableAssets.IKeyEvaluator e ? e.RuntimeKey?.ToString() : key?.ToString();
            object found = k == null ? null : AssetDatabase.Find(typeof(T), k);
            if (found is T asset) return new AsyncOperationHandle<T>(asset, AsyncOperationStatus.Succeeded, null);
            var error = new AddressableAssets.InvalidKeyException($"No Location found for Key={k}, Type={typeof(T).FullName}");
            Debug.LogError(error.Message);
            return new AsyncOperationHandle<T>(default, AsyncOperationStatus.Failed, error);
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.ResourceProviders;

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(string message) : base(message) { }
    }

    public interface IKeyEvaluator
    {
        object RuntimeKey { get; }
        bool RuntimeKeyIsValid();
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => AssetDatabaseProvider.Load<TObject>(key);
        [Obsolete("Use LoadAssetAsync")]
        public static AsyncOperationHandle<TObject> LoadAsset<TObject>(object key) => AssetDatabaseProvider.Load<TObject>(key);
    }

    /// <summary>A serialized reference to an addressable asset by its GUID.</summary>
    [Serializable]
    public class AssetReference : IKeyEvaluator
    {
        [SerializeField] string m_AssetGUID = "";
        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }
        public virtual object RuntimeKey => m_AssetGUID;
        /// <summary>True when the key is a GUID (the editor writes 32 hex digits).</summary>
        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(m_AssetGUID ?? "", out _);
        /// <summary>
        /// Each call loads anew and keeps no handle in this stub. The library's AssetReference
        /// keeps the handle of its load and logs an error when it is loaded again before release.
        /// </summary>
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => AssetDatabaseProvider.Load<TObject>(RuntimeKey);
        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT() { }
        public AssetReferenceT(string guid) : base(guid) { }
        public AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject() { }
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}
