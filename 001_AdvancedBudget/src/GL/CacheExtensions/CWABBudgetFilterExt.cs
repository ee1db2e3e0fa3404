/*
 * Extends the budget filter so the user picks a budget or statistical ledger first, then an
 * optional company linked to that ledger, then a branch narrowed by both. The company and branch
 * selectors read the current ledger, and the branch selector also reads the current company, so
 * those fields depend on that order. The extension also adds a financial year selector, two
 * read-only period fields and an account class filter.
 */
using AdvancedBudget.GL.Descriptor.Attributes;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.GL.Descriptor;
using PX.Objects.GL.FinPeriods.TableDefinition;
using System;

namespace AdvancedBudget.GL.CacheExtensions
{
    public sealed class CWABBudgetFilterExt : PXCacheExtension<PX.Objects.GL.BudgetFilter>
    {
        #region UsrCWABOrganizationId
        /// <summary>
        /// Lists only organizations that have an OrganizationLedgerLink to the ledger currently on
        /// the filter, so the company choices change with the ledger. The attribute's class gives
        /// it PXInt rather than a database binding, so the value lives only on the filter.
        /// </summary>
        [CWABUnboundOrganization(
            typeof(
                SelectFrom<PX.Objects.GL.DAC.Organization>.
                InnerJoin<PX.Objects.GL.DAC.OrganizationLedgerLink>.
                On<
                    PX.Objects.GL.DAC.OrganizationLedgerLink.organizationID.IsEqual<
                    PX.Objects.GL.DAC.Organization.organizationID>>.
                Where<
                PX.Objects.GL.DAC.OrganizationLedgerLink.ledgerID.IsEqual<
                    BudgetFilter.ledgerID.FromCurrent>>.
                SearchFor<PX.Objects.GL.DAC.Organization.organizationID>))]
        public int? UsrCWABOrganizationId { get; set; }
        public abstract class usrCWABOrganizationId : PX.Data.BQL.BqlInt.Field<usrCWABOrganizationId> { }
        #endregion

        #region BranchID
        /// <summary>
        /// Replace drops every base BranchID attribute. The new selector returns branches whose
        /// organization is linked to the current ledger and either matches the chosen company or,
        /// when no company is chosen, belongs to any company. For example, with ledger L linked to
        /// companies A and B and no company chosen, branches of both show; choosing A leaves only
        /// A's branches.
        /// </summary>
        [PXMergeAttributes(Method = MergeMethod.Replace)]
        [Branch(
            null,
            typeof(
                SelectFrom<Branch>.
                InnerJoin<PX.Objects.GL.DAC.Organization>.
                    On<PX.Objects.GL.DAC.Organization.organizationID.IsEqual<Branch.organizationID>>.
                InnerJoin<PX.Objects.GL.DAC.OrganizationLedgerLink>.
                    On<PX.Objects.GL.DAC.OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>.
                Where<
                    PX.Objects.GL.DAC.OrganizationLedgerLink.ledgerID.IsEqual<BudgetFilter.ledgerID.FromCurrent>.
                    And<
                        Branch.organizationID.IsEqual<CWABBudgetFilterExt.usrCWABOrganizationId.FromCurrent>.
                        Or<Current<CWABBudgetFilterExt.usrCWABOrganizationId>.IsNull>>>.
                SearchFor<Branch.branchID>),
            true, true, true, Required = false)]
        public new int? BranchID { get; set; }
        #endregion

        #region LedgerID
        /// <summary>
        /// The selector and the default use the same filter, so only budget or statistical ledgers
        /// can be offered. The default takes the first such ledger the search returns. Users see
        /// ledgerCD and the description, while the field stores ledgerID.
        /// </summary>
        [PXMergeAttributes(Method = MergeMethod.Replace)]
        [PXDBInt]
        [PXDefault(
            typeof(
                SelectFrom<Ledger>.Where<
                Ledger.balanceType.IsEqual<LedgerBalanceType.budget>.
                Or<Ledger.balanceType.IsEqual<LedgerBalanceType.statistical>>>.
                SearchFor<Ledger.ledgerID>))]
        [PXSelector(typeof(
                SelectFrom<Ledger>.Where<
                PX.Objects.GL.Ledger.balanceType.IsEqual<LedgerBalanceType.budget>.
                Or<Ledger.balanceType.IsEqual<LedgerBalanceType.statistical>>>.
                SearchFor<Ledger.ledgerID>),
            SubstituteKey = typeof(Ledger.ledgerCD),
            DescriptionField = typeof(PX.Objects.GL.Ledger.descr))]
        [PXUIField(DisplayName = "Ledger", Required = true)]
        public new int? LedgerID { get; set; }
        #endregion

        #region FinYear
        /// <summary>
        /// Replaces the base year attributes with a selector that lists financial years newest
        /// first, stored as a 4-character string.
        /// </summary>
        [PXMergeAttributes(Method = MergeMethod.Replace)]
        [GenericFinYearSelector(typeof(Search3<FinYear.year,
            OrderBy<Desc<FinYear.year>>>))]
        [PXDBString(4)]
        [PXUIField(DisplayName = "Financial Year", Required = true)]
        public new string FinYear { get; set; }
        #endregion

        #region UsrCWABStartPeriod
        /// <summary>
        /// Unbound and disabled in the UI, so only code can fill this start period.
        /// </summary>
        [PXString]
        [PXUIField(DisplayName = "Start Period", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public string UsrCWABStartPeriod { get; set; }
        public abstract class usrCWABStartPeriod : PX.Data.BQL.BqlString.Field<usrCWABStartPeriod> { }
        #endregion

        #region UsrCWABEndPeriod
        /// <summary>
        /// Like the start period, this end period is unbound and read-only to the user.
        /// </summary>
        [PXString]
        [PXUIField(DisplayName = "End Period", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public string UsrCWABEndPeriod { get; set; }
        public abstract class usrCWABEndPeriod : PX.Data.BQL.BqlString.Field<usrCWABEndPeriod> { }
        #endregion

        #region UsrCWABAccountClassID
        /// <summary>
        /// Unbound account class filter whose selector offers existing account classes with their
        /// descriptions.
        /// </summary>
        [PXString]
        [PXUIField(DisplayName = "Account Class ID", Visibility = PXUIVisibility.SelectorVisible)]
        [PXSelector(typeof(PX.Objects.GL.AccountClass.accountClassID),
            DescriptionField = typeof(PX.Objects.GL.AccountClass.descr))]
        public string UsrCWABAccountClassID { get; set; }
        public abstract class usrCWABAccountClassID : PX.Data.BQL.BqlString.Field<usrCWABAccountClassID> { }
        #endregion
    }
}
