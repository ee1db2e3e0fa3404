/*
 * Adds a grouped budget grid to GL budget entry that lists lines by account type and adds
 * generated subtotal and total rows. It keeps the built list in a per-user database slot keyed by
 * ledger and year. The grid delegate builds the list once through GetBudgetArticles. That method
 * filters lines by branch, account class, account access and subaccount visibility, fills
 * comparison lines from the compare-to ledger, branch and year, and then numbers and splits them.
 * Period cells of generated rows are computed from stored line details on each field-selecting
 * call and cannot be edited. The slot is reset on clear, after the base save returns, and when a
 * filter field that changes the line set is edited, so the next read rebuilds the list.
 */
using AdvancedBudget.CW.DatabaseSlots;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.CW.Services;
using AdvancedBudget.GL.CacheExtensions;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.EP;
using PX.Objects.AR;
using PX.Objects.Common.Extensions;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.GL.Reclassification.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AdvancedBudget.GL.GraphExtensions
{
    /// <summary>
    /// The first type argument makes this extension depend on CWABGLBudgetEntryExt being active on
    /// GLBudgetEntry as well.
    /// </summary>
    public class CWABGLBudgetSubtotalEntryExt : PXGraphExtension<CWABGLBudgetEntryExt, GLBudgetEntry>
    {
        /// <summary>
        /// Matches the base AllocationFieldSelecting signature so the override can receive and call
        /// it. fieldNbr is the period number, which is appended to the year to form a period id.
        /// </summary>
        public delegate void AllocationFieldSelectingDelegate(PXCache cache, PXFieldSelectingEventArgs args,
            int fieldNbr);

        public delegate void AllocationFieldUpdatingDelegate(PXCache cache, PXFieldUpdatingEventArgs args,
            int fieldNbr);

        /// <summary>
        /// Signature of the base Persist, which the override calls only after the duplicate check
        /// has run.
        /// </summary>
        public delegate void PersistDelegate();

        /// <summary>
        /// Main grid: lines for the filter's ledger and year ordered by sortOrder. Its records come
        /// from the cWABGroupedBudgetArticles delegate, not from this select directly.
        /// </summary>
        [PXFilterable]
        [PXImport(typeof(BudgetFilter))]
        public
            FbqlSelect<SelectFromBase<GLBudgetLine, TypeArrayOf<IFbqlJoin>.Empty>.
                Where<BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<BqlOperand<GLBudgetLine.ledgerID, IBqlInt>
                    .IsEqual<BudgetFilter.ledgerID.FromCurrent>>>>.And<
                    BqlOperand<GLBudgetLine.finYear, IBqlString>.
                        IsEqual<BudgetFilter.finYear.FromCurrent>>>.Order<
                    By<Asc<GLBudgetLine.sortOrder>>>,
                GLBudgetLine>.View CWABGroupedBudgetArticles;
        
        /// <summary>
        /// Same ledger and year condition without ordering. The delegate selects it once after
        /// building a fresh list.
        /// </summary>
        public
            FbqlSelect<SelectFromBase<GLBudgetLine, TypeArrayOf<IFbqlJoin>.Empty>.
                Where<BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.
                    FilledWith<And<BqlOperand<GLBudgetLine.ledgerID, IBqlInt>
                        .IsEqual<BudgetFilter.ledgerID.FromCurrent>>>>.And<
                    BqlOperand<GLBudgetLine.finYear, IBqlString>.
                        IsEqual<BudgetFilter.finYear.FromCurrent>>>, GLBudgetLine>.View
                CWABGroupedArticles;

        public PXAction<BudgetFilter> CWABLoadBudget;

        /// <summary>
        /// Injected service that GetBudgetArticles uses to drop lines whose subaccount the current
        /// user may not see.
        /// </summary>
        [InjectDependency]
        public SubaccountVisibilityService SubaccountVisibilityService { get; set; }

        /// <summary>
        /// The slot key needs the filter's ledger and year, so the reset runs before the base
        /// clear, while Filter.Current still holds them.
        /// </summary>
        [PXOverride]
        public void Clear(Action clearDelegate)
        {
            if (Base.Filter.Current != null)
            {
                ClearCache(Base.Filter.Current);
            }

            clearDelegate();
        }

        /// <summary>
        /// Runs the base first so ReturnState already holds a decimal state, then replaces the
        /// shown value for generated and comparison rows. The cast assumes the base returned a
        /// PXDecimalState. A generated row, one with UsrCWABGroupType set, gets a computed total
        /// only when no group is selected in SelectedGroup. Otherwise it falls through to the
        /// comparison check.
        /// </summary>
        [PXOverride]
        public void AllocationFieldSelecting(PXCache cache, PXFieldSelectingEventArgs args, int fieldNbr,
            AllocationFieldSelectingDelegate baseMethod)
        {
            baseMethod(cache, args, fieldNbr);

            var finYear = Base.Filter.Current.FinYear;
            var amount = (PXDecimalState)args.ReturnState;
            var row = args.Row as GLBudgetLine;

            if (row is not null)
            {
                var extension = row.GetExtension<CWABGroupGlBudgetLine>();
                // fieldNbr 3 becomes "03" and is appended to the year string. The result is
                // compared with FinPeriodID of the details.
                var period = finYear + fieldNbr.ToString("D2");
                var group = (SelectedGroup)Base.Caches[typeof(SelectedGroup)].Current;

                if (extension is not null
                    && !string.IsNullOrEmpty(extension.UsrCWABGroupType)
                    && (group is null || group.Group is null || group.Group == Guid.Empty))
                {
                    args.ReturnValue = GetTotalLineDetailValue(extension, finYear, period);
                    // Generated rows have no detail records of their own, so their period cells
                    // are read-only.
                    amount.Enabled = false;
                }
                else if (row.Comparison == true)
                {
                    // Comparison rows show the amount stored under the compare-to year, ledger and
                    // branch, not the row's own details.
                    args.ReturnValue = GetComparedLineDetailAmount(fieldNbr, row);
                }
            }

            // Applied to every row, including those whose value was not replaced.
            amount.Visible = true;
            args.ReturnState = amount;
        }

        /// <summary>
        /// Base runs first. The typed period value is then written to a detail record. A line that
        /// is already saved, with CreatedDateTime set, updates the detail matched by year, period,
        /// ledger, filter branch, account, sub and group. If no such detail exists, the value is
        /// not stored in Allocations. An unsaved line takes its branch from the filter and gets a
        /// newly created detail inserted.
        /// </summary>
        [PXOverride]
        public void AllocationFieldUpdating(PXCache cache, PXFieldUpdatingEventArgs args, int fieldNbr,
            AllocationFieldUpdatingDelegate baseMethod)
        {
            baseMethod(cache, args, fieldNbr);

            if (args.Row is GLBudgetLine line)
            {
                var period = line.FinYear + fieldNbr.ToString("D2");

                if (line.CreatedDateTime.HasValue)
                {
                    var detailStorage = GetBudgetLineDetail(line.FinYear, period,
                        line.LedgerID,
                        Base.Filter.Current?.BranchID,
                        line.AccountID,
                        line.SubID, line.GroupID);

                    if (detailStorage is not null)
                    {
                        detailStorage.Amount = (decimal?)args.NewValue;
                        Base.Allocations.Update(detailStorage);
                    }
                }
                else
                {
                    // Insert is only allowed while the filter has a branch (see the BudgetFilter
                    // RowSelected), so this sets a real branch on new lines.
                    line.BranchID = Base.Filter.Current?.BranchID;
                    var newLineDetail = LoadToBudgetService.CreateBudgetLineDetail(line,
                        (decimal?)args.NewValue,
                        period);
                    Base.Allocations.Insert(newLineDetail);
                }
            }
        }

        /// <summary>
        /// Duplicates are checked against the cached list and the pending inserts and updates
        /// before the base save. The slot is reset afterwards so the next read rebuilds from saved
        /// data. If the base save throws, the reset is not reached.
        /// </summary>
        [PXOverride]
        public void Persist(PersistDelegate baseMethod)
        {
            var filter = Base.Filter.Current;

            ValidateBudgetLineDuplication(filter);

            baseMethod();

            // The filter is captured before the save. A null ledger becomes 0, the same as in
            // every other key builder, so the keys agree.
            var databaseSlotKey = GetDatabaseSlotKey(filter.LedgerID.GetValueOrDefault(), filter.FinYear);
            var slot = PXDatabase.GetSlot<BudgetLineDatabaseSlot>(databaseSlotKey);

            if (slot.Caches is not null)
            {
                ClearCache(filter);
            }
        }

        /// <summary>
        /// When the slot already holds a list, a copy of that list is returned with no rebuild. The
        /// copy holds the same row objects, so graph changes to those rows show on the next read.
        /// </summary>
        protected virtual IEnumerable cWABGroupedBudgetArticles([PXGuid] Guid? groupID)
        {
            var filter = Base.Filter.Current;
            string databaseSlotKey = GetDatabaseSlotKey(filter.LedgerID.GetValueOrDefault(), filter.FinYear);

            var slot = PXDatabase.GetSlot<BudgetLineDatabaseSlot>(databaseSlotKey);

            if (slot.Caches is not null)
            {
                return slot.Caches.ToList();
            }

            var result = GetBudgetArticles(groupID);
            // Comparison rows get their Selected box locked only here, at build time. Rows served
            // later from the slot skip this step.
            result
                .Where(line => line.Comparison == true)
                .ForEach(line => PXUIFieldAttribute.SetEnabled<GLBudgetLine.selected>(CWABGroupedBudgetArticles.Cache, line, false));
            CWABGroupedArticles.Select();

            // Stored as a separate list. It stays until ClearCache resets the slot for this user,
            // ledger and year.
            slot.Caches = result.ToList();

            return result;
        }
        
        /// <summary>
        /// Generated subtotal and total rows have no account and hold computed amounts, so account,
        /// sub, description, amounts and selection are locked. The base handler may be absent,
        /// hence the null-conditional call.
        /// </summary>
        protected void GLBudgetLine_RowSelected(PXCache cache, PXRowSelectedEventArgs args, PXRowSelected invokeBaseHandler)
        {
            invokeBaseHandler?.Invoke(cache, args);
            var row = args.Row as GLBudgetLine;

            if (row is not null)
            {
                var extension = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(row);

                if (extension is not null && !string.IsNullOrEmpty(extension.UsrCWABGroupType))
                {
                    PXUIFieldAttribute.SetEnabled<GLBudgetLine.accountID>(cache, row, false);
                    PXUIFieldAttribute.SetEnabled<GLBudgetLine.subID>(cache, row, false);
                    PXUIFieldAttribute.SetEnabled<GLBudgetLine.description>(cache, row, false);
                    PXUIFieldAttribute.SetEnabled<GLBudgetLine.amount>(cache, row, false);
                    PXUIFieldAttribute.SetEnabled<GLBudgetLine.allocatedAmount>(cache, row, false);
                    PXUIFieldAttribute.SetEnabled<GLBudgetLine.selected>(cache, row, false);
                }
            }
        }

        /// <summary>
        /// With no branch the grid shows lines of all the organization's branches, so inserting is
        /// allowed in both grids only once a branch is chosen.
        /// </summary>
        protected virtual void _(Events.RowSelected<BudgetFilter> args)
        {
            if (args.Row != null)
            {
                var hasInsert = args.Row.BranchID.HasValue;
                this.CWABGroupedBudgetArticles.AllowInsert = hasInsert;
                Base.Allocations.AllowInsert = hasInsert;
            }
        }

        /// <summary>
        /// The cache is reset only when a field that changes the line set differs. These fields are
        /// ledger, year, branch, organization, compare-to branch, ledger and year, sub filter and
        /// account class.
        /// </summary>
        protected virtual void _(Events.RowUpdated<BudgetFilter> args)
        {
            // A missing OldRow returns without a reset.
            if (args.Row is not null)
            {
                var oldExtension = args.Cache.GetExtension<CWABBudgetFilterExt>(args.OldRow);
                var newExtension = args.Cache.GetExtension<CWABBudgetFilterExt>(args.Row);

                if (args.OldRow == null
                    || (args.Row.LedgerID == args.OldRow.LedgerID
                               && args.Row.FinYear == args.OldRow.FinYear
                               && args.Row.BranchID == args.OldRow.BranchID
                               && args.Row.CompareToBranchID == args.OldRow.CompareToBranchID
                               && oldExtension.UsrCWABOrganizationId == newExtension.UsrCWABOrganizationId
                               && args.Row.CompareToLedgerId == args.OldRow.CompareToLedgerId
                               && args.Row.CompareToFinYear == args.OldRow.CompareToFinYear
                               && args.Row.SubIDFilter == args.OldRow.SubIDFilter
                               && oldExtension.UsrCWABAccountClassID == newExtension.UsrCWABAccountClassID))
                {
                    return;
                }

                // Resets only the slot for the new ledger and year. A slot built for the old pair
                // remains and is served again if the filter returns to that pair.
                ClearCache(args.Row);
            }
        }

        /// <summary>
        /// Drops the stored list so the next grid read runs GetBudgetArticles again.
        /// </summary>
        private void ClearCache(BudgetFilter filter)
        {
            var databaseSlotKey = GetDatabaseSlotKey(filter.LedgerID.GetValueOrDefault(), filter.FinYear);
            PXDatabase.ResetSlot<BudgetLineDatabaseSlot>(databaseSlotKey);
        }

        /// <summary>
        /// Comparison rows already handled in the current build. UpdateComparedRow uses it to keep
        /// the first row per branch, account, year, ledger and sub. GetBudgetArticles clears it at
        /// the start of each build.
        /// </summary>
        private List<GLBudgetLine> comparedRows = new();

        /// <summary>
        /// Builds the sections in a fixed order: income, expense, the income-minus-expense total,
        /// then asset, liability and the asset-minus-liability total.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetResultLines(
            List<GLBudgetLine> income,
            List<GLBudgetLine> expense,
            List<GLBudgetLine> asset,
            List<GLBudgetLine> liability)
        {
            // One counter runs through all sections. For example, 3 income lines get 0 to 2 and
            // Subtotal Income gets 3. Then 2 expense lines get 4 and 5, Subtotal Expense gets 6,
            // the total gets 7, and assets start at 8.
            var totalSortOrder = 0;
            var result = new List<GLBudgetLine>();

            result.AddRange(GetDefaultSortLines("I", income, ref totalSortOrder));
            result.AddRange(GetDefaultSortLines("E", expense, ref totalSortOrder));
            // Must follow both GetDefaultSortLines calls, because GetTotalRow reads the subtotal
            // rows those calls appended to income and expense.
            AddTotalLineIfRequired(income, expense, result, "Total (Income - Expense)", "TotalIncomeExpense",
                ref totalSortOrder);

            result.AddRange(GetDefaultSortLines("A", asset, ref totalSortOrder));
            result.AddRange(GetDefaultSortLines("L", liability, ref totalSortOrder));
            AddTotalLineIfRequired(asset, liability, result, "Total (Asset - Liability)", "TotalAssetLiability",
                ref totalSortOrder);

            return result;
        }

        /// <summary>
        /// Group ids come from every line in the slot. Details are filtered only by year, those
        /// groups and the account's type, not by ledger, branch or account. For example, period
        /// income of 500 and expense of 200 give 300 for TotalIncomeExpense.
        /// </summary>
        private decimal GetTotalLineDetailValue(CWABGroupGlBudgetLine extension, string finYear, string period)
        {
            var filter = Base.Filter.Current;
            var databaseSlotKey = GetDatabaseSlotKey(filter.LedgerID.GetValueOrDefault(), filter.FinYear);
            var cache = GetBudgetCache(databaseSlotKey);
            var groupIds = cache.Select(x => x.GroupID).ToList();

            switch (extension.UsrCWABGroupType)
            {
                case "A":
                case "L":
                case "I":
                case "E":
                    var details = GetBudgetLineDetails(finYear, groupIds, extension.UsrCWABGroupType);
                    return details.Where(detail => detail.FinPeriodID == period).Sum(x => x.Amount) ?? 0;
                case "TotalIncomeExpense":
                {
                    var incomes = GetBudgetLineDetails(finYear, groupIds, "I");
                    var expenses = GetBudgetLineDetails(finYear, groupIds, "E");

                    return (incomes.Where(detail => detail.FinPeriodID == period).Sum(x => x.Amount) ?? 0) -
                           (expenses.Where(detail => detail.FinPeriodID == period).Sum(x => x.Amount) ?? 0);
                }
                case "TotalAssetLiability":
                {
                    var assets = GetBudgetLineDetails(finYear, groupIds, "A");
                    var liabilities = GetBudgetLineDetails(finYear, groupIds, "L");
                    return (assets.Where(detail => detail.FinPeriodID == period).Sum(x => x.Amount) ?? 0) -
                           (liabilities.Where(detail => detail.FinPeriodID == period).Sum(x => x.Amount) ?? 0);
                }
                // Any other group type shows 0.
                default:
                    return 0m;
            }
        }

        /// <summary>
        /// Only rows with a NoteID count toward the subtotal. The rows are renumbered and the
        /// subtotal is appended to the passed collection itself, which the caller relies on. An
        /// empty collection yields an empty list and no subtotal.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetDefaultSortLines(string accountType, ICollection<GLBudgetLine> records,
            ref int sortOrder)
        {
            if (records.Any())
            {
                var totalAmount = records.Where(record => record.NoteID != null).Sum(record => record.Amount) ?? 0;
                var totalAllocatedAmount =
                    records.Where(record => record.NoteID != null).Sum(record => record.AllocatedAmount) ?? 0;

                ReorderBudgetLine(records, ref sortOrder);

                var subTotalLine = CreateSubTotalLine(accountType, totalAmount, totalAllocatedAmount, ref sortOrder);
                records.Add(subTotalLine);
                return records;
            }

            return new List<GLBudgetLine>();
        }

        /// <summary>
        /// Rows sharing a NoteID are cut to one, while rows without a NoteID are all kept.
        /// Everything is then ordered by SortOrder. The ordering is lazy and runs when
        /// SplitDefaultLines enumerates it.
        /// </summary>
        private IOrderedEnumerable<GLBudgetLine> GetOrderedBudgetLines(List<GLBudgetLine> lines)
        {
            var groupedLines = lines.Where(line => line.NoteID == null).ToList();
            lines = lines.Where(line => line.NoteID != null).Distinct(line => line.NoteID).ToList();
            lines.AddRange(groupedLines);

            return lines.OrderBy(line => line.SortOrder);
        }

        private GLBudgetLine CreateSubTotalLine(string accountType, decimal totalAmount, decimal allocatedAmount,
            ref int sortOrder)
        {
            // The builder assigns the next sort number, so the subtotal follows the lines it sums.
            var subTotalLine = CreateSubTotalGlBudgetLine(accountType, totalAmount, allocatedAmount, ref sortOrder);
            var budgetLineExtension = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(subTotalLine);
            // The type letter marks the row as generated for RowSelected and
            // AllocationFieldSelecting, and selects which account type GetTotalLineDetailValue
            // sums.
            budgetLineExtension.UsrCWABGroupType = accountType;
            return subTotalLine;
        }

        /// <summary>
        /// A repeat of an earlier comparison row with the same branch, account, year, ledger and
        /// sub is only flagged UsrCWABDuplicated, and GetBudgetArticles later drops it. A first
        /// occurrence takes Amount and AllocatedAmount from the line with the same account and sub
        /// under the filter's compare-to branch, year and ledger, or 0 when none exists.
        /// </summary>
        private void UpdateComparedRow(GLBudgetLine budgetLine)
        {
            if (comparedRows.Any(row => row.BranchID == budgetLine.BranchID
                                        && row.AccountID == budgetLine.AccountID
                                        && row.FinYear == budgetLine.FinYear
                                        && row.LedgerID == budgetLine.LedgerID
                                        && row.SubID == budgetLine.SubID))
            {
                var extension = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
                extension.UsrCWABDuplicated = true;
            }
            else
            {
                var filter = Base.Filter.Current;
                var compareToLine = GetBudgetLine(filter.CompareToBranchID, budgetLine.AccountID,
                    budgetLine.SubID, filter.CompareToFinYear, filter.CompareToLedgerId);
                budgetLine.Amount = compareToLine?.Amount ?? 0;
                budgetLine.AllocatedAmount = compareToLine?.AllocatedAmount ?? 0;
                comparedRows.Add(budgetLine);
            }
        }

        /// <summary>
        /// The period id is built from the compare-to year, not the row's own year. The detail is
        /// matched in any group, and the result is 0 when none is found.
        /// </summary>
        private decimal GetComparedLineDetailAmount(int fieldNbr, GLBudgetLine line)
        {
            var filter = Base.Filter.Current;
            var finYear = filter.CompareToFinYear;
            var period = finYear + fieldNbr.ToString("D2");

            var linesAmount = GetBudgetLineDetail(finYear, period, filter.CompareToLedgerId,
                filter.CompareToBranchID, line.AccountID, line.SubID);

            return linesAmount?.Amount ?? 0;
        }

        /// <summary>
        /// Each branch is set on the filter in turn, and BranchID is then set back to null. The
        /// caller only calls this when BranchID was null, so the filter ends as it started.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetAllBranchBudgetLines(BudgetFilter filter, Guid? groupId)
        {
            var branches = GetBranches(filter);
            var lines = new List<GLBudgetLine>();
            
            foreach (var branch in branches)
            {
                lines.AddRange(GetBranchBudgetLines(branch.BranchID, groupId));
            }

            filter.BranchID = null;

            return lines;
        }

        private IEnumerable<GLBudgetLine> GetBranchBudgetLines(int? branchId, Guid? groupId)
        {
            // Setting the branch on the current filter before the select lets any branch condition
            // of BudgetArticles see it.
            Base.Filter.Current.BranchID = branchId;
            return Base.BudgetArticles.Select(groupId).FirstTableItems;
        }

        /// <summary>
        /// One query with an IN list instead of one query per account.
        /// </summary>
        private List<Account> GetAccounts(List<int?> accountIds)
        {
            return SelectFrom<Account>
                .Where<Account.accountID.IsIn<@P.AsInt>>.View.Select(Base, accountIds.ToArray()).FirstTableItems.ToList();
        }

        /// <summary>
        /// Match limits the accounts to those the current user's access rights allow.
        /// </summary>
        private IEnumerable<Account> GetAccessedAccounts()
        {
            return SelectFrom<Account>
                .Where<Match<Current<AccessInfo.userName>>>
                .View.Select(Base).FirstTableItems;
        }

        /// <summary>
        /// The result set converts to its first row, or null when nothing matches.
        /// </summary>
        private GLBudgetLine GetBudgetLine(int? branchId, int? accountId, int? subId, string finYear, int? ledgerId)
        {
            return SelectFrom<GLBudgetLine>
                .Where<GLBudgetLine.branchID.IsEqual<@P.AsInt>
                    .And<GLBudgetLine.accountID.IsEqual<@P.AsInt>>
                    .And<GLBudgetLine.subID.IsEqual<@P.AsInt>>
                    .And<GLBudgetLine.finYear.IsEqual<@P.AsString>>
                    .And<GLBudgetLine.ledgerID.IsEqual<@P.AsInt>>>.View
                .Select(Base, branchId, accountId, subId, finYear, ledgerId);
        }

        /// <summary>
        /// The join with Account is what allows filtering details by account type.
        /// </summary>
        private IEnumerable<GLBudgetLineDetail> GetBudgetLineDetails(string finYear, List<Guid?> groupIds,
            string groupType)
        {
            return SelectFrom<GLBudgetLineDetail>
                .InnerJoin<Account>.On<Account.accountID.IsEqual<GLBudgetLineDetail.accountID>>
                .Where<GLBudgetLineDetail.finYear.IsEqual<@P.AsString>.And<GLBudgetLineDetail.groupID.IsIn<@P.AsGuid>>
                    .And<Account.type.IsEqual<@P.AsString>>>.View.Select(Base, finYear, groupIds.ToArray(), groupType).FirstTableItems;
        }

        /// <summary>
        /// This overload ignores the group. The comparison lookup uses it.
        /// </summary>
        private GLBudgetLineDetail GetBudgetLineDetail(string finYear, string periodId, int? ledgerId,
            int? branchId, int? accountId,
            int? subId)
        {
            return SelectFrom<GLBudgetLineDetail>
                .Where<GLBudgetLineDetail.ledgerID.IsEqual<@P.AsInt>
                    .And<GLBudgetLineDetail.finYear.IsEqual<@P.AsString>
                        .And<GLBudgetLineDetail.finPeriodID.IsEqual<@P.AsString>
                            .And<GLBudgetLineDetail.branchID.IsEqual<@P.AsInt>
                                .And<GLBudgetLineDetail.accountID.IsEqual<@P.AsInt>>
                                .And<GLBudgetLineDetail.subID.IsEqual<@P.AsInt>>>>>>.View
                .Select(Base, ledgerId, finYear, periodId, branchId, accountId, subId);
        }
        
        /// <summary>
        /// Same lookup narrowed to a group. Period edits use it.
        /// </summary>
        private GLBudgetLineDetail GetBudgetLineDetail(string finYear, string periodId, int? ledgerId,
            int? branchId, int? accountId,
            int? subId, Guid? groupId)
        {
            return SelectFrom<GLBudgetLineDetail>
                .Where<GLBudgetLineDetail.ledgerID.IsEqual<@P.AsInt>
                    .And<GLBudgetLineDetail.finYear.IsEqual<@P.AsString>
                        .And<GLBudgetLineDetail.finPeriodID.IsEqual<@P.AsString>
                            .And<GLBudgetLineDetail.branchID.IsEqual<@P.AsInt>
                                .And<GLBudgetLineDetail.accountID.IsEqual<@P.AsInt>>
                                .And<GLBudgetLineDetail.subID.IsEqual<@P.AsInt>>
                                .And<GLBudgetLineDetail.groupID.IsEqual<@P.AsGuid>>>>>>.View
                .Select(Base, ledgerId, finYear, periodId, branchId, accountId, subId, groupId);
        }

        /// <summary>
        /// An unknown type gives an empty description.
        /// </summary>
        private static string GetSubTotalLineDescription(string accountType)
        {
            switch (accountType)
            {
                case "A":
                    return "Subtotal Asset";
                case "L":
                    return "Subtotal Liability";
                case "I":
                    return "Subtotal Income";
                case "E":
                    return "Subtotal Expense";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Advances the caller's counter by the number of records.
        /// </summary>
        private static void ReorderBudgetLine(IEnumerable<GLBudgetLine> records, ref int sortOrder)
        {
            foreach (var record in records)
            {
                record.SortOrder = sortOrder++;
            }
        }

        /// <summary>
        /// A total row is added when either side has rows. With both empty there is none.
        /// </summary>
        private static void AddTotalLineIfRequired(IReadOnlyCollection<GLBudgetLine> income,
            IReadOnlyCollection<GLBudgetLine> expense, ICollection<GLBudgetLine> result, string description,
            string type, ref int sortOrder)
        {
            if (income.Any() || expense.Any())
            {
                result.Add(GetTotalRow(description, income, expense, type, ref sortOrder));
            }
        }

        /// <summary>
        /// Reads the single row without AccountID from each side, which is the subtotal added by
        /// GetDefaultSortLines. SingleOrDefault throws if a side holds more than one such row. An
        /// empty side counts as 0. For example, Subtotal Asset 800 with 700 allocated and Subtotal
        /// Liability 300 with 300 allocated give 500 and 400.
        /// </summary>
        private static GLBudgetLine GetTotalRow(string description, IReadOnlyCollection<GLBudgetLine> profit,
            IReadOnlyCollection<GLBudgetLine> loss, string type, ref int sortOrder)
        {
            var profitAmount = profit.SingleOrDefault(x => !x.AccountID.HasValue)?.Amount ?? 0;
            var lossAmount = loss.SingleOrDefault(x => !x.AccountID.HasValue)?.Amount ?? 0;
            var profitAllocatedAmount = profit.SingleOrDefault(x => !x.AccountID.HasValue)?.AllocatedAmount ?? 0;
            var lossAllocatedAmount = loss.SingleOrDefault(x => !x.AccountID.HasValue)?.AllocatedAmount ?? 0;

            var totalLine = CreateTotalGlBudgetLine(description, profitAmount, lossAmount, profitAllocatedAmount,
                lossAllocatedAmount, ref sortOrder);
            var totalLineExtension = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(totalLine);
            totalLineExtension.UsrCWABGroupType = type;

            return totalLine;
        }

        private static GLBudgetLine CreateTotalGlBudgetLine(string description, decimal profitAmount,
            decimal lossAmount, decimal profitAllocatedAmount, decimal lossAllocatedAmount, ref int sortOrder)
        {
            var result = new GLBudgetLine
            {
                Description = description,
                Amount = profitAmount - lossAmount,
                AllocatedAmount = profitAllocatedAmount - lossAllocatedAmount,
                SortOrder = sortOrder++
            };

            return result;
        }
        
        private static GLBudgetLine CreateSubTotalGlBudgetLine(string type, decimal amount, decimal allocatedAmount, ref int sortOrder)
        {
            var result = new GLBudgetLine
            {
                Description = GetSubTotalLineDescription(type),
                Amount = amount,
                AllocatedAmount = allocatedAmount,
                SortOrder = sortOrder++
            };

            return result;
        }

        /// <summary>
        /// Lines whose account is not in the list, or whose type is not one of the four letters,
        /// are placed in no section.
        /// </summary>
        private static void SplitDefaultLines(IEnumerable<GLBudgetLine> defaultBudgetLines, IReadOnlyCollection<Account> accounts,
            ICollection<GLBudgetLine> asset, ICollection<GLBudgetLine> liability, ICollection<GLBudgetLine> income, ICollection<GLBudgetLine> expense)
        {
            foreach (var budgetLine in defaultBudgetLines)
            {
                var accountType = accounts.FirstOrDefault(account => account.AccountID == budgetLine.AccountID)?.Type;

                switch (accountType)
                {
                    case "A": asset.Add(budgetLine); break;
                    case "L": liability.Add(budgetLine); break;
                    case "I": income.Add(budgetLine); break;
                    case "E": expense.Add(budgetLine); break;
                }
            }
        }

        /// <summary>
        /// When the organization is null the second condition is true, so every branch is returned.
        /// </summary>
        private IEnumerable<Branch> GetBranches(BudgetFilter filter)
        {
            var extension = filter.GetExtension<CWABBudgetFilterExt>();

            return SelectFrom<Branch>
                .Where<Branch.organizationID.IsEqual<@P.AsInt>.Or<@P.AsInt.IsNull>>.View.Select(Base, extension.UsrCWABOrganizationId, extension.UsrCWABOrganizationId)
                .FirstTableItems;
        }

        private IEnumerable<GLBudgetLine> GetBudgetArticles([PXGuid] Guid? groupID)
        {
            // Must be emptied before the comparison pass, or rows from an earlier build would mark
            // the new rows as repeats.
            comparedRows.Clear();
            var filter = Base.Filter.Current;
            var filterExt = Base.Filter.Cache.GetExtension<CWABBudgetFilterExt>(filter);
            
            var budgetArticles= Base.BudgetArticles.Select(groupID).FirstTableItems.ToList();
            
            // The branch-less select is kept, and every branch's lines are added to it. Rows
            // returned twice share a NoteID, and GetOrderedBudgetLines keeps one of them.
            if (filter.BranchID == null) // If we don't have a branchId, then lets display all branches.
            {
                budgetArticles.AddRange(GetAllBranchBudgetLines(filter, groupID));
            }

            if (filterExt.UsrCWABAccountClassID != null)
            {
                budgetArticles = budgetArticles.Where(line => Base.BudgetArticles.Cache.GetExtension<CWABGLBudgetLineExt>(line).UsrCWABAccountClassID == filterExt.UsrCWABAccountClassID).ToList();
            }

            var accessedAccounts = GetAccessedAccounts();
            // The allowed branches are the chosen branch, or every branch of the filter's
            // organization when none is chosen.
            var branches = filter.BranchID != null ? filter.BranchID.AsSingleEnumerable() : GetBranches(filter).Select(branch => branch.BranchID);


            // && binds tighter than ||, so IsGroup rows pass regardless of branch or access. Other
            // rows need an accessible account, a visible subaccount and a branch in the set.
            budgetArticles = budgetArticles
                .Where(line => line.IsGroup == true
                               || accessedAccounts.Any(account => account.AccountID == line.AccountID
                                                                  && SubaccountVisibilityService.IsSubVisible(line.SubID, Base))
                               && line.BranchID.IsIn(branches))
                .ToList();

            // Must run before the next step, since it sets the UsrCWABDuplicated flag that step
            // filters on.
            budgetArticles.Where(line => line.Comparison == true)
                .ForEach(UpdateComparedRow);

            budgetArticles = budgetArticles
                .Where(line => line.GetExtension<CWABGroupGlBudgetLine>()?.UsrCWABDuplicated != true)
                .ToList();

            var accountIds = budgetArticles.Select(line => line.AccountID).Distinct().ToList();
            var income = new List<GLBudgetLine>();
            var expense = new List<GLBudgetLine>();
            var liability = new List<GLBudgetLine>();
            var asset = new List<GLBudgetLine>();

            var accounts = GetAccounts(accountIds);
            var sortedBudgetLines = GetOrderedBudgetLines(budgetArticles);
            // Argument order matters here. The list named liability receives type A lines and is
            // passed in the asset position of GetResultLines, and the reverse holds for the list
            // named asset. As a result, asset lines end under Subtotal Asset.
            SplitDefaultLines(sortedBudgetLines, accounts, liability, asset, income, expense);

            // IsGroup rows come first, followed by the sections in SortOrder.
            var result = budgetArticles.Where(line => line.IsGroup == true).ToList();
            result.AddRange(GetResultLines(income, expense, liability, asset));

            return result;
        }
        
        /// <summary>
        /// Checks rows pending insert or update. A row is flagged when the slot list holds two rows
        /// with its key, or when the pending rows hold two, one of which is the row itself. The key
        /// is branch, account, year, ledger and sub. Each flagged row gets SortOrder 0 and a
        /// row-level error on its account.
        /// </summary>
        private void ValidateBudgetLineDuplication(BudgetFilter filter)
        {
            var newLines = new List<GLBudgetLine>();

            var inserted = (Base.BudgetArticles.Cache.Inserted as IEnumerable<GLBudgetLine> ?? new List<GLBudgetLine>()).ToList();
            var updated = (Base.BudgetArticles.Cache.Updated as IEnumerable<GLBudgetLine> ?? new List<GLBudgetLine>()).ToList();
            var cachedLines = GetBudgetCache(filter);
            
            newLines.AddRange(inserted);
            newLines.AddRange(updated);
            
            foreach (var cachedLine in newLines)
            {
                if (cachedLines.Where(line => DoesBudgetLinesEqual(line, cachedLine)).HasAtLeastTwoItems()
                    || newLines.Where(line => DoesBudgetLinesEqual(line, cachedLine)).HasAtLeastTwoItems())
                {
                    cachedLine.SortOrder = 0;
                    Base.BudgetArticles.Cache.RaiseException<GLBudgetLine.accountID>(cachedLine,
                        "Duplicate GL Account/Sub Entry", cachedLine.AccountID, PXErrorLevel.RowError);
                }
            }
        }

        /// <summary>
        /// The key joins year, ledger and user name. For example, ledger 5 gives "GLBudgetLine",
        /// then the year, then "5|", then the user, so each user has their own slot.
        /// </summary>
        private static string GetDatabaseSlotKey(int ledgerId, string yearId) =>
            "GLBudgetLine" + yearId + ledgerId + "|" + PXAccess.GetUserName();

        /// <summary>
        /// Returns a copy of the stored list, or an empty list when nothing is stored.
        /// </summary>
        private static List<GLBudgetLine> GetBudgetCache(string databaseSlotKey)
        {
            var slot = PXDatabase.GetSlot<BudgetLineDatabaseSlot>(databaseSlotKey);
            
            return slot.Caches is not null ? slot.Caches.ToList() : new List<GLBudgetLine>();
        }

        private static List<GLBudgetLine> GetBudgetCache(BudgetFilter filter)
        {
            string databaseSlotKey = GetDatabaseSlotKey(filter.LedgerID.GetValueOrDefault(), filter.FinYear);
        
            return GetBudgetCache(databaseSlotKey);
        }

        /// <summary>
        /// Group and SortOrder are not part of the key, so equal lines in different groups count as
        /// duplicates.
        /// </summary>
        private static bool DoesBudgetLinesEqual(GLBudgetLine line1, GLBudgetLine line2)
        {
            return line1.BranchID == line2.BranchID
                               && line1.AccountID == line2.AccountID
                               && line1.FinYear == line2.FinYear
                               && line1.LedgerID == line2.LedgerID
                               && line1.SubID == line2.SubID;
        }
    }
}
