// Stand-in for the ERP host: general helpers and extension methods of the framework's common library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PXLocalizableAttribute : Attribute
    {
        public PXLocalizableAttribute() { }
        public PXLocalizableAttribute(string prefix) { Prefix = prefix; }
        public string Prefix { get; }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) return;
            foreach (var item in source) action(item);
        }

        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source) if (seen.Add(keySelector(item))) yield return item;
        }

        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            var seen = new HashSet<TKey>(comparer);
            foreach (var item in source) if (seen.Add(keySelector(item))) yield return item;
        }

        public static IEnumerable<T> AsSingleEnumerable<T>(this T item) { yield return item; }

        public static bool Empty_(this IEnumerable source)
        {
            if (source == null) return true;
            var e = source.GetEnumerator();
            try { return !e.MoveNext(); }
            finally { (e as IDisposable)?.Dispose(); }
        }

        public static bool Any_(this IEnumerable source) => !Empty_(source);
    }

    public static class CollectionExtensions
    {
        public static bool IsIn<T>(this T value, params T[] values) => values != null && values.Contains(value);
        public static bool IsIn<T>(this T value, IEnumerable<T> values) => values != null && values.Contains(value);
        public static bool IsNotIn<T>(this T value, params T[] values) => !IsIn(value, values);
        public static bool IsNotIn<T>(this T value, IEnumerable<T> values) => !IsIn(value, values);
    }

    public static class Tools
    {
        public static T[] ToArray<T>(ICollection collection)
        {
            if (collection == null) return new T[0];
            var arr = new T[collection.Count];
            int i = 0;
            foreach (var o in collection) arr[i++] = (T)o;
            return arr;
        }
    }
}
