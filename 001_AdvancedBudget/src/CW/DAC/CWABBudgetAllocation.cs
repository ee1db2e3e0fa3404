/*
 * Defines a budget allocation header: identity, description, company, branch, fiscal year,
 * distribution method, and the source and allocation ledgers. Records get an identity ID from the
 * database and a user-facing code. The code is numbered automatically through the sequence set in
 * CWABAssumptionSetup, and CWABBudgetAllocationMaint is the graph that opens them. WeightTotal and
 * Selected are unbound working values held only in the cache.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.CW.Graphs;
using PX.Data;
using PX.Data.EP;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.GL.Attributes;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using System;

namespace AdvancedBudget.CW.DAC
{
    [PXPrimaryGraph(
        typeof(CWABBudgetAllocationMaint))]
    [PXCacheName("Budget Allocation")]
    [Serializable]
    public class CWABBudgetAllocation : BaseCache, IBqlTable
    {
        #region BudgetAllocationId
        /// <summary>
        /// Primary key on the identity column. Find fetches the allocation for a given
        /// BudgetAllocationId from the graph.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABBudgetAllocation>.By<budgetAllocationId>
        {
            public static CWABBudgetAllocation Find(PXGraph graph, Int32? budgetAllocationId) => FindBy(graph, budgetAllocationId);
        }

        /// <summary>
        /// A surrogate ID generated by the database on insert. Screens address records by
        /// BudgetAllocationCd, which carries IsKey.
        /// </summary>
        [PXDBIdentity()]
        public virtual Int32? BudgetAllocationId { get; set; }
        public abstract class budgetAllocationId : PX.Data.BQL.BqlInt.Field<budgetAllocationId> { }
        #endregion

        #region BudgetAllocationCd
        /// <summary>
        /// AutoNumber takes the numbering ID from
        /// CWABAssumptionSetup.budgetAllocationNumberingSequenceId and dates new numbers with the
        /// business date. The input mask upper-cases up to 15 characters, and the self-selector
        /// lets users look up existing codes.
        /// </summary>
        [PXDefault]
        [PXDBString(15, IsUnicode = true, IsKey = true, InputMask = ">CCCCCCCCCCCCCCC")]
        [PXFieldDescription]
        [PXSelector(typeof(budgetAllocationCd))]
        [AutoNumber(typeof(Search<CWABAssumptionSetup.budgetAllocationNumberingSequenceId>), typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Allocation ID", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual String BudgetAllocationCd { get; set; }
        public abstract class budgetAllocationCd : PX.Data.BQL.BqlString.Field<budgetAllocationCd> { }
        #endregion

        #region Description
        /// <summary>
        /// Required, and limited to 20 characters.
        /// </summary>
        [PXDefault]
        [PXDBString(20, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual String Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        #endregion

        #region Active
        [PXDBBool()]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual Boolean? Active { get; set; }
        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// Optional company; Required = false leaves it blank-able.
        /// </summary>
        [Organization(
            true,
            DisplayName = "Company",
            Required = false)]
        public virtual int? OrganizationId { get; set; }
        public abstract class organizationId : PX.Data.BQL.BqlInt.Field<organizationId> { }
        #endregion

        #region BranchId
        /// <summary>
        /// Defaults from the current context and must be filled before saving.
        /// </summary>
        [Branch(
            useDefaulting: true,
            Required = true)]
        public virtual int? BranchId { get; set; }
        public abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
        #endregion

        #region FiscalYear
        /// <summary>
        /// Required and stored as a fixed 4-character year, chosen from master financial years
        /// listed newest first.
        /// </summary>
        [PXDefault]
        [PXDBString(4, IsFixed = true)]
        [PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
        [PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        public string FiscalYear { get; set; }
        public abstract class fiscalYear : PX.Data.BQL.BqlString.Field<fiscalYear> { }
        #endregion

        #region DistributionMethod
        /// <summary>
        /// A single fixed character defaulting to "C". The permitted values come from
        /// CWABBudgetAllocationDistributionMethod.
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [PXDefault("C")]
        [PXUIField(DisplayName = "Distribution Method")]
        [CWABBudgetAllocationDistributionMethod]
        public virtual String DistributionMethod { get; set; }
        public abstract class distributionMethod : PX.Data.BQL.BqlString.Field<distributionMethod> { }
        #endregion

        #region AllocationLedgerId
        /// <summary>
        /// Only ledgers with a budget or statistical balance type are listed. The field stores the
        /// integer ledger ID but shows the ledger code and description.
        /// </summary>
        [PXDBInt]
        [PXDefault]
        [PXUIField(DisplayName = "Allocation Ledger")]
        [PXSelector(
            typeof(Search<Ledger.ledgerID,
            Where<Ledger.balanceType, Equal<LedgerBalanceType.budget>,
                Or<Ledger.balanceType, Equal<LedgerBalanceType.statistical>>>>),
            SubstituteKey = typeof(Ledger.ledgerCD),
            DescriptionField = typeof(Ledger.descr))]
        public virtual Int32? AllocationLedgerId { get; set; }
        public abstract class allocationLedgerId : PX.Data.BQL.BqlInt.Field<allocationLedgerId> { }
        #endregion

        #region SourceLedgerId
        /// <summary>
        /// Uses the same budget-or-statistical ledger filter as the allocation ledger and is
        /// equally required. Nothing here keeps the two ledgers different.
        /// </summary>
        [PXDBInt]
        [PXDefault]
        [PXUIField(DisplayName = "Source Ledger")]
        [PXSelector(
            typeof(Search<Ledger.ledgerID,
            Where<Ledger.balanceType, Equal<LedgerBalanceType.budget>,
                Or<Ledger.balanceType, Equal<LedgerBalanceType.statistical>>>>),
            SubstituteKey = typeof(Ledger.ledgerCD),
            DescriptionField = typeof(Ledger.descr))]
        public virtual Int32? SourceLedgerId { get; set; }
        public abstract class sourceLedgerId : PX.Data.BQL.BqlInt.Field<sourceLedgerId> { }
        #endregion

        #region SortOrder
        /// <summary>
        /// New allocations start at 1.
        /// </summary>
        [PXDBInt()]
        [PXDefault(1)]
        [PXUIField(DisplayName = "Sort Order")]
        public virtual Int32? SortOrder { get; set; }
        public abstract class sortOrder : PX.Data.BQL.BqlInt.Field<sortOrder> { }
        #endregion

        #region LastRevisionOn
        /// <summary>
        /// Defaults to the current business date when a record is inserted.
        /// </summary>
        [PXDBDate()]
        [PXDefault(typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Last Revision Date")]
        public virtual DateTime? LastRevisionOn { get; set; }
        public abstract class lastRevisionOn : PX.Data.BQL.BqlDateTime.Field<lastRevisionOn> { }
        #endregion

        #region WeightTotal
        /// <summary>
        /// Unbound and disabled in the UI, so any total exists only while the record is in the
        /// cache.
        /// </summary>
        [PXDecimal()]
        [PXUIField(DisplayName = "Weight/Percent total", Enabled = false)]
        public virtual decimal? WeightTotal { get; set; }
        public abstract class weightTotal : PX.Data.BQL.BqlDecimal.Field<weightTotal> { }
        #endregion

        #region Selected
        /// <summary>
        /// An unbound flag that starts as false for each record entering the cache.
        /// </summary>
        [PXBool()]
        [PXUIField(DisplayName = "Selected")]
        [PXUnboundDefault(false)]
        public bool? Selected { get; set; }
        #endregion

        public abstract class organizatonId : PX.Data.BQL.BqlInt.Field<organizatonId> { }
    }
}
