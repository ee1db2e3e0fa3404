/*
 * Adds a stored 20-character budget subledger type to each GL account and shows it in account
 * selectors.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Data;
using PX.Objects.GL;

namespace AdvancedBudget.GL.CacheExtensions
{
    public sealed class CWABAccountExt : PXCacheExtension<Account>
    {
        #region UsrCWABBudgetSubledgerType
        [CWABBudgetSubledgerType]
        [PXDBString(20, IsFixed = true)]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Budget Subledger", Visibility = PXUIVisibility.SelectorVisible)]
        public string UsrCWABBudgetSubledgerType { get; set; }
        public abstract class usrCWABBudgetSubledgerType : PX.Data.BQL.BqlString.Field<usrCWABBudgetSubledgerType> { }
        #endregion
    }
}
