// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes hold root objects; loading
// a scene by name makes a new empty scene (engine scenes are not written, see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public string path => data == null ? "" : "Assets/Scenes/" + data.name + ".unity";
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(g => g).ToArray();
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        internal void AddRoot(GameObject go) { if (data != null && !data.roots.Contains(go)) data.roots.Add(go); }
        internal void RemoveRoot(GameObject go) => data?.roots.Remove(go);
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene o) => data == o.data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => data?.handle ?? 0;
        public override string ToString() => name ?? "(invalid scene)";
    }

    internal sealed class SceneData
    {
        static int nextHandle = 1;
        public readonly int handle = nextHandle++;
        public string name;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public static class SceneManager
    {
        static readonly List<SceneData> scenes = new List<SceneData>();
        static SceneData active;
        static SceneData dontDestroyOnLoadScene;

        static SceneData Active
        {
            get
            {
                if (active == null) { active = new SceneData { name = "Init" }; scenes.Add(active); }
                return active;
            }
        }

        public static Scene GetActiveScene() => new Scene(Active);
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name));

        /// <summary>Every object, roots and children, in the loaded scenes.</summary>
        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var all = new List<GameObject>();
            foreach (SceneData s in scenes.ToArray())
                foreach (GameObject root in s.roots.ToArray())
                    Collect(root, all);
            return all;
        }
        static void Collect(GameObject go, List<GameObject> into)
        {
            if (!go) return;
            into.Add(go);
            foreach (Transform c in go.transform.children) Collect(c.gameObject, into);
        }

        /// <summary>Loads an (empty) scene by name. Single mode unloads the other scenes, keeping
        /// objects marked DontDestroyOnLoad.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Loading finishes before this returns, while Unity's SceneManager.LoadScene completes
            // the load in the next frame.
            var data = new SceneData { name = sceneName };
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in scenes.ToArray())
                {
                    if (s == dontDestroyOnLoadScene) continue;
                    foreach (GameObject root in s.roots.ToArray())
                    {
                        if (root.dontDestroyOnLoad) MoveToDontDestroy(root, s);
                        else StandIn.Engine.DestroyNow(root);
                    }
                    s.loaded = false;
                    scenes.Remove(s);
                }
            }
            scenes.Add(data);
            active = data;
        }

        static void MoveToDontDestroy(GameObject root, SceneData from)
        {
            if (dontDestroyOnLoadScene == null) { dontDestroyOnLoadScene = new SceneData { name = "DontDestroyOnLoad" }; scenes.Add(dontDestroyOnLoadScene); }
            from.roots.Remove(root);
            dontDestroyOnLoadScene.roots.Add(root);
            root.scene_ = new Scene(dontDestroyOnLoadScene);
        }

        /// <summary>
        /// Unloading happens at once, and the returned operation is already done. Unity refuses to
        /// unload the last loaded scene. Here that case empties the list, and the next Active read
        /// makes a new "Init" scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data != null && scenes.Remove(scene.data))
            {
                foreach (GameObject root in scene.data.roots.ToArray()) StandIn.Engine.DestroyNow(root);
                scene.data.loaded = false;
                if (active == scene.data) active = scenes.FirstOrDefault();
            }
            return AsyncOperation.Completed();
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        internal static void ResetScenes()
        {
            scenes.Clear();
            active = null;
            dontDestroyOnLoadScene = null;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected set; } = true;
        public float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); }
            remove { }
        }
        internal static AsyncOperation Completed() => new AsyncOperation();
    }
}
