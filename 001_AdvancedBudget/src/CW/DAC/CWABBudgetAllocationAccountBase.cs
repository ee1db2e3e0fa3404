/*
 * A base class supplying branch, account and subaccount fields to allocation account records that
 * derive from it. The account and subaccount must be filled before saving, and the branch defaults
 * from context but is still required.
 */
using AdvancedBudget.Common.DAC;
using PX.Data;
using PX.Objects;
using PX.Objects.GL;

namespace AdvancedBudget.CW.DAC
{
    public class CWABBudgetAllocationAccountBase : BaseCache
    {
        #region BranchId
        [Branch(
            useDefaulting: true,
            Required = true)]
        public virtual int? BranchId { get; set; }
        public abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
        #endregion

        #region AccountId
        /// <summary>
        /// The account selector shows each account's description. PXDefault without a value makes
        /// the account mandatory.
        /// </summary>
        [PXDefault]
        [Account(
            DescriptionField = typeof(Account.description),
            DisplayName = "Account")]
        public virtual int? AccountId { get; set; }
        public abstract class accountId : PX.Data.BQL.BqlInt.Field<accountId> { }
        #endregion

        #region SubaccountId
        /// <summary>
        /// The subaccount is mandatory and is validated through the standard SubAccount attribute.
        /// </summary>
        [PXDefault]
        [SubAccount]
        public virtual int? SubaccountId { get; set; }
        public abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
        #endregion
    }
}
