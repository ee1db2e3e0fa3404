/*
 * Runs a maintenance and approval screen for budget lines, with CWABApproveGlBudgetLine as the
 * primary record and Lines as its main view. The EP approval extension calls SetStatus whenever an
 * approval result changes; SetStatus writes a text status into the CWABGLBudgetLineExt extension
 * of Lines.Current and saves. RowSelected handlers read that status, the license flag and the
 * user's roles to decide which workflow actions are enabled. Hold, Release and the status field
 * handler keep the Approved, Rejected and Released flags in line with the status. A nested
 * accumulator history type limits its balance updates to the financial year of each inserted row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.Common;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AP.Standalone;
using PX.Objects.Common;
using PX.Objects.Common.Extensions;
using PX.Objects.EP;
using PX.Objects.GL;
using PX.Objects.GL.Attributes;
using PX.Objects.GL.FinPeriods;
using PX.SM;

namespace AdvancedBudget.GL.Graphs
{
    public partial class CWABGlBudgetLineMaint : PXGraph<CWABGlBudgetLineMaint>
    {
        #region Actions

        public PXSave<CWABApproveGlBudgetLine> Save;
        public PXCancel<CWABApproveGlBudgetLine> Cancel;
        public PXFirst<CWABApproveGlBudgetLine> First;
        public PXPrevious<CWABApproveGlBudgetLine> Previous;
        public PXNext<CWABApproveGlBudgetLine> Next;
        public PXLast<CWABApproveGlBudgetLine> Last;

        #endregion

        #region Views

        /// <summary>
        /// Primary view; Accounts, Year and the three subledger views below all filter on fields of
        /// the current record through FromCurrent.
        /// </summary>
        [PXViewName("Budget Line")]
        public FbqlSelect<SelectFromBase<CWABApproveGlBudgetLine, TypeArrayOf<IFbqlJoin>.Empty>, CWABApproveGlBudgetLine>.View Lines;

        /// <summary>
        /// Returns the account of the current line, or nothing when there is no current line.
        /// </summary>
        [PXViewName("Chart of Accounts")]
        public FbqlSelect<SelectFromBase<Account, TypeArrayOf<IFbqlJoin>.Empty>.Where<Account.accountID.IsEqual<GLBudgetLine.accountID.FromCurrent>>, Account>.View Accounts;

        [PXViewName("Year")]
        public FbqlSelect<SelectFromBase<MasterFinYear, TypeArrayOf<IFbqlJoin>.Empty>.Where<BqlOperand<MasterFinYear.year, IBqlString>.IsEqual<GLBudgetLine.finYear.FromCurrent>>, MasterFinYear>.View Year;

        /// <summary>
        /// The mapping table links the current line's NoteID (sourceNoteId) to the subledger rows'
        /// note ids (refNoteId), so only rows distributed from this line appear; the two views
        /// below use the same join.
        /// </summary>
        [PXViewName("General Subledger Budget")]
        public FbqlSelect<SelectFromBase<CWABEvent, TypeArrayOf<IFbqlJoin>.Empty>.InnerJoin<CWABBudgetDistributionMapping>.On<BqlOperand<CWABEvent.noteId, IBqlGuid>.IsEqual<CWABBudgetDistributionMapping.refNoteId>>.Where<BqlOperand<CWABBudgetDistributionMapping.sourceNoteId, IBqlGuid>.IsEqual<GLBudgetLine.noteID.FromCurrent>>, CWABEvent>.View Events;

        [PXViewName("Employee Subledger Budget")]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetDistribution, TypeArrayOf<IFbqlJoin>.Empty>.InnerJoin<CWABBudgetDistributionMapping>.On<BqlOperand<CWABEmployeeBudgetDistribution.noteId, IBqlGuid>.IsEqual<CWABBudgetDistributionMapping.refNoteId>>.Where<BqlOperand<CWABBudgetDistributionMapping.sourceNoteId, IBqlGuid>.IsEqual<GLBudgetLine.noteID.FromCurrent>>, CWABEmployeeBudgetDistribution>.View Distributions;

        [PXViewName("Bus. Acct. Subledger Budget")]
        public FbqlSelect<SelectFromBase<CWABBusinessAccountViewDetail, TypeArrayOf<IFbqlJoin>.Empty>.InnerJoin<CWABBudgetDistributionMapping>.On<BqlOperand<CWABBusinessAccountViewDetail.noteId, IBqlGuid>.IsEqual<CWABBudgetDistributionMapping.refNoteId>>.Where<BqlOperand<CWABBudgetDistributionMapping.sourceNoteId, IBqlGuid>.IsEqual<GLBudgetLine.noteID.FromCurrent>>, CWABBusinessAccountViewDetail>.View BusinessAccountViews;

        public PXSetup<CWABAssumptionSetup> Setup;

        #endregion

        /// <summary>
        /// Uses the approved and rejected fields of the primary record, and takes the assignment
        /// map and notification from the setup record. The constructor and SwitchActions look up
        /// the Submit, Approve and Reject actions by name.
        /// </summary>
        [PXViewName("Approval")]
        public EPApprovalActionExtension<CWABApproveGlBudgetLine, CWABApproveGlBudgetLine.approved, CWABApproveGlBudgetLine.rejected, CWABAssumptionSetup.assignmentMapID, CWABAssumptionSetup.assignmentNotificationID> Approval;

        /// <summary>
        /// Approval rows for the current line's NoteID; the left joins keep rows that have no
        /// approver or approved-by employee. Hold deletes every row this view returns.
        /// </summary>
        public FbqlSelect<SelectFromBase<EPApproval, TypeArrayOf<IFbqlJoin>.Empty>.
            LeftJoin<CWABApproverEmployee>.On<EPApproval.ownerID.IsEqual<CWABApproverEmployee.bAccountID>>.
            LeftJoin<CWABApprovedByEmployee>.On<EPApproval.approvedByID.IsEqual<CWABApprovedByEmployee.bAccountID>>.
            Where<EPApproval.refNoteID.IsEqual<CWABApproveGlBudgetLine.noteID.FromCurrent>>, EPApproval>.View ApprovalSteps;



        /// <summary>
        /// The SuperUserRole checked in SetSuperAdminAvailability is read through this setup view.
        /// </summary>
        public PXSetup<CWABAssumptionSetup> AdvancedBudgetSetup;
        /// <summary>
        /// Holds a single IsLicensed flag, which the RowInserting handler computes only when the
        /// flag is null.
        /// </summary>
        public PXFilter<CWABLicense> CWABLicense;

        #region Actions

        public PXAction<CWABApproveGlBudgetLine> ActionsFolder;
        public PXAction<CWABApproveGlBudgetLine> Hold;
        public PXAction<CWABApproveGlBudgetLine> Release;
        public PXAction<CWABApproveGlBudgetLine> ViewBudgets;

        #endregion

        /// <summary>
        /// Builds the Actions menu from the approval actions and the local Hold and Release
        /// actions, then hooks SetStatus into the approval extension.
        /// </summary>
        public CWABGlBudgetLineMaint()
        {
            ActionsFolder.AddMenuAction(Actions["Submit"]);
            ActionsFolder.AddMenuAction(Actions["Approve"]);
            ActionsFolder.AddMenuAction(Actions["Reject"]);
            ActionsFolder.AddMenuAction(Hold);
            ActionsFolder.AddMenuAction(Release);

            Approval.StatusHandler = SetStatus;

            ChangeBudgetLineState();
        }

        [PXButton]
        [PXUIField(DisplayName = "View In Summary Budget", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
        public virtual void viewBudgets()
        {
            var line = Lines.Current;
            if (line?.tstamp != null)
            {
                // Rereads the stored GLBudgetLine by NoteID, so the filter uses the saved branch,
                // ledger and year.
                var budgetLine = GetBudgetLine();

                var gLGLBudgetEntryGraph = CreateInstance<GLBudgetEntry>();

                var sub = GetSub();
                var filterExt = gLGLBudgetEntryGraph.Filter.Current.GetExtension<CWABBudgetFilterExt>();
                gLGLBudgetEntryGraph.Filter.Current.BranchID = budgetLine.BranchID;
                // The organization is the branch's parent organization, which keeps the filter
                // extension consistent with BranchID.
                filterExt.UsrCWABOrganizationId = PXAccess.GetParentOrganizationID((int?)budgetLine.BranchID);
                gLGLBudgetEntryGraph.Filter.Current.LedgerID = budgetLine.LedgerID;
                gLGLBudgetEntryGraph.Filter.Current.FinYear = budgetLine.FinYear;
                // GetSub returns null when the line has no matching subaccount, so the subaccount
                // filter is left null.
                gLGLBudgetEntryGraph.Filter.Current.SubIDFilter = sub?.SubCD;

                // Raised only after every filter field is set, so the target graph's finYear
                // handlers see the complete filter; the old value passed is null.
                gLGLBudgetEntryGraph.Filter.Cache.RaiseFieldUpdated<BudgetFilter.finYear>(gLGLBudgetEntryGraph.Filter.Current, null);
                PXRedirectHelper.TryRedirect(gLGLBudgetEntryGraph, PXRedirectHelper.WindowMode.NewWindow);
            }
        }
        /// <summary>
        /// Only a menu container; it returns the adapter's records unchanged.
        /// </summary>
        [PXUIField(DisplayName = "Actions", MapEnableRights = PXCacheRights.Select)]
        [PXButton(SpecialType = PXSpecialButtonType.Report, MenuAutoOpen = true)]
        protected virtual IEnumerable actionsFolder(PXAdapter adapter) => adapter.Get();

        [PXUIField(DisplayName = "On Hold")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected IEnumerable hold(PXAdapter adapter)
        {
            if (Lines.Current != null)
            {
                var budgetLineExt = Lines.Current.GetExtension<CWABGLBudgetLineExt>();
                budgetLineExt.UsrCWABStatus = "On Hold";
                Lines.Current.Approved = false;
                Lines.Current.Rejected = false;
                // The line is updated before the steps are deleted, so the single PressSave
                // persists both changes.
                Lines.Update(Lines.Current);
                var existingRecord = ApprovalSteps.SelectMain();
                ApprovalSteps.Cache.DeleteAll(existingRecord);
                Actions.PressSave();
            }
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Release")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected IEnumerable release(PXAdapter adapter)
        {
            if (Lines.Current != null)
            {
                var budgetLine = GetBudgetLine();
                GLBudgetRelease.Approve(budgetLine.SingleToList());
                var budgetLineExt = Lines.Current.GetExtension<CWABGLBudgetLineExt>();
                budgetLineExt.UsrCWABStatus = "Released";
                Lines.Update(Lines.Current);
                Actions.PressSave();
            }
            return adapter.Get();
        }

        /// <summary>
        /// Computes the license once per inserted filter row. A flag that is already set is kept.
        /// </summary>
        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            var row = args.Row;
            if (row == null) return;
            if (row.IsLicensed == null)
            {
                var licHelper = new CWABLicenseHelper(null, null);
                row.IsLicensed = licHelper.IsTheLicenseValid();
            }
        }

        /// <summary>
        /// The status is read from Lines.Current rather than from the updated row. Any value other
        /// than Released after trimming, including null, clears GLBudgetLine.released; for example
        /// "On Hold" sets released to false.
        /// </summary>
        public virtual void _(Events.FieldUpdated<GLBudgetLine, CWABGLBudgetLineExt.usrCWABStatus> args)
        {
            var row = (GLBudgetLine)args.Row;

            if (row != null)
            {
                var cwabglbudgetline = Lines.Current.GetExtension<CWABGLBudgetLineExt>();
                if (cwabglbudgetline?.UsrCWABStatus?.TrimEnd() != "Released")
                {
                    args.Cache.SetValue<GLBudgetLine.released>(row, false);
                }
            }
        }

        protected virtual void _(Events.RowSelected<GLBudgetLine> args)
        {
            // Every action is disabled first, so nothing enabled for a previous status carries
            // over. The status then enables its own actions, and the superuser check can add Hold.
            // ConfigureLicensingRestrictions also sets these actions, so the final state depends
            // on which RowSelected handler runs last.
            var row = args.Row;
            SwitchActions(false);
            if (row != null)
            {
                var cwabglbudgetline = PXCache<GLBudgetLine>.GetExtension<CWABGLBudgetLineExt>(row);
                // Trailing spaces are trimmed so that padded status values still match the switch
                // cases.
                SetActionAvailability(cwabglbudgetline?.UsrCWABStatus?.TrimEnd());
                SetSuperAdminAvailability();
            }
        }

        /// <summary>
        /// OrganizationId is derived from BranchID for each row as it is read; it is not taken from
        /// the row's own data.
        /// </summary>
        protected virtual void _(Events.RowSelecting<CWABApproveGlBudgetLine> args)
        {
            var row = args.Row;
            if (row == null) return;
            row.OrganizationId = PXAccess.GetParentOrganizationID(row.BranchID);
        }

        protected virtual void _(Events.RowSelected<CWABApproveGlBudgetLine> args)
        {
            if (args.Row == null) return;
            ConfigureLicensingRestrictions();
        }

        #region Methods

        /// <summary>
        /// IsLicensed must already be set, because .Value on a null flag throws
        /// InvalidOperationException. When the flag is false, Lines and ApprovalSteps become
        /// read-only and every workflow action is disabled.
        /// </summary>
        private void ConfigureLicensingRestrictions()
        {
            var isLicensed = CWABLicense.Current.IsLicensed.Value;
            CWABViewHelper.SetViewListAllowInsertUpdateDelete(new List<PXView>() { Lines.View, ApprovalSteps.View }, isLicensed);
            SwitchActions(isLicensed);
        }

        /// <summary>
        /// Passing null as the row applies visibility to the whole cache, not to one record; the
        /// ledger field is also relabeled "Ledger".
        /// </summary>
        private void ChangeBudgetLineState()
        {
            PXUIFieldAttribute.SetVisible<GLBudgetLine.ledgerID>(
                    Lines.Cache, null, true);

            PXUIFieldAttribute.SetVisible<GLBudgetLine.finYear>(
               Lines.Cache, null, true);

            PXUIFieldAttribute.SetDisplayName<GLBudgetLine.ledgerID>(
                   Lines.Cache, "Ledger");
        }

        private void SetSuperAdminAvailability()
        {
            // Roles are queried on every row selection. A user with SuperUserRole gets Hold
            // enabled whatever the status.
            var userRoles = GetUsersInRoles(Accessinfo.UserName);
            if (userRoles.Any(role => role.Rolename == AdvancedBudgetSetup.Current.SuperUserRole))
            {
                Hold.SetEnabled(true);
            }
        }

        private void SwitchActions(bool isEnabled)
        {
            Hold.SetEnabled(isEnabled);
            Release.SetEnabled(isEnabled);
            Actions["Submit"].SetEnabled(isEnabled);
            Actions["Reject"].SetEnabled(isEnabled);
            Actions["Approve"].SetEnabled(isEnabled);
        }

        /// <summary>
        /// Enables actions on top of the all-disabled state. For example, "Pending Approval"
        /// enables Reject and Approve, "Released" enables nothing, and null or any unknown status
        /// enables Submit in the same way as "On Hold".
        /// </summary>
        private void SetActionAvailability(string status)
        {
            switch (status)
            {
                case "On Hold":
                    Actions["Submit"].SetEnabled(true);
                    break;
                case "Pending Approval":
                    Actions["Reject"].SetEnabled(true);
                    Actions["Approve"].SetEnabled(true);
                    break;
                case "Rejected":
                    Hold.SetEnabled(true);
                    break;
                case "Approved":
                    Release.SetEnabled(true);
                    break;
                case "Released":
                    break;
                default:
                    Actions["Submit"].SetEnabled(true);
                    break;
            }
        }

        /// <summary>
        /// The status is set as soon as the long operation is started, not when it finishes. The
        /// catch handles exceptions thrown while starting; in that case the assignment is skipped
        /// and the previous status stays.
        /// </summary>
        private void ReleaseBudget(GLBudgetLine budgetLine, CWABGLBudgetLineExt budgetLineExt)
        {
            try
            {
                //  Budget entry is released in an async operation so that the status is not changed immediately as the actual 
                //  release can take some time and open a possibility to release budget twice
                PXLongOperation.StartOperation(this, () => Approve(budgetLine.SingleToList()));
                budgetLineExt.UsrCWABStatus = "Released";
            }
            catch (Exception exc)
            {
                // The exception is logged with the line amount and not rethrown.
                PXTrace.WriteError(
                    $"{exc.Message}" +
                    $" (Budget Line Amount {budgetLine.Amount})");
            }
        }

        private void SetStatus(CWABApproveGlBudgetLine item)
        {
            // The status is written to the extension of Lines.Current, not of item. A Submitted
            // result goes to ReleaseBudget instead of setting a status text; any other result
            // leaves the status unchanged. The save runs in every case.
            var row = Lines.Current.GetExtension<CWABGLBudgetLineExt>();
            switch (Approval.GetResult(item))
            {
                case ApprovalResult.Approved:
                    row.UsrCWABStatus = "Approved";
                    break;
                case ApprovalResult.Rejected:
                    row.UsrCWABStatus = "Rejected";
                    break;
                case ApprovalResult.PendingApproval:
                    row.UsrCWABStatus = "Pending Approval";
                    break;
                case ApprovalResult.Submitted:
                    ReleaseBudget(Lines.Current, row);
                    break;

            }
            Actions.PressSave();
        }

        private GLBudgetLine GetBudgetLine()
        {
            // The result set converts to its first GLBudgetLine row for this NoteID.
            return (GLBudgetLine)SelectFrom<GLBudgetLine>.
                                    Where<GLBudgetLine.noteID.IsEqual<@P.AsGuid>>.View.
                                    Select(this, Lines.Current.NoteID);
        }

        private Sub GetSub()
        {
            // Returns the Sub row for the line's SubID, or null when there is none.
            return SelectFrom<Sub>.
                   Where<Sub.subID.IsEqual<@P.AsInt>>.View.Select(this, Lines.Current.SubID);
        }

        private IEnumerable<UsersInRoles> GetUsersInRoles(string userName)
        {
            // FirstTableItems keeps only the UsersInRoles rows of the result.
            return SelectFrom<UsersInRoles>.Where<UsersInRoles.username.IsEqual<@P.AsString>>.View.
                Select(this, userName).FirstTableItems;
        }

        /// <summary>
        /// Groups the records by financial period, then by the parent organization of each record's
        /// branch. It checks that each of those organizations has the period and that the period is
        /// not Locked. For example, if a period's records span two companies and only one defines
        /// that period, the other company's code is reported as missing.
        /// </summary>
        private static ProcessingResult ValidateFinPeriods(GLBudgetEntry graph, IEnumerable<GLBudgetLineDetail> records)
        {
            var result = new ProcessingResult();

            var recordsGroupedByFinPeriodId = records.GroupBy(record => record.FinPeriodID);

            foreach (var finPeriodGroup in recordsGroupedByFinPeriodId)
            {
                var finPeriodId = finPeriodGroup.Key;

                var organizationIds = finPeriodGroup
                    .GroupBy(t => PXAccess.GetParentOrganizationID(t.BranchID))
                    .Select(g => g.Key)
                    .ToArray();

                ICollection<OrganizationFinPeriod> organizationFinPeriods = PXSelect<OrganizationFinPeriod,
                        Where<OrganizationFinPeriod.organizationID, In<Required<OrganizationFinPeriod.organizationID>>,
                            And<OrganizationFinPeriod.finPeriodID, Equal<Required<OrganizationFinPeriod.finPeriodID>>>>>
                    .Select(graph, organizationIds, finPeriodId)
                    .RowCast<OrganizationFinPeriod>()
                    .ToArray();

                if (organizationFinPeriods.Count != organizationIds.Length)
                {
                    var absentOrganizationIds = organizationIds
                        .Except(organizationFinPeriods.Select(period => period.OrganizationID))
                        .Select(organizationId => PXAccess.GetOrganizationCD(organizationId))
                        .ToArray();

                    result.AddErrorMessage("The {0} financial period does not exist for the following companies: {1}.",
                        FinPeriodIDFormattingAttribute.FormatForError(finPeriodId), absentOrganizationIds.JoinIntoStringForMessageNoQuotes(20));
                }
                foreach (OrganizationFinPeriod period in organizationFinPeriods)
                {
                    var periodResult = new ProcessingResult();

                    if (period.Status == "Locked")
                    {
                        periodResult.AddErrorMessage("The {0} financial period is locked in the {1} company.",
                            FinPeriodIDFormattingAttribute.FormatForError(period.FinPeriodID), PXAccess.GetOrganizationCD(period.OrganizationID));
                    }

                    result.Aggregate(periodResult);

                    // The limit is checked only inside the period loop, so a missing-company error
                    // is counted once the next period row is processed. Checking stops as soon as
                    // more than 20 messages have been collected.
                    if (result.Messages.Count > 20)
                        return result;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// The two arrays are matched by position: each field in the first array pairs with the
        /// field at the same index in the second array.
        /// </summary>
        public class AHAccumulatorAttribute : PXAccumulatorAttribute
        {
            public AHAccumulatorAttribute()
                : base(
                    new[]
                    {
                        typeof (GLHistory.finYtdBalance),
                        typeof (GLHistory.tranYtdBalance),
                        typeof (GLHistory.curyFinYtdBalance),
                        typeof (GLHistory.curyTranYtdBalance),
                        typeof (GLHistory.finYtdBalance),
                        typeof (GLHistory.tranYtdBalance),
                        typeof (GLHistory.curyFinYtdBalance),
                        typeof (GLHistory.curyTranYtdBalance)
                    },
                    new[]
                    {
                        typeof (GLHistory.finBegBalance),
                        typeof (GLHistory.tranBegBalance),
                        typeof (GLHistory.curyFinBegBalance),
                        typeof (GLHistory.curyTranBegBalance),
                        typeof (GLHistory.finYtdBalance),
                        typeof (GLHistory.tranYtdBalance),
                        typeof (GLHistory.curyFinYtdBalance),
                        typeof (GLHistory.curyTranYtdBalance)
                    })
            {
            }

            protected override bool PrepareInsert(PXCache sender, object row,
                PXAccumulatorCollection columns)
            {
                if (!base.PrepareInsert(sender, row, columns))
                    return false;

                // The row must have a FinPeriodID of at least four characters, or Substring
                // throws. The range runs from period 01 to 99 of the row's year, so accumulated
                // updates never reach periods of another year.
                var History = (CWABAccountHistory)row;
                columns.RestrictPast<GLHistory.finPeriodID>(PXComp.GE,
                    History.FinPeriodID.Substring(0, 4) + "01");
                columns.RestrictFuture<GLHistory.finPeriodID>(PXComp.LE,
                    History.FinPeriodID.Substring(0, 4) + "99");

                return true;
            }
        }

        /// <summary>
        /// Redeclares GLHistory with ledger, account, subaccount and period as keys, so accumulated
        /// rows merge per that combination. AHAccumulator decides how the balances carry forward.
        /// </summary>
        [Serializable]
        [AHAccumulator]
        [PXHidden]
        public class CWABAccountHistory : GLHistory
        {
            #region LedgerID

            [PXDBInt(IsKey = true)]
            public override int? LedgerID
            {
                get => _LedgerID;
                set => _LedgerID = value;
            }
            #endregion

            #region AccountID

            [PXDBInt(IsKey = true)]
            public override int? AccountID
            {
                get => _AccountID;
                set => _AccountID = value;
            }
            #endregion

            #region SubID

            [PXDBInt(IsKey = true)]
            public override int? SubID
            {
                get => _SubID;
                set => _SubID = value;
            }
            #endregion
            #region FinPeriodID
            /// <summary>
            /// A fixed six-character key, whose first four characters PrepareInsert uses as the
            /// year.
            /// </summary>
            [PXDBString(6, IsFixed = true, IsKey = true)]
            public override string FinPeriodID
            {
                get;
                set;
            }
            #endregion
            #region BalanceType

            /// <summary>
            /// PXDefault makes BalanceType required on insert.
            /// </summary>
            [PXDBString(1, IsFixed = true)]
            [PXDefault]
            public override string BalanceType
            {
                get => this._BalanceType;
                set => this._BalanceType = value;
            }
            #endregion
            #region CuryID

            [PXDBString(5, IsUnicode = true)]
            public override string CuryID
            {
                get => this._CuryID;
                set => this._CuryID = value;
            }
            #endregion
        }
    }
}
