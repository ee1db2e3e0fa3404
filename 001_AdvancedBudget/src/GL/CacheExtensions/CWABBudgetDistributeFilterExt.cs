/*
 * Replaces the distribution method on the budget distribute filter with an unbound string that
 * defaults to "E" and offers the base filter's own method list.
 */
using PX.Data;
using PX.Objects.GL;

namespace AdvancedBudget.GL.CacheExtensions
{
    public sealed class CWABBudgetDistributeFilterExt : PXCacheExtension<PX.Objects.GL.BudgetDistributeFilter>
    {

        #region Method
        [PXString]
        [PXDefault("E", PersistingCheck = PXPersistingCheck.Nothing)]
        [BudgetDistributeFilter.method.List]
        [PXUIField(DisplayName = "Distribution Method")]
        public string Method { get; set; }
        public abstract class method : PX.Data.BQL.BqlString.Field<method> { }
        #endregion
    }
}
