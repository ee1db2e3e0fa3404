/*
 * Extends the event maintenance graph so that each event's "Extended" detail values are summed per
 * account and spread over GL budget lines and their per-period details. Distribution mapping
 * records pair a budget line's NoteID (SourceNoteId) with an event's NoteId (RefNoteId) and store
 * that event's total and per-period share. Loading saves the events, asks before overwriting
 * manual budget lines, and reverts earlier mappings in this graph. It then fills the budget in a
 * long operation that runs on a fresh event graph. Row handlers keep the mappings in step when an
 * event is edited, deleted or rescheduled into new periods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.DataTransferObjects;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Services;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.GraphExtensions
{
    /// <summary>
    /// Works on the base graph's Filter, Events and EventDetails views. Every budget change passes
    /// either through a GLBudgetEntry graph or through this extension's own line and detail views.
    /// </summary>
    public class CWABEventMaintLoadExt : PXGraphExtension<CWABEventMaint>
    {
        #region Fields
        /// <summary>
        /// Enabled only while at least one event is not in "Load" status (see
        /// SetLoadToBudgetEnabled).
        /// </summary>
        public PXAction<CWABEventFilter> CWABLoadToBudget;

        /// <summary>
        /// Mapping rows link budget lines to events. They are deleted or flagged through this view,
        /// so the changes are saved with the event graph.
        /// </summary>
        public
            FbqlSelect<SelectFromBase<CWABBudgetDistributionMapping, TypeArrayOf<IFbqlJoin>.Empty>,
                CWABBudgetDistributionMapping>.View CWABBudgetDistributionMapping;

        /// <summary>
        /// Used to change budget lines directly when no budget graph is passed, as when an event
        /// row is deleted.
        /// </summary>
        public FbqlSelect<SelectFromBase<GLBudgetLine, TypeArrayOf<IFbqlJoin>.Empty>, GLBudgetLine>.View CWABLines;

        public
            FbqlSelect<SelectFromBase<GLBudgetLineDetail, TypeArrayOf<IFbqlJoin>.Empty>, GLBudgetLineDetail>.View
            CWABLinesDetails;

        /// <summary>
        /// Created in Initialize, so it is null until the extension is initialized.
        /// </summary>
        private LoadToBudgetService loadToBudgetService;

        /// <summary>
        /// Holds the new start and end periods that the reschedule dialog asks for.
        /// </summary>
        public PXFilter<CWABRescheduleEventFilter> CWABRescheduleFilter;
        public PXAction<CWABEvent> CWABRescheduleEvent;
        #endregion

        public override void Initialize()
        {
            // Bound to the base graph, so its lookups read through this graph's context.
            loadToBudgetService = new LoadToBudgetService(Base);
        }

        #region Actions

        [PXUIField(DisplayName = "Load To Budget", MapEnableRights = PXCacheRights.Select,
            MapViewRights = PXCacheRights.Select)]
        [PXProcessButton]
        public virtual IEnumerable cWABLoadToBudget(PXAdapter adapter)
        {
            // Saves pending event edits before loading, because the load later runs on a new graph
            // that reads stored data.
            Base.Persist();
            // Takes every event the view returns, not only the current one.
            var events = Base.Events.SelectMain().ToList();
            LoadToBudgetAction(events);
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Reschedule", MapEnableRights = PXCacheRights.Select,
            MapViewRights = PXCacheRights.Select)]
        [PXLookupButton]
        public virtual IEnumerable cWABRescheduleEvent(PXAdapter adapter)
        {
            // Captured before the dialog opens, so the event being rescheduled is the one that was
            // current when the button was pressed.
            CWABEvent currentLine = Base.Events.Current;
            CWABRescheduleEventFilter rescheduleFilter = CWABRescheduleFilter.Current;
            // The dialog result is positive only when the user confirms. Any other answer leaves
            // the event unchanged.
            if (AreDatesEntered())
            {
                // The copy is inserted before the old row is deleted, so the detail values can
                // still be read from the old event's details.
                CWABEvent newLine = InsertNewEventLine(currentLine, rescheduleFilter);
                InsertEventDetailsCopy(currentLine, newLine);
                // This delete runs the RowDeleting and RowDeleted handlers below. They reject the
                // delete if a mapped line is not on hold, and otherwise revert the old event's
                // budget amounts.
                Base.Events.Cache.Delete(currentLine);
                Base.Persist();
                // Only the rescheduled event is loaded, not every event in the view.
                LoadToBudgetAction(new List<CWABEvent>{ newLine });
            }

            return adapter.Get();
        }

        #endregion

        #region Event Handlers

        protected virtual void _(Events.RowSelected<CWABEvent> args)
        {
            CWABEvent row = args.Row;

            // Status is compared after TrimEnd, so trailing padding does not matter. A null status
            // counts as not "New" and also locks the period fields.
            if (row != null && !string.Equals(row.Status?.TrimEnd(), "New"))
            {
                PXUIFieldAttribute.SetEnabled<CWABEvent.startFinPeriodId>(args.Cache, row, false);
                PXUIFieldAttribute.SetEnabled<CWABEvent.endFinPeriodId>(args.Cache, row, false);
            }

            // Runs on every row render, so the button state follows the statuses of all events,
            // not only the current row.
            SetLoadToBudgetEnabled();
        }

        protected virtual void _(Events.RowUpdating<CWABEvent> args)
        {
            CWABEvent oldRow = args.Row;
            CWABEvent newRow = args.NewRow;
            // Edits to a loaded event whose status is left as it was mark it "Updated". When the
            // edit itself changes the status, no mark is set, as when loading sets "Load".
            if (string.Equals(oldRow?.Status?.TrimEnd(), "Load") &&
                string.Equals(oldRow.Status?.TrimEnd(), newRow?.Status?.TrimEnd()))
            {
                newRow.Status = "Updated";
            }
        }

        public virtual void _(Events.RowUpdated<CWABEvent> args)
        {
            CWABEvent row = args.Row;
            // A change to any of these four fields moves the event's budget target. Its mappings
            // are then flagged instead of reverted here.
            if (row.SubaccountId != args.OldRow.SubaccountId || row.BranchId != args.OldRow.BranchId ||
                row.StartFinPeriodId != args.OldRow.StartFinPeriodId || row.EndFinPeriodId != args.OldRow.EndFinPeriodId)
            {
                List<CWABBudgetDistributionMapping> budgetDistributionMappings
                    = loadToBudgetService.GetBudgetDistributionMappingsByRefNote(row.NoteId);
                // When the event has no mappings, nothing is updated.
                if (budgetDistributionMappings.Any())
                {
                    foreach (CWABBudgetDistributionMapping mapping in budgetDistributionMappings)
                    {
                        mapping.WasDeleted = true;
                        CWABBudgetDistributionMapping.Update(mapping);
                    }
                }
            }
        }

        protected virtual void _(Events.RowSelected<CWABEventFilter> args)
        {
            SetLoadToBudgetEnabled();
        }

        /// <summary>
        /// Blocks the delete with an exception when any mapped budget line has a status other than
        /// "On Hold". A null status, or a missing extension, is allowed. A status of only spaces
        /// trims to "" and is rejected.
        /// </summary>
        protected virtual void _(Events.RowDeleting<CWABEvent> args)
        {
            CWABEvent row = args.Row;
            List<CWABBudgetDistributionMapping> budgetDistributionMappings
                = loadToBudgetService.GetBudgetDistributionMappingsByRefNote(row.NoteId);
            if (budgetDistributionMappings.Any())
            {
                foreach (CWABBudgetDistributionMapping mapping in budgetDistributionMappings)
                {
                    GLBudgetLine line = loadToBudgetService.GetBudgetLineByNoteId(mapping.SourceNoteId);
                    if (line != null)
                    {
                        CWABGLBudgetLineExt lineExt = line.GetExtension<CWABGLBudgetLineExt>();
                        if (!(string.Equals(lineExt?.UsrCWABStatus?.TrimEnd(), "On Hold") ||
                              lineExt?.UsrCWABStatus?.TrimEnd() == null))
                        {
                            throw new PXException("Related budget line is not in On Hold status.");
                        }
                    }
                }
            }
        }

        protected virtual void _(Events.RowDeleted<CWABEvent> args)
        {
            // This handler runs only after RowDeleting has accepted the delete, so every mapped
            // line is on hold or has no status.
            CWABEvent @event = args.Row;
            List<CWABBudgetDistributionMapping> budgetDistributionMappings =
                loadToBudgetService.GetBudgetDistributionMappingsByRefNote(@event.NoteId);
            if (budgetDistributionMappings.Any())
            {
                foreach (CWABBudgetDistributionMapping mapping in budgetDistributionMappings)
                {
                    GLBudgetLine line = loadToBudgetService.GetBudgetLineByNoteId(mapping.SourceNoteId);
                    if (line != null)
                    {
                        // No budget graph is passed, so CleanBudgetLine changes the line through
                        // this graph's CWABLines views.
                        CleanBudgetLine(line, @event, mapping);
                    }

                    // The mapping is deleted even when its budget line no longer exists.
                    CWABBudgetDistributionMapping.Delete(mapping);
                }
            }
        }

        #endregion

        #region Reschedule

        private bool AreDatesEntered()
        {
            // AskExt shows the filter dialog and returns the user's answer.
            return CWABRescheduleFilter.AskExt().IsPositive();
        }

        private CWABEvent InsertNewEventLine(CWABEvent line, CWABRescheduleEventFilter rescheduleFilter)
        {
            // Starts from a cache copy of the old event, so every field not reset below carries
            // over.
            CWABEvent newLine = (CWABEvent)Base.Events.Cache.CreateCopy(line);
            newLine.StartFinPeriodId = rescheduleFilter.StartFinPeriodId;
            newLine.EndFinPeriodId = rescheduleFilter.EndFinPeriodId;
            // EventId and NoteId are cleared so that the insert treats the row as a new event and
            // not as the old one.
            newLine.EventId = null;
            newLine.BusinessAccountId = line.BusinessAccountId;
            // Trims the code, including any leading spaces, before the new row is inserted.
            newLine.EventCd = line.EventCd.Trim();
            newLine.Status = "New";
            newLine.NoteId = null;

            // Returns the inserted row, whose NoteId is the one InsertEventDetailsCopy matches
            // details against.
            return Base.Events.Insert(newLine);
        }

        private void InsertEventDetailsCopy(CWABEvent currentLine, CWABEvent newLine)
        {
            // Both lists are read from EventDetails after the new event is inserted. Any details
            // created for the new event are therefore already in the view.
            List<CWABEventDetail> currentDetails = Base.EventDetails.SelectMain()
                .Where(detail => detail.RefNoteId == currentLine.NoteId).ToList();
            List<CWABEventDetail> newDetails = Base.EventDetails.SelectMain()
                .Where(detail => detail.RefNoteId == newLine.NoteId).ToList();

            currentDetails.ForEach(detail =>
            {
                // Pairs details by account and trimmed type. SingleOrDefault throws if the new
                // event has two details with the same pair.
                CWABEventDetail newDetail = newDetails.SingleOrDefault(eventDetail =>
                    eventDetail.Account == detail.Account && eventDetail.Type.Trim() == detail.Type.Trim());
                // Only details that already exist for the new event get values. An old detail with
                // no match is not copied.
                if (newDetail != null)
                {
                    newDetail.Value = detail.Value;
                    Base.EventDetails.Update(newDetail);
                }
            });
        }

        #endregion


        #region Load To Budget

        private void LoadToBudgetAction(List<CWABEvent> events)
        {
            // The budget graph is set to the filter's fiscal year and ledger, and the same
            // instance is passed on into the long operation.
            GLBudgetEntry budgetGraph =
                LoadToBudgetService.PrepareBudgetGraph(Base.Filter.Current.FiscalYear, Base.Filter.Current.LedgerId);
            // Takes each branch once; with two events on branch 1 and one on branch 2, the IDs are
            // {1, 2}.
            IEnumerable<int?> branchIDs = events.Select(@event => @event.BranchId).Distinct();
            List<GLBudgetLine> budgetLines = LoadToBudgetService.GetBudgetLines(budgetGraph, branchIDs);
            if (DoesUserConfirmOverriding(budgetLines, events))
            {
                // Runs before the long operation, in this graph, so earlier loads are taken back
                // before new amounts go in.
                CleanExistingMappings(budgetLines, events, budgetGraph);
                PXLongOperation.StartOperation(Base, () =>
                {
                    // The long operation cannot use this graph, so a new event graph is made and
                    // given the same filter. This keeps the ledger and periods read by
                    // PerformLoadToBudget the same.
                    CWABEventMaint pluginGraph = PXGraph.CreateInstance<CWABEventMaint>();
                    CWABEventMaintLoadExt pluginGraphExt = pluginGraph.GetExtension<CWABEventMaintLoadExt>();
                    pluginGraph.Filter.Current = Base.Filter.Current;
                    pluginGraphExt.PerformLoadToBudget(budgetGraph, budgetLines, events);
                });
            }
        }

        private void SetLoadToBudgetEnabled()
        {
            // With no events, Any is false and the button is disabled.
            List<CWABEvent> selectedEvents = Base.Events.Select().FirstTableItems.ToList();

            bool isLoadToBudgetEnabled =
                selectedEvents.Any(selectedEvent => !string.Equals(selectedEvent.Status?.TrimEnd(), "Load"));
            CWABLoadToBudget.SetEnabled(isLoadToBudgetEnabled);
        }

        private void CleanBudgetLine(GLBudgetLine line, CWABEvent @event,
            CWABBudgetDistributionMapping currentEventMapping, GLBudgetEntry budgetEntry = null)
        {
            // Period IDs are compared as integers, so "202403" is 202403 and the range check is
            // numeric. A non-numeric ID makes int.Parse throw.
            IEnumerable<string> eventPeriods = Base.GetFinPeriods()
                .Select(period => int.Parse(period.FinPeriodID))
                .Where(
                    periodId => periodId >= int.Parse(@event.StartFinPeriodId) &&
                                periodId <= int.Parse(@event.EndFinPeriodId))
                .Select(period => period.ToString());
            List<GLBudgetLineDetail> details = loadToBudgetService.GetBudgetLineDetails(line)
                .Where(detail => detail.FinPeriodID.IsIn(eventPeriods)).ToList();

            // Other events still mapped to this line decide the path. If there are any, only this
            // event's share is subtracted. If there are none, the line and its details are
            // removed.
            if (DoesAnyMappingExist(line.NoteID, @event.NoteId))
            {
                // The amount to take back is the stored total; the cents it leaves over the rounded
                // per-period value go back on the periods as loading put them. Example: 100 over 3
                // details takes back 33.34, 33.33 and 33.33.
                decimal totalValue = DecimalHelper.Round(currentEventMapping.Value, 2);
                decimal periodAmount = DecimalHelper.Round(currentEventMapping.PeriodValue, 2);
                // The remainder's sign sets the order of the details. For periods 202401 to 202403
                // a negative remainder takes them as 202403, 202402, 202401, and any other value
                // takes them as 202401, 202402, 202403.
                int remainder = PeriodRounder.GetPeriodRemainder(totalValue, periodAmount, details.Count);
               
                IOrderedEnumerable<GLBudgetLineDetail> orderedDetails = remainder < 0
                    ? details.OrderByDescending(detail => detail.FinPeriodID)
                    : details.OrderBy(detail => detail.FinPeriodID);

                // The remainder is passed by ref, so each detail uses up part of it and later
                // details see what is left.
                orderedDetails.ForEach(detail => RevertBudgetLineDetail(detail, budgetEntry, periodAmount, ref remainder));
                // The total is already rounded to two places, so this second Round leaves the
                // value unchanged.
                RevertBudgetLine(line, DecimalHelper.Round(totalValue, 2), budgetEntry);
            }
            else if (budgetEntry != null)
            {
                budgetEntry.Allocations.Cache.DeleteAll(details);
                budgetEntry.BudgetArticles.Delete(line);
            }
            else
            {
                CWABLinesDetails.Cache.DeleteAll(details);
                CWABLines.Delete(line);
            }
        }

        private void PerformLoadToBudget(GLBudgetEntry budgetGraph, ICollection<GLBudgetLine> budgetLines,
            List<CWABEvent> events)
        {
            // Periods are read once here and shared by every event and account in the run.
            List<FinPeriod> periods = Base.GetFinPeriods().ToList();
            // Events run in list order over the same budgetLines collection, so a line that one
            // event creates can be found by a later event.
            events.ForEach(@event => ProcessEvent(budgetGraph, budgetLines, periods, @event));
            // The budget graph is saved before the events, so the budget lines are stored before
            // the event statuses and mappings are saved.
            budgetGraph.Persist();
            Base.Actions.PressSave();
            CWABLoadToBudget.SetEnabled(false);
        }

        private void CleanExistingMappings(ICollection<GLBudgetLine> budgetLines,
            IReadOnlyCollection<CWABEvent> events, GLBudgetEntry budgetEntry)
        {
            // Collects the mappings of all the events before any reverting starts.
            List<CWABBudgetDistributionMapping> deletedLines = new ();
            events.ForEach(@event => deletedLines.AddRange(loadToBudgetService.GetBudgetDistributionMappingsByRefNote(@event.NoteId)));

            deletedLines.ForEach(deletedLine =>
            {
                List<GLBudgetLine> deletedLineBudgetLines = budgetLines
                    .Where(line => line.NoteID == deletedLine.SourceNoteId)
                    .ToList();

                if (deletedLineBudgetLines.Any())
                {
                    deletedLineBudgetLines.ForEach(budgetLine =>
                    {
                        // Every mapping was fetched by one of these events' NoteIds, so First
                        // finds the event that owns it.
                        var currentEvent = events.First(@event => @event.NoteId == deletedLine.RefNoteId);
                        CleanBudgetLine(budgetLine, currentEvent, deletedLine, budgetEntry);
                    });
                }

                CWABBudgetDistributionMapping.Delete(deletedLine);
            });
            // The long operation saves a new graph, so the mapping deletes are written here.
            CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Delete);
        }

        private bool DoesAnyMappingExist(Guid? sourceNoteId, Guid? refNoteId)
        {
            // True when any event other than refNoteId still has a mapping on the budget line.
            return GetExistingMappings(sourceNoteId, refNoteId).Any();
        }

        private void ProcessEvent(GLBudgetEntry budgetGraph, ICollection<GLBudgetLine> budgetLines,
            IReadOnlyCollection<FinPeriod> periods, CWABEvent @event)
        {
            // Takes the integer IDs of the periods that fall within the event's start and end
            // periods, inclusive.
            List<int> eventPeriods = periods
                .Select(period => int.Parse(period.FinPeriodID))
                .Where(
                    periodId => periodId >= int.Parse(@event.StartFinPeriodId) &&
                                periodId <= int.Parse(@event.EndFinPeriodId))
                .ToList();

            // Only details of type "Extended" that have an account and belong to this event are
            // loaded.
            List<CWABEventDetail> details = Base.EventDetails.Select().FirstTableItems
                .Where(detail => detail.Type?.TrimEnd() == "Extended" && detail.Account != null &&
                                 detail.RefNoteId == @event.NoteId)
                .ToList();

            // One group per account. Two details for account 4000 worth 600 and 300 over three
            // periods give Amount 900 and PeriodValue 300 in CreateAccountEvent.
            IEnumerable<IGrouping<int?, CWABEventDetail>> accountDetails = details.GroupBy(detail => detail.Account);

            List<AccountEvent> accountEvents = accountDetails
                .Select(accountDetails => CreateAccountEvent(accountDetails, @event, eventPeriods)).ToList();
            accountEvents.ForEach(accountEvent =>
                ProcessAccountEvent(budgetGraph, budgetLines, periods, @event, accountEvent, eventPeriods));
        }

        private void ProcessAccountEvent(GLBudgetEntry budgetGraph, ICollection<GLBudgetLine> budgetLines,
            IReadOnlyCollection<FinPeriod> periods, CWABEvent @event,
            AccountEvent accountEvent, IReadOnlyCollection<int> eventPeriods)
        {
            GLBudgetLine budgetLine = GetBudgetLine(budgetLines, @event, accountEvent);

            // No match among the loaded lines means a new line is created. A matching line is
            // changed only when its status is empty or "On Hold".
            if (budgetLine != null)
            {
                CWABGLBudgetLineExt lineExt = budgetLine.GetExtension<CWABGLBudgetLineExt>();
                if (string.IsNullOrEmpty(lineExt.UsrCWABStatus?.TrimEnd()) ||
                    lineExt.UsrCWABStatus?.TrimEnd() == "On Hold")
                {
                    CWABGroupGlBudgetLine budgetLineExt = budgetLine.GetExtension<CWABGroupGlBudgetLine>();
                    // Fetched for every matching line, but only the "SubledgerGroup" case uses it.
                    List<GLBudgetLineDetail> detail =
                        loadToBudgetService.GetBudgetLineDetails(budgetLine, budgetGraph, accountEvent.AccountId,
                            accountEvent.SubaccountId, accountEvent.BranchId).ToList();
                    // A source type other than the two listed, including null, leaves the line
                    // unchanged.
                    switch (budgetLineExt?.UsrCWABSourceType)
                    {
                        case "Manually":
                            // A manual line is discarded and rebuilt from the event alone.
                            // DoesUserConfirmOverriding asked about this earlier.
                            ReplaceBudgetLine(budgetGraph, @event, accountEvent, periods, eventPeriods, budgetLine, budgetLines);
                            break;
                        case "SubledgerGroup":
                            // A line already built from events is added to, so earlier events'
                            // shares stay on it.
                            CalculateBudgetLine(budgetGraph, @event,
                                accountEvent, eventPeriods, budgetLine, detail);
                            break;
                    }
                }
            }
            else
            {
                CreateNewBudgetLine(budgetGraph, budgetLines, periods, @event, accountEvent,
                    eventPeriods);
            }
        }

        private void CreateNewBudgetLine(GLBudgetEntry budgetGraph, ICollection<GLBudgetLine> budgetLines,
            IReadOnlyCollection<FinPeriod> periods,
            CWABEvent @event, AccountEvent accountEvent, IReadOnlyCollection<int> eventPeriods)
        {
            // The branch is set on the budget graph's filter before the insert.
            budgetGraph.Filter.Current.BranchID = @event.BranchId;
            var budgetLine =
                loadToBudgetService.InsertBudgetLine(budgetGraph, accountEvent, Base.Filter.Current.LedgerId,
                    "SubledgerGroup");
            // The mapping records this event's full amount and per-period value. CleanBudgetLine
            // later reads them to take the share back.
            loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, @event.NoteId, "SubledgerGroup",
                accountEvent.Amount, accountEvent.PeriodValue, null, @event.Item, @event.BusinessAccountId);
            decimal periodValue = PeriodRounder.GetRoundedPeriodValue(accountEvent.PeriodValue ?? 0);
            // The remainder is computed from the amount on the inserted line and the rounded
            // per-period value, so the inserted details add up to that line amount.
            int remainder = PeriodRounder.GetPeriodRemainder(budgetLine.Amount ?? 0, periodValue, eventPeriods.Count);

            IOrderedEnumerable<int> orderedPeriods = remainder < 0
                ? eventPeriods.OrderByDescending(period => period)
                : eventPeriods.OrderBy(period => period);

            // Inserts one detail for each period of the event, using up the remainder by ref.
            orderedPeriods.ForEach(eventPeriod =>
                InsertBudgetLineDetail(budgetGraph, periods, ref remainder, eventPeriod, budgetLine, periodValue));

            if ((@event.Status?.TrimEnd() ?? string.Empty) != "Load")
            {
                // Sets "Load" through Update, and Current is set first. The RowUpdating handler
                // sees a status change and so does not mark the event "Updated".
                @event.Status = "Load";
                Base.Events.Current = @event;
                Base.Events.Update(@event);
            }

            // Added so that a later account or event in the same run finds this line and does not
            // create another.
            budgetLines.Add(budgetLine);
        }

        private void CalculateBudgetLine(GLBudgetEntry budgetGraph, CWABEvent @event, AccountEvent accountEvent,
            IReadOnlyCollection<int> eventPeriods, GLBudgetLine budgetLine,
            IReadOnlyCollection<GLBudgetLineDetail> budgetLineDetails)
        {
            // The other events' shares on this line. The line total is rebuilt from them plus this
            // event's amount.
            List<CWABBudgetDistributionMapping> eventGlMappings =
                GetExistingMappings(budgetLine.NoteID, @event.NoteId).ToList();
            // With other events' mappings of 500 and 200 and a new amount of 300, the line becomes
            // 1000.
            decimal? newLineAmount = eventGlMappings.Sum(mapping => mapping.Value) + accountEvent.Amount;
            loadToBudgetService.UpdateBudgetLine(budgetGraph, budgetLine, newLineAmount, "SubledgerGroup");
            loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, @event.NoteId, "SubledgerGroup",
                accountEvent.Amount, accountEvent.PeriodValue, null, @event.Item, @event.BusinessAccountId);
            decimal lineAmount = DecimalHelper.Round(accountEvent.Amount, 2);
            decimal periodAmount = DecimalHelper.Round(accountEvent.PeriodValue ?? 0, 2);
            int remainder = PeriodRounder.GetPeriodRemainder(lineAmount, periodAmount, eventPeriods.Count);

            IOrderedEnumerable<GLBudgetLineDetail> orderedDetails = remainder < 0
                ? budgetLineDetails.OrderByDescending(detail => detail.FinPeriodID)
                : budgetLineDetails.OrderBy(detail => detail.FinPeriodID);

            // Only details whose period is within the event range get the per-period amount added.
            // The rest keep their amounts and use none of the remainder.
            orderedDetails.ForEach(budgetLineDetail =>
                UpdateBudgetLineDetail(budgetGraph, eventPeriods, budgetLineDetail, periodAmount, ref remainder));
            // The remainder left after updating is passed on, so periods that had no detail get
            // new ones with the cents still owed.
            AddNewDetails(eventPeriods, budgetLineDetails, budgetLine, remainder, periodAmount, budgetGraph);

            if ((@event.Status?.TrimEnd() ?? string.Empty) != "Load")
            {
                @event.Status = "Load";
                Base.Events.Current = @event;
                Base.Events.Update(@event);
            }

            // Keeps the allocated amount equal to the new line total.
            budgetLine.AllocatedAmount = budgetLine.Amount;
            budgetGraph.BudgetArticles.Update(budgetLine);
        }

        private void ReplaceBudgetLine(GLBudgetEntry budgetGraph, CWABEvent @event, AccountEvent accountEvent,
            IReadOnlyCollection<FinPeriod> periods, IReadOnlyCollection<int> eventPeriods, GLBudgetLine budgetLine, ICollection<GLBudgetLine> budgetLines)
        {
            // The line is taken out of the local list before it is deleted, so later lookups in
            // this run cannot return it.
            budgetLines.Remove(budgetLine);
            loadToBudgetService.DeleteBudgetLine(budgetGraph, budgetLine);
            CreateNewBudgetLine(budgetGraph, budgetLines, periods, @event, accountEvent, eventPeriods);
        }

        private void RevertBudgetLine(GLBudgetLine line, decimal? amount, GLBudgetEntry budgetEntry)
        {
            // A null Amount on either side leaves the result null.
            line.Amount = line.Amount - amount;

            if (budgetEntry != null)
            {
                budgetEntry.BudgetArticles.Update(line);
            }
            else
            {
                CWABLines.Update(line);
            }
        }

        private void RevertBudgetLineDetail(GLBudgetLineDetail detail, GLBudgetEntry budgetEntry, decimal periodAmount, ref int remainder)
        {
            decimal periodValue = periodAmount;
            // Adjusts the per-period amount using the shared remainder, which changes for the
            // details that follow.
            PeriodRounder.SetPeriodAmountAccordingRemainder(ref periodValue, ref remainder);
            detail.Amount = detail.Amount - periodValue;

            if (budgetEntry != null)
            {
                budgetEntry.Allocations.Update(detail);
            }
            else
            {
                CWABLinesDetails.Update(detail);
            }
        }

        private void AddNewDetails(IEnumerable<int> eventPeriods, IEnumerable<GLBudgetLineDetail> existingDetails, GLBudgetLine budgetLine, int remainder,
            decimal periodValue, GLBudgetEntry budgetGraph)
        {
            var periods = Base.GetFinPeriods().ToList();
            // Keeps only event periods that have no existing detail. Periods are compared as
            // strings, so "202403" matches 202403.
            List<int> newPeriods = eventPeriods
                .Where(period => period.ToString().IsNotIn(existingDetails.Select(detail => detail.FinPeriodID)))
                .ToList();

            // The same sign rule as elsewhere: a negative remainder takes the new periods from the
            // latest to the earliest.
            IOrderedEnumerable<int> orderedPeriods = remainder < 0
                ? newPeriods.OrderByDescending(period => period)
                : newPeriods.OrderBy(period => period);

            orderedPeriods.ForEach(period => InsertBudgetLineDetail(budgetGraph, periods, ref remainder, period, budgetLine, periodValue));
        }

        private bool DoesUserConfirmOverriding(IEnumerable<GLBudgetLine> budgetLines,
            IEnumerable<CWABEvent> events)
        {
            CWABEventFilter filter = Base.Filter.Current;
            // Only lines in the filter's fiscal year and ledger are checked for overwriting.
            budgetLines = budgetLines.Where(line => line.FinYear == filter.FiscalYear && line.LedgerID == filter.LedgerId);
            var existingBudgetLines = new List<GLBudgetLine>();

            foreach (CWABEvent @event in events)
            {
                var details = Base.EventDetails.Select().FirstTableItems
                    .Where(detail => detail.Type?.TrimEnd() == "Extended" && detail.Account != null &&
                                     detail.RefNoteId == @event.NoteId).ToList();
                // Each detail adds the manual lines for its account and the event's subaccount.
                // Two details on one account add the same lines twice.
                details.ForEach(detail =>
                    existingBudgetLines.AddRange(GetExistingBudgetLines(detail.Account, @event.SubaccountId,
                        budgetLines)));
            }

            // With no manual lines at stake, the load goes ahead without asking. Otherwise the
            // service decides from the user's answer.
            bool doesEventConfirmOperation = !existingBudgetLines.Any() ||
                                             loadToBudgetService.DoesUserConfirmOperation(existingBudgetLines,
                                                 Base.Events);

            return doesEventConfirmOperation;
        }

        private static IEnumerable<GLBudgetLine> GetExistingBudgetLines(int? accountId, int? subId,
            IEnumerable<GLBudgetLine> budgetLines)
        {
            // Evaluated lazily: the filter and the extension reads run only when the caller
            // enumerates the results.
            IEnumerable<GLBudgetLine> existingLines = budgetLines.Where(line =>
                line.AccountID == accountId && line.SubID == subId);
            foreach (GLBudgetLine line in existingLines)
            {
                CWABGroupGlBudgetLine budgetLineExt = line.GetExtension<CWABGroupGlBudgetLine>();
                // Only lines marked "Manually" count, because those are the lines
                // ReplaceBudgetLine would rebuild.
                if (budgetLineExt.UsrCWABSourceType == "Manually")
                {
                    yield return line;
                }
            }
        }

        private IEnumerable<CWABBudgetDistributionMapping> GetExistingMappings(Guid? sourceNoteId, Guid? refNoteId)
        {
            // Mappings on budget line sourceNoteId from every event except refNoteId.
            return SelectFrom<CWABBudgetDistributionMapping>
                .Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<P.AsGuid>
                    .And<CWABBudgetDistributionMapping.refNoteId.IsNotEqual<P.AsGuid>>>
                .View.Select(Base, sourceNoteId, refNoteId).FirstTableItems;
        }

        private static void InsertBudgetLineDetail(GLBudgetEntry budgetGraph,
            IEnumerable<FinPeriod> periods, ref int remainder, int eventPeriod,
            GLBudgetLine budgetLine, decimal periodValue)
        {
            decimal amount = periodValue;
            // The period is matched by its string ID. When no period matches, a null period ID
            // goes to the new detail.
            FinPeriod period = periods.SingleOrDefault(finPeriod => finPeriod.FinPeriodID == eventPeriod.ToString());
            PeriodRounder.SetPeriodAmountAccordingRemainder(ref amount, ref remainder);
            GLBudgetLineDetail budgetLineDetail =
                LoadToBudgetService.CreateBudgetLineDetail(budgetLine, amount, period?.FinPeriodID);
            budgetGraph.Allocations.Insert(budgetLineDetail);
        }

        private static void UpdateBudgetLineDetail(GLBudgetEntry budgetGraph, IEnumerable<int> eventPeriods, GLBudgetLineDetail budgetLineDetail, decimal periodAmount, ref int remainder)
        {
            // Details outside the event's periods are skipped, and the remainder is left as it is.
            if (eventPeriods.Any(eventPeriod => budgetLineDetail.FinPeriodID == eventPeriod.ToString()))
            {
                decimal amount = periodAmount;
                PeriodRounder.SetPeriodAmountAccordingRemainder(ref amount, ref remainder);
                budgetLineDetail.Amount += amount;
                budgetGraph.Allocations.Update(budgetLineDetail);
            }
        }

        private static AccountEvent CreateAccountEvent(IGrouping<int?, CWABEventDetail> accountDetails,
            CWABEvent @event, IReadOnlyCollection<int> eventPeriods)
        {
            // PeriodValue is the unrounded average per period. Callers round it before they spread
            // it.
            return new AccountEvent
            {
                AccountId = accountDetails.Key,
                Amount = accountDetails.Sum(detail => detail.Value),
                SubaccountId = @event.SubaccountId,
                PeriodValue = accountDetails.Sum(detail => detail.Value) / eventPeriods.Count,
                BranchId = @event.BranchId
            };
        }

        private static GLBudgetLine GetBudgetLine(IEnumerable<GLBudgetLine> budgetLines, CWABEvent @event,
            AccountEvent accountEvent)
        {
            // A line must match on account, subaccount, branch, fiscal year and ledger. When
            // several match, the first in the list is used.
            GLBudgetLine budgetLine = budgetLines.FirstOrDefault(line =>
                line.AccountID == accountEvent.AccountId && line.SubID == accountEvent.SubaccountId &&
                line.BranchID == @event.BranchId && line.FinYear == @event.FiscalYear && line.LedgerID == @event.LedgerId);
            return budgetLine;
        }
        #endregion
    }
}
