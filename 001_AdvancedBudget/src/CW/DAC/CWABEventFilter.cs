/*
 * Holds the on-screen selections for working with events: view, fiscal year, budget ledger,
 * company, branch, subaccount and event code, plus read-only start and end periods. Its fields use
 * unbound attributes or lookup attributes and are not saved with the filter. The ledger defaults
 * to a budget-type ledger. The company and branch lookups read the current ledger and company, so
 * choices narrow from ledger to company to branch, and a null ledger or company removes that
 * restriction.
 */
namespace AdvancedBudget.CW.DAC
{
    using System;
    using AdvancedBudget.CW.Descriptor;
    using PX.Data;
    using PX.Data.BQL;
    using PX.Objects.CS;
    using PX.Objects.GL;
    using PX.Objects.GL.Attributes;
    using PX.Objects.GL.DAC;
    using PX.Objects.GL.FinPeriods;

    /// <summary>
    /// An event filter for <see cref="CWABEvent"/>.
    /// </summary>
    [PXCacheName("CWABEventFilter")]
    public sealed class CWABEventFilter : IBqlTable
    {
        #region ViewId
        /// <summary>
        /// The id of the associated view.
        /// </summary>
        [PXString(20, IsUnicode = true, IsFixed = true)]
        [PXUnboundDefault]
        [PXSelector(typeof(Search<CWABView.viewId>), DescriptionField = typeof(CWABView.description), ValidateValue = false)]
        [PXUIField(DisplayName = "View", Required = true, Visibility = PXUIVisibility.SelectorVisible)]
        public string ViewId { get; set; }
        /// <summary>
        /// The selector lists CWABView records, but ValidateValue = false also accepts typed values
        /// that are not in the list. PXUnboundDefault without a value leaves a new filter's view
        /// empty.
        /// </summary>
        public abstract class viewId : BqlString.Field<viewId> { }
        #endregion

        #region FiscalYear
        /// <summary>
        /// Fiscal year.
        /// </summary>
        [PXString(4, IsFixed = true)]
        [PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
        [PXUIField(DisplayName = "Fiscal Year", Required = true, Visibility = PXUIVisibility.SelectorVisible)]
        [PXUnboundDefault]
        public string FiscalYear { get; set; }
        /// <summary>
        /// Fiscal years are offered from MasterFinYear, newest first.
        /// </summary>
        public abstract class fiscalYear : BqlString.Field<fiscalYear> { }
        #endregion		

        #region LedgerId
        /// <summary>
        /// The id of the associated ledger id
        /// </summary>
        [PXInt]
        [PXUnboundDefault(typeof(Search<Ledger.ledgerID, Where<Ledger.balanceType, Equal<LedgerBalanceType.budget>>>), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXSelector(typeof(Search<Ledger.ledgerID, Where<Ledger.balanceType, Equal<LedgerBalanceType.budget>>>), SubstituteKey = typeof(Ledger.ledgerCD), DescriptionField = typeof(Ledger.descr))]
        [PXUIField(DisplayName = "Ledger", Required = true)]
        public int? LedgerId { get; set; }
        /// <summary>
        /// The default takes a ledger whose balance type is budget, and the selector offers only
        /// such ledgers. It stores the ID while showing ledgerCD. PersistingCheck.Nothing lets the
        /// field stay unset.
        /// </summary>
        public abstract class ledgerId : BqlInt.Field<ledgerId> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// The Id of the associated company.
        /// </summary>
        [Organization(true, typeof(Search5<Organization.organizationID, InnerJoin<OrganizationLedgerLink, On<OrganizationLedgerLink.organizationID, Equal<Organization.organizationID>>>, Where<OrganizationLedgerLink.ledgerID, Equal<Current<CWABEventFilter.ledgerId>>, Or<Current<CWABEventFilter.ledgerId>, IsNull>>, Aggregate<GroupBy<Organization.organizationID>>>), typeof(Search2<Organization.organizationID, InnerJoin<OrganizationLedgerLink, On<OrganizationLedgerLink.organizationID, Equal<Organization.organizationID>>>, Where<OrganizationLedgerLink.ledgerID, Equal<Current<CWABEventFilter.ledgerId>>, Or<Current<CWABEventFilter.ledgerId>, IsNull>>>), DescriptionField = typeof(Organization.organizationName), DisplayName = "Company")]
        public int? OrganizationId { get; set; }
        /// <summary>
        /// Company choices are the companies linked to the current ledger. Grouping by organization
        /// ID lists a company once even when it has several ledger links. With no ledger chosen,
        /// every linked company qualifies.
        /// </summary>
        public abstract class organizationId : BqlInt.Field<organizationId> { }
        #endregion

        #region BranchId
        /// <summary>
        /// The Id of the associated branch.
        /// </summary>
        [Branch(null, typeof(Search5<Branch.branchID,
            InnerJoin<Organization, On<Organization.organizationID, Equal<Branch.organizationID>>,
                InnerJoin<OrganizationLedgerLink, On<OrganizationLedgerLink.organizationID, Equal<Branch.organizationID>>>>,
            Where2<Where<OrganizationLedgerLink.ledgerID, Equal<Current<CWABEventFilter.ledgerId>>, Or<Current<CWABEventFilter.ledgerId>, IsNull>>,
            And<Where<Branch.organizationID, Equal<Current<CWABEventFilter.organizationId>>, Or<Current<CWABEventFilter.organizationId>, IsNull>>>>, Aggregate<GroupBy<Branch.branchID>>>), true, true, true, DisplayName = "Branch", Required = true, DescriptionField = typeof(Branch.acctName))]
        public int? BranchId { get; set; }
        /// <summary>
        /// Each Where2 half passes when its filter field is null. The ledger half keeps branches of
        /// linked companies, and the company half keeps branches of the chosen company. Grouping by
        /// branch ID removes duplicates. Example: a ledger set and no company gives the branches of
        /// every company linked to that ledger.
        /// </summary>
        public abstract class branchId : BqlInt.Field<branchId> { }
        #endregion

        #region SubaccountId
        /// <summary>
        /// The id of the associated subaccount
        /// </summary>
        [SubAccount(typeof(CWABEventDetail.account), typeof(CWABEventFilter.branchId), false, DisplayName = "Subaccount", Visibility = PXUIVisibility.SelectorVisible)]
        public int? SubaccountId
        {
            get;
            set;
        }
        /// <summary>
        /// The subaccount lookup is built from CWABEventDetail.account and this filter's branch.
        /// Unlike the branch, it is not marked required.
        /// </summary>
        public abstract class subaccountId : BqlInt.Field<subaccountId> { }
        #endregion
        #region EventCD

        /// <summary>
        /// The Event Cd.
        /// </summary>
        [PXString]
        [PXUIField(DisplayName = "Event", Visibility = PXUIVisibility.SelectorVisible)]
        [PXSelector(typeof(Search6<CWABEvent.eventCd, Aggregate<GroupBy<CWABEvent.eventCd>>, OrderBy<Asc<CWABEvent.eventCd>>>), new Type[] { typeof(CWABEvent.eventCd) })]
        public string EventCD { get; set; }
        #endregion

        #region eventCD
        /// <summary>
        /// The BQL field of the EventCD property above.
        /// </summary>
        public abstract class eventCD : BqlString.Field<eventCD> { }
        #endregion

        #region StartDate
        /// <summary>
        /// The Start Date.
        /// </summary>
        [PXString]
        [PXUIField(Visibility = PXUIVisibility.SelectorVisible, DisplayName = "Start Period", Enabled = false)]
        public string StartPeriod { get; set; }
        /// <summary>
        /// The start period is read-only in the UI (Enabled = false), so only code fills it.
        /// </summary>
        public abstract class startDate : BqlString.Field<startDate> { }
        #endregion

        #region EndDate
        /// <summary>
        /// The End Date
        /// </summary>
        [PXString]
        [PXUIField(Visibility = PXUIVisibility.SelectorVisible, DisplayName = "End Period", Enabled = false)]
        public string EndPeriod { get; set; }
        /// <summary>
        /// The end period is likewise unbound and read-only, so only code fills it.
        /// </summary>
        public abstract class endDate : BqlString.Field<endDate> { }
        #endregion
    }
}
