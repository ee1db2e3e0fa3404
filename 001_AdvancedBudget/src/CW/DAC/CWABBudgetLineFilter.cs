/*
 * Unbound filter record (no database-bound fields) holding a source fiscal year and ledger, target
 * copy-to year and ledger, and an organization and branch. The organization and branch lookups
 * narrow each other through the values already in the current filter row. A filled branch limits
 * the organization list to that branch's organization, and a filled organization limits the branch
 * list to its branches. An empty value removes that limit. The source ledger can be a budget,
 * statistical or actual ledger, but the copy-to ledger must be a budget ledger.
 */
using AdvancedBudget.Common.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.GL.Attributes;

namespace AdvancedBudget.CW.DAC
{
    [PXCacheName("CWABBudgetLineFilter")]
    public sealed class CWABBudgetLineFilter : IBqlTable
    {
        #region FiscalYear
        /// <summary>
        /// Four-character fixed year code, picked from master financial years listed newest first.
        /// </summary>
        [PXString(4, IsFixed = true)]
        [PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
        [PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible)]
        public string FiscalYear { get; set; }
        public abstract class fiscalYear : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<fiscalYear> { }
        #endregion

        #region CopyFiscalYear
        /// <summary>
        /// Same newest-first master-year list as FiscalYear, written in fluent BQL; it names the
        /// year budget lines are copied into.
        /// </summary>
        [PXString(4, IsFixed = true)]
        [PXSelector(typeof(SelectFromBase<MasterFinYear, TypeArrayOf<IFbqlJoin>.Empty>
            .Order<By<Desc<MasterFinYear.year>>>
            .SearchFor<MasterFinYear.year>))]
        [PXUIField(DisplayName = "Copy to Year", Visibility = PXUIVisibility.SelectorVisible)]
        public string CopyFiscalYear { get; set; }
        public abstract class copyFiscalYear : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<copyFiscalYear> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// The inner join on Branch keeps only organizations that have at least one branch, and it
        /// gives one row per branch. The left join on ledger links filters nothing. GroupBy on
        /// organizationID collapses these rows, so an organization with three branches appears
        /// once. When BranchId is null, the Or clause lets every such organization through.
        /// </summary>
        [Organization(true, typeof(SelectFromBase<Organization, TypeArrayOf<IFbqlJoin>.Empty>
			.InnerJoin<Branch>.On<Branch.organizationID.IsEqual<Organization.organizationID>>
            .LeftJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID.IsEqual<Organization.organizationID>>
			.Where<Branch.branchID.IsEqual<branchId.FromCurrent>
				.Or<Current<branchId>.IsNull>>
			.Aggregate<To<GroupBy<Organization.organizationID>>>
			.SearchFor<Organization.organizationID>))]
        public int? OrganizationId { get; set; }
        public abstract class organizationId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<organizationId> { }
        #endregion

        #region LedgerId
        /// <summary>
        /// PXUnboundDefault with no source starts the value as null. The lookup offers budget,
        /// statistical and actual ledgers and shows ledgerCD instead of the numeric ID.
        /// </summary>
        [PXInt]
        [PXUnboundDefault]
        [PXSelector(typeof(SelectFromBase<Ledger, TypeArrayOf<IFbqlJoin>.Empty>
			.Where<Ledger.balanceType.IsEqual<LedgerBalanceType.budget>
				.Or<Ledger.balanceType.IsEqual<LedgerBalanceType.statistical>
                .Or<Ledger.balanceType.IsEqual<LedgerBalanceType.actual>>>>
			.SearchFor<Ledger.ledgerID>), SubstituteKey = typeof(Ledger.ledgerCD),
                DescriptionField = typeof(Ledger.descr))]
        [PXUIField(DisplayName = "Ledger", Visibility = PXUIVisibility.SelectorVisible)]
        public int? LedgerId { get; set; }
        public abstract class ledgerId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<ledgerId> { }
        #endregion

        #region BranchId
        /// <summary>
        /// Branch lookup limited to the current OrganizationId, or to all branches when it is null;
        /// Required = false lets the filter stay without a branch.
        /// </summary>
        [Branch(null, typeof(SelectFromBase<Branch, TypeArrayOf<IFbqlJoin>.Empty>
            .InnerJoin<Organization>.On<Organization.organizationID.IsEqual<Branch.organizationID>>
            .Where<Branch.organizationID
				.IsEqual<organizationId.FromCurrent>
				.Or<Current<organizationId>.IsNull>>
			.SearchFor<Branch.branchID>), true, true, false, Required = false)]
        public int? BranchId { get; set; }
        public abstract class branchId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<branchId> { }
        #endregion

        #region CopyLedgerId
        /// <summary>
        /// Unlike LedgerId, only budget-type ledgers can be chosen as the copy target.
        /// </summary>
        [PXInt]
        [PXUnboundDefault]
        [PXSelector(typeof(SelectFromBase<Ledger, TypeArrayOf<IFbqlJoin>.Empty>.Where<Ledger.balanceType.IsEqual<LedgerBalanceType.budget>>.SearchFor<Ledger.ledgerID>), SubstituteKey = typeof(Ledger.ledgerCD),
             DescriptionField = typeof(Ledger.descr))]
        [PXUIField(DisplayName = "Copy to Ledger", Visibility = PXUIVisibility.SelectorVisible)]
        public int? CopyLedgerId { get; set; }
        public abstract class copyLedgerId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<copyLedgerId> { }
        #endregion
    }
}
