/*
 * Loads budget lines for a chosen ledger, fiscal year and organization into a processing grid with
 * one amount column per regular period, and copies the selected lines to a target ledger and year.
 * The Load Budget action builds the lines in a long operation and stores them in a database slot
 * keyed by year and ledger; the grid delegate reads them back from that slot. For actual-balance
 * ledgers the lines are built from posted GL transactions summed per account, subaccount, branch,
 * ledger and period; for other ledgers they come from the standard budget entry graph. Process and
 * Process All validate, ask about underlying data for non-actual ledgers, then press the
 * processing action, whose delegate runs the static Process method on a fresh graph that copies
 * each line in its own transaction. A static detail index shared by every instance of the graph
 * serves both the period columns and the copy step.
 */
namespace AdvancedBudget.CW.Graphs
{
    using global::AdvancedBudget.CW.DatabaseSlots;
    using global::AdvancedBudget.Common.Licensing;
    using global::AdvancedBudget.CW.DAC;
    using global::AdvancedBudget.CW.DataTransferObjects;
    using global::AdvancedBudget.CW.Indexes;
    using global::AdvancedBudget.CW.Services;
    using global::AdvancedBudget.CW.Validators.Interfaces;
    using global::AdvancedBudget.GL.CacheExtensions;
    using global::AdvancedBudget.GL.DAC;
    using PX.Common;
    using PX.Data;
    using PX.Data.BQL;
    using PX.Data.BQL.Fluent;
    using PX.Objects.GL;
    using PX.Objects.GL.FinPeriods;
    using PX.Objects.GL.FinPeriods.TableDefinition;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class CWABCopyBudgetProcess : PXGraph<CWABCopyBudgetProcess>
    {
        /// <summary>
        /// Static, so details added by any instance of this graph are seen by every other instance.
        /// It is filled by the GLBudgetLineDetail RowInserted handler, by GetDetail and by
        /// GetDetails, and read before any database query for details.
        /// </summary>
        private static readonly GlBudgetLineDetailIndex allocationIndex = new GlBudgetLineDetailIndex();

        /// <summary>
        /// Created in the constructor with this graph and used to write the distribution mappings
        /// that link each copied record to its new budget line or parent note.
        /// </summary>
        private LoadToBudgetService loadToBudgetService;
        /// <summary>
        /// NoteIds of the underlying records created during the current processing run, keyed by
        /// "EmployeeBudget" and "SubledgerGroup". InitCopiedDataCollection resets it before the
        /// first line. SetUnderlyingDataExistWarning checks it, so a record that one line created
        /// earlier in the run is not reported as pre-existing when a later line meets it.
        /// </summary>
        private Dictionary<string, IList<Guid?>> copiedUnderlyingData;

        /// <summary>
        /// Defaults to false and is set only by AskUserCopyAdditionalData. The process delegate
        /// reads it when the process starts and copies it onto the worker graph, where
        /// PerformCalculation uses it to decide whether underlying records are copied as well as
        /// the line.
        /// </summary>
        public bool IsNeedCopyUnderlyingData;

        public PXAction<CWABBudgetLineFilter> LoadBudget;
        public PXAction<CWABBudgetLineFilter> CopyBudgetAction;
        public PXAction<CWABBudgetLineFilter> CopyBudgetActionAll;
        /// <summary>
        /// Holds the source ledger, fiscal year, organization and optional branch, and the optional
        /// copy-to ledger and year. Most queries here read it through FromCurrent or
        /// Filter.Current.
        /// </summary>
        public PXFilter<CWABBudgetLineFilter> Filter;
        /// <summary>
        /// Holds the cached license flag, which enables or disables Load Budget in the filter's
        /// RowSelected handler.
        /// </summary>
        public PXFilter<CWABLicense> CWABLicense;

        [InjectDependency]
        public ICopyBudgetValidator CopyBudgetValidator { get; set; }

        [InjectDependency]
        public SubaccountVisibilityService SubaccountVisibilityService { get; set; }

        [PXFilterable]
        public PXFilteredProcessing<GLBudgetLine, CWABBudgetLineFilter> BudgetArticles;

        /// <summary>
        /// Receives the period details built from actual transactions. It is cleared, together with
        /// its query cache, whenever the filter row changes.
        /// </summary>
        public FbqlSelect<SelectFromBase<GLBudgetLineDetail, TypeArrayOf<IFbqlJoin>.Empty>, GLBudgetLineDetail>.View Allocations;

        /// <summary>
        /// The employee-budget views below are the caches through which the copied employee budget
        /// and its child rows are inserted and persisted one row at a time. They also serve as
        /// in-memory sources: their SelectMain results are filtered by EmployeeBudgetId.
        /// </summary>
        public FbqlSelect<SelectFromBase<CWABEmployeeBudget, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudget>.View EmployeeBudgets;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetBonus, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetBonus>.View EmployeeBudgetBonus;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetBonusSplit, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetBonusSplit>.View EmployeeBudgetBonusSplit;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetDeduction, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetDeduction>.View EmployeeBudgetDeduction;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetDistribution, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetDistribution>.View EmployeeBudgetDistributions;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetDistributionDetail, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetDistributionDetail>.View EmployeeBudgetDistributionDetail;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetOvertimeSplit, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetOvertimeSplit>.View EmployeeBudgetOvertimeSplit;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetPayRate, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetPayRate>.View EmployeeBudgetPayRate;
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetSalarySplit, TypeArrayOf<IFbqlJoin>.Empty>, CWABEmployeeBudgetSalarySplit>.View EmployeeBudgetSalarySplit;

        /// <summary>
        /// Caches for the subledger group events and their details that CopySubledgerGroup reads
        /// and writes.
        /// </summary>
        public FbqlSelect<SelectFromBase<CWABEvent, TypeArrayOf<IFbqlJoin>.Empty>, CWABEvent>.View Event;
        public FbqlSelect<SelectFromBase<CWABEventDetail, TypeArrayOf<IFbqlJoin>.Empty>, CWABEventDetail>.View EventDetails;

        /// <summary>
        /// Business account views, view details and account details. The view and its details are
        /// inserted only into the cache while copying; they reach the database through the graph's
        /// Persist call in PerformAllocationCalculation.
        /// </summary>
        public FbqlSelect<SelectFromBase<CWABBusinessAccountView, TypeArrayOf<IFbqlJoin>.Empty>, CWABBusinessAccountView>.View BusinessAccountViews;
        public FbqlSelect<SelectFromBase<CWABBusinessAccountViewDetail, TypeArrayOf<IFbqlJoin>.Empty>, CWABBusinessAccountViewDetail>.View BusinessAccountViewDetails;
        public FbqlSelect<SelectFromBase<CWABBusinessAccountDetail, TypeArrayOf<IFbqlJoin>.Empty>, CWABBusinessAccountDetail>.View BusinessAccountDetails;

        public FbqlSelect<SelectFromBase<CWABBudgetDistributionMapping, TypeArrayOf<IFbqlJoin>.Empty>, CWABBudgetDistributionMapping>.View LoadToBudgetMappings;

        /// <summary>
        /// Posted batches in an actual-balance ledger that match the filter's ledger, the currency
        /// constant and a period starting with the filter year. For example, year "2024" matches
        /// periods such as "202401". Rows are grouped by account, subaccount, branch, ledger and
        /// period, with credit and debit amounts summed. No branch condition is applied, so every
        /// branch's totals come back, and GetFilteredBudgetAllocationsActual narrows them to the
        /// branches in scope afterwards.
        /// </summary>
        public SelectFrom<GLTran>
            .InnerJoin<Batch>.On<Batch.batchNbr.IsEqual<GLTran.batchNbr>>
            .InnerJoin<Ledger>.On<Batch.ledgerID.IsEqual<Ledger.ledgerID>>
            .Where<Where<Batch.status, Equal<BatchStatus.posted>>
                .And<Ledger.balanceType.IsEqual<LedgerBalanceType.actual>>
                .And<Batch.ledgerID.IsEqual<CWABBudgetLineFilter.ledgerId.FromCurrent>>
                .And<Batch.curyID.IsEqual<global::AdvancedBudget.Common.Descriptor.Constants.CWABCopyBudgetProcess.usdCurrency>>
                .And<Batch.finPeriodID.StartsWith<CWABBudgetLineFilter.fiscalYear.FromCurrent>>>
            .AggregateTo<
                GroupBy<GLTran.accountID>,
                GroupBy<GLTran.subID>,
                GroupBy<GLTran.branchID>,
                GroupBy<GLTran.ledgerID>,
                GroupBy<GLTran.finPeriodID>,
                Sum<GLTran.creditAmt>,
                Sum<GLTran.debitAmt>>.View GroupedTranData;

        /// <summary>
        /// The license is checked once here, and the resulting flag is passed to every process run
        /// started from this instance. The period columns are generated before the filter is read,
        /// so the grid always has the columns of the master year with the most periods, whatever
        /// year is later chosen.
        /// </summary>
        public CWABCopyBudgetProcess()
        {
            var licenseHelper = new CWABLicenseHelper(null, null);
            bool isLicenseValid = licenseHelper.IsTheLicenseValid();

            // masterFinYear may be null when no master year exists; the null-conditional then
            // passes a null year to the period count.
            MasterFinYear masterFinYear = GetMasterFinYear();
            // Only regular periods are counted. A year with twelve regular periods and one
            // adjustment period gives 12 and yields columns Period1 to Period12.
            var numPeriods = GetNumberOfPeriods(masterFinYear?.Year);
            GenerateColumns(numPeriods, masterFinYear);

            CWABBudgetLineFilter filter = this.Filter.Current;

            // The filter object and the licence result are captured here and handed to the static
            // Process method, with the underlying-data answer as it stands when the process runs.
            this.BudgetArticles.SetProcessDelegate(lines => global::AdvancedBudget.CW.Graphs.CWABCopyBudgetProcess.Process(lines, filter, isLicenseValid, IsNeedCopyUnderlyingData));

            // Runs for every instance, including the worker graphs that Process and loadBudget
            // create, so the copy methods always have a service bound to the graph doing the
            // inserts.
            loadToBudgetService = new LoadToBudgetService(this);
        }

        /// <summary>
        /// Grid delegate. It returns nothing until year, ledger and organization are all set, and
        /// otherwise returns the lines that Load Budget stored in the database slot for this ledger
        /// and year. An empty slot returns an empty list.
        /// </summary>
        public virtual IEnumerable budgetArticles()
        {
            CWABBudgetLineFilter filter = this.Filter.Current;
            bool isFilterEmpty = filter.FiscalYear == null || !filter.LedgerId.HasValue || !filter.OrganizationId.HasValue;

            if (!isFilterEmpty)
            {
                // A missing ledger becomes 0 in the key. For example, ledger 5 and year "2024"
                // give "20245GLBudgetLine", the same key that loadBudget writes and ClearCache
                // resets.
                var datasotKey = GetDatabaseSlotKey(filter.LedgerId.GetValueOrDefault(), filter.FiscalYear);
                var result = GetBudgetCache(datasotKey);

                // For actual ledgers the slot lines are put into the grid cache as inserted rows,
                // because GetSelectedLines and PrepareBudgetLines read only inserted and updated
                // rows. The Inserted check limits this to the first read after the cache is
                // emptied, which the filter RowUpdated handler does on every filter change.
                if (GetLedgerBalanceType() == LedgerBalanceType.Actual
                    && BudgetArticles.Cache.Inserted.Empty_())
                {
                    result.ForEach(line => BudgetArticles.Insert(line));
                }

                return result;
            }

            return new List<GLBudgetLine>();
        }

        /// <summary>
        /// Returns the first master year when sorted by its FinPeriods value in descending order,
        /// that is, the year with the most periods.
        /// </summary>
        public MasterFinYear GetMasterFinYear()
        {
            return SelectFrom<MasterFinYear>.OrderBy<Desc<MasterFinYear.finPeriods>>.View.Select(this);
        }

        /// <summary>
        /// IsAdjustment must be exactly false; a period with a null flag is not counted, and
        /// neither is an adjustment period.
        /// </summary>
        public int GetNumberOfPeriods(string year)
        {
            IEnumerable<FinPeriod> finPeriods = GetFinPeriods(year);

            return finPeriods.Count(fp => fp.IsAdjustment == false);
        }

        /// <summary>
        /// Periods of the copy-to year for the filter's organization, in no stated order.
        /// </summary>
        public IEnumerable<FinPeriod> GetSelectorPeriods()
        {
            return SelectFrom<FinPeriod>.Where<Where<FinPeriod.organizationID, Equal<@P.AsInt>>
                .And<FinPeriod.finYear.IsEqual<@P.AsString>>>.View.Select(this, Filter.Current.OrganizationId, Filter.Current.CopyFiscalYear)
                .FirstTableItems;
        }

        /// <summary>
        /// Saves pending changes first. Then, only when year, ledger and organization are set, it
        /// builds the line list in a long operation and stores it in the database slot. The grid
        /// reads that slot through budgetArticles.
        /// </summary>
        [PXUIField(DisplayName = "Load Budget", Visible = true, MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Update)]
        [PXButton]
        public virtual IEnumerable loadBudget(PXAdapter adapter)
        {
            this.Actions.PressSave();

            CWABBudgetLineFilter filter = this.Filter.Current;

            bool isFilterEmpty = filter.FiscalYear == null || !filter.LedgerId.HasValue || !filter.OrganizationId.HasValue;

            if (!isFilterEmpty)
            {
                // The work runs on a separate graph instance. It is given this graph's filter row,
                // so the slot key and every FromCurrent query inside the operation use the same
                // ledger, year, organization and branch.
                var copyBudgetGraph = CreateInstance<CWABCopyBudgetProcess>();

                copyBudgetGraph.Filter.Current = this.Filter.Current;

                PXLongOperation.StartOperation(this, () =>
                {
                    var datasotKey = copyBudgetGraph.GetDatabaseSlotKey(filter.LedgerId.GetValueOrDefault(), filter.FiscalYear);

                    // The balance type of the source ledger decides whether lines come from actual
                    // transactions or from the budget entry graph.
                    List<GLBudgetLine> caches = copyBudgetGraph.GetLedgerBalanceType() == LedgerBalanceType.Actual
                       ? copyBudgetGraph.GetFilteredBudgetAllocationsActual().ToList()
                       : copyBudgetGraph.GetFilteredBudgetAllocations().ToList();

                    // The slot's list is replaced as a whole, so the next grid read shows exactly
                    // this result.
                    var budgetSlot = PXDatabase.GetSlot<BudgetLineDatabaseSlot>(datasotKey);

                    budgetSlot.Caches = caches;
                });
            }

            return adapter.Get();
        }

        /// <summary>
        /// Processes only the cached rows whose Selected flag is set; rows never loaded into the
        /// cache are not considered.
        /// </summary>
        [PXUIField(DisplayName = "Process", Visible = true, MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Update)]
        [PXButton]
        protected virtual IEnumerable copyBudgetAction(PXAdapter adapter)
        {
            List<GLBudgetLine> items = GetSelectedLines().ToList();

            StartCopyAction(items);

            return adapter.Get();
        }

        /// <summary>
        /// Rebuilds the full line set instead of reading the grid. Each line is marked selected and
        /// updated before processing, so the processing action picks up all of them.
        /// </summary>
        [PXUIField(DisplayName = "Process All", Visible = true, MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Update)]
        [PXButton]
        protected virtual IEnumerable copyBudgetActionAll(PXAdapter adapter)
        {
            List<GLBudgetLine> lines = GetLedgerBalanceType() == LedgerBalanceType.Actual
                ? GetFilteredBudgetAllocationsActual().ToList()
                : GetFilteredBudgetAllocations().ToList();

            lines.ForEach(UpdateStatusBudgetAllocations);

            StartCopyAction(lines);

            return adapter.Get();
        }

        /// <summary>
        /// Makes the Selected checkbox visible and editable on GLBudgetLine within this graph, so
        /// users can pick lines for Process.
        /// </summary>
        [PXCustomizeBaseAttribute(typeof(PXUIFieldAttribute), nameof(PXUIFieldAttribute.Visible), true)]
        [PXCustomizeBaseAttribute(typeof(PXUIFieldAttribute), nameof(PXUIFieldAttribute.Enabled), true)]
        public virtual void GLBudgetLine_Selected_CacheAttached(PXCache cache)
        {
            // for attaching only
        }

        /// <summary>
        /// Fills IsLicensed only when it is still null, so a license row that already carries a
        /// value keeps it.
        /// </summary>
        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            CWABLicense license = args.Row;

            if (license is null) return;

            if (!license.IsLicensed.HasValue)
            {
                var licensing = new CWABLicenseHelper(null, null);
                license.IsLicensed = licensing.IsTheLicenseValid();
            }
        }

        /// <summary>
        /// Every detail with a group that is inserted into this graph, such as the period details
        /// built from actual transactions, is indexed at once. The period columns can then find it
        /// without querying the database, where it does not yet exist.
        /// </summary>
        protected virtual void _(Events.RowInserted<GLBudgetLineDetail> args)
        {
            GLBudgetLineDetail budgetLine = args.Row;

            if (budgetLine?.GroupID.HasValue == true)
            {
                allocationIndex.Add(budgetLine);
            }
        }

        /// <summary>
        /// IsLicensed on the current license row drives whether Load Budget is enabled. The
        /// RowInserting handler fills it when that row is created.
        /// </summary>
        protected virtual void _(Events.RowSelected<CWABBudgetLineFilter> args)
        {
            if (args.Row == null) return;

            LoadBudget.SetEnabled(this.CWABLicense.Current.IsLicensed.Value);
        }

        /// <summary>
        /// Any filter change clears the line and detail caches and their query caches so the grid
        /// reloads. The database slot is reset only when ledger or year change, because the slot
        /// key is built from those two. A change of organization or branch keeps the loaded slot
        /// and only refilters.
        /// </summary>
        protected virtual void _(Events.RowUpdated<CWABBudgetLineFilter> args)
        {
            if (args.Row != null)
            {
                BudgetArticles.Cache.Clear();
                BudgetArticles.Cache.ClearQueryCache();
                Allocations.Cache.Clear();
                Allocations.Cache.ClearQueryCache();

                if (args.OldRow != null
                    && (args.Row.LedgerId != args.OldRow.LedgerId || args.Row.FiscalYear != args.OldRow.FiscalYear))
                {
                    // ClearCache builds its key from the updated row, so the slot that is reset
                    // belongs to the newly chosen ledger and year, and Load Budget must run again
                    // for that selection.
                    ClearCache(args.Row);
                }
            }
        }

        /// <summary>
        /// Both validations run before the user is asked or anything is processed. The
        /// underlying-data question is asked only for non-actual ledgers; actual lines are built
        /// from transactions and have no underlying records. Pressing "Process" runs the delegate
        /// set in the constructor over the selected rows, and the grid is then refreshed to show
        /// per-line results.
        /// </summary>
        private void StartCopyAction(IEnumerable<GLBudgetLine> budgetAllocations)
        {
            CWABBudgetLineFilter filter = this.Filter.Current;
            string balanceType = GetLedgerBalanceType();

            CopyBudgetValidator.ValidateMandatoryFields(BudgetArticles.Cache, filter.CopyLedgerId, filter.CopyFiscalYear, balanceType);
            CopyBudgetValidator.ValidateCopyBudget(budgetAllocations);

            if (balanceType != LedgerBalanceType.Actual)
            {
                AskUserCopyAdditionalData();
            }

            this.Actions["Process"].Press();

            this.BudgetArticles.View.RequestRefresh();
        }

        /// <summary>
        /// Setting Selected and marking the row Updated makes the processing action include it. It
        /// also places the row among the Updated rows that GetSelectedLines and PrepareBudgetLines
        /// read.
        /// </summary>
        private void UpdateStatusBudgetAllocations(GLBudgetLine budgetAllocation)
        {
            BudgetArticles.Cache.SetValue<GLBudgetLine.selected>(budgetAllocation, true);
            BudgetArticles.Cache.SetStatus(budgetAllocation, PXEntryStatus.Updated);
        }

        /// <summary>
        /// Runs inside the processing operation on a new graph instance, so the state it needs from
        /// the calling graph is passed in: the filter captured when the screen graph was constructed
        /// and the user's answer about underlying data.
        /// </summary>
        private static void Process(IReadOnlyList<GLBudgetLine> budgetAllocations, CWABBudgetLineFilter filter, bool isTheLicenseValid, bool isNeedCopyUnderlyingData)
        {
            // The license flag captured at construction is checked before any line. A failure here
            // stops the whole run rather than marking individual lines.
            if (!isTheLicenseValid)
            {
                throw new Exception("Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to process items");
            }

            var graph = CreateInstance<CWABCopyBudgetProcess>();
            graph.Filter.Current = filter;
            graph.IsNeedCopyUnderlyingData = isNeedCopyUnderlyingData;
            try
            {
                CalculateBudgetLine(budgetAllocations, graph);
            }
            finally
            {
                // Runs whether or not lines failed. Per-line errors are already caught in
                // PerformAllocationCalculation, so this mainly covers a failure outside the
                // per-line loop.
                PXLongOperation.SetCustomInfo(true, "Calculation Process Finished");
            }
        }

        private static void CalculateBudgetLine(IReadOnlyList<GLBudgetLine> budgetAllocations, CWABCopyBudgetProcess graph)
        {
            // The copied-record tracking is reset once per run, not per line, so records created
            // by earlier lines are known to later ones.
            graph.InitCopiedDataCollection();
            budgetAllocations.ForEach(graph.PerformAllocationCalculation);
        }

        /// <summary>
        /// Each line is copied in its own transaction. The validations, the copy itself and the
        /// graph's Persist must all succeed before Complete commits. On any exception the line is
        /// marked with the exception message, the scope ends without Complete and that line's
        /// writes are rolled back. The remaining lines still run.
        /// </summary>
        private void PerformAllocationCalculation(GLBudgetLine budgetLine)
        {
            using (PXTransactionScope transactionScope = new PXTransactionScope())
            {
                try
                {
                    // Sets the line that SetWarning calls made deeper in the copy attach to.
                    PXProcessing<GLBudgetLine>.SetCurrentItem(budgetLine);

                    CopyBudgetValidator.ValidateBudgetLine(this, budgetLine);
                    CopyBudgetValidator.ValidateCopyToYear(this, budgetLine);

                    PerformCalculation(budgetLine);
                    // Saves rows that the copy steps only inserted into this graph's caches, such
                    // as business account views and their details.
                    Persist();

                    PXProcessing<GLBudgetLine>.SetProcessed();
                    transactionScope.Complete();
                }
                catch (Exception exception)
                {
                    PXProcessing<GLBudgetLine>.SetError(exception.Message);
                    transactionScope.Dispose();
                }
            }
        }

        /// <summary>
        /// With no copy-to ledger the source ledger is used, and with no copy-to year the source
        /// year is used. Leaving the year empty therefore copies within the same year. Underlying
        /// records are copied only when the user answered yes, and only for the three known source
        /// types; any other source type copies the line alone.
        /// </summary>
        private void PerformCalculation(GLBudgetLine budgetLine)
        {
            var targetLedger = Filter.Current.CopyLedgerId ?? Filter.Current.LedgerId;
            var targetYear = Filter.Current.CopyFiscalYear ?? Filter.Current.FiscalYear;

            var newBudgetLine = CopyBudgetLine(budgetLine, targetLedger, targetYear);

            if (IsNeedCopyUnderlyingData)
            {
                switch (GetBudgetExtension(budgetLine).UsrCWABSourceType)
                {
                    case "EmployeeBudget":
                        CopyEmployeeBudget(budgetLine, newBudgetLine, targetLedger, targetYear);
                        break;

                    case "SubledgerGroup":
                        CopySubledgerGroup(budgetLine, newBudgetLine, targetLedger, targetYear);
                        break;

                    case "BusinessAccount":
                        CopyBusinessSubledger(budgetLine, newBudgetLine);
                        break;
                }
            }
        }

        /// <summary>
        /// A separate budget entry graph set to the target ledger and year does the insert. The new
        /// line is persisted first, which gives it the GroupID that every copied detail is attached
        /// to. Each source detail keeps its amount, and its period is moved to the target year. The
        /// budget graph's Persist then writes the details.
        /// </summary>
        private GLBudgetLine CopyBudgetLine(GLBudgetLine budgetLine, int? ledgerId, string fiscalYear)
        {
            GLBudgetEntry budgetGraph = CreateBudgetEntryGraph(ledgerId, fiscalYear);
            GLBudgetLine newBudgetLine = InsertBudgetLine(budgetGraph, budgetLine, ledgerId);
            IEnumerable<GLBudgetLineDetail> details = GetDetails(budgetLine.GroupID);
            details.ForEach(detail => InsertBudgetLineDetail(budgetGraph, budgetLine, detail, newBudgetLine.GroupID, ledgerId, fiscalYear));
            budgetGraph.Persist();

            return newBudgetLine;
        }

        /// <summary>
        /// All-or-nothing per line: if any mapped employee budget already exists in the target
        /// ledger and year, none of the line's mappings are copied and a warning may be raised.
        /// </summary>
        private void CopyEmployeeBudget(GLBudgetLine budgetLine, GLBudgetLine newBudgetLine, int? ledgerId, string fiscalYear)
        {
            var lineMappings = GetBudgetDistributionMapping(budgetLine.NoteID);
            if (IsEmployeeBudgetMappingValidForCopy(lineMappings, ledgerId, fiscalYear))
            {
                lineMappings.ForEach(lineMapping => CopyEmployeeBudgetMapping(lineMapping, newBudgetLine, ledgerId, fiscalYear));
            }
        }

        /// <summary>
        /// Stops at the first mapping whose employee budget already exists in the target. The
        /// warning is skipped when that budget was created earlier in this same run.
        /// </summary>
        private bool IsEmployeeBudgetMappingValidForCopy(List<CWABBudgetDistributionMapping> lineMappings, int? ledgerId, string fiscalYear)
        {
            foreach (var lineMapping in lineMappings)
            {
                int? employeeBudgetId = GetMappingEmployeeBudgetId(lineMapping);
                CWABEmployeeBudget employeeBudget = GetEmployeeBudget(employeeBudgetId);
                CWABEmployeeBudget existingEmployeeBudget = GetExistingEmployeeBudget(employeeBudget, ledgerId, fiscalYear);

                if (existingEmployeeBudget != null)
                {
                    SetUnderlyingDataExistWarning("EmployeeBudget", existingEmployeeBudget.NoteId);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The employee budget is written first, because every child copy needs the new
        /// EmployeeBudgetId. All distribution details are loaded once and shared with the
        /// distribution, overtime and salary copies, which each pick their own rows by RefNoteId.
        /// The new budget is recorded last, so later lines that meet it do not report it as
        /// pre-existing.
        /// </summary>
        private void CopyEmployeeBudgetMapping(CWABBudgetDistributionMapping lineMapping, GLBudgetLine newBudgetLine, int? ledgerId, string fiscalYear)
        {
            int? employeeBudgetId = GetMappingEmployeeBudgetId(lineMapping);
            CWABEmployeeBudget employeeBudget = GetEmployeeBudget(employeeBudgetId);
            CWABEmployeeBudgetDistributionDetail[] details = EmployeeBudgetDistributionDetail.SelectMain();
            var newEmployeeBudget = PerformCopyEmployeeBudget(employeeBudget, fiscalYear, ledgerId);

            int? newEmployeeBudgetId = newEmployeeBudget.EmployeeBudgetId;

            PerformDistributionCopy(employeeBudget.EmployeeBudgetId, newEmployeeBudgetId, newBudgetLine.NoteID, fiscalYear, details);
            PerformBonusCopy(employeeBudget.EmployeeBudgetId, newEmployeeBudgetId);
            PerformBonusSplitCopy(employeeBudget.EmployeeBudgetId, newEmployeeBudgetId);
            PerformDeductionCopy(employeeBudget.EmployeeBudgetId, newEmployeeBudgetId);
            PerformOvertimeSplitCopy(employeeBudget.EmployeeBudgetId, newEmployeeBudgetId, fiscalYear, details);
            PerformPayRateCopy(employeeBudget.EmployeeBudgetId, newEmployeeBudget);
            PerformSalarySplitCopy(employeeBudget.EmployeeBudgetId, newEmployeeBudgetId, fiscalYear, details);

            NoteCopiedData("EmployeeBudget", newEmployeeBudget.NoteId);
        }

        /// <summary>
        /// Written immediately instead of waiting for the graph's Persist. The EmployeeBudgetId on
        /// the row returned here is what every child copy receives.
        /// </summary>
        private CWABEmployeeBudget PerformCopyEmployeeBudget(CWABEmployeeBudget employeeBudget, string fiscalYear, int? ledgerId)
        {
            var newEmployeeBudget = CreateEmployeeBudget(employeeBudget, fiscalYear, ledgerId);
            newEmployeeBudget = EmployeeBudgets.Insert(newEmployeeBudget);
            EmployeeBudgets.Cache.Persist(newEmployeeBudget, PXDBOperation.Insert);
            return newEmployeeBudget;
        }

        /// <summary>
        /// Reads the whole distribution cache and filters it in memory to the source budget. Each
        /// distribution is then copied with its details and linked to the new budget line.
        /// </summary>
        private void PerformDistributionCopy(int? employeeBudgetId, int? newEmployeeBudgetId, Guid? budgetLineId, string fiscalYear, IEnumerable<CWABEmployeeBudgetDistributionDetail> details)
        {
            List<CWABEmployeeBudgetDistribution> distributions = EmployeeBudgetDistributions
               .SelectMain()
               .Where(distribution => distribution.EmployeeBudgetId == employeeBudgetId)
               .ToList();

            distributions.ForEach(distribution => CopyEmployeeBudgetDistribution(distribution, newEmployeeBudgetId, budgetLineId, fiscalYear, details));
        }

        /// <summary>
        /// Details belong to a parent record through RefNoteId. The copies are re-parented to
        /// newNoteId, and their periods are moved to the target year.
        /// </summary>
        private void PerformDistributionDetailCopy(IEnumerable<CWABEmployeeBudgetDistributionDetail> details, Guid? noteId, Guid? newNoteId, string fiscalYear)
        {
            List<CWABEmployeeBudgetDistributionDetail> distributionDetails = details.Where(d => d.RefNoteId == noteId).ToList();

            distributionDetails.ForEach(detail => CopyDistributionDetail(detail, newNoteId, fiscalYear));
        }

        /// <summary>
        /// Bonuses, bonus splits and deductions are copied with only EmployeeBudgetId changed;
        /// bonuses and bonus splits also have their dates shifted by the year difference.
        /// </summary>
        private void PerformBonusCopy(int? employeeBudgetId, int? newEmployeeBudgetId)
        {
            List<CWABEmployeeBudgetBonus> bonuses = EmployeeBudgetBonus
                .SelectMain()
                .Where(bonus => bonus.EmployeeBudgetId == employeeBudgetId)
                .ToList();

            bonuses.ForEach(bonus => InsertBonus(bonus, newEmployeeBudgetId));
        }

        private void PerformBonusSplitCopy(int? employeeBudgetId, int? newEmployeeBudgetId)
        {
            List<CWABEmployeeBudgetBonusSplit> bonusSplits = EmployeeBudgetBonusSplit
                .SelectMain()
                .Where(bonusSplit => bonusSplit.EmployeeBudgetId == employeeBudgetId)
                .ToList();

            bonusSplits.ForEach(bonusSplit => InsertBonusSplit(bonusSplit, newEmployeeBudgetId));
        }

        private void PerformDeductionCopy(int? employeeBudgetId, int? newEmployeeBudgetId)
        {
            List<CWABEmployeeBudgetDeduction> deductions = EmployeeBudgetDeduction
                .SelectMain()
                .Where(deduction => deduction.EmployeeBudgetId == employeeBudgetId)
                .ToList();

            deductions.ForEach(deduction => InsertDeduction(deduction, newEmployeeBudgetId));
        }

        /// <summary>
        /// Overtime and salary splits are rebuilt from selected fields rather than copied whole.
        /// Their distribution details are re-parented to the new split's NoteId.
        /// </summary>
        private void PerformOvertimeSplitCopy(int? employeeBudgetId, int? newEmployeeBudgetId, string fiscalYear, IEnumerable<CWABEmployeeBudgetDistributionDetail> details)
        {
            List<CWABEmployeeBudgetOvertimeSplit> overtimeSplits = EmployeeBudgetOvertimeSplit
                .SelectMain()
                .Where(overtimeSplit => overtimeSplit.EmployeeBudgetId == employeeBudgetId)
                .ToList();

            overtimeSplits.ForEach(overtimeSplit => InsertOvertimeSplit(overtimeSplit, newEmployeeBudgetId, fiscalYear, details));
        }

        /// <summary>
        /// Each pay rate receives the new budget row itself, not just its id, because InsertPayRate
        /// also reads its employment type.
        /// </summary>
        private void PerformPayRateCopy(int? employeeBudgetId, CWABEmployeeBudget newEmployeeBudget)
        {
            List<CWABEmployeeBudgetPayRate> payRates = EmployeeBudgetPayRate
                .SelectMain()
                .Where(payRate => payRate.EmployeeBudgetId == employeeBudgetId)
                .ToList();

            payRates.ForEach(payRate => InsertPayRate(payRate, newEmployeeBudget));
        }

        private void PerformSalarySplitCopy(int? employeeBudgetId, int? newEmployeeBudgetId, string fiscalYear, IEnumerable<CWABEmployeeBudgetDistributionDetail> details)
        {
            List<CWABEmployeeBudgetSalarySplit> salarySplits = EmployeeBudgetSalarySplit
                .SelectMain()
                .Where(salarySplit => salarySplit.EmployeeBudgetId == employeeBudgetId)
                .ToList();

            salarySplits.ForEach(salarySplit => InsertSalarySplit(salarySplit, newEmployeeBudgetId, fiscalYear, details));
        }

        /// <summary>
        /// CreateCopy keeps every field of the source distribution. Only the owner and NoteId
        /// change, and the fresh NoteId is set explicitly so the mapping and the copied details can
        /// refer to it. The mapping links the new budget line to the new distribution under type
        /// "EmployeeBudget" with the distribution's amount. The details are looked up by the old
        /// NoteId and attached to the new one.
        /// </summary>
        private void CopyEmployeeBudgetDistribution(CWABEmployeeBudgetDistribution employeeBudgetDistribution, int? newEmployeeBudgetId, Guid? budgetLineId, string fiscalYear, IEnumerable<CWABEmployeeBudgetDistributionDetail> details)
        {
            var newDistribution = PXCache<CWABEmployeeBudgetDistribution>.CreateCopy(employeeBudgetDistribution);
            newDistribution.EmployeeBudgetId = newEmployeeBudgetId;
            newDistribution.NoteId = Guid.NewGuid();
            EmployeeBudgetDistributions.Insert(newDistribution);
            EmployeeBudgetDistributions.Cache.Persist(newDistribution, PXDBOperation.Insert);
            loadToBudgetService.InsertBudgetDistributionMapping(budgetLineId, newDistribution.NoteId, "EmployeeBudget", newDistribution.Amount, null, null);
            PerformDistributionDetailCopy(details, employeeBudgetDistribution.NoteId, newDistribution.NoteId, fiscalYear);
        }

        /// <summary>
        /// The detail keeps its value, with null becoming 0, and moves to the same period number in
        /// the target year. For example, "202303" with year "2024" becomes "202403". A mapping from
        /// the parent note to the new detail records its value and period under type
        /// "EmployeeBudgetDetail".
        /// </summary>
        private void CopyDistributionDetail(CWABEmployeeBudgetDistributionDetail distributionDetail, Guid? noteId, string fiscalYear)
        {
            var newDistributionDetail = CreateEmployeeBudgetDistributionDetail(fiscalYear, distributionDetail.Value.GetValueOrDefault(), noteId, GenerateNewPeriod(distributionDetail.FinPeriodId, fiscalYear));
            newDistributionDetail = EmployeeBudgetDistributionDetail.Insert(newDistributionDetail);
            EmployeeBudgetDistributionDetail.Cache.Persist(newDistributionDetail, PXDBOperation.Insert);
            this.loadToBudgetService.InsertBudgetDistributionMapping(noteId, newDistributionDetail.NoteId, "EmployeeBudgetDetail", newDistributionDetail.Value, null, newDistributionDetail.FinPeriodId);
        }

        /// <summary>
        /// Only the listed fields carry over, so every other field of the split takes the cache
        /// defaults on insert. The NoteId that the details are re-parented to is read from the row
        /// returned by Insert.
        /// </summary>
        private void InsertSalarySplit(CWABEmployeeBudgetSalarySplit salarySplit, int? employeeBudgetId, string fiscalYear, IEnumerable<CWABEmployeeBudgetDistributionDetail> details)
        {
            var newSalarySplit = CreateSalarySplit(employeeBudgetId, salarySplit.BranchId, salarySplit.Description, salarySplit.FteAmount, salarySplit.Hours, salarySplit.OrganizationId, salarySplit.SubaccountId);
            newSalarySplit = EmployeeBudgetSalarySplit.Insert(newSalarySplit);
            EmployeeBudgetSalarySplit.Cache.Persist(newSalarySplit, PXDBOperation.Insert);
            this.PerformDistributionDetailCopy(details, salarySplit.NoteId, newSalarySplit.NoteId, fiscalYear);
        }

        /// <summary>
        /// The start and end dates are shifted by the year difference between copy and source
        /// years. For salaried employees the default check on hourlyAmount is switched off for this
        /// row only, so the persist does not require an hourly amount.
        /// </summary>
        private void InsertPayRate(CWABEmployeeBudgetPayRate payRate, CWABEmployeeBudget employeeBudget)
        {
            var newPayRate = PXCache<CWABEmployeeBudgetPayRate>.CreateCopy(payRate);
            newPayRate.EmployeeBudgetId = employeeBudget.EmployeeBudgetId;
            newPayRate.StartDate = GenerateNewDate(newPayRate.StartDate);
            newPayRate.EndDate = GenerateNewDate(newPayRate.EndDate);
            EmployeeBudgetPayRate.Insert(newPayRate);

            if (employeeBudget.EmploymentType == "Salary")
            {
                PXDefaultAttribute.SetPersistingCheck<CWABEmployeeBudgetPayRate.hourlyAmount>(EmployeeBudgetPayRate.Cache, newPayRate, PXPersistingCheck.Nothing);
            }

            EmployeeBudgetPayRate.Cache.Persist(newPayRate, PXDBOperation.Insert);
        }

        /// <summary>
        /// Same steps as InsertSalarySplit, applied to overtime splits.
        /// </summary>
        private void InsertOvertimeSplit(CWABEmployeeBudgetOvertimeSplit overtimeSplit, int? employeeBudgetId, string fiscalYear, IEnumerable<CWABEmployeeBudgetDistributionDetail> details)
        {
            var newOvertimeSplit = CreateOvertimeSplit(employeeBudgetId, overtimeSplit.BranchId, overtimeSplit.Description, overtimeSplit.FteAmount, overtimeSplit.Hours, overtimeSplit.OrganizationId, overtimeSplit.SubaccountId);
            newOvertimeSplit = EmployeeBudgetOvertimeSplit.Insert(newOvertimeSplit);
            EmployeeBudgetOvertimeSplit.Cache.Persist(newOvertimeSplit, PXDBOperation.Insert);
            PerformDistributionDetailCopy(details, overtimeSplit.NoteId, newOvertimeSplit.NoteId, fiscalYear);
        }

        /// <summary>
        /// Deductions carry no dates, so only the owning budget changes.
        /// </summary>
        private void InsertDeduction(CWABEmployeeBudgetDeduction deduction, int? employeeBudgetId)
        {
            var newDeduction = PXCache<CWABEmployeeBudgetDeduction>.CreateCopy(deduction);
            newDeduction.EmployeeBudgetId = employeeBudgetId;
            EmployeeBudgetDeduction.Insert(newDeduction);
            EmployeeBudgetDeduction.Cache.Persist(newDeduction, PXDBOperation.Insert);
        }

        private void InsertBonus(CWABEmployeeBudgetBonus bonus, int? employeeBudgetId)
        {
            var newBonus = PXCache<CWABEmployeeBudgetBonus>.CreateCopy(bonus);
            newBonus.EmployeeBudgetId = employeeBudgetId;
            newBonus.StartDate = GenerateNewDate(newBonus.StartDate);
            newBonus.EndDate = GenerateNewDate(newBonus.EndDate);
            EmployeeBudgetBonus.Insert(newBonus);
            EmployeeBudgetBonus.Cache.Persist(newBonus, PXDBOperation.Insert);
        }

        private void InsertBonusSplit(CWABEmployeeBudgetBonusSplit bonusSplit, int? employeeBudgetId)
        {
            var newBonusSplit = PXCache<CWABEmployeeBudgetBonusSplit>.CreateCopy(bonusSplit);
            newBonusSplit.EmployeeBudgetId = employeeBudgetId;
            newBonusSplit.StartDate = GenerateNewDate(newBonusSplit.StartDate);
            newBonusSplit.EndDate = GenerateNewDate(newBonusSplit.EndDate);
            EmployeeBudgetBonusSplit.Insert(newBonusSplit);
            EmployeeBudgetBonusSplit.Cache.Persist(newBonusSplit, PXDBOperation.Insert);
        }

        /// <summary>
        /// Looks up a budget for the same employee, branch and company in the target ledger and year. Future employees
        /// are matched on FutureEmployee and the rest on InternalEmployee. A null source budget
        /// returns null.
        /// </summary>
        private CWABEmployeeBudget GetExistingEmployeeBudget(CWABEmployeeBudget employeeBudget, int? ledgerId, string finYear)
        {
            if (employeeBudget == null)
            {
                return null;
            }

            // All employee budgets are loaded through the view and matched in memory.
            CWABEmployeeBudget[] employeeBudgetSelector = EmployeeBudgets.SelectMain();

            return employeeBudget.FutureEmployee != null
                ? employeeBudgetSelector.FirstOrDefault(budget => budget.FutureEmployee == employeeBudget.FutureEmployee
                    && DoesEmployeeEqual(budget, ledgerId, finYear, employeeBudget.BranchId, employeeBudget.OrganizationId))
                : employeeBudgetSelector.FirstOrDefault(budget => budget.InternalEmployee == employeeBudget.InternalEmployee
                    && DoesEmployeeEqual(budget, ledgerId, finYear, employeeBudget.BranchId, employeeBudget.OrganizationId));
        }

        /// <summary>
        /// Fields are compared with nullable equality, so two nulls count as equal; a budget with
        /// no branch matches a source with no branch.
        /// </summary>
        private bool DoesEmployeeEqual(CWABEmployeeBudget employeeBudget, int? ledgerId, string finYear, int? branchId, int? organizationId)
        {
            return (employeeBudget.LedgerId == ledgerId
                && employeeBudget.FiscalYear == finYear
                && employeeBudget.BranchId == branchId
                && employeeBudget.OrganizationId == organizationId);
        }

        /// <summary>
        /// Only an explicit Yes sets the flag; any other answer clears it.
        /// </summary>
        private void AskUserCopyAdditionalData()
        {
            IsNeedCopyUnderlyingData = BudgetArticles.Ask("Warning", "Do you want to copy Budget lines with underlying data?", MessageButtons.YesNo) == WebDialogResult.Yes;
        }

        /// <summary>
        /// Finds the distribution whose NoteId is the mapping's RefNoteId and returns its owning
        /// budget id. The result is null when no distribution matches, and SingleOrDefault throws
        /// when more than one does.
        /// </summary>
        private int? GetMappingEmployeeBudgetId(CWABBudgetDistributionMapping lineMapping)
        {
            var employeeBudgetDistribution = EmployeeBudgetDistributions
                     .SelectMain()
                     .SingleOrDefault(distribution => distribution.NoteId == lineMapping.RefNoteId);

            return employeeBudgetDistribution?.EmployeeBudgetId;
        }

        /// <summary>
        /// The source events are those matching the source line's branch, ledger, year, account and
        /// subaccount.
        /// </summary>
        private void CopySubledgerGroup(GLBudgetLine budgetLine, GLBudgetLine newBudgetLine, int? ledgerId, string fiscalYear)
        {
            IEnumerable<CWABEvent> events = GetEvents(budgetLine.BranchID, budgetLine.LedgerID, budgetLine.FinYear, budgetLine.AccountID, budgetLine.SubID);
            events.ForEach(@event => CopyEvent(budgetLine, newBudgetLine, @event, ledgerId, fiscalYear));
        }

        /// <summary>
        /// The existence check uses the source line's branch, account and subaccount with the
        /// target ledger and year; it does not look at the event being copied. When any matching
        /// event already exists in the target, this event is not copied, and a warning is raised
        /// unless that event was created earlier in this run.
        /// </summary>
        private void CopyEvent(GLBudgetLine budgetLine, GLBudgetLine newBudgetLine, CWABEvent @event, int? ledgerId, string fiscalYear)
        {
            CWABEvent existingEvent = GetExistingEvent(budgetLine, ledgerId, fiscalYear);

            if (existingEvent == null)
            {
                // The start and end periods keep their period numbers in the target year. For
                // example, "202301" to "202306" become "202401" to "202406" for year "2024".
                var startPeriod = GenerateNewPeriod(@event.StartFinPeriodId, fiscalYear);
                var endPeriod = GenerateNewPeriod(@event.EndFinPeriodId, fiscalYear);
                var newEvent = CreateEvent(@event.ViewId, @event.EventCd, @event.EventName, @event.Item, fiscalYear, ledgerId, @event.BranchId, @event.OrganizationId, @event.SubaccountId, @event.BusinessAccountId, startPeriod, endPeriod, @event.Status);

                // Persisted at once so the new NoteId is stored before details and mappings that
                // point to it are written.
                newEvent = Event.Insert(newEvent);
                Event.Cache.Persist(newEvent, PXDBOperation.Insert);

                CopyEventDetails(@event.NoteId, newEvent.NoteId);
                CopyEventMappings(@event.NoteId, newEvent.NoteId, newBudgetLine.NoteID);

                NoteCopiedData("SubledgerGroup", newEvent.NoteId);
            }
            else
            {
                SetUnderlyingDataExistWarning("SubledgerGroup", existingEvent.NoteId);
            }
        }

        /// <summary>
        /// Details are inserted into the cache one by one, then every pending insert in that cache
        /// is written in a single persist call.
        /// </summary>
        private void CopyEventDetails(Guid? eventId, Guid? newEventId)
        {
            IEnumerable<CWABEventDetail> eventDetails = GetEventDetails(eventId);

            eventDetails.ForEach(detail => CopyEventDetail(detail, newEventId));
            EventDetails.Cache.Persist(PXDBOperation.Insert);
        }

        private void CopyEventDetail(CWABEventDetail eventDetail, Guid? newRefId)
        {
            var copyEventDetail = PXCache<CWABEventDetail>.CreateCopy(eventDetail);
            copyEventDetail.RefNoteId = newRefId;
            EventDetails.Cache.Insert(copyEventDetail);
        }

        /// <summary>
        /// Mappings that pointed at the old event are recreated with the new budget line as source
        /// and the new event as reference. Value, period value and period are kept, and trailing
        /// spaces are trimmed from Type.
        /// </summary>
        private void CopyEventMappings(Guid? eventId, Guid? newEventId, Guid? budgetLineId)
        {
            var eventMappings = GetMappingsByRefNoteId(eventId);

            eventMappings.ForEach(mapping => this.loadToBudgetService.InsertBudgetDistributionMapping(budgetLineId, newEventId, mapping.Type?.TrimEnd(), mapping.Value, mapping.PeriodValue, mapping.FinPeriodId));
        }

        /// <summary>
        /// The business view details tied to the source line through its mappings are copied.
        /// Without a copy-to year the same details are reused and only linked to the new line. With
        /// a copy-to year, the view of the first detail is taken as the source view, and all
        /// details are copied into that view's counterpart in the target year.
        /// </summary>
        private void CopyBusinessSubledger(GLBudgetLine budgetLine, GLBudgetLine newBudgetLine)
        {
            var viewDetails = GetBusinessViewDetails(budgetLine.NoteID).ToList();

            if (this.Filter.Current.CopyFiscalYear == null)
            {
                viewDetails.ForEach(detail => CopyBusinessMappings(detail, newBudgetLine.NoteID, detail.NoteId));
            }
            else
            {
                var firstDetail = viewDetails.FirstOrDefault();
                CWABBusinessAccountView oldView = GetBusinessAccountView(firstDetail?.ViewId, firstDetail?.FiscalYear);

                CopyBusinessSubledgerToAnotherYear(oldView, viewDetails, newBudgetLine.NoteID, this.Filter.Current.CopyFiscalYear);
            }
        }

        /// <summary>
        /// Reuses the target-year view with the same ViewId when one exists. Otherwise it creates
        /// that view in the cache, to be saved by the graph's Persist.
        /// </summary>
        private void CopyBusinessSubledgerToAnotherYear(CWABBusinessAccountView oldView, IEnumerable<CWABBusinessAccountViewDetail> viewDetails, Guid? budgetLineId, string fiscalYear)
        {
            CWABBusinessAccountView newView = GetBusinessAccountView(oldView.ViewId, fiscalYear);

            if (newView == null)
            {
                newView = CreateBusinessAccountView(oldView.ViewId, fiscalYear, oldView.Description);
                newView = BusinessAccountViews.Insert(newView);
            }

            viewDetails.ForEach(detail => CopyBusinessAccountViewDetail(detail, newView, budgetLineId, fiscalYear));
        }

        /// <summary>
        /// Each detail is copied into the target view and year, linked to the new budget line, and
        /// given copies of its account details with periods moved to the target year.
        /// </summary>
        private void CopyBusinessAccountViewDetail(CWABBusinessAccountViewDetail viewDetail, CWABBusinessAccountView newView, Guid? budgetLineId, string fiscalYear)
        {
            CWABBusinessAccountViewDetail newViewDetail = CreateBusinessAccountViewDetail(viewDetail, newView.ViewId, newView.FiscalYear);
            newViewDetail = BusinessAccountViewDetails.Insert(newViewDetail);

            CopyBusinessMappings(newViewDetail, budgetLineId, viewDetail.NoteId);

            IEnumerable<CWABBusinessAccountDetail> accountDetails = GetBusinessAccountDetails(viewDetail.NoteId);
            accountDetails.ForEach(detail => CopyBusinessAccountDetail(detail, newViewDetail.NoteId, fiscalYear));
        }

        private void CopyBusinessAccountDetail(CWABDistributionDetailEntityBase accountDetail, Guid? newRefId, string fiscalYear)
        {
            var businessAccountDetail = CreateBusinessAccountDetail(newRefId, fiscalYear, accountDetail.FinPeriodId, accountDetail.Value);
            businessAccountDetail.RefNoteId = newRefId;

            BusinessAccountDetails.Insert(businessAccountDetail);
        }

        /// <summary>
        /// First links the budget line to the view detail under type "BusinessAccount" with the
        /// detail's amount. Then every mapping whose source is the old view detail is inserted
        /// again with its SourceNoteId, RefNoteId, values and period unchanged, apart from trailing
        /// spaces trimmed from Type.
        /// </summary>
        private void CopyBusinessMappings(CWABBusinessAccountViewDetail viewDetail, Guid? sourceId, Guid? oldViewDetailId)
        {
            this.loadToBudgetService.InsertBudgetDistributionMapping(sourceId, viewDetail.NoteId, "BusinessAccount", viewDetail.Amount, null, null);

            var lineMappings = GetMappingsBySourceNoteId(oldViewDetailId);

            lineMappings.ForEach(mapping => this.loadToBudgetService.InsertBudgetDistributionMapping(mapping.SourceNoteId, mapping.RefNoteId, mapping.Type?.TrimEnd(), mapping.Value, mapping.PeriodValue, mapping.FinPeriodId));
        }

        /// <summary>
        /// Balance type of the filter's source ledger; null when the ledger is not found, which
        /// sends callers down the non-actual path.
        /// </summary>
        private string GetLedgerBalanceType()
        {
            Ledger ledger = SelectFrom<Ledger>
                .Where<Ledger.ledgerID.IsEqual<CWABBudgetLineFilter.ledgerId.FromCurrent>>
                .View
                .Select(this);

            return ledger?.BalanceType;
        }

        /// <summary>
        /// The first event in the target ledger and year with the line's branch, account and
        /// subaccount, or null.
        /// </summary>
        private CWABEvent GetExistingEvent(GLBudgetLine budgetLine, int? ledgerId, string fiscalYear)
        {
            return GetEvents(budgetLine.BranchID, ledgerId, fiscalYear, budgetLine.AccountID, budgetLine.SubID).FirstOrDefault();
        }

        /// <summary>
        /// The first four characters are taken as the year and replaced. For example, "202307" with
        /// year "2024" gives "202407".
        /// </summary>
        private string GenerateNewPeriod(string period, string year)
        {
            return period.Replace(period.Substring(0, 4), year);
        }

        /// <summary>
        /// Adds fields Period1 to PeriodN to the line cache when missing and attaches a
        /// FieldSelecting handler to each. The loop value is copied into fieldNbr because a C#
        /// for-loop variable is shared across iterations; capturing i directly would give every
        /// handler the final value.
        /// </summary>
        private void GenerateColumns(int periods, MasterFinYear maxFinYear)
        {
            for (var i = 1; i <= periods; i++)
            {
                var fieldNbr = i;
                var fieldName = "Period" + i;

                if (!BudgetArticles.Cache.Fields.Contains(fieldName))
                {
                    BudgetArticles.Cache.Fields.Add(fieldName);
                }

                FieldSelecting.AddHandler(typeof(GLBudgetLine), fieldName, (cache, args) => PeriodFieldSelecting(args, maxFinYear, fieldNbr));
            }
        }

        /// <summary>
        /// Falls back to the cache's current line when the event has no row. The column header
        /// reads "Period 01", "Period 02" and so on. The value is the amount of the line's detail
        /// for that period number, or 0 when there is no line or no detail.
        /// </summary>
        private void PeriodFieldSelecting(PXFieldSelectingEventArgs args, IYear finYear, int fieldNbr)
        {
            var budgetLine = (args.Row as GLBudgetLine ?? Caches[typeof(GLBudgetLine)].Current) as GLBudgetLine;
            var periodFieldState = CreatePeriodFieldState(args, finYear);

            periodFieldState.DisplayName = string.Format("{0} {1:00}", "Period", fieldNbr);
            args.ReturnState = periodFieldState;
            if (budgetLine != null)
            {
                var detail = GetDetail(budgetLine, fieldNbr);

                args.ReturnValue = detail != null ? detail.Amount : 0m;
            }
            else
            {
                args.ReturnValue = 0m;
            }
        }

        /// <summary>
        /// The target line copies account, subaccount, branch and amount from the source, with the
        /// target ledger. The budget graph's filter branch is set to the line's branch before
        /// insert. The source type is written to the extension before insert so it is saved with
        /// the row. AllocatedAmount is assigned on the row returned by Insert, and that row is then
        /// persisted directly.
        /// </summary>
        private GLBudgetLine InsertBudgetLine(GLBudgetEntry budgetGraph, GLBudgetLine budgetLine, int? ledgerId)
        {
            var newBudgetLine = CreateBudgetLine(budgetLine.AccountID, budgetLine.SubID, budgetLine.BranchID, ledgerId, budgetLine.Amount);

            budgetGraph.Filter.Current.BranchID = newBudgetLine.BranchID;
            var extension = GetBudgetExtension(newBudgetLine);

            extension.UsrCWABSourceType = GetBudgetExtension(budgetLine).UsrCWABSourceType;
            newBudgetLine = budgetGraph.BudgetArticles.Insert(newBudgetLine);

            newBudgetLine.AllocatedAmount = budgetLine.AllocatedAmount;
            budgetGraph.BudgetArticles.Cache.Persist(newBudgetLine, PXDBOperation.Insert);

            return newBudgetLine;
        }

        /// <summary>
        /// Copy-path detail: it takes the source line's keys, the target ledger and year, and the
        /// new line's GroupID. Its period is moved into the target year. It is inserted into the
        /// budget graph, whose Persist in CopyBudgetLine writes it.
        /// </summary>
        private void InsertBudgetLineDetail(GLBudgetEntry budgetGraph, GLBudgetLine budgetLine, GLBudgetLineDetail budgetDetail, Guid? groupId, int? ledgerId, string finYear)
        {
            var newDetail = CreateBudgetLineDetail(budgetLine.AccountID, budgetLine.SubID, budgetLine.BranchID, ledgerId, finYear, groupId, budgetDetail.Amount, budgetDetail.FinPeriodID);
            budgetGraph.Allocations.Insert(newDetail);
        }

        /// <summary>
        /// The custom extension holds the line's source type, which chooses the underlying-data
        /// copy in PerformCalculation.
        /// </summary>
        private CWABGroupGlBudgetLine GetBudgetExtension(GLBudgetLine budgetLine)
        {
            return PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
        }

        private CWABEmployeeBudgetOvertimeSplit CreateOvertimeSplit(int? employeeBudgetId, int? branchId, string description, decimal? fteAmount, int? hours, int? organizationId, int? subId)
        {
            return new CWABEmployeeBudgetOvertimeSplit
            {
                EmployeeBudgetId = employeeBudgetId,
                BranchId = branchId,
                Description = description,
                FteAmount = fteAmount,
                Hours = hours,
                OrganizationId = organizationId,
                SubaccountId = subId
            };
        }

        private CWABEmployeeBudgetSalarySplit CreateSalarySplit(int? employeeBudgetId, int? branchId, string description, decimal? fteAmount, int? hours, int? organizationId, int? subId)
        {
            return new CWABEmployeeBudgetSalarySplit
            {
                EmployeeBudgetId = employeeBudgetId,
                BranchId = branchId,
                Description = description,
                FteAmount = fteAmount,
                Hours = hours,
                OrganizationId = organizationId,
                SubaccountId = subId
            };
        }

        private CWABEmployeeBudgetDistributionDetail CreateEmployeeBudgetDistributionDetail(string fiscalYear, decimal value, Guid? refNoteId, string finPeriod)
        {
            return new CWABEmployeeBudgetDistributionDetail
            {
                FiscalYear = fiscalYear,
                Value = value,
                RefNoteId = refNoteId,
                FinPeriodId = finPeriod
            };
        }

        private CWABEvent CreateEvent(string viewId, string eventCd, string eventName, int? itemId, string fiscalYear, int? ledgerId, int? branchId, int? organizationId, int? subId, int? businessAccountId, string startPeriod, string endPeriod, string status)
        {
            return new CWABEvent
            {
                EventCd = eventCd,
                EventName = eventName,
                Item = itemId,
                ViewId = viewId,
                FiscalYear = fiscalYear,
                LedgerId = ledgerId,
                BranchId = branchId,
                OrganizationId = organizationId,
                SubaccountId = subId,
                BusinessAccountId = businessAccountId,
                StartFinPeriodId = startPeriod,
                EndFinPeriodId = endPeriod,
                Status = status
            };
        }

        /// <summary>
        /// The copy path passes no group or year, so both stay null on the new object before it is
        /// inserted. The actual-transaction path passes a new GroupID and the filter year.
        /// </summary>
        private GLBudgetLine CreateBudgetLine(int? accountId, int? subId, int? branchId, int? ledgerId, decimal? totalAmount, Guid? groupId = null, string finYear = null)
        {
            return new GLBudgetLine
            {
                AccountID = accountId,
                SubID = subId,
                BranchID = branchId,
                LedgerID = ledgerId,
                Amount = totalAmount,
                GroupID = groupId,
                FinYear = finYear
            };
        }

        /// <summary>
        /// The period is rebuilt in fiscalYear through GenerateNewPeriod, and ReleasedAmount starts
        /// at 0 on every new detail.
        /// </summary>
        private GLBudgetLineDetail CreateBudgetLineDetail(int? accountId, int? subId, int? branchId, int? ledgerId, string fiscalYear, Guid? groupId, decimal? totalAmount, string finPeriodId)
        {
            return new GLBudgetLineDetail
            {
                AccountID = accountId,
                SubID = subId,
                BranchID = branchId,
                LedgerID = ledgerId,
                FinYear = fiscalYear,
                GroupID = groupId,
                FinPeriodID = GenerateNewPeriod(finPeriodId, fiscalYear),
                Amount = totalAmount,
                ReleasedAmount = 0m,
            };
        }

        private CWABBusinessAccountView CreateBusinessAccountView(string viewId, string fiscalYear, string description)
        {
            return new CWABBusinessAccountView
            {
                ViewId = viewId,
                FiscalYear = fiscalYear,
                Description = description
            };
        }

        private CWABBusinessAccountViewDetail CreateBusinessAccountViewDetail(CWABBusinessAccountViewDetail oldViewDetail, string viewId, string fiscalYear)
        {
            return new CWABBusinessAccountViewDetail
            {
                AccountDescription = oldViewDetail.AccountDescription,
                AccountId = oldViewDetail.AccountId,
                AllocatedAmount = oldViewDetail.AllocatedAmount,
                Amount = oldViewDetail.Amount,
                BranchId = oldViewDetail.BranchId,
                BusinessAccountId = oldViewDetail.BusinessAccountId,
                BusinessDescription = oldViewDetail.BusinessDescription,
                ViewId = viewId,
                SubId = oldViewDetail.SubId,
                SubDescription = oldViewDetail.SubDescription,
                DefaultAmount = oldViewDetail.DefaultAmount,
                Item = oldViewDetail.Item,
                Status = oldViewDetail.Status,
                SourceType = oldViewDetail.SourceType,
                FiscalYear = fiscalYear
            };
        }

        private CWABBusinessAccountDetail CreateBusinessAccountDetail(Guid? refId, string fiscalYear, string finPeriodId, decimal? value)
        {
            return new CWABBusinessAccountDetail
            {
                RefNoteId = refId,
                FiscalYear = fiscalYear,
                FinPeriodId = GenerateNewPeriod(finPeriodId, fiscalYear),
                Value = value
            };
        }

        /// <summary>
        /// Copies the employee and amount fields, sets the target year and ledger, and resets the
        /// status to "In Process". EmployeeBudgetId is not copied, so the new row receives its own.
        /// </summary>
        private CWABEmployeeBudget CreateEmployeeBudget(CWABEmployeeBudget oldEmployeeBudget, string fiscalYear, int? ledgerId)
        {
            return new CWABEmployeeBudget
            {
                BonusAccountId = oldEmployeeBudget.BonusAccountId,
                BranchId = oldEmployeeBudget.BranchId,
                ContractedFte = oldEmployeeBudget.ContractedFte,
                EmploymentType = oldEmployeeBudget.EmploymentType,
                ExpectedFte = oldEmployeeBudget.ExpectedFte,
                ExpectedHours = oldEmployeeBudget.ExpectedHours,
                FiscalYear = fiscalYear,
                FutureEmployee = oldEmployeeBudget.FutureEmployee,
                InternalEmployee = oldEmployeeBudget.InternalEmployee,
                LedgerId = ledgerId,
                OrganizationId = oldEmployeeBudget.OrganizationId,
                OvertimeAccountId = oldEmployeeBudget.OvertimeAccountId,
                OvertimeAnnualAmount = oldEmployeeBudget.OvertimeAnnualAmount,
                OvertimeHourlyAmount = oldEmployeeBudget.OvertimeHourlyAmount,
                PayRateAccountId = oldEmployeeBudget.PayRateAccountId,
                RemainingFte = oldEmployeeBudget.RemainingFte,
                RemainingHours = oldEmployeeBudget.RemainingHours,
                Status = "In Process",
                TotalBonus = oldEmployeeBudget.TotalBonus,
                TotalIncomeAmount = oldEmployeeBudget.TotalIncomeAmount,
                TotalOvertimeFte = oldEmployeeBudget.TotalOvertimeFte,
                TotalOvertimeHours = oldEmployeeBudget.TotalOvertimeHours,
                TotalSalary = oldEmployeeBudget.TotalSalary
            };
        }

        /// <summary>
        /// Non-actual load path. A budget entry graph for the source ledger and year is given the
        /// filter's organization through its filter extension. With a branch set, that branch's
        /// lines are selected directly; otherwise the lines of every branch in the organization are
        /// gathered through the service. In both cases only lines whose account the user can access
        /// and whose subaccount is visible are kept.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetFilteredBudgetAllocations()
        {
            var filter = this.Filter.Current;
            IEnumerable<int?> accessedAccounts = GetAccessedAccounts().Select(account => account.AccountID);
            var budgetGraph = CreateBudgetEntryGraph(filter.LedgerId, filter.FiscalYear);

            CWABBudgetFilterExt budgetFilterExtension = PXCache<BudgetFilter>.GetExtension<CWABBudgetFilterExt>(budgetGraph.Filter.Current);
            budgetFilterExtension.UsrCWABOrganizationId = filter.OrganizationId;

            if (filter.BranchId.HasValue)
            {
                budgetGraph.Filter.Current.BranchID = filter.BranchId;

                return budgetGraph.BudgetArticles.Select().FirstTableItems
                    .Where(budgetLine => budgetLine.AccountID.IsIn(accessedAccounts) && SubaccountVisibilityService.IsSubVisible(budgetLine.SubID, this));
            }

            IEnumerable<Branch> branches = GetBranchesByOrganizationId();

            return global::AdvancedBudget.CW.Services.LoadToBudgetService.GetBudgetLines(budgetGraph, branches.Select(branch => branch.BranchID))
                .Where(budgetLine => budgetLine.AccountID.IsIn(accessedAccounts) && SubaccountVisibilityService.IsSubVisible(budgetLine.SubID, this));
        }

        private Account GetAccount(int? accountId)
        {
            return SelectFrom<Account>
                .Where<Account.accountID.IsEqual<@P.AsInt>>
                .View
                .Select(this, accountId);
        }

        /// <summary>
        /// Budget entry graph preset to a ledger and year. ShowTree is turned off on its filter.
        /// </summary>
        private GLBudgetEntry CreateBudgetEntryGraph(int? ledgerId, string finYear)
        {
            var budgetGraph = CreateInstance<GLBudgetEntry>();

            budgetGraph.Filter.Current.FinYear = finYear;
            budgetGraph.Filter.Current.LedgerID = ledgerId;
            budgetGraph.Filter.Current.ShowTree = false;

            return budgetGraph;
        }

        /// <summary>
        /// Only these two keys exist. NoteCopiedData and SetUnderlyingDataExistWarning throw
        /// KeyNotFoundException for any other type.
        /// </summary>
        private void InitCopiedDataCollection()
        {
            copiedUnderlyingData = new Dictionary<string, IList<Guid?>>
            {
                { "EmployeeBudget", new List<Guid?>() },
                { "SubledgerGroup", new List<Guid?>() }
            };
        }

        private void NoteCopiedData(string type, Guid? noteId)
        {
            copiedUnderlyingData[type].Add(noteId);
        }

        /// <summary>
        /// Warns only about records that existed before this run; records created earlier in the
        /// run are skipped.
        /// </summary>
        private void SetUnderlyingDataExistWarning(string type, Guid? noteId)
        {
            if (copiedUnderlyingData[type].Contains(noteId) == false)
            {
                PXProcessing<GLBudgetLine>.SetWarning("Budget line copied successfully. The record with underlying data already exists. The underlying data couldn't be copied.");
            }
        }

        /// <summary>
        /// Builds the period id from the year and the two-digit column number. For example, year
        /// "2024" and column 3 give "202403". The year comes from the filter, or from the line when
        /// no filter row exists. The shared index is tried first. Otherwise a query matches group,
        /// period, ledger, branch and year, and any detail found is added to the index for later
        /// columns.
        /// </summary>
        private GLBudgetLineDetail GetDetail(GLBudgetLine budgetLine, int fieldNbr)
        {
            Guid? groupId = budgetLine.GroupID;
            string finYear = Filter.Current?.FiscalYear ?? budgetLine.FinYear;
            string finPeriodId = finYear + fieldNbr.ToString("00");

            GLBudgetLineDetail detail = null;
            if (groupId.HasValue)
            {
                detail = allocationIndex.Get(groupId.Value, finPeriodId);
            }

            if (detail == null)
            {
                detail = SelectFrom<GLBudgetLineDetail>
                    .Where<Where<GLBudgetLineDetail.groupID, Equal<@P.AsGuid>>
                        .And<GLBudgetLineDetail.finPeriodID.IsEqual<@P.AsString>>
                        .And<GLBudgetLineDetail.ledgerID.IsEqual<@P.AsInt>>
                        .And<GLBudgetLineDetail.branchID.IsEqual<@P.AsInt>>
                        .And<GLBudgetLineDetail.finYear.IsEqual<@P.AsString>>>
                    .View.Select(this, groupId, finPeriodId, budgetLine.LedgerID, budgetLine.BranchID, finYear);

                if (detail != null)
                {
                    allocationIndex.Add(detail);
                }
            }

            return detail;
        }

        /// <summary>
        /// Every mapping whose source is the given note. For an employee-budget line, this is each
        /// distribution it was built from.
        /// </summary>
        private List<CWABBudgetDistributionMapping> GetBudgetDistributionMapping(Guid? sourceNoteId)
        {
            return SelectFrom<CWABBudgetDistributionMapping>
                .Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<@P.AsGuid>>
                .View.Select(this, sourceNoteId)
                .FirstTableItems
                .ToList();
        }

        private CWABEmployeeBudget GetEmployeeBudget(int? employeeBudgetId)
        {
            return SelectFrom<CWABEmployeeBudget>
                .Where<CWABEmployeeBudget.employeeBudgetId.IsEqual<@P.AsInt>>
                .View.Select(this, employeeBudgetId);
        }

        /// <summary>
        /// Lines already in the grid cache, inserted rows first. An empty list is used when a
        /// collection is not an IEnumerable of GLBudgetLine.
        /// </summary>
        private List<GLBudgetLine> PrepareBudgetLines()
        {
            List<GLBudgetLine> budgetLines = new List<GLBudgetLine>();

            List<GLBudgetLine> inserted = (BudgetArticles.Cache.Inserted as IEnumerable<GLBudgetLine> ?? new List<GLBudgetLine>()).ToList();
            List<GLBudgetLine> updated = (BudgetArticles.Cache.Updated as IEnumerable<GLBudgetLine> ?? new List<GLBudgetLine>()).ToList();

            budgetLines.AddRange(inserted);
            budgetLines.AddRange(updated);

            return budgetLines;
        }

        /// <summary>
        /// The filter's branch alone when set; otherwise every branch of the filter's organization.
        /// </summary>
        private IEnumerable<int?> GetCurrentBranchIds()
        {
            return Filter.Current.BranchId.HasValue
                ? Filter.Current.BranchId.AsSingleEnumerable()
                : GetBranchesByOrganizationId().Select(branch => branch.BranchID);
        }

        /// <summary>
        /// Actual load path. It starts from lines already in the cache and adds a line for each
        /// account, subaccount, branch and ledger group of posted totals that has no line yet for
        /// the filter year, together with one detail per regular period. Lines are built for every
        /// branch in the ledger, but only those on the filter's branch or organization branches are
        /// returned.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetFilteredBudgetAllocationsActual()
        {
            List<GLBudgetLine> budgetLines = PrepareBudgetLines();
            // Rows from the aggregate query are per period; this grouping drops the period, so
            // each group holds every period row of one line.
            var groupedTransaction = this.GroupedTranData.Select().FirstTableItems.GroupBy(
                transaction => new BudgetLineKey(transaction.AccountID, transaction.SubID, transaction.BranchID, transaction.LedgerID));

            var finPeriods = GetFinPeriods(Filter.Current.FiscalYear).Where(period => period.IsAdjustment == false);

            foreach (var transactionGroup in groupedTransaction)
            {
                if (budgetLines.Any(line => line.AccountID == transactionGroup.Key.AccountID &&
                    line.SubID == transactionGroup.Key.SubID &&
                    line.LedgerID == transactionGroup.Key.LedgerID &&
                    line.FinYear == Filter.Current.FiscalYear &&
                    line.BranchID == transactionGroup.Key.BranchID))
                {
                    continue;
                }

                // The account type decides how credits and debits are signed in
                // CalculateTotalAmount.
                var accountType = GetAccount(transactionGroup.Key.AccountID).Type;
                var budgetLine = InsertBudgetLine(transactionGroup, budgetLines, accountType);

                PopulateFinPeriods(finPeriods, budgetLine, transactionGroup, accountType);
            }

            var branches = GetCurrentBranchIds();

            var returnLine = budgetLines.Where(budgetLine => budgetLine.BranchID.IsIn(branches));

            return returnLine;
        }

        /// <summary>
        /// The line total sums credit and debit over all the group's period rows before signing
        /// them. A new GroupID is assigned so the period details can be attached. The line is added
        /// to the working list as well as the cache.
        /// </summary>
        private GLBudgetLine InsertBudgetLine(IGrouping<BudgetLineKey, GLTran> transactionGroup, List<GLBudgetLine> budgetLines, string accountType)
        {
            BudgetLineKey key = transactionGroup.Key;
            decimal? creditAmount = transactionGroup.Sum(s => s.CreditAmt);
            decimal? debitAmount = transactionGroup.Sum(s => s.DebitAmt);
            decimal? totalAmount = CalculateTotalAmount(accountType, creditAmount, debitAmount);

            var budgetLine = CreateBudgetLine(key.AccountID, key.SubID, key.BranchID, key.LedgerID, totalAmount, Guid.NewGuid(), Filter.Current.FiscalYear);
            budgetLine = BudgetArticles.Insert(budgetLine);
            budgetLines.Add(budgetLine);

            return budgetLine;
        }

        /// <summary>
        /// For each regular period, the group's row whose period starts with that period id is
        /// taken. When there is none, both amounts are null and the detail's Amount is null.
        /// </summary>
        private void PopulateFinPeriods(IEnumerable<FinPeriod> finPeriods, GLBudgetLine budgetLine, IGrouping<BudgetLineKey, GLTran> transactionGroup, string accountType)
        {
            finPeriods.ForEach(finPeriod =>
            {
                GLTran transactionFinPeriod = transactionGroup.FirstOrDefault(data => data.FinPeriodID.StartsWith(finPeriod.FinPeriodID));
                InsertBudgetLineDetail(finPeriod, budgetLine, transactionFinPeriod, accountType);
            });
        }

        /// <summary>
        /// Inserted into this graph's Allocations, which also indexes the detail through the
        /// RowInserted handler.
        /// </summary>
        private void InsertBudgetLineDetail(FinPeriod finPeriod, GLBudgetLine budgetLine, GLTran transactionFinPeriod, string accountType)
        {
            decimal? creditAmount = transactionFinPeriod?.CreditAmt;
            decimal? debitAmount = transactionFinPeriod?.DebitAmt;
            decimal? totalAmount = CalculateTotalAmount(accountType, creditAmount, debitAmount);

            var detail = CreateBudgetLineDetail(budgetLine.AccountID, budgetLine.SubID, budgetLine.BranchID, budgetLine.LedgerID, budgetLine.FinYear, budgetLine.GroupID, totalAmount, finPeriod.FinPeriodID);
            Allocations.Insert(detail);
        }

        /// <summary>
        /// Assets and expenses negate the credit; liabilities and income negate the debit; any
        /// other type adds both as they are. For example, an expense with debit 500 and credit 200
        /// gives 500 - 200 = 300, and income with debit 100 and credit 800 gives 800 - 100 = 700. A
        /// null on either side gives null.
        /// </summary>
        private decimal? CalculateTotalAmount(string accountType, decimal? creditAmount, decimal? debitAmount)
        {
            int multiplier = -1;

            switch (accountType)
            {
                case AccountType.Asset:
                case AccountType.Expense:
                    creditAmount *= multiplier;
                    break;

                case AccountType.Liability:
                case AccountType.Income:
                    debitAmount *= multiplier;
                    break;
            }

            return debitAmount + creditAmount;
        }

        /// <summary>
        /// Branches of the filter's organization.
        /// </summary>
        private IEnumerable<Branch> GetBranchesByOrganizationId()
        {
            return SelectFrom<Branch>
                .Where<Branch.organizationID.IsEqual<CWABBudgetLineFilter.organizationId.FromCurrent>>.View
                .Select(this)
                .FirstTableItems;
        }

        /// <summary>
        /// Like PrepareBudgetLines, but keeps only rows whose Selected flag is true.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetSelectedLines()
        {
            List<GLBudgetLine> budgetLines = new List<GLBudgetLine>();

            List<GLBudgetLine> inserted = (BudgetArticles.Cache.Inserted as IEnumerable<GLBudgetLine> ?? new List<GLBudgetLine>()).ToList();
            List<GLBudgetLine> updated = (BudgetArticles.Cache.Updated as IEnumerable<GLBudgetLine> ?? new List<GLBudgetLine>()).ToList();

            budgetLines.AddRange(inserted);
            budgetLines.AddRange(updated);

            return budgetLines.Where(line => line.Selected == true);
        }

        /// <summary>
        /// groupId must have a value, because .Value is read before any lookup. When the shared
        /// index has nothing for the group, the details are queried and the result is added to the
        /// index.
        /// </summary>
        private IEnumerable<GLBudgetLineDetail> GetDetails(Guid? groupId)
        {
            IEnumerable<GLBudgetLineDetail> details = allocationIndex.Get(groupId.Value);

            if (details == null)
            {
                details = SelectFrom<GLBudgetLineDetail>
                .Where<GLBudgetLineDetail.groupID.IsEqual<@P.AsGuid>>
                .View.Select(this, groupId)
                .FirstTableItems;

                if (details != null)
                {
                    allocationIndex.Add(details);
                }
            }

            return details;
        }

        /// <summary>
        /// Periods of the given year for the organization of the user's current branch, in period
        /// order.
        /// </summary>
        private IEnumerable<FinPeriod> GetFinPeriods(string year)
        {
            int? organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

            return SelectFrom<FinPeriod>
                .Where<Where<FinPeriod.finYear, Equal<@P.AsString>>
                    .And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
                .OrderBy<FinPeriod.finPeriodID.Asc>.View
                .Select(this, year, organizationId)
                .FirstTableItems;
        }

        /// <summary>
        /// Events joined to their view's details, matched on branch, ledger, year, subaccount and
        /// the organization of the branch, and on the account held by the view detail. The result
        /// is materialized with ToList.
        /// </summary>
        private IEnumerable<CWABEvent> GetEvents(int? branchId, int? ledgerId, string finYear, int? accountId, int? subaccountId)
        {
            return SelectFrom<CWABEvent>
                .InnerJoin<CWABViewDetail>.On<CWABEvent.viewId.IsEqual<CWABViewDetail.viewId>>
                .Where<Where<CWABEvent.branchId, Equal<@P.AsInt>>
                    .And<CWABEvent.ledgerId.IsEqual<@P.AsInt>>
                    .And<CWABEvent.fiscalYear.IsEqual<@P.AsString>>
                    .And<CWABViewDetail.account.IsEqual<@P.AsInt>>
                    .And<CWABEvent.subaccountId.IsEqual<@P.AsInt>>
                    .And<CWABEvent.organizationId.IsEqual<@P.AsInt>>>
                .View.Select(this, branchId, ledgerId, finYear, accountId, subaccountId, PXAccess.GetParentOrganizationID(branchId))
                .FirstTableItems
                .ToList();
        }

        private IEnumerable<CWABEventDetail> GetEventDetails(Guid? eventId)
        {
            return SelectFrom<CWABEventDetail>
                .Where<CWABEventDetail.refNoteId.IsEqual<@P.AsGuid>>
                .View.Select(this, eventId)
                .FirstTableItems
                .ToList();
        }

        private CWABBusinessAccountView GetBusinessAccountView(string viewId, string fiscalYear)
        {
            return SelectFrom<CWABBusinessAccountView>
                .Where<Where<CWABBusinessAccountView.viewId, Equal<@P.AsString>>
                    .And<CWABBusinessAccountView.fiscalYear.IsEqual<@P.AsString>>>
                .View.Select(this, viewId, fiscalYear);
        }

        /// <summary>
        /// The ids come from the mappings whose source is the budget line. All view details are
        /// loaded and filtered in memory to those ids.
        /// </summary>
        private IEnumerable<CWABBusinessAccountViewDetail> GetBusinessViewDetails(Guid? budgetLineId)
        {
            IEnumerable<Guid?> viewDetailIds = GetMappingsBySourceNoteId(budgetLineId).Select(mapping => mapping.RefNoteId);

            return SelectFrom<CWABBusinessAccountViewDetail>.View
                .Select(this)
                .FirstTableItems
                .Where(viewDetail => viewDetail.NoteId.IsIn(viewDetailIds));
        }

        private IEnumerable<CWABBusinessAccountDetail> GetBusinessAccountDetails(Guid? refId)
        {
            return SelectFrom<CWABBusinessAccountDetail>
                .Where<CWABBusinessAccountDetail.refNoteId.IsEqual<@P.AsGuid>>
                .View.Select(this, refId)
                .FirstTableItems
                .ToList();
        }

        private IEnumerable<CWABBudgetDistributionMapping> GetMappingsByRefNoteId(Guid? refNoteId)
        {
            return SelectFrom<CWABBudgetDistributionMapping>
                .Where<CWABBudgetDistributionMapping.refNoteId.IsEqual<@P.AsGuid>>
                .View.Select(this, refNoteId)
                .FirstTableItems
                .ToList();
        }

        private IEnumerable<CWABBudgetDistributionMapping> GetMappingsBySourceNoteId(Guid? sourceNoteId)
        {
            return SelectFrom<CWABBudgetDistributionMapping>
                .Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<@P.AsGuid>>
                .View.Select(this, sourceNoteId)
                .FirstTableItems
                .ToList();
        }

        /// <summary>
        /// Decimal state with two places, not required, and the full decimal range. The field name
        /// is "Period" followed by the master year's period count, for example "Period12",
        /// whichever column it serves.
        /// </summary>
        private static PXDecimalState CreatePeriodFieldState(PXFieldSelectingEventArgs args, IYear finYear)
        {
            return (PXDecimalState)PXDecimalState.CreateInstance(args.ReturnState, 2, "Period" + finYear.FinPeriods, false, 0, decimal.MinValue, decimal.MaxValue);
        }

        /// <summary>
        /// Accounts that the current user's restriction groups allow, through Match on the user
        /// name.
        /// </summary>
        private IEnumerable<Account> GetAccessedAccounts()
        {
            return SelectFrom<Account>
                .Where<Match<Current<AccessInfo.userName>>>
                .View
                .Select(this)
                .FirstTableItems;
        }

        /// <summary>
        /// Shifts a date by copy year minus source year; copying from "2023" to "2025" adds two
        /// years. Both filter years must parse as integers and the date must have a value. AddYears
        /// turns 29 February into 28 February when the target year has no such day.
        /// </summary>
        private DateTime? GenerateNewDate(DateTime? date)
        {
            var yearDifference = int.Parse(Filter.Current.CopyFiscalYear) - int.Parse(Filter.Current.FiscalYear);

            return date.Value.Date.AddYears(yearDifference);
        }

        /// <summary>
        /// Year first, then ledger id and a fixed suffix; for example "2024", 5 gives
        /// "20245GLBudgetLine".
        /// </summary>
        private string GetDatabaseSlotKey(int ledgerId, string yearId)
        {
            var datasotKey = $"{yearId}{ledgerId}GLBudgetLine";

            return datasotKey;
        }

        /// <summary>
        /// ToList returns a new list, so callers can insert from it without touching the slot's own
        /// list. An empty list is returned when the slot holds none.
        /// </summary>
        private List<GLBudgetLine> GetBudgetCache(string databaseSlotKey)
        {
            var budgetSlot = PXDatabase.GetSlot<BudgetLineDatabaseSlot>(databaseSlotKey);
            return budgetSlot.Caches?.ToList() ?? new List<GLBudgetLine>();
        }

        /// <summary>
        /// Resets the slot for the ledger and year on the given row. A missing ledger becomes 0 in
        /// the key, matching how the key is built elsewhere.
        /// </summary>
        private void ClearCache(CWABBudgetLineFilter filter)
        {
            var datasotKey = GetDatabaseSlotKey(filter.LedgerId.GetValueOrDefault(), filter.FiscalYear);

            PXDatabase.ResetSlot<BudgetLineDatabaseSlot>(datasotKey);
        }
    }
}
