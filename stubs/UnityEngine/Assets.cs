// Stand-in for the Unity engine's asset loading (UnityEngine.CoreModule Resources and
// UnityEngine.AssetBundleModule): Resources looks paths up among the game assets
// (StandIn.AssetDatabase); an AssetBundle reads its own placeholder asset file (see
// StandIn/PlaceholderAssets.cs) and keeps its own keys. Not the engine (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        /// <summary>The game asset at the path (case-insensitive), or null.</summary>
        public static Object Load(string path, Type systemTypeInstance) => AssetDatabase.Find(systemTypeInstance, path);
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        PlaceholderFile file;
        string path;

        AssetBundle() { }

        /// <summary>Reads the bundle's placeholder file. A missing file, or one whose bundle is
        /// already loaded, gives null and an error, as the engine does; a file that cannot be read
        /// throws a PlaceholderException naming the line.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            if (!File.Exists(full))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (loaded.Any(b => b.path == full))
            {
                Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { file = PlaceholderAssets.Read(full), path = full, name = Path.GetFileName(full) };
            loaded.Add(bundle);
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        /// <summary>The bundle's asset with the name (case-insensitive) and type, or null.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The input asset name cannot be null or empty.");
            return file.Find(type, name);
        }
        public T[] LoadAllAssets<T>() where T : Object => file.FindAll<T>();

        /// <summary>Unloads the bundle; with true its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in file.Assets) Engine.DestroyNow(asset);
            }
            Engine.DestroyNow(this);
        }
    }
}
