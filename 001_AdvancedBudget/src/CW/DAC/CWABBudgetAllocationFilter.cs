/*
 * Unbound filter record whose fields live only in the cache, used to narrow budget allocation data
 * by fiscal year, company, ledger and branch. The lookups depend on each other through
 * FromCurrent: the company and branch lists follow the chosen ledger, and the ledger list follows
 * the chosen branch and company. Each of these dependencies has an IsNull alternative, so an empty
 * filter field does not narrow the dependent list.
 */
using System.Linq;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.GL.Attributes;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.DAC;

namespace AdvancedBudget.CW.DAC
{
    [PXCacheName("CWABBudgetAllocationFilter")]
    public sealed class CWABBudgetAllocationFilter : PX.Data.IBqlTable
    {
        #region FiscalYear
        /// <summary>
        /// Lists master financial years, newest first.
        /// </summary>
        [PXString(4, IsFixed = true)]
        [PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
        [PXUIFieldAttribute(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible)]
        public string FiscalYear { get; set; }
        public abstract class fiscalYear : PX.Data.BQL.BqlString.Field<fiscalYear> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// Offers the companies linked to the current ledger, or all companies when no ledger is
        /// chosen. The left join yields one row per ledger link, so GroupBy on the organization ID
        /// folds repeats into one entry per company.
        /// </summary>
        [Organization(true, typeof(
                       SelectFrom<Organization>
                       .LeftJoin<OrganizationLedgerLink>
                            .On<OrganizationLedgerLink.organizationID.IsEqual<Organization.organizationID>>
                       .Where<OrganizationLedgerLink.ledgerID.IsEqual<ledgerId.FromCurrent>
                              .Or<Current<ledgerId>.IsNull>> 
                       .Aggregate<To<
                            GroupBy<Organization.organizationID>>>
                            .SearchFor<Organization.organizationID>),
                       Required = false, DisplayName = "Company")]
        public int? OrganizationId { get; set; }
        public abstract class organizationId : PX.Data.BQL.BqlInt.Field<organizationId> { }
        #endregion
        #region LedgerId
        /// <summary>
        /// Offers only ledgers with the budget balance type, further narrowed by the current branch
        /// and company. The two inner joins can match a ledger once for each linked branch, and
        /// GroupBy on the ledger ID folds these into one row. Changing the branch or company
        /// changes this list, so a ledger chosen earlier may drop out of the offered values.
        /// </summary>
        [PXSelector(typeof(SelectFrom<Ledger>
                             .InnerJoin<OrganizationLedgerLink>
                                .On<OrganizationLedgerLink.ledgerID.IsEqual<Ledger.ledgerID>>
                             .InnerJoin<Branch>
                                .On<Branch.organizationID.IsEqual<OrganizationLedgerLink.organizationID>>

                             .Where<Branch.branchID.IsEqual<branchId.FromCurrent>
                                      .Or<Current<branchId>.IsNull>
                                .And<OrganizationLedgerLink.organizationID.IsEqual<organizationId.FromCurrent>
                                      .Or<Current<organizationId>.IsNull>>
                             .And<Ledger.balanceType.IsEqual<LedgerBalanceType.budget>>>
                             .Aggregate<To<
                                GroupBy<Ledger.ledgerID>>>
                                .SearchFor<Ledger.ledgerID>),
                SubstituteKey = typeof(Ledger.ledgerCD),
                DescriptionField = typeof(Ledger.descr)
            )]
        [PXUIField(DisplayName = "Ledger", Visibility = PXUIVisibility.SelectorVisible)]
        public int? LedgerId { get; set; }
        public abstract class ledgerId : PX.Data.BQL.BqlInt.Field<ledgerId> { }
        #endregion
        #region BranchId
        /// <summary>
        /// Lists branches whose company is linked to the current ledger, or any branch with a
        /// company ledger link when no ledger is set. The inner joins drop branches whose company
        /// has no ledger link, and GroupBy on the branch ID removes repeats.
        /// </summary>
        [Branch(null,typeof(
                       SelectFrom<Branch>
                       .InnerJoin<Organization>
                            .On<Organization.organizationID.IsEqual<Branch.organizationID>>
                       .InnerJoin<OrganizationLedgerLink>
                            .On<OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>
                       .Where<OrganizationLedgerLink.ledgerID.IsEqual<ledgerId.FromCurrent>
                              .Or<Current<ledgerId>.IsNull>> 
                       .Aggregate<To<
                            GroupBy<Branch.branchID>>>
                            .SearchFor<Branch.branchID>), 
                       true, true, true, Required = false)]
        public int? BranchId { get; set; }
        public abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
        #endregion
    }
}
