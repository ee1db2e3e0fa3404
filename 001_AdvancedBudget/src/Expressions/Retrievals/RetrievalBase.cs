/*
 * Shared helper for the retrievals. It returns the record itself when no field name is given.
 * Otherwise it reads the field through the graph's cache for the given type and unwraps a
 * PXFieldState to its raw value.
 */
using PX.Data;
using System;

namespace AdvancedBudget.Expressions.Retrievals
{
    public abstract class RetrievalBase
    {
        protected static object GetValue(string fieldName, PXGraph graph, object row, Type cacheType)
        {
            return fieldName == null
                 ? row
                 : ConvertFromExtValue(graph.Caches[cacheType].GetValueExt(row, fieldName));
        }

        private static object ConvertFromExtValue(object extValue)
        {
            return extValue is PXFieldState fieldState
                        ? fieldState.Value : extValue;
        }
    }
}
