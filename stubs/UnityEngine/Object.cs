// Stand-in for the Unity engine (UnityEngine.CoreModule): Object, HideFlags, ScriptableObject and the
// cloning that Instantiate does. Not the engine: it only lets the plug-in's code run (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { DontSaveInEditor = 4 }

    public class Object
    {
        static int nextInstanceId = 1;
        readonly int instanceId = nextInstanceId++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        /// <summary>Read only by the editor's scene saving, which this stand-in has not.</summary>
        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => instanceId;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        /// <summary>Copy of an asset that is not a GameObject or component: its fields are copied.</summary>
        protected internal virtual Object CloneAsset()
        {
            var copy = (Object)Activator.CreateInstance(GetType(), true);
            Cloner.CopyFields(this, copy, null);
            // The copy keeps the original's name. Unity's Instantiate appends "(Clone)" to the
            // name of a copied ScriptableObject or other asset as well.
            copy.name = name;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, false, position, rotation);

        /// <summary>Destroys the object at the end of the current frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            // allowDestroyingAssets is ignored, so any object is destroyed. Unity refuses to
            // destroy an asset unless this argument is true.
            Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in FindObjectsOfType(typeof(T))) return (T)o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = FindObjectsOfType(typeof(T));
            var result = new T[found.Length];
            for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
            return result;
        }
        /// <summary>Active objects of the type in the loaded scenes.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in UnityEngine.SceneManagement.SceneManager.AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) result.Add(go);
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) result.Add(c);
                }
            }
            return result.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            PlaceholderAssets.FillSerializedDefaults(so);
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

namespace StandIn
{
    using UnityEngine;

    /// <summary>
    /// What Instantiate does in the engine: the hierarchy is copied, each component's serialized
    /// fields (public or [SerializeField]) are copied, and references to objects inside the
    /// copied hierarchy are pointed at their copies.
    /// </summary>
    public static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                return original.CloneAsset();
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneHierarchy(sourceGo, map);
            copy.name = sourceGo.name + "(Clone)";
            Transform t = copy.transform;
            if (parent != null)
            {
                copy.scene = parent.gameObject.scene;
                t.SetParent(parent, worldPositionStays);
                if (!worldPositionStays && position == null)
                {
                    t.localPosition = sourceGo.transform.localPosition;
                    t.localRotation = sourceGo.transform.localRotation;
                    t.localScale = sourceGo.transform.localScale;
                }
            }
            else
            {
                copy.scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            foreach (var pair in map)
            {
                if (pair.Value is GameObject g) g.scene = copy.scene;
            }
            if (parent == null && copy.scene.IsValid()) copy.scene.AddRoot(copy);
            Engine.Activate(copy);
            return map[original];
        }

        /// <summary>A copy of a hierarchy as an asset (a prefab): in no scene, so it gets no
        /// lifecycle messages (R2API's PrefabAPI.InstantiateClone).</summary>
        internal static GameObject CloneAsAsset(GameObject source)
        {
            if (!source) throw new ArgumentException("The Object you want to instantiate is null.");
            return CloneHierarchy(source, new Dictionary<Object, Object>());
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var all = new List<GameObject>();
            GameObject root = CreateCopies(source, null, map, all);
            // Unity calls OnBeforeSerialize on each original ISerializationCallbackReceiver before
            // copying it. This stub only calls OnAfterDeserialize on the copies, in the loop
            // below.
            foreach (GameObject go in all)
            {
                foreach (Component c in go.components)
                {
                    if (c is Transform) continue;
                    CopyFields(c, (Component)map[c], map);
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.components)
                {
                    if (map[c] is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
                }
            }
            return root;
        }

        static GameObject CreateCopies(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> all)
        {
            var go = new GameObject(source.name, inScene: false);
            if (source.transform is RectTransform rect) go.transform.BecomeRect().CopyRect(rect);
            go.SetActiveSilently(source.activeSelf);
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            all.Add(source);
            Transform st = source.transform;
            if (parent != null) go.transform.AttachTo(parent);
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(nc);
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
                map[c] = nc;
            }
            for (int i = 0; i < st.childCount; i++)
            {
                CreateCopies(st.GetChild(i).gameObject, go.transform, map, all);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of a type, base classes included. The engine's own
        /// components keep their settings natively, so their auto-properties count too.</summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly && (t.Namespace ?? "").StartsWith("UnityEngine") && t.Namespace != "UnityEngine.Networking";
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    bool marked = f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true) || (engineType && f.Name.EndsWith("k__BackingField"));
                    if (!(f.IsPublic || marked)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializableType(Type t)
        {
            // Unity does not serialize an array or List whose element type is itself an array or
            // List. Here such nesting passes this check, so a field like int[][] is copied where
            // Unity would leave it out.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericTypeDefinition || t.IsInterface || t.IsAbstract) return false;
            return t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Copies the serialized fields of one object onto another, remapping references through map.</summary>
        public static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the copy. Unity's serializer gives a null field of a
                // serializable class, array or List an empty instance instead, except for fields
                // marked SerializeReference.
                case null: return null;
                case Object o:
                    return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType:
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
                }
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (!IsSerializableType(type)) return value;
            object result = type.IsValueType ? value : Activator.CreateInstance(type, true);
            if (type.IsValueType)
            {
                object boxed = result;
                CopyFields(value, boxed, map);
                return boxed;
            }
            CopyFields(value, result, map);
            return result;
        }
    }
}
