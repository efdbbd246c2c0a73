// Stand-in for the game's utility library (HG): array helpers, a string builder pool and the
// attribute that marks assemblies whose [ConCommand]/[SystemInitializer] methods the game
// searches. Not the game (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace HG
{
    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, in T value)
        {
            Array.Resize(ref array, (array?.Length ?? 0) + 1);
            array[array.Length - 1] = value;
        }
        public static void ArrayRemoveAtAndResize<T>(ref T[] array, int position, int count = 1)
        {
            var list = array.ToList();
            list.RemoveRange(position, count);
            array = list.ToArray();
        }
        public static T[] Join<T>(params T[][] arrays) => arrays.Where(a => a != null).SelectMany(a => a).ToArray();
    }

    public static class StringBuilderPool
    {
        static readonly Stack<StringBuilder> pool = new Stack<StringBuilder>();
        public static StringBuilder RentStringBuilder() => pool.Count > 0 ? pool.Pop() : new StringBuilder();
        public static StringBuilder ReturnStringBuilder(StringBuilder sb)
        {
            sb.Clear();
            pool.Push(sb);
            return null;
        }
    }
}

namespace HG.Reflection
{
    /// <summary>Searchable attributes are found only in assemblies marked with
    /// [assembly: HG.Reflection.SearchableAttribute.OptIn].</summary>
    public class SearchableAttribute : Attribute
    {
        [AttributeUsage(AttributeTargets.Assembly)]
        public class OptInAttribute : Attribute { }

        /// <summary>Static methods carrying T in the opted-in assemblies.</summary>
        public static IEnumerable<MethodInfo> GetMethodsWith<T>() where T : Attribute =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.IsDefined(typeof(OptInAttribute), false))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(T), false));
    }
}
