using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using PX.Data;

namespace AdvancedBudget.Common.Extensions
{
    /// <summary>
    /// Cache and graph helpers shared by the add-on's graphs, validators and services.
    /// </summary>
    public static class CacheExtensions
    {
        /// <summary>
        /// Deletes each given row from the cache. The rows are read once before the first delete,
        /// so a lazy query over the same cache is not changed while it is enumerated.
        /// </summary>
        public static void DeleteAll(this PXCache cache, IEnumerable rows)
        {
            if (rows == null) return;
            foreach (object row in rows.Cast<object>().Where(row => row != null).ToList())
            {
                cache.Delete(row);
            }
        }

        /// <summary>
        /// Marks the field of the row with the message at the given level, without throwing, so
        /// several problems can be shown at once.
        /// </summary>
        public static void RaiseException<TField>(this PXCache cache, object row, string message,
            object errorValue = null, PXErrorLevel errorLevel = PXErrorLevel.Error)
            where TField : IBqlField
        {
            cache.RaiseExceptionHandling<TField>(row, errorValue, new PXSetPropertyException(message, errorLevel));
        }

        /// <summary>
        /// Same as RaiseException&lt;TField&gt;, with the field given by name.
        /// </summary>
        public static void RaiseException(this PXCache cache, string fieldName, object row, string message,
            object errorValue = null, PXErrorLevel errorLevel = PXErrorLevel.Error)
        {
            cache.RaiseExceptionHandling(fieldName, row, errorValue, new PXSetPropertyException(message, errorLevel));
        }

        /// <summary>
        /// True when any row held in any cache of the graph carries an error (field or row level);
        /// warnings do not count.
        /// </summary>
        public static bool HasErrors(this PXGraph graph)
        {
            foreach (PXCache cache in graph.Caches.Values.ToList())
            {
                foreach (object row in cache.Cached.Cast<object>().ToList())
                {
                    if (PXUIFieldAttribute.GetErrors(cache, row, PXErrorLevel.Error, PXErrorLevel.RowError).Count > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the sequence holds exactly one item.
        /// </summary>
        public static bool HasOneItem<T>(this IEnumerable<T> source)
        {
            return source.Take(2).Count() == 1;
        }

        /// <summary>
        /// Calls an instance method of the graph by name, public or not, declared on the graph's
        /// type or a base type, choosing the overload by the number of arguments. An exception
        /// thrown by the method is rethrown as is.
        /// </summary>
        public static object ExecuteMethod(this PXGraph graph, string methodName, params object[] args)
        {
            args = args ?? new object[] { null };
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = graph.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(flags | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
                if (method == null) continue;
                try
                {
                    return method.Invoke(graph, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            throw new MissingMethodException(graph.GetType().FullName, methodName);
        }
    }
}
