// Stand-in engine loop: what the Unity player does between frames. It sends the lifecycle
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) by
// reflection, as the engine does, runs coroutines and Invoke timers, and destroys objects at the
// end of a frame. Hosts and tests drive it with Frame()/Run(); it is not part of Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<CoroutineRun> coroutines = new List<CoroutineRun>();
        static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();

        class CoroutineRun
        {
            public MonoBehaviour owner;
            public Coroutine handle;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Func<bool> waitUntil;
        }
        class InvokeTimer { public MonoBehaviour owner; public string method; public float at; public float repeat; }

        /// <summary>Raised for each Debug.Log line (the example prints them).</summary>
        public static event Action<LogType, string> onLog;
        internal static void Log(LogType type, string message) => onLog?.Invoke(type, message);

        /// <summary>Clears every scene, object and timer: a fresh engine.</summary>
        public static void Reset()
        {
            foreach (GameObject go in SceneManager.AllSceneObjects().ToArray()) DestroyNow(go);
            awoken.Clear(); started.Clear(); pendingDestroy.Clear(); coroutines.Clear(); invokes.Clear();
            SceneManager.ResetScenes();
            Time.Reset();
        }

        public static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
            }
            return messageCache[(type, name)] = m;
        }

        /// <summary>Calls a message method (public or private) on the object if it has one.</summary>
        public static object SendMessage(object target, string name, object arg = null)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform c in root.transform.children.ToArray())
                foreach (GameObject g in Hierarchy(c.gameObject)) yield return g;
        }

        /// <summary>A hierarchy became active in a scene: Awake and OnEnable, object by object.</summary>
        internal static void Activate(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root).ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed || !go.activeInHierarchy) continue;
                    ComponentAdded(c);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (awoken.Add(c)) SendMessage(c, "Awake");
            if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy && !c.destroyed) SendMessage(b, "OnEnable");
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root).ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b && b.enabled && awoken.Contains(c)) DisableBehaviour(b);
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            if (!awoken.Contains(b)) ComponentAdded(b);
            else SendMessage(b, "OnEnable");
        }
        internal static void DisableBehaviour(Behaviour b)
        {
            SendMessage(b, "OnDisable");
            // Any OnDisable sent through this method also stops the behaviour's coroutines. Unity
            // stops them when the GameObject is deactivated or destroyed, but keeps them running
            // when only enabled is set to false.
            if (b is MonoBehaviour mb) StopCoroutines(mb);
        }

        internal static void QueueDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    bool active = go.activeInHierarchy;
                    foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (Component c in Enumerable.Reverse(go.components.ToArray())) DestroyComponent(c, active);
                    if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                    else go.scene_.RemoveRoot(go);
                    go.destroyed = true;
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c, c.gameObject.activeInHierarchy);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (active && c is Behaviour b && b.enabled && awoken.Contains(c)) DisableBehaviour(b);
            if (awoken.Remove(c)) SendMessage(c, "OnDestroy");
            if (c is MonoBehaviour mb) { StopCoroutines(mb); CancelInvoke(mb, null); }
            if (c is Behaviour bh) started.Remove(bh);
            c.destroyed = true;
        }

        static IEnumerable<Behaviour> LiveBehaviours() =>
            SceneManager.AllSceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.enabled && !b.destroyed).ToArray();

        static void RunStarts()
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (!b.enabled || b.destroyed || !b.gameObject.activeInHierarchy) continue;
                if (started.Add(b)) SendMessage(b, "Start");
            }
        }

        static void SendToLive(string message)
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy && started.Contains(b)) SendMessage(b, message);
            }
        }

        /// <summary>One frame: pending Starts, one physics step (FixedUpdate), Update, coroutines,
        /// Invoke timers, LateUpdate, then the destroys of this frame.</summary>
        public static void Frame()
        {
            RunStarts();
            Time.Advance();
            // FixedUpdate and the physics step run exactly once per frame here. Unity runs them
            // zero or more times per frame, depending on how much time has passed against the
            // fixed timestep.
            SendToLive("FixedUpdate");
            Physics.SimulateStep();
            RunStarts();
            SendToLive("Update");
            StepCoroutines();
            StepInvokes();
            SendToLive("LateUpdate");
            FlushDestroys();
        }

        /// <summary>Runs frames until the given number of seconds of game time has passed.</summary>
        public static void Run(float seconds)
        {
            float until = Time.time + seconds;
            while (Time.time < until - 1e-5f) Frame();
        }

        /// <summary>Runs the Starts and destroys that are due, without advancing time.</summary>
        public static void Settle()
        {
            RunStarts();
            FlushDestroys();
        }

        static void FlushDestroys()
        {
            foreach (var item in pendingDestroy.ToArray())
            {
                if (item.at <= Time.time + 1e-5f)
                {
                    pendingDestroy.Remove(item);
                    if (item.obj) DestroyNow(item.obj);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var run = new CoroutineRun { owner = owner, handle = new Coroutine { routine = routine } };
            run.stack.Push(routine);
            coroutines.Add(run);
            Step(run);
            return run.handle;
        }

        internal static void StopCoroutines(MonoBehaviour owner) => coroutines.RemoveAll(r => ReferenceEquals(r.owner, owner));

        static void StepCoroutines()
        {
            foreach (CoroutineRun run in coroutines.ToArray())
            {
                if (!coroutines.Contains(run)) continue;
                if (run.waitUntil != null && !run.waitUntil()) continue;
                run.waitUntil = null;
                Step(run);
            }
        }

        static void Step(CoroutineRun run)
        {
            while (run.stack.Count > 0)
            {
                IEnumerator top = run.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; run.stack.Clear(); }
                if (!more)
                {
                    run.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        float until = Time.time + w.seconds;
                        run.waitUntil = () => Time.time >= until - 1e-5f;
                        return;
                    case Coroutine nested:
                        run.waitUntil = () => nested.done;
                        return;
                    case IEnumerator inner:
                        run.stack.Push(inner);
                        continue;
                    // Here a yield of null, and of any value not matched above (WaitForEndOfFrame
                    // and WaitForFixedUpdate among them), resumes at the next frame's coroutine
                    // step after Update. Unity resumes WaitForEndOfFrame at the end of the same
                    // frame and WaitForFixedUpdate after the next FixedUpdate.
                    default:
                        return;
                }
            }
            run.handle.done = true;
            coroutines.Remove(run);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            invokes.Add(new InvokeTimer { owner = owner, method = method, at = Time.time + delay, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        static void StepInvokes()
        {
            foreach (InvokeTimer i in invokes.ToArray())
            {
                if (i.at > Time.time + 1e-5f || !invokes.Contains(i)) continue;
                if (!i.owner) { invokes.Remove(i); continue; }
                if (i.repeat < 0) invokes.Remove(i);
                else i.at += i.repeat;
                SendMessage(i.owner, i.method);
            }
        }
    }
}
