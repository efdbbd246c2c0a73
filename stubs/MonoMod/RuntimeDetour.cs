// Stand-in for MonoMod (runtime detours): MonoMod.RuntimeDetour.Hook. Not the real library (see
// README). A Hook on a method registers its delegate with StandIn.Hooks under the method's key;
// the stand-in method calls through it (the delegate gets the original as its first argument).
using System;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    public class Hook : IDisposable
    {
        readonly string key;
        readonly Delegate to;

        public bool IsApplied { get; private set; }

        /// <summary>Hooks the method and applies the hook at once.</summary>
        public Hook(MethodBase from, Delegate to)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            this.to = to ?? throw new ArgumentNullException(nameof(to));
            key = StandIn.Hooks.KeyOf(from);
            Apply();
        }

        public void Apply()
        {
            if (IsApplied) return;
            StandIn.Hooks.Add(key, to);
            IsApplied = true;
        }

        public void Undo()
        {
            if (!IsApplied) return;
            StandIn.Hooks.Remove(key, to);
            IsApplied = false;
        }

        public void Dispose() => Undo();
    }
}
