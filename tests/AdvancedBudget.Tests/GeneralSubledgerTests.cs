/*
 * Checks the general, event-based subledger. A view lists event accounts as numbered columns, and
 * the events screen enters events whose quantities and rates fill per-account columns named after
 * the account codes. Load, delete and reschedule then act on GL budget lines. SaveView creates
 * accounts 4000 and 5000 and view V1 and fills the fields the assertions read. OpenEvents sets the
 * filter each screen starts from. SaveLoadedLine and ErrorOf are internal so that the
 * business-account tests can reuse them.
 */
using System;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.GraphExtensions;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Example;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.IN;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>The general subledger (views of event accounts, events, load to GL budget, reschedule).</summary>
    public class GeneralSubledgerTests : AddOnTest
    {
        /// <summary>
        /// The message both test classes expect when a load or a reschedule reaches the GL budget
        /// screen.
        /// </summary>
        internal const string Refused = "Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to use this screen";

        /// <summary>
        /// Assigned by SaveView. Their codes, 4000 and 5000, are the suffixes of the dynamic event
        /// columns.
        /// </summary>
        private Account income, expense;
        private Sub sub;

        private static Account SaveAccount(string cd, string type)
        {
            var account = new Account { AccountCD = cd, Description = "Account " + cd, Type = type };
            // The account is marked as an Events subledger account before it is saved, so the
            // stored account carries the type.
            account.GetExtension<CWABAccountExt>().UsrCWABBudgetSubledgerType = CWABBudgetSubledgerTypeAttribute.Events;
            return AddOnHost.Save(account);
        }

        /// <summary>Accounts 4000 (Income) and 5000 (Expense) and view V1 on them: 4000 P, 5000 N.</summary>
        private void SaveView()
        {
            income = SaveAccount("4000", AccountType.Income);
            expense = SaveAccount("5000", AccountType.Expense);
            sub = AddOnHost.Save(new Sub { SubCD = "000000", Description = "Default" });
            var graph = PXGraph.CreateInstance<CWABViewMaint>();
            // V1 is made Current so that both detail inserts attach to it.
            graph.CWABView.Current = graph.CWABView.Insert(new CWABView { ViewId = "V1", Description = "Events" });
            // No Value is given for the income account, and it is later read back as P. The
            // expense account is given N explicitly.
            graph.CWABViewDetail.Insert(new CWABViewDetail { Account = income.AccountID });
            graph.CWABViewDetail.Insert(new CWABViewDetail { Account = expense.AccountID, Value = "N" });
            graph.Actions.PressSave();
        }

        /// <summary>The events screen with its filter on a view, 2025, the budget ledger, the user's company and branch.</summary>
        private static CWABEventMaint OpenEvents(string viewId = "V1")
        {
            var graph = PXGraph.CreateInstance<CWABEventMaint>();
            var filter = graph.Filter.Current;
            graph.Filter.Cache.SetValueExt<CWABEventFilter.viewId>(filter, viewId);
            graph.Filter.Cache.SetValueExt<CWABEventFilter.fiscalYear>(filter, "2025");
            // The company is taken as the parent organization of the default branch, so company
            // and branch in the filter agree.
            graph.Filter.Cache.SetValueExt<CWABEventFilter.organizationId>(filter, PXAccess.GetParentOrganizationID(PXAccessInfoDefaults.BranchID));
            graph.Filter.Cache.SetValueExt<CWABEventFilter.branchId>(filter, PXAccessInfoDefaults.BranchID);
            return graph;
        }

        /// <summary>Enters an event on the screen: quantities and rates per account (4000 then 5000).</summary>
        private CWABEvent EnterEvent(CWABEventMaint graph, string cd, string start, string end, decimal qty, decimal rate4000, decimal rate5000 = 0)
        {
            var row = graph.Events.Insert(new CWABEvent { EventCd = cd, SubaccountId = sub.SubID, StartFinPeriodId = start, EndFinPeriodId = end });
            // Fields are set by name, Rate then Qty per account code. Both accounts receive the
            // same quantity.
            graph.Events.Cache.SetValueExt(row, "Rate4000", rate4000);
            graph.Events.Cache.SetValueExt(row, "Rate5000", rate5000);
            graph.Events.Cache.SetValueExt(row, "Qty4000", qty);
            graph.Events.Cache.SetValueExt(row, "Qty5000", qty);
            return row;
        }

        private static decimal? Cell(CWABEventMaint graph, CWABEvent row, string column)
        {
            object value = graph.Events.Cache.GetValueExt(row, column);
            // GetValueExt can return a PXFieldState wrapper. In that case its inner value is
            // taken, and otherwise the raw value is cast.
            return (decimal?)(value is PXFieldState state ? state.Value : value);
        }

        /// <summary>The refusal of an action: the error it records on the field, or else the exception it throws.</summary>
        internal static string ErrorOf<TField>(PXCache cache, object row, Action action) where TField : IBqlField
        {
            // Only PXException is caught, so other exceptions reach the test. When the action
            // succeeds, the result is the field's error, which is null if none was recorded.
            try { action(); }
            catch (PXException e) { return PXUIFieldAttribute.GetError<TField>(cache, row) ?? e.Message; }
            return PXUIFieldAttribute.GetError<TField>(cache, row);
        }

        /// <summary>
        /// A GL budget line 2025/BUDGET/HQ as a load leaves it: the line, its period details, and one mapping of the
        /// given source type per loaded row (event or business-account detail) with its amount and period value.
        /// </summary>
        internal static GLBudgetLine SaveLoadedLine(int? accountId, int? subId, string status, string source, decimal[] periods, params (Guid? refNoteId, decimal value)[] loads)
        {
            // LedgerID comes from the stored ledger coded BUDGET, and Single throws unless exactly
            // one exists. Amount and AllocatedAmount both equal the sum of the periods.
            var line = new GLBudgetLine
            {
                BranchID = PXAccessInfoDefaults.BranchID, LedgerID = PXSelect<Ledger>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<Ledger>().Single(l => l.LedgerCD == "BUDGET").LedgerID,
                FinYear = "2025", GroupID = Guid.NewGuid(), NoteID = Guid.NewGuid(), AccountID = accountId, SubID = subId, Amount = periods.Sum(), AllocatedAmount = periods.Sum(),
            };
            line.GetExtension<CWABGLBudgetLineExt>().UsrCWABStatus = status;
            line.GetExtension<CWABGroupGlBudgetLine>().UsrCWABSourceType = source;
            line = AddOnHost.Save(line);
            // One detail per array entry, numbered from 202501, so periods[0] is January.
            for (int i = 0; i < periods.Length; i++)
                AddOnHost.Save(new GLBudgetLineDetail { BranchID = line.BranchID, LedgerID = line.LedgerID, FinYear = "2025", GroupID = line.GroupID, AccountID = accountId, SubID = subId, FinPeriodID = $"2025{i + 1:00}", Amount = periods[i], ReleasedAmount = 0m });
            // PeriodValue is the value divided by the number of nonzero periods. 100 over
            // 33.34/33.33/33.33 gives 100/3, and 1200 over twelve periods of 100 gives 100. At
            // least one period must be nonzero, because decimal division by zero throws.
            foreach (var (refNoteId, value) in loads)
                AddOnHost.Save(new CWABBudgetDistributionMapping { SourceNoteId = line.NoteID, RefNoteId = refNoteId, Type = source, Value = value, PeriodValue = value / periods.Count(p => p != 0) });
            return line;
        }

        private static (decimal? amount, decimal?[] periods) StoredLine(GLBudgetLine line)
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            // The line is found by NoteID and its details by GroupID through a new graph. A
            // removed line gives a null amount and an empty array.
            GLBudgetLine stored = PXSelect<GLBudgetLine, Where<GLBudgetLine.noteID, Equal<Required<GLBudgetLine.noteID>>>>.Select(graph, line.NoteID);
            var details = PXSelect<GLBudgetLineDetail, Where<GLBudgetLineDetail.groupID, Equal<Required<GLBudgetLineDetail.groupID>>>>.Select(graph, line.GroupID)
                .RowCast<GLBudgetLineDetail>().OrderBy(d => d.FinPeriodID).Select(d => d.Amount).ToArray();
            return (stored?.Amount, details);
        }

        [Fact]
        public void ViewNumbersItsColumnsPasteReplacesDetailsAndEventsLockTheView()
        {
            SaveView();
            var graph = PXGraph.CreateInstance<CWABViewMaint>();
            graph.CWABView.Current = PXSelect<CWABView>.Select(graph).RowCast<CWABView>().Single();
            // Columns are numbered in insert order: C000001 for 4000 and C000002 for 5000. Each
            // description comes from its account.
            var details = graph.CWABViewDetail.Select().RowCast<CWABViewDetail>().OrderBy(d => d.Column).ToList();
            Assert.Equal(new[] { ("C000001", income.AccountID, "P", "Account 4000"), ("C000002", expense.AccountID, "N", "Account 5000") },
                details.Select(d => (d.Column, d.Account, d.Value, d.Description)));

            // Copy V1, paste into V2 (which had 4000 only): V2 gets V1's accounts, values back to P.
            graph.CopyPaste.Press(new PXAdapter(graph.CWABView.View) { Menu = "Copy" });
            // V2 starts with its own 4000 detail. After Paste it holds V1's two accounts, both
            // with value P, so the existing 4000 is replaced rather than duplicated.
            graph.CWABView.Current = graph.CWABView.Insert(new CWABView { ViewId = "V2", Description = "Copy" });
            graph.CWABViewDetail.Insert(new CWABViewDetail { Account = income.AccountID });
            graph.CopyPaste.Press(new PXAdapter(graph.CWABView.View) { Menu = "Paste" });
            graph.Actions.PressSave();
            var pasted = PXSelect<CWABViewDetail, Where<CWABViewDetail.viewId, Equal<Required<CWABViewDetail.viewId>>>>
                .Select(PXGraph.CreateInstance<CWABViewMaint>(), "V2").RowCast<CWABViewDetail>().OrderBy(d => d.Column).ToList();
            Assert.Equal(new[] { (income.AccountID, "P"), (expense.AccountID, "P") }, pasted.Select(d => (d.Account, d.Value)));

            // Once an event uses V1, saved details are locked; a new row keeps account and value editable.
            var events = OpenEvents();
            // Saving an event on V1 is what locks V1's saved details.
            EnterEvent(events, "EV1", "202501", "202503", 1, 1);
            events.Actions.PressSave();
            graph = PXGraph.CreateInstance<CWABViewMaint>();
            graph.CWABView.Current = PXSelect<CWABView, Where<CWABView.viewId, Equal<Required<CWABView.viewId>>>>.Select(graph, "V1");
            var cache = graph.CWABViewDetail.Cache;
            (bool, bool, bool) Enabled(object detail)
            {
                // RowSelected is raised first so that the enabled flags reflect this row. Then
                // Column, Account and Value are read in that order.
                cache.RaiseRowSelected(detail);
                return (PXUIFieldAttribute.GetEnabled<CWABViewDetail.column>(cache, detail), PXUIFieldAttribute.GetEnabled<CWABViewDetail.account>(cache, detail),
                    PXUIFieldAttribute.GetEnabled<CWABViewDetail.value>(cache, detail));
            }
            Assert.Equal((false, false, false), Enabled(graph.CWABViewDetail.Select().RowCast<CWABViewDetail>().First()));
            // A saved detail has all three fields disabled. A newly inserted one keeps Account and
            // Value editable, while Column is disabled in both.
            Assert.Equal((false, true, true), Enabled(graph.CWABViewDetail.Insert(new CWABViewDetail())));
        }

        [Fact]
        public void AccountTwiceOnAViewIsRefused()
        {
            SaveView();
            var graph = PXGraph.CreateInstance<CWABViewMaint>();
            graph.CWABView.Current = PXSelect<CWABView>.Select(graph);
            // A second 4000 detail on V1 is only refused when the save runs, and the error is put
            // on the account field.
            var twice = graph.CWABViewDetail.Insert(new CWABViewDetail { Account = income.AccountID });
            Assert.Equal("Account already exists.", ErrorOf<CWABViewDetail.account>(graph.CWABViewDetail.Cache, twice, () => graph.Actions.PressSave()));
        }

        [Fact]
        public void EventTakesTheItemsRatesAndTotalsExtendedAmountsBySign()
        {
            SaveView();
            var item = AddOnHost.Save(new InventoryItem { InventoryCD = "X", Descr = "Item X", ItemStatus = InventoryItemStatus.Active });
            // Item X has price 10 and standard cost 6 in USD. The event takes these as the 4000
            // and 5000 rates without any rate being typed.
            AddOnHost.Save(new InventoryItemCurySettings { InventoryID = item.InventoryID, CuryID = "USD", BasePrice = 10m, StdCost = 6m });

            var graph = OpenEvents();
            var row = graph.Events.Insert(new CWABEvent { EventCd = "EV1", SubaccountId = sub.SubID, StartFinPeriodId = "202501", EndFinPeriodId = "202503" });
            graph.Events.Cache.SetValueExt<CWABEvent.item>(row, item.InventoryID);
            graph.Events.Cache.SetValueExt(row, "Qty4000", 100m);
            graph.Events.Cache.SetValueExt(row, "Qty5000", 100m);
            graph.Actions.PressSave();

            graph = OpenEvents();
            row = graph.Events.Select().RowCast<CWABEvent>().Single();
            // Income is 100*10 = 1000 and expense is 100*6 = 600. With 5000 set to N on V1, the
            // total is 1000 - 600 = 400.
            Assert.Equal(new decimal?[] { 10m, 6m, 1000m, 600m, 400m },
                new[] { "Rate4000", "Rate5000", "Ext.4000", "Ext.5000", "Total" }.Select(c => Cell(graph, row, c)));
            // The saved event takes its view and year from the filter and starts in status New.
            Assert.Equal(("V1", "2025", "New"), (row.ViewId, row.FiscalYear, row.Status.TrimEnd()));
        }

        [Fact]
        public void EventRules()
        {
            SaveView();
            var graph = OpenEvents();
            // An empty grid: the page raises RowSelected with no row.
            graph.Events.Cache.RaiseRowSelected(null);
            // Choosing an event clears the unsaved rows, as every other filter field does.
            graph.Events.Insert(new CWABEvent { EventCd = "EV0", SubaccountId = sub.SubID });
            // Setting EventCD on the filter drops the inserted EV0 row from the cache.
            graph.Filter.Cache.SetValueExt(graph.Filter.Current, "EventCD", "EV0");
            Assert.Empty(graph.Events.Cache.Inserted);

            // This event is inserted without a code, so setting "EV 1" is the first value the
            // eventCd check sees.
            var spaced = graph.Events.Insert(new CWABEvent { SubaccountId = sub.SubID, StartFinPeriodId = "202501", EndFinPeriodId = "202503" });
            Assert.Equal("'Event' cannot contain spaces.",
                ErrorOf<CWABEvent.eventCd>(graph.Events.Cache, spaced, () => graph.Events.Cache.SetValueExt<CWABEvent.eventCd>(spaced, "EV 1")));

            // A new screen is opened for each missing-period case so that the earlier unsaved row
            // does not carry over. Each failure surfaces at persist as a PXRowPersistingException
            // naming the field.
            graph = OpenEvents();
            graph.Events.Insert(new CWABEvent { EventCd = "EV2", SubaccountId = sub.SubID, EndFinPeriodId = "202503" });
            Assert.Equal("'startFinPeriodId' cannot be empty.", Assert.Throws<PXRowPersistingException>(() => graph.Actions.PressSave()).Message);
            graph = OpenEvents();
            graph.Events.Insert(new CWABEvent { EventCd = "EV2", SubaccountId = sub.SubID, StartFinPeriodId = "202501" });
            Assert.Equal("'endFinPeriodId' cannot be empty.", Assert.Throws<PXRowPersistingException>(() => graph.Actions.PressSave()).Message);

            graph = OpenEvents();
            // A start of 202503 after an end of 202501 is refused at save, with the error on the
            // start field.
            var reversed = EnterEvent(graph, "EV3", "202503", "202501", 1, 1);
            Assert.Equal("Start period must be less or equal to the end period.",
                ErrorOf<CWABEvent.startFinPeriodId>(graph.Events.Cache, reversed, () => graph.Actions.PressSave()));

            // The same code on another view.
            graph = OpenEvents();
            // EV4 is saved on V1, then entered again under V2 and refused. An event code can
            // belong to only one view.
            EnterEvent(graph, "EV4", "202501", "202503", 1, 1);
            graph.Actions.PressSave();
            var views = PXGraph.CreateInstance<CWABViewMaint>();
            views.CWABView.Current = views.CWABView.Insert(new CWABView { ViewId = "V2", Description = "Other" });
            views.CWABViewDetail.Insert(new CWABViewDetail { Account = income.AccountID });
            views.Actions.PressSave();
            graph = OpenEvents("V2");
            var again = EnterEvent(graph, "EV4", "202501", "202503", 1, 1);
            Assert.Equal("Event EV4 already applied for View V1.", ErrorOf<CWABEvent.eventCd>(graph.Events.Cache, again, () => graph.Actions.PressSave()));
        }

        [Fact]
        public void LoadToBudgetSavesTheEventsThenTheGlBudgetScreenRefuses()
        {
            SaveView();
            var graph = OpenEvents();
            // Quantity 100 with rate 10 on 4000 and rate 6 on 5000.
            EnterEvent(graph, "EV1", "202501", "202503", 100, 10, 6);
            var load = graph.GetExtension<CWABEventMaintLoadExt>().CWABLoadToBudget;
            // The event is saved before the refusal, yet it stays New with no GL line and no
            // mapping.
            Assert.Equal(Refused, Assert.ThrowsAny<Exception>(() => load.Press()).Message);

            var stored = PXSelect<CWABEvent>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABEvent>().Single();
            Assert.Equal("New", stored.Status.TrimEnd());
            Assert.Empty(PXDatabase.StoredRows(typeof(GLBudgetLine)));
            Assert.Empty(PXDatabase.StoredRows(typeof(CWABBudgetDistributionMapping)));
        }

        [Fact]
        public void DeletingALoadedEventNeedsAnOnHoldLineAndTakesExactlyItsShareOff()
        {
            SaveView();
            var graph = OpenEvents();
            // Two events, each 10*10 = 100 on 4000 over the three periods 202501 to 202503.
            EnterEvent(graph, "EV1", "202501", "202503", 10, 10);
            EnterEvent(graph, "EV2", "202501", "202503", 10, 10);
            graph.Actions.PressSave();
            var events = PXSelect<CWABEvent>.Select(graph).RowCast<CWABEvent>().OrderBy(e => e.EventCd).ToList();
            // Both events loaded onto one line: 33.34/33.33/33.33 each.
            var line = SaveLoadedLine(income.AccountID, sub.SubID, "Pending Approval", "SubledgerGroup", new[] { 66.68m, 66.66m, 66.66m },
                (events[0].NoteId, 100m), (events[1].NoteId, 100m));

            // The shared line is Pending Approval, so deleting EV2 is refused.
            graph = OpenEvents();
            var second = graph.Events.Select().RowCast<CWABEvent>().Single(e => e.EventCd.Trim() == "EV2");
            Assert.Equal("Related budget line is not in On Hold status.", Assert.ThrowsAny<PXException>(() => graph.Events.Delete(second)).Message);

            var lines = PXGraph.CreateInstance<PXGraph>();
            // A separate graph puts the stored line On Hold, so the reopened events screen finds
            // it in that status.
            GLBudgetLine held = PXSelect<GLBudgetLine>.Select(lines);
            held.GetExtension<CWABGLBudgetLineExt>().UsrCWABStatus = "On Hold";
            lines.Caches[typeof(GLBudgetLine)].Update(held);
            lines.Persist();

            graph = OpenEvents();
            // Deleting EV2 takes exactly its share off. 200 - 100 leaves 100, and the periods go
            // from 66.68/66.66/66.66 to 33.34/33.33/33.33. Only EV1's mapping remains.
            graph.Events.Delete(graph.Events.Select().RowCast<CWABEvent>().Single(e => e.EventCd.Trim() == "EV2"));
            graph.Actions.PressSave();
            var (amount, periods) = StoredLine(line);
            Assert.Equal(100m, amount);
            Assert.Equal(new decimal?[] { 33.34m, 33.33m, 33.33m }, periods);
            Assert.Equal(events[0].NoteId, PXSelect<CWABBudgetDistributionMapping>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABBudgetDistributionMapping>().Single().RefNoteId);
        }

        [Fact]
        public void RescheduleMovesTheEventTakesItOffTheLineThenTheGlBudgetScreenRefuses()
        {
            SaveView();
            var graph = OpenEvents();
            EnterEvent(graph, "EV1", "202501", "202503", 10, 10);
            graph.Actions.PressSave();
            var loaded = PXSelect<CWABEvent>.Select(graph).RowCast<CWABEvent>().Single();
            // The line is saved with no status, and the reschedule below still removes it.
            var line = SaveLoadedLine(income.AccountID, sub.SubID, null, "SubledgerGroup", new[] { 33.34m, 33.33m, 33.33m }, (loaded.NoteId, 100m));

            graph = OpenEvents();
            var ext = graph.GetExtension<CWABEventMaintLoadExt>();
            // The reschedule acts on the current event, and the filter supplies the new range
            // 202504 to 202506.
            graph.Events.Current = graph.Events.Select().RowCast<CWABEvent>().Single();
            ext.CWABRescheduleFilter.Current.StartFinPeriodId = "202504";
            ext.CWABRescheduleFilter.Current.EndFinPeriodId = "202506";
            ext.CWABRescheduleFilter.View.Answer = WebDialogResult.Cancel;
            ext.CWABRescheduleEvent.Press();    // only a positive answer does anything
            ext.CWABRescheduleFilter.View.Answer = WebDialogResult.OK;
            // With OK, the moved event is saved before the action ends with Refused.
            Assert.Equal(Refused, Assert.ThrowsAny<Exception>(() => ext.CWABRescheduleEvent.Press()).Message);

            graph = OpenEvents();
            var moved = graph.Events.Select().RowCast<CWABEvent>().Single();
            // The moved event keeps its code, quantity, rate and extended amount. It gets the new
            // periods, status New and a new NoteId.
            Assert.Equal(("EV1", "202504", "202506", "New"), (moved.EventCd.Trim(), moved.StartFinPeriodId, moved.EndFinPeriodId, moved.Status.TrimEnd()));
            Assert.NotEqual(loaded.NoteId, moved.NoteId);
            Assert.Equal((10m, 10m, 100m), (Cell(graph, moved, "Qty4000"), Cell(graph, moved, "Rate4000"), Cell(graph, moved, "Ext.4000")));
            // The old line, its period details and its mapping are all gone.
            var (amount, periods) = StoredLine(line);
            Assert.Null(amount);
            Assert.Empty(periods);
            Assert.Empty(PXDatabase.StoredRows(typeof(CWABBudgetDistributionMapping)));
        }
    }
}
