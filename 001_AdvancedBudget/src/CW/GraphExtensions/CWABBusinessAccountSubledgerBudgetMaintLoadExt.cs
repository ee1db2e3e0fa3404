/*
 * Loads business account view detail rows into GL budget lines for the filter's fiscal year and
 * ledger. Each contribution is recorded as a distribution mapping row so it can later be reverted.
 * The action saves the base graph and asks for confirmation when it would replace lines whose
 * source type is "Manually". It then reverts lines tied to mappings flagged WasDeleted, and in a
 * long operation creates, replaces or adds to budget lines and their period details. Event
 * handlers keep mappings in step with edits and deletions, and mappings are saved after the base
 * graph's own persist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.CW.Services;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;

namespace AdvancedBudget.CW.GraphExtensions
{
    /// <summary>
    /// Extends the business account subledger budget graph; Base is that graph, and its
    /// Filter.Current supplies the fiscal year and ledger used throughout.
    /// </summary>
    public class CWABBusinessAccountSubledgerBudgetMaintLoadExt : PXGraphExtension<CWABBusinessAccountSubledgerBudgetMaint>
    {
        /// <summary>
        /// Both helpers are bound to Base in Initialize, so every method here relies on Initialize
        /// having run first.
        /// </summary>
        private LoadToBudgetService loadToBudgetService;
        private BusinessAccountProvider businessAccountProvider;

        public override void Initialize()
        {
            loadToBudgetService = new LoadToBudgetService(Base);
            businessAccountProvider = new BusinessAccountProvider(Base);
        }

        #region Redefining graph and extension fields

        /// <summary>
        /// The handler cWABLoadToBudget is bound to this action by the platform's naming
        /// convention: the action name with a lowercase first letter.
        /// </summary>
        public PXAction<CWABBusinessAccountSubledgerFilter> CWABLoadToBudget;

        /// <summary>
        /// These three views give the graph caches for mappings, budget lines and line details; the
        /// revert and cleanup methods update, delete and persist through them.
        /// </summary>
        public SelectFrom<CWABBudgetDistributionMapping>.View CWABBudgetDistributionMapping;

        public SelectFrom<GLBudgetLine>.View CWABLines;

        public SelectFrom<GLBudgetLineDetail>.View CWABLinesDetails;

        #endregion

        #region Actions

        [PXUIField(DisplayName = "Load To Budget", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update)]
        [PXProcessButton]
        public virtual IEnumerable cWABLoadToBudget(PXAdapter adapter)
        {
            // Saves pending edits first, including mappings flagged WasDeleted by the RowUpdated
            // handler, so the queries below see them.
            Base.Persist();
            // Materialized once and reused by the confirmation check, the cleanup and the
            // long-operation closure.
            var viewDetails = Base.BusinessAccountViewDetails.SelectMain().ToList();
            var budgetGraph = LoadToBudgetService.PrepareBudgetGraph(Base.Filter.Current.FiscalYear, Base.Filter.Current.LedgerId);
            var branchIds = viewDetails.Select(detail => detail.BranchId).Distinct();
            // Only budget lines for the branches that appear in the view details are loaded.
            var budgetLines = LoadToBudgetService.GetBudgetLines(budgetGraph, branchIds);

            // If the user declines, nothing is changed and the adapter result is returned as is.
            if (DoesUserConfirmOverriding(budgetLines, viewDetails))
            {
                // Runs in the current request before the long operation and writes its own deletes
                // and updates straight to the database.
                CleanExistingMappings(budgetLines, viewDetails);

                // The closure captures budgetGraph, viewDetails and budgetLines. The copied filter
                // is needed because PerformLoadToBudget and the helpers it calls read
                // Base.Filter.Current on the new graph instance.
                PXLongOperation.StartOperation(Base, () =>
                {
                    var graph = PXGraph.CreateInstance<CWABBusinessAccountSubledgerBudgetMaint>();
                    var graphExtension = graph.GetExtension<CWABBusinessAccountSubledgerBudgetMaintLoadExt>();
                    graph.Filter.Current = Base.Filter.Current;

                    graphExtension.PerformLoadToBudget(budgetGraph, viewDetails, budgetLines);
                });
            }

            return adapter.Get();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs the base persist first, then saves the mapping cache separately in update, delete,
        /// insert order, as long as it has any pending change.
        /// </summary>
        [PXOverride]
        public void Persist(Action defaultPersist)
        {
            defaultPersist();

            if (CWABBudgetDistributionMapping.Cache.IsInsertedUpdatedDeleted)
            {
                CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Update);
                CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Delete);
                CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Insert);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Recomputes the action's enabled state on every refresh of the filter row.
        /// </summary>
        protected virtual void _(Events.RowSelected<CWABBusinessAccountSubledgerFilter> args)
        {
            if (args.Row != null)
            {
                SetLoadToBudgetEnabled();
            }
        }

        /// <summary>
        /// When a row is "Loaded" and an update changes neither Status nor Selected, another field
        /// was edited, so the row is put back to "In Process". Example: editing Amount on a Loaded
        /// row makes it loadable again. When UpdateBusinessAccountViewDetailStatus sets "Loaded",
        /// Status differs between the rows, so that update is not reset.
        /// </summary>
        protected virtual void _(Events.RowUpdating<CWABBusinessAccountViewDetail> args)
        {
            var currentRow = args.Row;
            var updatedRow = args.NewRow;
            var isStatusLoadedAndDbRowChanged = currentRow != null &&
                                                currentRow.Status.TrimEnd() == "Loaded" &&
                                                updatedRow != null &&
                                                currentRow.Status.TrimEnd() == updatedRow.Status.TrimEnd() &&
                                                currentRow.Selected == updatedRow.Selected;
            if (isStatusLoadedAndDbRowChanged)
            {
                updatedRow.Status = "In Process";
            }
        }

        /// <summary>
        /// A change of account, branch or subaccount means existing mappings point at the wrong
        /// budget line. They are flagged WasDeleted rather than removed, and the next load reverts
        /// them in CleanExistingMappings.
        /// </summary>
        protected virtual void _(Events.RowUpdated<CWABBusinessAccountViewDetail> args)
        {
            var newRow = args.Row;
            var oldRow = args.OldRow;

            if (newRow.AccountId != oldRow.AccountId ||
                newRow.BranchId != oldRow.BranchId || 
                newRow.SubId != oldRow.SubId)
            {
                var mappings = loadToBudgetService.GetBudgetDistributionMappingsByRefNote(newRow.NoteId);

                if (mappings.Any())
                {
                    foreach (var mapping in mappings)
                    {
                        mapping.WasDeleted = true;
                        CWABBudgetDistributionMapping.Update(mapping);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks deleting a row whose linked budget line has a status other than "On Hold". A line
        /// with a null status does not block the delete.
        /// </summary>
        protected virtual void _(Events.RowDeleting<CWABBusinessAccountViewDetail> args)
        {
            var currentRow = args.Row;
            var currentViewDetailMapping = businessAccountProvider.GetBudgetDistributionMapping(currentRow?.NoteId, "BusinessAccount");

            if (currentViewDetailMapping != null)
            {
                var relatedLine = businessAccountProvider.GetBudgetLines().FirstOrDefault(budgetLine => budgetLine.NoteID == currentViewDetailMapping.SourceNoteId);

                if (relatedLine != null)
                {
                    var relatedLineExt = relatedLine.GetExtension<CWABGLBudgetLineExt>();

                    if (relatedLineExt?.UsrCWABStatus?.TrimEnd() != "On Hold" &&
                        relatedLineExt?.UsrCWABStatus != null)
                    {
                        throw new PXException("Related budget line is not in On Hold status.");
                    }
                }
            }
        }

        /// <summary>
        /// After a delete, the linked budget line is reduced or removed and the row's mapping is
        /// deleted. The row's business account details and their mappings are cleared even when no
        /// mapping was found.
        /// </summary>
        protected virtual void _(Events.RowDeleted<CWABBusinessAccountViewDetail> args)
        {
            var deletedRow = args.Row;
            var currentViewDetailMapping = businessAccountProvider.GetBudgetDistributionMapping(deletedRow?.NoteId, "BusinessAccount");

            if (currentViewDetailMapping != null)
            {
                var relatedLine = businessAccountProvider.GetBudgetLines().FirstOrDefault(budgetLine => budgetLine.NoteID == currentViewDetailMapping.SourceNoteId);

                if (relatedLine != null)
                {
                    CleanBudgetLine(relatedLine, deletedRow, currentViewDetailMapping);
                }

                CWABBudgetDistributionMapping.Delete(currentViewDetailMapping);
            }

            CleanBusinessAccountDetails(deletedRow?.NoteId);
        }

        #endregion

        #region Additional methods

        /// <summary>
        /// Each detail's mapping is looked up before the details are deleted; details without a
        /// mapping give null, and those nulls are filtered out before deleting.
        /// </summary>
        private void CleanBusinessAccountDetails(Guid? noteId)
        {
            var relatedAccountDetails = businessAccountProvider.GetBusinessAccountDetails(noteId).ToList();
            var detailMappings = new List<CWABBudgetDistributionMapping>();
            relatedAccountDetails.ForEach(detail => detailMappings.Add(businessAccountProvider.GetBudgetDistributionMapping(detail.NoteId, "BusinessAccountDetail")));

            Base.BusinessAccountDetails.Cache.DeleteAll(relatedAccountDetails);
            CWABBudgetDistributionMapping.Cache.DeleteAll(detailMappings.Where(mapping => mapping != null));
        }

        /// <summary>
        /// When the provider finds a mapping for this line and this view detail, only this detail's
        /// amounts are subtracted from the line and its details. Otherwise the line and all its
        /// details are deleted outright.
        /// </summary>
        private void CleanBudgetLine(GLBudgetLine line, CWABBusinessAccountViewDetail viewDetail, CWABBudgetDistributionMapping currentViewDetailMapping)
        {
            var relatedLineDetails = businessAccountProvider.GetBudgetLineDetails(line);
            var correspondingTransactionMapping = businessAccountProvider.GetBudgetDistributionMapping(line.NoteID, viewDetail.NoteId);

            if (correspondingTransactionMapping != null)
            {
                relatedLineDetails.ForEach(detail => RevertBudgetLineDetail(detail, viewDetail.NoteId));
                RevertBudgetLine(line, currentViewDetailMapping);
            }
            else
            {
                CWABLinesDetails.Cache.DeleteAll(relatedLineDetails);
                CWABLines.Delete(line);
            }
        }

        /// <summary>
        /// Subtracts this view detail's account detail value for the same financial period.
        /// Example: a detail of 500 with a matching value of 200 becomes 300; with no matching
        /// account detail, 0 is subtracted.
        /// </summary>
        private void RevertBudgetLineDetail(GLBudgetLineDetail detail, Guid? viewDetailNoteId)
        {
            var relatedAccountDetail = businessAccountProvider.GetBusinessAccountDetail(viewDetailNoteId, detail.FinPeriodID);
            detail.Amount -= relatedAccountDetail?.Value ?? 0;

            CWABLinesDetails.Update(detail);
        }

        /// <summary>
        /// Removes exactly the amount this mapping recorded when it was loaded.
        /// </summary>
        private void RevertBudgetLine(GLBudgetLine line, CWABBudgetDistributionMapping currentEventMapping)
        {
            line.Amount -= currentEventMapping.Value;

            CWABLines.Update(line);
        }

        /// <summary>
        /// Handles only WasDeleted mappings whose reference note is among the given view details.
        /// First therefore finds a match, because the query was filtered by these same note ids.
        /// Each mapping is deleted after its lines are reverted, and the changes are persisted
        /// directly rather than through Base.Persist.
        /// </summary>
        private void CleanExistingMappings(ICollection<GLBudgetLine> budgetLines, IReadOnlyCollection<CWABBusinessAccountViewDetail> viewDetails)
        {
            var deletedMappings = GetDeletedMappings(viewDetails.Select(viewDetail => viewDetail.NoteId));
            deletedMappings.ForEach(deletedLine =>
            {
                var relatedBudgetLines = budgetLines.Where(line => line.NoteID == deletedLine.SourceNoteId).ToList();
                if (relatedBudgetLines.Any())
                {
                    relatedBudgetLines.ForEach(budgetLine =>
                    {
                        var viewDetail = viewDetails.First(@event => @event.NoteId == deletedLine.RefNoteId);
                        CleanBudgetLine(budgetLine, viewDetail, deletedLine);
                    });
                }

                CWABBudgetDistributionMapping.Delete(deletedLine);
            });
            CWABLines.Cache.Persist(PXDBOperation.Delete);
            CWABLines.Cache.Persist(PXDBOperation.Update);
            CWABLinesDetails.Cache.Persist(PXDBOperation.Delete);
            CWABLinesDetails.Cache.Persist(PXDBOperation.Update);
            CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Delete);
        }

        /// <summary>
        /// Enabled only when at least one row is not "Loaded" and both fiscal year and ledger are
        /// set; an empty grid disables the action.
        /// </summary>
        private void SetLoadToBudgetEnabled()
        {
            var viewDetails = Base.BusinessAccountViewDetails.SelectMain();
            var filter = Base.Filter.Current;

            var detailsExist = viewDetails.Any(selectedEvent => selectedEvent.Status.TrimEnd() != "Loaded");
            var enabled = detailsExist && filter.FiscalYear != null && filter.LedgerId != null;
            CWABLoadToBudget.SetEnabled(enabled);
        }

        /// <summary>
        /// Details are processed in order, and budgetLines is mutated along the way. A later detail
        /// with the same account, subaccount and branch therefore finds the line an earlier one
        /// created instead of inserting a duplicate. Everything is saved with a single persist of
        /// the budget graph.
        /// </summary>
        private void PerformLoadToBudget(GLBudgetEntry budgetGraph, IEnumerable<CWABBusinessAccountViewDetail> viewDetails, ICollection<GLBudgetLine> budgetLines)
        {
            viewDetails.ForEach(viewDetail => ProcessViewDetail(budgetLines, viewDetail, budgetGraph));

            budgetGraph.Persist();
        }

        /// <summary>
        /// An existing line is touched only when its status is empty or "On Hold". A "Manually"
        /// line is replaced, a "BusinessAccount" line is added to, and any other source type is
        /// left alone. With no match, a new line is created.
        /// </summary>
        private void ProcessViewDetail(ICollection<GLBudgetLine> budgetLines, CWABBusinessAccountViewDetail viewDetail, GLBudgetEntry budgetGraph)
        {
            var budgetLine = budgetLines.FirstOrDefault(line =>
                line.AccountID == viewDetail.AccountId &&
                line.SubID == viewDetail.SubId &&
                line.BranchID == viewDetail.BranchId &&
                line.FinYear == Base.Filter.Current.FiscalYear &&
                line.LedgerID == Base.Filter.Current.LedgerId);

            if (budgetLine != null)
            {
                var budgetLineExt = budgetLine.GetExtension<CWABGLBudgetLineExt>();

                if (string.IsNullOrEmpty(budgetLineExt.UsrCWABStatus?.TrimEnd()) ||
                    budgetLineExt.UsrCWABStatus.TrimEnd() == "On Hold")
                {
                    var groupLineExt = budgetLine.GetExtension<CWABGroupGlBudgetLine>();
                    switch (groupLineExt?.UsrCWABSourceType)
                    {
                        case "Manually":
                            ReplaceBudgetLine(budgetLine, viewDetail, budgetGraph, budgetLines);
                            break;
                        case "BusinessAccount":
                            CalculateBudgetLine(budgetGraph, viewDetail, budgetLine);
                            break;
                    }
                }
            }
            else
            {
                var accountDetails = businessAccountProvider.GetBusinessAccountDetails(viewDetail.NoteId);
                var newBudgetLine = CreateNewBudgetLine(budgetGraph, viewDetail, accountDetails);
                budgetLines.Add(newBudgetLine);
            }
        }

        /// <summary>
        /// Example: if other view details already mapped 100 and 50 to this line and this detail's
        /// amount is 30, the line becomes 180. The mapping for this detail is then inserted, each
        /// period detail is recalculated, and AllocatedAmount is set to the sum of those details.
        /// </summary>
        private void CalculateBudgetLine(GLBudgetEntry budgetGraph, CWABBusinessAccountViewDetail viewDetail, GLBudgetLine budgetLine)
        {
            var newBudgetLineAmount = GetBudgetAmount(viewDetail, budgetLine);

            loadToBudgetService.UpdateBudgetLine(budgetGraph, budgetLine, newBudgetLineAmount, "BusinessAccount");

            loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, viewDetail.NoteId, "BusinessAccount", viewDetail.Amount, item: viewDetail.Item,businessAccount: viewDetail.BusinessAccountId);
            var budgetLineDetails = loadToBudgetService.GetBudgetLineDetails(budgetLine, budgetGraph, viewDetail.AccountId, viewDetail.SubId, viewDetail.BranchId).ToList();
            budgetLineDetails.ForEach(budgetLineDetail => UpdateBudgetLineDetail(budgetGraph, viewDetail, budgetLineDetail));

            budgetLine.AllocatedAmount = budgetLineDetails.Sum(detail => detail.Amount);
            budgetGraph.BudgetArticles.Update(budgetLine);
            UpdateBusinessAccountViewDetailStatus(viewDetail);
        }

        /// <summary>
        /// Mappings that reference this same view detail are excluded, so reloading a detail
        /// replaces its earlier contribution instead of counting it twice.
        /// </summary>
        private decimal? GetBudgetAmount(CWABBusinessAccountViewDetail viewDetail, GLBudgetLine budgetLine)
        {
            var existingMappings = GetRelatedBudgetDistributionMappings("BusinessAccount", budgetLine.NoteID, viewDetail.NoteId).ToList();
            return existingMappings.Sum(mapping => mapping.Value) + viewDetail.Amount;
        }

        /// <summary>
        /// Sums the period's values from other sources tied to the same budget line, skipping the
        /// mappings of this detail's own source, then adds the current value. Example: 70 from
        /// another detail plus 40 from this one gives 110; a null total becomes 0.
        /// </summary>
        private decimal GetBudgetLineAmount(CWABBusinessAccountViewDetail viewDetail, GLBudgetLineDetail budgetLineDetail, CWABDistributionDetailEntityBase accountDetail)
        {
            var sourceMappings = GetSourceMappings(viewDetail);
            var existingValues = GetExistingValues(budgetLineDetail, sourceMappings)
                .Where(value => value.SourceNoteId != accountDetail?.RefNoteId);

            return (existingValues.Sum(mapping => mapping.Value) + (accountDetail?.Value ?? 0)).GetValueOrDefault();
        }

        /// <summary>
        /// The manual line is dropped from the list and deleted before a BusinessAccount line is
        /// rebuilt from this detail. Its previous amounts are discarded, which is what
        /// DoesUserConfirmOverriding asked the user to accept.
        /// </summary>
        private void ReplaceBudgetLine(GLBudgetLine budgetLine, CWABBusinessAccountViewDetail viewDetail, GLBudgetEntry budgetGraph, ICollection<GLBudgetLine> budgetLines)
        {
            budgetLines.Remove(budgetLine);
            loadToBudgetService.DeleteBudgetLine(budgetGraph, budgetLine);
            var accountDetails = businessAccountProvider.GetBusinessAccountDetails(viewDetail.NoteId);
            var newBudgetLine = CreateNewBudgetLine(budgetGraph, viewDetail, accountDetails);
            budgetLines.Add(newBudgetLine);
        }

        /// <summary>
        /// For a period with no account detail, the amount comes only from the other sources'
        /// values.
        /// </summary>
        private void UpdateBudgetLineDetail(GLBudgetEntry budgetGraph, CWABBusinessAccountViewDetail viewDetail, GLBudgetLineDetail budgetLineDetail)
        {
            var accountDetail = businessAccountProvider.GetBusinessAccountDetail(viewDetail.NoteId, budgetLineDetail.FinPeriodID);

            budgetLineDetail.Amount = GetBudgetLineAmount(viewDetail, budgetLineDetail, accountDetail);
            budgetGraph.Allocations.Update(budgetLineDetail);

            loadToBudgetService.InsertBudgetDistributionMapping(accountDetail?.RefNoteId, accountDetail?.NoteId, "BusinessAccountDetail", accountDetail?.Value, finPeriodId: accountDetail?.FinPeriodId, item: viewDetail.Item, businessAccount: viewDetail.BusinessAccountId);
        }

        /// <summary>
        /// The budget graph's filter branch is set to the detail's branch before the line is
        /// inserted.
        /// </summary>
        private GLBudgetLine CreateNewBudgetLine(GLBudgetEntry budgetGraph, CWABBusinessAccountViewDetail viewDetail, IEnumerable<CWABBusinessAccountDetail> accountDetails)
        {
            budgetGraph.Filter.Current.BranchID = viewDetail.BranchId;
            var budgetLine = InsertBudgetLine(budgetGraph, viewDetail);

            loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, viewDetail.NoteId, "BusinessAccount", viewDetail.Amount, item: viewDetail.Item, businessAccount: viewDetail.BusinessAccountId);
            accountDetails.ForEach(accountDetail => InsertBudgetLineDetail(budgetGraph, budgetLine, accountDetail, viewDetail));

            UpdateBusinessAccountViewDetailStatus(viewDetail);

            return budgetLine;
        }

        /// <summary>
        /// The status change is persisted immediately for this row alone, separately from the
        /// budget graph's persist.
        /// </summary>
        private void UpdateBusinessAccountViewDetailStatus(CWABBusinessAccountViewDetail viewDetail)
        {
            viewDetail.Status = "Loaded";
            Base.BusinessAccountViewDetails.Update(viewDetail);
            Base.BusinessAccountViewDetails.Cache.PersistUpdated(viewDetail);
        }

        /// <summary>
        /// Inserts one detail per account detail, carrying that detail's value and financial
        /// period, plus its mapping.
        /// </summary>
        private void InsertBudgetLineDetail(GLBudgetEntry budgetGraph, GLBudgetLine budgetLine, CWABDistributionDetailEntityBase accountDetail, CWABBusinessAccountViewDetail viewDetail)
        {
            var budgetLineDetail = LoadToBudgetService.CreateBudgetLineDetail(budgetLine, accountDetail.Value, accountDetail.FinPeriodId);
            budgetGraph.Allocations.Insert(budgetLineDetail);

            loadToBudgetService.InsertBudgetDistributionMapping(accountDetail.RefNoteId, accountDetail.NoteId, "BusinessAccountDetail", accountDetail.Value, finPeriodId: accountDetail.FinPeriodId, item: viewDetail.Item, businessAccount: viewDetail.BusinessAccountId);
        }

        /// <summary>
        /// The source type is set before Insert. The instance returned by the cache is used
        /// afterwards, since its NoteID is what the mappings reference.
        /// </summary>
        private GLBudgetLine InsertBudgetLine(GLBudgetEntry budgetGraph, CWABBusinessAccountViewDetail viewDetail)
        {
            var budgetLine = CreateBudgetLine(viewDetail);
            var budgetLineExt = budgetLine.GetExtension<CWABGroupGlBudgetLine>();
            budgetLineExt.UsrCWABSourceType = "BusinessAccount";
            budgetLine = budgetGraph.BudgetArticles.Insert(budgetLine);

            return budgetLine;
        }

        /// <summary>
        /// FinYear is not set here; only account, subaccount, branch, ledger and amount come from
        /// the view detail and filter.
        /// </summary>
        private GLBudgetLine CreateBudgetLine(CWABBusinessAccountViewDetail viewDetail)
        {
            return new GLBudgetLine
            {
                AccountID = viewDetail.AccountId,
                SubID = viewDetail.SubId,
                BranchID = viewDetail.BranchId,
                LedgerID = Base.Filter.Current.LedgerId,
                Amount = viewDetail.Amount,
            };
        }

        /// <summary>
        /// Returns true with no prompt when no matching line is of type "Manually". Otherwise the
        /// service shows the affected lines and returns the user's answer.
        /// </summary>
        private bool DoesUserConfirmOverriding(IEnumerable<GLBudgetLine> budgetLines, IEnumerable<CWABBusinessAccountViewDetail> viewDetails)
        {
            var filter = Base.Filter.Current;
            var filteredBudgetLines = budgetLines.Where(line => line.FinYear == filter.FiscalYear && 
                                                                line.LedgerID == filter.LedgerId).ToList();

            var manuallyCreatedLines = new List<GLBudgetLine>();
            foreach (var viewDetail in viewDetails)
            {
                var budgetLine = filteredBudgetLines.FirstOrDefault(line =>
                    line.AccountID == viewDetail.AccountId &&
                    line.SubID == viewDetail.SubId &&
                    line.BranchID == viewDetail.BranchId &&
                    line.FinYear == filter.FiscalYear &&
                    line.LedgerID == filter.LedgerId);

                if (budgetLine != null)
                {
                    var groupLineExt = budgetLine.GetExtension<CWABGroupGlBudgetLine>();
                    if (groupLineExt.UsrCWABSourceType == "Manually")
                    {
                        manuallyCreatedLines.Add(budgetLine);
                    }
                }
            }

            var result = !manuallyCreatedLines.Any() ||
                         loadToBudgetService.DoesUserConfirmOperation(manuallyCreatedLines, Base.BusinessAccountViewDetails);

            return result;
        }

        /// <summary>
        /// Joins mappings to business account details so that only mappings for the given financial
        /// period and for the sources listed in sourceMappings' reference notes are returned.
        /// </summary>
        private IEnumerable<CWABBudgetDistributionMapping> GetExistingValues(GLBudgetLineDetail budgetLineDetail, IEnumerable<CWABBudgetDistributionMapping> sourceMappings)
        {
            var existingValues = SelectFrom<CWABBudgetDistributionMapping>
                .InnerJoin<CWABBusinessAccountDetail>
                .On<CWABBudgetDistributionMapping.refNoteId.IsEqual<CWABBusinessAccountDetail.noteId>>
                .Where<CWABDistributionDetailEntityBase.finPeriodId.IsEqual<@P.AsString>
                    .And<CWABBudgetDistributionMapping.sourceNoteId.IsIn<@P.AsGuid>>>
                .View
                .Select(Base, budgetLineDetail.FinPeriodID, sourceMappings.Select(mapping => mapping.RefNoteId).ToArray())
                .FirstTableItems.ToList();

            return existingValues;
        }

        /// <summary>
        /// The first mapping referencing the view detail gives the budget line's note. All mappings
        /// with that source note are then returned; with no mapping, the query runs with a null
        /// parameter.
        /// </summary>
        private IEnumerable<CWABBudgetDistributionMapping> GetSourceMappings(BaseCache viewDetail)
        {
            var transactionMapping = loadToBudgetService.GetBudgetDistributionMappingsByRefNote(viewDetail.NoteId).FirstOrDefault();
            var sourceMappings = SelectFrom<CWABBudgetDistributionMapping>
                .Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<@P.AsGuid>>
                .View
                .Select(Base, transactionMapping?.SourceNoteId)
                .FirstTableItems;
            return sourceMappings;
        }

        /// <summary>
        /// Filters in memory over every mapping selected through Base, trimming the type on both
        /// sides before comparing.
        /// </summary>
        private IEnumerable<CWABBudgetDistributionMapping> GetRelatedBudgetDistributionMappings(string type, Guid? sourceNoteId, Guid? refNoteId)
        {
            return Base.Select<CWABBudgetDistributionMapping>().Where(mapping => mapping.Type.TrimEnd() == type.TrimEnd() &&
                                                                                 mapping.SourceNoteId == sourceNoteId &&
                                                                                 mapping.RefNoteId != refNoteId);
        }

        /// <summary>
        /// Returns mappings flagged WasDeleted whose reference note is one of the given ids.
        /// </summary>
        private List<CWABBudgetDistributionMapping> GetDeletedMappings(IEnumerable<Guid?> refNoteIds)
        {
            var deletedMappings = SelectFrom<CWABBudgetDistributionMapping>
                                .Where<CWABBudgetDistributionMapping.wasDeleted.IsEqual<True>
                                        .And<CWABBudgetDistributionMapping.refNoteId.IsIn<@P.AsGuid>>>
                                .View
                                .Select(Base, refNoteIds.ToArray())
                                .FirstTableItems.ToList();

            return deletedMappings;
        }

        #endregion
    }
}
