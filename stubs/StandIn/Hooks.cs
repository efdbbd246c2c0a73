// Stand-in for MonoMod's runtime detours: each hookable stand-in method calls through the hooks
// registered for it (by an MMHOOK-style `On.*` event or a MonoMod `Hook`), the last added
// outermost, ending in the method's own body, as a detoured method does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace StandIn
{
    public static class Hooks
    {
        static readonly Dictionary<string, List<Delegate>> hooks = new Dictionary<string, List<Delegate>>();
        static readonly Dictionary<(string, Delegate), Delegate> chains = new Dictionary<(string, Delegate), Delegate>();

        /// <summary>The key a hook on a method is registered under.</summary>
        public static string KeyOf(MethodBase method) => method.DeclaringType.FullName + "::" + method.Name;

        public static void Add(string key, Delegate hook)
        {
            if (hook == null) return;
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Delegate>();
            list.Add(hook);
            Invalidate(key);
        }

        public static void Remove(string key, Delegate hook)
        {
            if (hook == null || !hooks.TryGetValue(key, out var list)) return;
            int i = list.FindLastIndex(h => h.Equals(hook));
            if (i >= 0) list.RemoveAt(i);
            Invalidate(key);
        }

        public static int Count(string key) => hooks.TryGetValue(key, out var list) ? list.Count : 0;

        static void Invalidate(string key)
        {
            foreach (var k in chains.Keys.Where(k => k.Item1 == key).ToArray()) chains.Remove(k);
        }

        /// <summary>The method as called: orig wrapped by every hook on key. orig should not capture
        /// state (take the instance as its first parameter) so that the chain can be reused.</summary>
        public static TOrig Chain<TOrig>(string key, TOrig orig) where TOrig : Delegate
        {
            if (!hooks.TryGetValue(key, out var list) || list.Count == 0) return orig;
            if (chains.TryGetValue((key, orig), out var cached)) return (TOrig)cached;
            MethodInfo invoke = typeof(TOrig).GetMethod("Invoke");
            ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Delegate current = orig;
            foreach (Delegate hook in list)
            {
                ParameterInfo[] hookParams = hook.GetType().GetMethod("Invoke").GetParameters();
                Expression inner = Expression.Constant(current, typeof(TOrig));
                if (hookParams[0].ParameterType != typeof(TOrig))
                {
                    // A hook whose orig parameter is another delegate type of the same shape
                    // (MonoMod's Hook takes any matching delegate).
                    inner = Expression.Constant(Delegate.CreateDelegate(hookParams[0].ParameterType, current, "Invoke"), hookParams[0].ParameterType);
                }
                Expression body = Expression.Invoke(Expression.Constant(hook), new[] { inner }.Concat(ps));
                current = Expression.Lambda<TOrig>(body, ps).Compile();
            }
            chains[(key, orig)] = current;
            return (TOrig)current;
        }
    }
}
