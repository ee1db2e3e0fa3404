/*
 * Tests the budget-line approval graph and the GL budget line extensions against rows saved
 * straight into the store. Line saves a budget line with twelve equal period details, and
 * ApprovalMapWithTheUserAsApprover adds an assignment map whose single step belongs to the current
 * user's employee. Open loads a line into a fresh approval graph by NoteID. Each action is pressed
 * on a newly opened graph and its outcome read back through Reread and Status, so every assert
 * reflects what was persisted.
 */
using System;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.DatabaseSlots;
using AdvancedBudget.Example;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using AdvancedBudget.GL.Graphs;
using PX.Data;
using PX.Objects.EP;
using PX.Objects.GL;
using PX.SM;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>
    /// The GL Budget screen's extensions and the budget-line approval screen (CWAB7010). The GL Budget screen
    /// refuses to open without a licence, so its jobs are tested behind that check where the code offers a point.
    /// </summary>
    public class GlBudgetTests : AddOnTest
    {
        /// <summary>
        /// IDs shared by every test: the current branch, the ledger, the pay-rate account and sub
        /// A.
        /// </summary>
        private readonly int hq, ledger, sub, a6000;

        public GlBudgetTests()
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            hq = PXAccessInfoDefaults.BranchID.Value;
            ledger = LedgerId;
            a6000 = PayRateAccountId;
            sub = AddOnHost.Save(new Sub { SubCD = "A", Description = "Sub A" }).SubID.Value;
        }

        private GLBudgetLine Line(decimal amount, int sortOrder = 0)
        {
            // A fresh GroupID per line keeps each line's details apart. Each of the twelve details
            // gets amount / 12, so 1200 gives 100 per month.
            var line = AddOnHost.Save(new GLBudgetLine { BranchID = hq, LedgerID = ledger, FinYear = "2025", GroupID = Guid.NewGuid(), AccountID = a6000, SubID = sub, Amount = amount, SortOrder = sortOrder });
            for (int month = 1; month <= 12; month++)
                AddOnHost.Save(new GLBudgetLineDetail { BranchID = hq, LedgerID = ledger, FinYear = "2025", GroupID = line.GroupID, FinPeriodID = $"2025{month:00}", AccountID = a6000, SubID = sub, Amount = amount / 12 });
            return line;
        }

        /// <summary>An approval map with one step owned by the current user's employee, named in the setup.</summary>
        private static void ApprovalMapWithTheUserAsApprover()
        {
            // A user row named as the current user, linked to the approving employee, makes the
            // current user the owner of the step.
            var user = AddOnHost.Save(new Users { PKID = Guid.NewGuid(), Username = PXAccessInfoDefaults.UserName });
            var approver = AddOnHost.Save(new EPEmployee { AcctCD = "APPROVER", AcctName = "Approver", UserID = user.PKID });
            // The map's entity type names the approval row's class.
            var map = AddOnHost.Save(new EPAssignmentMap { Name = "Budget lines", EntityType = typeof(CWABApproveGlBudgetLine).FullName });
            AddOnHost.Save(new EPRule { AssignmentMapID = map.AssignmentMapID, Sequence = 1, Name = "Step 1", OwnerID = approver.BAccountID });
            var graph = PXGraph.CreateInstance<PXGraph>();
            // Single throws unless exactly one setup row exists. The map is stored on that row so
            // submitted lines are routed through it.
            var setup = PXSelect<CWABAssumptionSetup>.Select(graph).RowCast<CWABAssumptionSetup>().Single();
            setup.AssignmentMapID = map.AssignmentMapID;
            graph.Caches[typeof(CWABAssumptionSetup)].Update(setup);
            graph.Persist();
        }

        private static CWABGlBudgetLineMaint Open(GLBudgetLine line)
        {
            var graph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();
            // Searching by NoteID makes that line current. A fresh graph per action means no
            // cached state carries over between steps.
            graph.Lines.Current = graph.Lines.Search<CWABApproveGlBudgetLine.noteID>(line.NoteID);
            return graph;
        }

        private static GLBudgetLine Reread(GLBudgetLine line) =>
            PXSelect<GLBudgetLine, Where<GLBudgetLine.noteID, Equal<Required<GLBudgetLine.noteID>>>>.Select(PXGraph.CreateInstance<PXGraph>(), line.NoteID);

        /// <summary>
        /// Null-safe and trimmed, since the stored status may carry trailing spaces.
        /// </summary>
        private static string Status(GLBudgetLine line) => Reread(line).GetExtension<CWABGLBudgetLineExt>().UsrCWABStatus?.TrimEnd();

        [Fact]
        public void ApprovalScreenTakesALineFromSubmitThroughApprovalToRelease()
        {
            ApprovalMapWithTheUserAsApprover();
            var line = Line(1200m);
            // A newly saved line starts On Hold.
            Assert.Equal("On Hold", Status(line));

            Open(line).Actions["Submit"].Press();
            Assert.Equal("Pending Approval", Status(line));

            Open(line).Actions["Approve"].Press();
            Assert.Equal("Approved", Status(line));

            // Releasing sets Released and copies the 1200 amount into ReleasedAmount.
            Open(line).Release.Press();
            var released = Reread(line);
            Assert.Equal("Released", Status(line));
            Assert.True(released.Released);
            Assert.Equal(1200m, released.ReleasedAmount);
        }

        [Fact]
        public void RejectedLineGoesBackOnHoldAndLosesItsApprovalSteps()
        {
            ApprovalMapWithTheUserAsApprover();
            var line = Line(1200m);
            Open(line).Actions["Submit"].Press();
            Open(line).Actions["Reject"].Press();
            Assert.Equal("Rejected", Status(line));

            // Putting a rejected line on hold returns it to On Hold and deletes its approval rows,
            // which are checked by the line's NoteID.
            Open(line).Hold.Press();
            Assert.Equal("On Hold", Status(line));
            Assert.Empty(PXSelect<EPApproval, Where<EPApproval.refNoteID, Equal<Required<EPApproval.refNoteID>>>>.Select(PXGraph.CreateInstance<PXGraph>(), line.NoteID));
        }

        [Fact]
        public void WithoutLicenceTheScreenIsReadOnlyAndReleasingThroughTheGlBudgetScreenIsRefused()
        {
            var line = Line(1200m);
            var graph = Open(line);
            // Raising RowSelected applies the screen's enabling rules, which are then read back
            // from the views and actions.
            graph.Lines.Cache.RaiseRowSelected(graph.Lines.Current);
            Assert.False(graph.Lines.View.AllowUpdate);
            Assert.False(graph.ApprovalSteps.View.AllowInsert);
            Assert.False(graph.Release.GetEnabled());
            Assert.False(graph.Actions["Approve"].GetEnabled());

            // No approval step: Submit releases the line at once, through the GL Budget screen, which refuses.
            Open(line).Actions["Submit"].Press();
            // The refusal is written to the trace rather than thrown, so the line stays On Hold
            // and unreleased.
            Assert.Equal("On Hold", Status(line));
            Assert.False(Reread(line).Released);
            Assert.Contains(PXTrace.Entries, e => e.message.Contains("license has expired"));

            // ViewBudgets goes to the GL Budget screen and throws; the message may be wrapped in
            // an inner exception.
            var refused = Assert.ThrowsAny<Exception>(() => Open(line).ViewBudgets.Press());
            Assert.Contains("license has expired", (refused.InnerException ?? refused).Message);
        }

        [Theory]
        [InlineData(false, true, null, "Manually", false)]
        [InlineData(false, true, "EmployeeBudget", "EmployeeBudget", true)]
        [InlineData(true, false, "EmployeeBudget", "", false)]
        public void SourceTypeDecidesWhichLinesAreManual(bool isGroup, bool hasAccount, string stored, string sourceType, bool loaded)
        {
            // Behind the GL Budget screen's licence check: only "Manually" lines are distributed; the others are locked.
            var line = new GLBudgetLine { IsGroup = isGroup, AccountID = hasAccount ? a6000 : (int?)null };
            var ext = line.GetExtension<CWABGroupGlBudgetLine>();
            ext.UsrCWABSourceType = stored;
            // A non-group line with an account and no stored type reads Manually and is not
            // loaded. A stored EmployeeBudget reads back as itself and counts as loaded. A group
            // line without an account reads empty whatever was stored.
            Assert.Equal((sourceType, loaded), (ext.UsrCWABSourceType, ext.UsrCWABLoaded));
        }

        [Fact]
        public void TabsListTheEventsDistributionsAndBusinessAccountDetailsMappedToTheLine()
        {
            var line = Line(1200m);
            var other = Line(300m);
            Guid eventNote = Guid.NewGuid(), distributionNote = Guid.NewGuid(), detailNote = Guid.NewGuid();
            // Rows go straight into the stored tables. Only records mapped from the line's NoteID
            // may show, so EV2 and the other line's mapping must be left out.
            PXDatabase.StoredRows(typeof(CWABEvent)).Add(new CWABEvent { EventId = 1, EventCd = "EV1", ViewId = "V1", FiscalYear = "2025", NoteId = eventNote });
            PXDatabase.StoredRows(typeof(CWABEvent)).Add(new CWABEvent { EventId = 2, EventCd = "EV2", ViewId = "V1", FiscalYear = "2025", NoteId = Guid.NewGuid() });
            PXDatabase.StoredRows(typeof(CWABEmployeeBudgetDistribution)).Add(new CWABEmployeeBudgetDistribution { DistributionId = 1, AccountId = a6000, SubaccountId = sub, BranchId = hq, Amount = 1200m, NoteId = distributionNote });
            PXDatabase.StoredRows(typeof(CWABBusinessAccountViewDetail)).Add(new CWABBusinessAccountViewDetail { ViewDetailId = 1, ViewId = "BV1", FiscalYear = "2025", AccountId = a6000, SubId = sub, BranchId = hq, NoteId = detailNote });
            // Three mappings link the line to one event, one distribution and one business-account
            // detail; the fourth belongs to the other line.
            foreach (var (source, reference) in new[] { (line.NoteID, eventNote), (line.NoteID, distributionNote), (line.NoteID, detailNote), (other.NoteID, Guid.NewGuid()) })
                PXDatabase.StoredRows(typeof(CWABBudgetDistributionMapping)).Add(new CWABBudgetDistributionMapping { SourceNoteId = source, RefNoteId = reference, Type = "X" });

            var graph = Open(line);
            Assert.Equal(new[] { "EV1" }, graph.Events.Select().RowCast<CWABEvent>().Select(e => e.EventCd));
            Assert.Equal(new int?[] { 1 }, graph.Distributions.Select().RowCast<CWABEmployeeBudgetDistribution>().Select(d => d.DistributionId));
            Assert.Equal(new[] { "BV1" }, graph.BusinessAccountViews.Select().RowCast<CWABBusinessAccountViewDetail>().Select(d => d.ViewId));
        }

        [Fact]
        public void MassSubmitOfSelectedLinesKeepsTheGridSlotInStep()
        {
            ApprovalMapWithTheUserAsApprover();
            var lines = new[] { Line(100m, 3), Line(200m, 4), Line(300m, 5) };
            // The slot key joins the table name, year, ledger and user. Its cached rows are
            // rereads with SortOrder shifted by 10, so 3, 4 and 5 become 13, 14 and 15.
            var slot = PXDatabase.GetSlot<BudgetLineDatabaseSlot>("GLBudgetLine2025" + ledger + "|" + PXAccessInfoDefaults.UserName);
            slot.Caches = lines.Select(l => { var c = Reread(l); c.SortOrder += 10; return c; }).ToList();
            // Selected is set on the lines passed to TrackBudgetLine, not on the slot's copies.
            foreach (var l in lines) l.Selected = true;

            var glLineGraph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();
            // The tracking task is waited on before any line is submitted.
            CWABAggregatedBudgetService.TrackBudgetLine(slot, lines, glLineGraph).Wait();
            foreach (var l in lines)
            {
                // Clear drops the previous line's cached state so each submit starts from the
                // stored row.
                glLineGraph.Clear();
                glLineGraph.Lines.Current = glLineGraph.Lines.Search<CWABApproveGlBudgetLine.noteID>(l.NoteID);
                glLineGraph.Submit();
                glLineGraph.Persist();
            }

            Assert.All(lines, l => Assert.Equal("Pending Approval", Status(l)));
            // The slot's rows must pick up the new status while keeping their shifted sort orders
            // and losing the selection. Reloading them would have given 3, 4 and 5 instead.
            Assert.Equal(new[] { "Pending Approval" }, slot.Caches.Select(l => l.GetExtension<CWABGLBudgetLineExt>().UsrCWABStatus?.TrimEnd()).Distinct());
            Assert.Equal(new int?[] { 13, 14, 15 }, slot.Caches.Select(l => l.SortOrder));
            Assert.All(slot.Caches, l => Assert.False(l.Selected));
        }

        [Fact]
        public void EachLineReadsItsOwnAccountsClass()
        {
            // Behind the licence check: the GL Budget screen's account-class filter compares each line's class.
            var lines = new[] { ("4110", "SALES"), ("4120", "SERVICE"), ("5110", "OPEX") }.Select(a =>
            {
                // Each account gets its own class ID, and a budget line is saved against that
                // account.
                var account = AddOnHost.Save(new Account { AccountCD = a.Item1, Description = a.Item2, Type = AccountType.Income, AccountClassID = a.Item2 });
                return AddOnHost.Save(new GLBudgetLine { BranchID = hq, LedgerID = ledger, FinYear = "2025", GroupID = Guid.NewGuid(), AccountID = account.AccountID, SubID = sub });
            }).ToList();

            // Each line must report its own account's class, in the order the lines were saved.
            Assert.Equal(new[] { "SALES", "SERVICE", "OPEX" }, lines.Select(line => Reread(line).GetExtension<CWABGLBudgetLineExt>().UsrCWABAccountClassID));
        }

        [Fact]
        public void FreshGridSlotHoldsNothingCached()
        {
            // Behind the licence check: the grouped grid composes its lines (subtotals, totals) only while its
            // per-user slot has nothing cached, which its readers test as Caches == null.
            string key = "GLBudgetLine2025" + ledger + "|" + PXAccessInfoDefaults.UserName;
            Assert.Null(PXDatabase.GetSlot<BudgetLineDatabaseSlot>(key).Caches);
        }
    }
}
