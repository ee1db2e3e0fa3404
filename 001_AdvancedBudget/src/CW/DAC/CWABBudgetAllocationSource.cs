/*
 * Holds the source lines of a budget allocation, edited through CWABBudgetAllocationMaint. Each
 * line belongs to one CWABBudgetAllocation record. Besides the inherited account fields, a line
 * carries an optional contra account and subaccount and two caps: one on the amount and one on the
 * percentage. PK finds a line by its identity, and FK links it to its parent allocation.
 */
using System;
using PX.Common;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CM;
using PX.Objects.GL;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABBudgetAllocationMaint))]
    [PXCacheName("Budget Allocation Source")]
    public class CWABBudgetAllocationSource : CWABBudgetAllocationAccountBase, PX.Data.IBqlTable
    {
        #region Keys
        public class PK : PrimaryKeyOf<CWABBudgetAllocationSource>.By<budgetAllocationSourceId>
        {
            public static CWABBudgetAllocationSource Find(PXGraph graph, int? budgetAllocationSourceId) => FindBy(graph, budgetAllocationSourceId);
        }
        public static class FK
        {
            public class BudgetAllocationId : PrimaryKeyOf<CWABBudgetAllocation>.By<CWABBudgetAllocation.budgetAllocationId>.ForeignKeyOf<CWABBudgetAllocationSource>.By<budgetAllocationId> { }
        }
        #endregion

        #region BudgetAllocationSourceId
        [PXDBIdentity(IsKey = true)]
        public virtual int? BudgetAllocationSourceId { get; set; }
        public abstract class budgetAllocationSourceId : PX.Data.BQL.BqlInt.Field<budgetAllocationSourceId> { }
        #endregion

        #region BudgetAllocationId
        /// <summary>
        /// Filled from the parent allocation when the line is saved, so a line entered under a new
        /// parent picks up the parent's identity once the parent is stored. PXForeignReference
        /// binds the field to the FK declaration for referential checks.
        /// </summary>
        [PXDBInt()]
        [PXForeignReference(typeof(FK.BudgetAllocationId))]
        [PXDBDefault(typeof(CWABBudgetAllocation.budgetAllocationId))]
        public virtual int? BudgetAllocationId { get; set; }
        public abstract class budgetAllocationId : PX.Data.BQL.BqlInt.Field<budgetAllocationId> { }
        #endregion

        #region ContrAccountId
        /// <summary>
        /// Required = false lets a line be saved without a contra account. The description field
        /// shows the account's description next to the chosen account.
        /// </summary>
        [Account(DescriptionField = typeof(PX.Objects.GL.Account.description), DisplayName = "Contra Account", Required = false)]
        public virtual int? ContrAccountId { get; set; }
        public abstract class contrAccountId : PX.Data.BQL.BqlInt.Field<contrAccountId> { }
        #endregion
        #region ContrSubaccountId
        [SubAccount(typeof(GLAllocationSource.contrAccountID), DisplayName = "Contra Subaccount",
            DescriptionField = typeof(PX.Objects.GL.Sub.description), Visibility = PXUIVisibility.Visible)]
        public virtual int? ContrSubaccountId { get; set; }
        public abstract class contrSubaccountId : PX.Data.BQL.BqlInt.Field<contrSubaccountId> { }
        #endregion
        #region LimitAmount

        /// <summary>
        /// Amount cap. It cannot be negative, defaults to 0 on a new line and is stored with base
        /// currency precision.
        /// </summary>
        [PXDBBaseCury(typeof(GLAllocation.sourceLedgerID), MinValue = 0)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Amount Limit")]
        public virtual decimal? LimitAmount { get; set; }
        public abstract class limitAmount : PX.Data.BQL.BqlDecimal.Field<limitAmount> { }
        #endregion

        #region LimitPercent
        /// <summary>
        /// Percentage cap kept with two decimals and limited to 0 through 100. A new line starts at
        /// 100, so for example entering 120 is rejected while 12.5 is accepted.
        /// </summary>
        [PXDBDecimal(2, MinValue = 0, MaxValue = 100)]
        [PXDefault(TypeCode.Decimal, "100.0")]
        [PXUIField(DisplayName = "Percentage Limit")]
        public virtual decimal? LimitPercent { get; set; }
        public abstract class limitPercent : PX.Data.BQL.BqlDecimal.Field<limitPercent> { }
        #endregion
    }
}
