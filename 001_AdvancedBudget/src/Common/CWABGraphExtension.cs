using AdvancedBudget.Common.Extensions;
using PX.Data;

namespace AdvancedBudget.Common
{
    /// <summary>
    /// Graph helpers imported with "using static", so they are called by simple name.
    /// </summary>
    public static class CWABGraphExtension
    {
        /// <summary>
        /// Marks the field of the row with the message at the given level, without throwing.
        /// </summary>
        public static void RaiseException<TField>(PXCache cache, object row, string message,
            object errorValue, PXErrorLevel errorLevel)
            where TField : IBqlField
        {
            cache.RaiseException<TField>(row, message, errorValue, errorLevel);
        }
    }
}
