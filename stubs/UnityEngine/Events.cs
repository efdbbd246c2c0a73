// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent keeps its listeners and calls
// them in order on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>What a persistent call passes: the event's own argument, or a value set in the editor.</summary>
    public enum PersistentListenerMode { EventDefined, Int, Bool }

    /// <summary>A listener set up in the editor: a method named on a target object. It is
    /// serialized data, so a copied object's events call the copies of their targets.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public int intArgument;
        public bool boolArgument;
        public PersistentCall() { }
        public PersistentCall(Object target, string methodName) { this.target = target; this.methodName = methodName; }
        internal void Invoke(object arg)
        {
            object value = mode == PersistentListenerMode.Int ? intArgument : mode == PersistentListenerMode.Bool ? boolArgument : arg;
            if (target) StandIn.Engine.SendMessage(target, methodName, value);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract int GetPersistentEventCount();
        protected abstract void ClearListeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        protected override void ClearListeners() => listeners.Clear();
        public override int GetPersistentEventCount() => persistentCalls.Count;
        public void Invoke()
        {
            foreach (PersistentCall c in persistentCalls.ToArray()) c.Invoke(null);
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        protected override void ClearListeners() => listeners.Clear();
        public override int GetPersistentEventCount() => persistentCalls.Count;
        public void Invoke(T0 arg0)
        {
            foreach (PersistentCall c in persistentCalls.ToArray()) c.Invoke(arg0);
            foreach (var a in listeners.ToArray()) a(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        protected override void ClearListeners() => listeners.Clear();
        /// <summary>
        /// Always 0 in this stub, and this event keeps no persistent calls, so Invoke calls only
        /// the listeners added in code; Unity counts and calls the editor-set persistent calls of
        /// two-argument events too.
        /// </summary>
        public override int GetPersistentEventCount() => 0;
        public void Invoke(T0 arg0, T1 arg1) { foreach (var a in listeners.ToArray()) a(arg0, arg1); }
    }
}
