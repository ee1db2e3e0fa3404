/*
 * Describes one row on the budget allocation approval screen, opened through
 * CWABBudgetAllocationApproveProcess. Each row adds an allocation code, an amount, a ledger, a
 * company and a fiscal year to the account fields it inherits from
 * CWABBudgetAllocationAccountBase. The unbound Selected flag records which rows the user has
 * picked.
 */
using System;
using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CM;
using PX.Objects.GL;
using PX.Objects.GL.Attributes;
using AdvancedBudget.CW.Graphs;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABBudgetAllocationApproveProcess))]
    [PXCacheName("Approve Budget Allocations")]
    public class CWABBudgetAllocationApprove : CWABBudgetAllocationAccountBase, PX.Data.IBqlTable
    {
        #region BudgetAllocationApproveId
        /// <summary>
        /// Database identity key: the database assigns the real value when the row is saved, and
        /// until then a newly inserted row holds a temporary value.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? BudgetAllocationApproveId { get; set; }
        public abstract class budgetAllocationApproveId : PX.Data.BQL.BqlInt.Field<budgetAllocationApproveId> { }
        #endregion

        #region BudgetAllocationCd
        [PXDBString(10, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Allocation ID")]
        public virtual string BudgetAllocationCd { get; set; }
        public abstract class budgetAllocationCd : PX.Data.BQL.BqlString.Field<budgetAllocationCd> { }
        #endregion

        #region AllocationAmount
        /// <summary>
        /// Stored with the precision of the base currency, so the amount rounds the same way as
        /// other base-currency amounts.
        /// </summary>
        [PXDBBaseCury]
        [PXDefault]
        [PXUIField(DisplayName = "Amount")]
        public virtual decimal? AllocationAmount { get; set; }
        public abstract class allocationAmount : PX.Data.BQL.BqlDecimal.Field<allocationAmount> { }
        #endregion

        #region LedgerId
        /// <summary>
        /// The selector stores the numeric ledger ID, but the user sees and types the ledger code,
        /// with the ledger description beside it.
        /// </summary>
        [PXDBInt]
        [PXDefault]
        [PXUIField(DisplayName = "Ledger")]
        [PXSelector(typeof(Search<Ledger.ledgerID>),
                SubstituteKey = typeof(Ledger.ledgerCD),
                DescriptionField = typeof(Ledger.descr))]
        public virtual int? LedgerId { get; set; }
        public abstract class ledgerId : PX.Data.BQL.BqlInt.Field<ledgerId> { }
        #endregion

        #region OrganizationId
        [Organization(true, DisplayName = "Company")]
        public virtual int? OrganizationId { get; set; }
        public abstract class organizationId : PX.Data.BQL.BqlInt.Field<organizationId> { }
        #endregion

        #region FiscalYear
        /// <summary>
        /// Four fixed characters, the same width as FiscalYear on the filter, so the two values
        /// compare directly.
        /// </summary>
        [PXDBString(4, IsFixed = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Fiscal Year")]
        public string FiscalYear { get; set; }
        public abstract class fiscalYear : PX.Data.BQL.BqlString.Field<fiscalYear> { }
        #endregion

        #region Selected
        /// <summary>
        /// Not stored in the database. The value lives only in the cache, starts as false for each
        /// row read and is lost when the rows are reloaded.
        /// </summary>
        [PXBool]
        [PXUnboundDefault(false)]
        [PXUIField(DisplayName = "Selected")]
        public bool? Selected { get; set; }
        #endregion
    }
}
