/*
 * Maintains business account views: a header row per view and fiscal year, its account and
 * subaccount detail rows, and for each detail a set of per-period value rows linked through the
 * detail's NoteId. Period rows are created with zero values when a new detail is persisted, and
 * they move with the detail when the header's year changes. Deleting a detail removes its period
 * rows and distribution mapping, and either subtracts its values from the mapped GL budget line or
 * deletes that line. The license filter's IsLicensed value switches insert, update and delete on
 * the header and detail grids.
 */
using AdvancedBudget.Common;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.CW.Actions;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Services;
using AdvancedBudget.GL.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.SM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AccountType = AdvancedBudget.CW.DAC.CWABBusinessAccountViewDetail.accountId;

namespace AdvancedBudget.CW.Graphs
{
    /// <summary>
    /// CWABBusinessAccountView is the primary table, so the standard Save, Cancel and navigation
    /// actions work on view headers.
    /// </summary>
    public class CWABSubledgerBusinessAccountMaint : PXGraph<CWABSubledgerBusinessAccountMaint, CWABBusinessAccountView>
    {
        /// <summary>
        /// Used only by the detail delegate, to drop rows whose subaccount the service reports as
        /// not visible.
        /// </summary>
        [InjectDependency]
        public SubaccountVisibilityService SubaccountVisibilityService { get; set; }

        /// <summary>
        /// Reads distribution mappings, budget lines and period rows through this graph; it is
        /// created in the constructor so every event handler can use it.
        /// </summary>
        public BusinessAccountProvider BusinessAccountProvider;

        public CWABSubledgerBusinessAccountMaint()
        {
            BusinessAccountProvider = new BusinessAccountProvider(this);
        }

        /// <summary>
        /// Unfiltered views, used by the handlers mainly for their caches when inserting, updating
        /// and deleting rows of these tables.
        /// </summary>
        public FbqlSelect<SelectFromBase<CWABBusinessAccountView, TypeArrayOf<IFbqlJoin>.Empty>, CWABBusinessAccountView>.View BusinessAccountViews;
        public FbqlSelect<SelectFromBase<CWABBusinessAccountDetail, TypeArrayOf<IFbqlJoin>.Empty>, CWABBusinessAccountDetail>.View BusinessAccountDetails;
        public FbqlSelect<SelectFromBase<GLBudgetLine, TypeArrayOf<IFbqlJoin>.Empty>, GLBudgetLine>.View Lines;
        public FbqlSelect<SelectFromBase<GLBudgetLineDetail, TypeArrayOf<IFbqlJoin>.Empty>, GLBudgetLineDetail>.View LinesDetails;
        public FbqlSelect<SelectFromBase<CWABBudgetDistributionMapping, TypeArrayOf<IFbqlJoin>.Empty>, CWABBudgetDistributionMapping>.View BudgetDistributionMappings;

        /// <summary>
        /// Detail grid of the current header, matched on both view id and fiscal year; PXImport
        /// lets rows be imported into it.
        /// </summary>
        [PXImport(typeof(CWABBusinessAccountView))]
        public FbqlSelect<SelectFromBase<CWABBusinessAccountViewDetail, TypeArrayOf<IFbqlJoin>.Empty>
                .Where<CWABBusinessAccountViewDetail.viewId.IsEqual<CWABBusinessAccountView.viewId.FromCurrent>
                .And<CWABBusinessAccountViewDetail.fiscalYear
                .IsEqual<CWABBusinessAccountView.fiscalYear.FromCurrent>>>,
                CWABBusinessAccountViewDetail>.View BusinessAccountViewDetails;

        /// <summary>
        /// Its row's IsLicensed value is filled in when the row is inserted and then drives the
        /// editing switch in the header's RowSelected handler.
        /// </summary>
        public PXFilter<CWABLicense> CWABLicense;
        public CWABBusinessAccountViewCopyPaste<CWABBusinessAccountView> CopyPaste;

        /// <summary>
        /// Rereads the current header's details, then filters them in memory: a row stays only if
        /// its ViewId matches the current header, its account is among those the user's restriction
        /// groups allow, and its subaccount is visible.
        /// </summary>
        public virtual IEnumerable businessAccountViewDetails()
        {
            var accessedAccounts = GetAccessedAccounts();

            var detailsForCurrentView = SelectFrom<CWABBusinessAccountViewDetail>
                .Where<CWABBusinessAccountViewDetail.viewId.IsEqual<CWABBusinessAccountView.viewId.FromCurrent>
                .And<CWABBusinessAccountViewDetail.fiscalYear.IsEqual<CWABBusinessAccountView.fiscalYear.FromCurrent>>>
                .View.Select(this).FirstTableItems
                .Where(detail => detail.ViewId == BusinessAccountViews.Current?.ViewId
                      && accessedAccounts.Any(account => account.AccountID == detail.AccountId)
                      && SubaccountVisibilityService.IsSubVisible(detail.SubId, this));

            return detailsForCurrentView;
        }

        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            CWABLicense row = args.Row;
            if (row == null) return;
            // The license check runs only while IsLicensed is null, so a value already set is
            // kept.
            if (row.IsLicensed == null)
            {

                var licenseHelper = new CWABLicenseHelper(null, null);
                row.IsLicensed = licenseHelper.IsTheLicenseValid();
            }
        }

        protected virtual void _(Events.RowPersisting<CWABBusinessAccountViewDetail> args)
        {
            CWABBusinessAccountViewDetail row = args.Row;
            // Period rows are created only when a new detail reaches the database, not on cache
            // insert, so a detail discarded before saving never gets period rows.
            if (row != null && args.Operation == PXDBOperation.Insert)
            {
                InsertDetails(row);
                row.Amount = row.DefaultAmount;
            }
        }

        protected virtual void _(Events.RowSelected<CWABBusinessAccountView> args)
        {
            if (args.Row == null) return;

            // RowSelected runs each time the header is shown, so both grids follow the current
            // license state.
            CWABViewHelper.SetViewListAllowInsertUpdateDelete(new List<PXView>()
            {
                BusinessAccountViews.View,
                BusinessAccountViewDetails.View
            }, CWABLicense.Current.IsLicensed.Value);
        }

        /// <summary>
        /// Changing the year moves every detail of the view's old year, along with its period rows,
        /// to the new year.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABBusinessAccountView.fiscalYear> args)
        {
            object row = args.Row as CWABBusinessAccountView;

            if (row is CWABBusinessAccountView view)
            {
                // Details are looked up by the old year, because the header already holds the new
                // one; ToList fixes the set before the updates change the rows' year.
                var details = SelectFrom<CWABBusinessAccountViewDetail>
                    .Where<CWABBusinessAccountViewDetail.viewId.IsEqual<@P.AsString>
                    .And<CWABBusinessAccountViewDetail.fiscalYear.IsEqual<@P.AsString>>>
                    .View.Select(this, view.ViewId, args.OldValue).FirstTableItems.ToList();
                details.ForEach(detail => ChangeAccountDetailsFiscalYear(detail, view.FiscalYear));
            }
        }

        protected virtual void _(Events.FieldDefaulting<CWABBusinessAccountView.viewId> args)
        {
            args.NewValue = string.Empty;
        }

        protected virtual void _(Events.RowInserting<CWABBusinessAccountViewDetail> args)
        {
            // Key fields come from the current header; with no current header they are left null.
            args.Row.ViewId = BusinessAccountViews.Current?.ViewId;
            args.Row.FiscalYear = BusinessAccountViews.Current?.FiscalYear;
            args.Row.SourceType = "Default";
        }

        protected virtual void _(Events.FieldUpdated<AccountType> args)
        {
            // Choosing another account re-runs the defaulting of its description.
            args.Cache.SetDefaultExt<CWABBusinessAccountViewDetail.accountDescription>(args.Row);
        }

        protected virtual void _(Events.FieldUpdated<CWABBusinessAccountViewDetail.subId> args)
        {
            // Choosing another subaccount re-runs the defaulting of its description.
            args.Cache.SetDefaultExt<CWABBusinessAccountViewDetail.subDescription>(args.Row);
        }

        protected virtual void _(Events.RowDeleted<CWABBusinessAccountViewDetail> args)
        {
            // Looks up the mapping tied to the deleted detail's NoteId with the source kind
            // "BusinessAccount".
            var currentViewDetailMapping = BusinessAccountProvider.GetBudgetDistributionMapping(args.Row?.NoteId, "BusinessAccount");

            if (currentViewDetailMapping != null)
            {
                // The mapped budget line is the one whose NoteID equals the mapping's
                // SourceNoteId.
                var line = BusinessAccountProvider.GetBudgetLines().FirstOrDefault(budgetLine => budgetLine.NoteID == currentViewDetailMapping.SourceNoteId);

                if (line != null)
                {
                    CleanBudgetLine(line, args.Row, currentViewDetailMapping);
                }

                BudgetDistributionMappings.Delete(currentViewDetailMapping);
            }

            // Runs whether or not a mapping exists, so the detail's period rows are always
            // removed.
            CleanBusinessAccountDetails(args.Row?.NoteId);
        }

        private void CleanBusinessAccountDetails(System.Guid? noteId)
        {
            var accountDetailsToDelete = BusinessAccountProvider.GetBusinessAccountDetails(noteId);
            BusinessAccountDetails.Cache.DeleteAll(accountDetailsToDelete);
        }
        protected virtual void _(Events.RowUpdating<CWABBusinessAccountViewDetail> args)
        {
            CWABBusinessAccountViewDetail row = args.Row;
            CWABBusinessAccountViewDetail newRow = args.NewRow;

            // A "Loaded" row edited without a status change becomes "In Process"; if the edit
            // itself sets a new status, that status is kept. TrimEnd lets padded stored values
            // still compare equal.
            if (row != null &&
                row.Status.TrimEnd() == "Loaded" &&
                newRow != null &&
                row.Status.TrimEnd() == newRow.Status.TrimEnd())
            {
                newRow.Status = "In Process";
            }
        }

        private void CleanBudgetLine(GLBudgetLine line, CWABBusinessAccountViewDetail viewDetail, CWABBudgetDistributionMapping currentViewDetailMapping)
        {
            var lineDetails = BusinessAccountProvider.GetBudgetLineDetails(line);
            var viewDetailMapping = BusinessAccountProvider.GetBudgetDistributionMapping(line.NoteID, viewDetail.NoteId);

            // When the provider finds a mapping for this line and detail, only the detail's share
            // is subtracted from the line; otherwise the line and all its period details are
            // deleted.
            if (viewDetailMapping != null)
            {
                lineDetails.ForEach(detail => RevertBudgetLineDetail(detail, viewDetail.NoteId));
                RevertBudgetLine(line, currentViewDetailMapping);
            }
            else
            {
                LinesDetails.Cache.DeleteAll(lineDetails);
                Lines.Delete(line);
            }
        }

        private void ChangeAccountDetailsFiscalYear(CWABBusinessAccountViewDetail viewDetail, string year)
        {
            // Period rows are fetched by the detail's NoteId before the detail itself is updated.
            var businessAccountDetails = BusinessAccountProvider.GetBusinessAccountDetails(viewDetail.NoteId);
            viewDetail.FiscalYear = year;
            BusinessAccountViewDetails.Update(viewDetail);

            foreach (var detail in businessAccountDetails)
            {
                detail.FiscalYear = year;
                // Keeps the period number and swaps the four-character year prefix: "202403" moved
                // to year "2025" becomes "2025" + "03" = "202503".
                detail.FinPeriodId = year + detail.FinPeriodId.Remove(0, 4);

                BusinessAccountDetails.Update(detail);
            }
        }

        private void RevertBudgetLine(GLBudgetLine line, CWABBudgetDistributionMapping currentEventMapping)
        {
            // The mapping's value is the detail's share of the line: 1000 with a mapped 250
            // becomes 750.
            line.Amount -= currentEventMapping.Value;
            Lines.Update(line);
        }

        private void RevertBudgetLineDetail(GLBudgetLineDetail detail, Guid? viewDetailNoteId)
        {
            var businessAccountDetail = BusinessAccountProvider.GetBusinessAccountDetail(viewDetailNoteId, detail.FinPeriodID);
            // A period with no matching detail row subtracts 0.
            var accountValue = businessAccountDetail?.Value ?? 0;

            detail.Amount -= accountValue;
            LinesDetails.Update(detail);
        }

        private void InsertDetails(CWABBusinessAccountViewDetail viewDetail)
        {
            // One zero-value row per non-adjustment period of the header's year: a year of 12 such
            // periods yields rows for periods 1 through 12.
            var numberOfPeriods = GetNumberOfPeriods(BusinessAccountViews.Current.FiscalYear);
            for (int fiscalPeriod = 1; fiscalPeriod <= numberOfPeriods; fiscalPeriod++)
            {
                int fieldNbr = fiscalPeriod;
                InsertDetail(viewDetail.NoteId, 0, fieldNbr);
            }
        }

        private void InsertDetail(Guid? refNoteId, decimal? newValue, int fieldNbr)
        {
            var year = this.BusinessAccountViews.Current.FiscalYear;
            // Periods are looked up for the parent organization of the user's current branch.
            var organizationId = PXAccess.GetParentOrganizationID(this.Accessinfo.BranchID);

            var finPeriod = GetFinPeriod(fieldNbr, year, organizationId);

            var businessAccountDetail = CreateBusinessAccountDetail(finPeriod, refNoteId, newValue);

            var insertedDetail = BusinessAccountDetails.Insert(businessAccountDetail);
            // Each period row is written as soon as it is inserted, inside the detail's own insert
            // persist, so the period rows are saved before the view detail row. Only the new row
            // is written: the rows inserted before it are already saved.
            BusinessAccountDetails.Cache.PersistInserted(insertedDetail);
        }

        private CWABBusinessAccountDetail CreateBusinessAccountDetail(IPeriod finPeriod, Guid? refNoteId, decimal? value)
        {
            // The row takes its year from the current header and its period id from the looked-up
            // period.
            return new CWABBusinessAccountDetail()
            {
                RefNoteId = refNoteId,
                FiscalYear = BusinessAccountViews.Current.FiscalYear,
                FinPeriodId = finPeriod.FinPeriodID,
                Value = value
            };
        }

        private int GetNumberOfPeriods(string year = null)
        {

            // Without a year, the master financial year with the most periods is used.
            if (string.IsNullOrEmpty(year))
            {
                year = GetMasterFinYear()?.Year;
            }

            var finPeriods = GetFinPeriods(year);
            // Only periods with IsAdjustment explicitly false are counted; a null flag is not
            // counted.
            return finPeriods.Count(fp => fp.IsAdjustment == false);
        }

        private FinPeriod GetFinPeriod(int fieldNbr, string year, int? organizationId)
        {
            // The period number is padded to two digits, so 3 becomes "03"; the first row by
            // period id is returned.
            var finPeriod =
                PXSelect<FinPeriod,
                Where<FinPeriod.finYear, Equal<Required<FinPeriod.finYear>>,
                    And<FinPeriod.periodNbr, Equal<Required<FinPeriod.periodNbr>>,
                    And<FinPeriod.organizationID, Equal<Required<FinPeriod.organizationID>>>>>,
                OrderBy<Asc<FinPeriod.finPeriodID>>>
                .Select(this, year, fieldNbr.ToString("00"), organizationId);
            return finPeriod;
        }

        private IEnumerable<FinPeriod> GetFinPeriods(string year)
        {
            var organizationId = PXAccess.GetParentOrganizationID(this.Accessinfo.BranchID);
            return PXSelect<FinPeriod,
                        Where<FinPeriod.finYear,
                        Equal<Required<FinPeriod.finYear>>,
                        And<FinPeriod.organizationID,
                        Equal<Required<FinPeriod.organizationID>>>>,
                        OrderBy<Asc<FinPeriod.finPeriodID>>>
                        .Select(this, year, organizationId)
                        .FirstTableItems;
        }

        private MasterFinYear GetMasterFinYear()
        {
            // Ordered by period count descending, so the first master year returned has the most
            // periods.
            var masterFinYear = PXSelectOrderBy<MasterFinYear,
                   OrderBy<Desc<MasterFinYear.finPeriods>>>
                   .Select(this);
            return masterFinYear;
        }
        private IEnumerable<PX.Objects.GL.Account> GetAccessedAccounts()
        {
            // Match against the current user name keeps only accounts the user's restriction
            // groups allow.
            return PXSelect<
                PX.Objects.GL.Account,
                Where<Match<Current<AccessInfo.userName>>>
            >.Select(this).FirstTableItems;
        }
    }
}
