/*
 * Checks the business-account subledger from start to finish. A view of account/sub/branch details
 * is saved on the configuration screen. The budget screen then filters it by view and year,
 * spreads amounts over fiscal periods, and tries to load them to the GL budget. SaveView fills the
 * account and sub fields that later assertions compare against, so each test calls it first. The
 * other helpers filter the budget screen, press Distribute with the dialog already answered, and
 * read stored rows back through new graphs. When a test needs a load already done, it builds the
 * GL side with GeneralSubledgerTests.SaveLoadedLine.
 */
using System;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.GraphExtensions;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.CW.Services;
using AdvancedBudget.Example;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using PX.Data;
using PX.Objects.GL;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>The business-account subledger (configuration, amounts per period, distribute, load to GL budget).</summary>
    public class BusinessAccountSubledgerTests : AddOnTest
    {
        /// <summary>
        /// Assigned by SaveView and read afterwards for stored IDs, so it is null until SaveView
        /// has run.
        /// </summary>
        private Account account;
        private Sub sub;

        /// <summary>
        /// Uses fiscal year 2025, which is also the year OpenBudget puts on its filter, so the
        /// saved view shows up on the budget screen.
        /// </summary>
        private CWABSubledgerBusinessAccountMaint SaveView(params decimal[] defaultAmounts) => SaveView("2025", defaultAmounts);

        /// <summary>Account 6100, sub 000000 and view BA1 of the year with one detail per default amount (6100/000000/HQ), saved on the configuration screen.</summary>
        private CWABSubledgerBusinessAccountMaint SaveView(string year, params decimal[] defaultAmounts)
        {
            account = new Account { AccountCD = "6100", Description = "Services", Type = AccountType.Expense };
            // The BusinessAccount subledger type is set on the account extension before the save,
            // so the stored account carries it.
            account.GetExtension<CWABAccountExt>().UsrCWABBudgetSubledgerType = CWABBudgetSubledgerTypeAttribute.BusinessAccount;
            account = AddOnHost.Save(account);
            sub = AddOnHost.Save(new Sub { SubCD = "000000", Description = "Default" });
            var graph = PXGraph.CreateInstance<CWABSubledgerBusinessAccountMaint>();
            // The new view is made Current so that the detail inserts below attach to BA1. With no
            // amounts, BA1 is saved without any detail.
            graph.BusinessAccountViews.Current = graph.BusinessAccountViews.Insert(new CWABBusinessAccountView { ViewId = "BA1", FiscalYear = year, Description = "Customers" });
            foreach (decimal amount in defaultAmounts)
                graph.BusinessAccountViewDetails.Insert(new CWABBusinessAccountViewDetail { AccountId = account.AccountID, SubId = sub.SubID, BranchId = PXAccessInfoDefaults.BranchID, DefaultAmount = amount });
            // Once this save is done, the tests find zero-valued period rows for each saved
            // detail.
            graph.Actions.PressSave();
            return graph;
        }

        /// <summary>The budget screen with its filter on BA1/2025 (the ledger defaults to the budget ledger).</summary>
        private static CWABBusinessAccountSubledgerBudgetMaint OpenBudget()
        {
            var graph = PXGraph.CreateInstance<CWABBusinessAccountSubledgerBudgetMaint>();
            // Both filter fields go through SetValueExt, so the filter's field events run as they
            // would when a user types them.
            graph.Filter.Cache.SetValueExt<CWABBusinessAccountSubledgerFilter.viewId>(graph.Filter.Current, "BA1");
            graph.Filter.Cache.SetValueExt<CWABBusinessAccountSubledgerFilter.fiscalYear>(graph.Filter.Current, "2025");
            return graph;
        }

        /// <summary>Selects the rows and presses Distribute, answering the dialog with the method.</summary>
        private static void Distribute(CWABBusinessAccountSubledgerBudgetMaint graph, string method, params CWABBusinessAccountViewDetail[] rows)
        {
            foreach (var row in rows)
            {
                row.Selected = true;
                // Selected only reaches the cache through Update. A flag set on the object alone
                // would not mark the row for Distribute.
                graph.BusinessAccountViewDetails.Update(row);
            }
            graph.DistributeFilter.Current.Method = method;
            // The dialog is answered with OK in advance, so Press receives that result instead of
            // asking.
            graph.DistributeFilter.View.Answer = WebDialogResult.OK;
            graph.Distribute.Press();
        }

        /// <summary>
        /// Reads through a new graph, so the screen's own cached values are not picked up. Rows are
        /// sorted by period, so index 0 is the first period. A removed detail yields an empty
        /// array.
        /// </summary>
        private static decimal?[] StoredPeriods(Guid? noteId) =>
            PXSelect<CWABBusinessAccountDetail, Where<CWABBusinessAccountDetail.refNoteId, Equal<Required<CWABBusinessAccountDetail.refNoteId>>>>
                .Select(PXGraph.CreateInstance<PXGraph>(), noteId).RowCast<CWABBusinessAccountDetail>().OrderBy(d => d.FinPeriodId).Select(d => d.Value).ToArray();

        /// <summary>"83.34*4 83.33*8" → twelve amounts.</summary>
        private static decimal?[] Expand(string spec) =>
            spec.Split(' ').SelectMany(part => { var p = part.Split('*'); return Enumerable.Repeat((decimal?)decimal.Parse(p[0]), p.Length > 1 ? int.Parse(p[1]) : 1); }).ToArray();

        /// <summary>
        /// Single throws unless exactly one view detail is stored, so callers depend on their setup
        /// saving exactly one.
        /// </summary>
        private static CWABBusinessAccountViewDetail StoredDetail() =>
            PXSelect<CWABBusinessAccountViewDetail>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABBusinessAccountViewDetail>().Single();

        [Fact]
        public void FirstSaveAddsAZeroDetailPerPeriodAndPasteCopiesTheDetails()
        {
            // With a single default of 1200, the saved detail takes 1200 as its Amount, with
            // source Default and status New. TrimEnd lets padded stored values compare equal.
            var graph = SaveView(1200m);
            var saved = StoredDetail();
            Assert.Equal((1200m, "Default", "New"), (saved.Amount, saved.SourceType.TrimEnd(), saved.Status.TrimEnd()));
            var periods = PXSelect<CWABBusinessAccountDetail>.Select(graph).RowCast<CWABBusinessAccountDetail>().OrderBy(d => d.FinPeriodId).ToList();
            // Twelve rows, 202501 to 202512, each pointing back to the detail's NoteId with a
            // value of 0.
            Assert.Equal(Enumerable.Range(1, 12).Select(m => $"2025{m:00}"), periods.Select(d => d.FinPeriodId));
            Assert.All(periods, d => Assert.Equal((saved.NoteId, 0m), (d.RefNoteId, d.Value)));

            // The order matters. Copy reads BA1, BA2 is inserted and made Current, and then Paste
            // fills BA2 with BA1's detail.
            graph.CopyPaste.Press(new PXAdapter(graph.BusinessAccountViews.View) { Menu = "Copy" });
            graph.BusinessAccountViews.Current = graph.BusinessAccountViews.Insert(new CWABBusinessAccountView { ViewId = "BA2", FiscalYear = "2025", Description = "Copy" });
            graph.CopyPaste.Press(new PXAdapter(graph.BusinessAccountViews.View) { Menu = "Paste" });
            graph.Actions.PressSave();
            var pasted = PXSelect<CWABBusinessAccountViewDetail, Where<CWABBusinessAccountViewDetail.viewId, Equal<Required<CWABBusinessAccountViewDetail.viewId>>>>
                .Select(PXGraph.CreateInstance<PXGraph>(), "BA2").RowCast<CWABBusinessAccountViewDetail>().Single();
            // The pasted detail keeps account, sub, branch and the 1200 default, and takes 1200 as
            // its Amount too.
            Assert.Equal((account.AccountID, sub.SubID, PXAccessInfoDefaults.BranchID, 1200m, 1200m), (pasted.AccountId, pasted.SubId, pasted.BranchId, pasted.DefaultAmount, pasted.Amount));
            // The pasted detail gets its own twelve period rows under its own NoteId.
            Assert.Equal(12, StoredPeriods(pasted.NoteId).Length);
        }

        [Fact]
        public void ChangingTheYearMovesTheDetailsAndTheirPeriods()
        {
            // 2026 is seeded first so that the view has periods to move to.
            AddOnHost.SeedYear(OrganizationId, 2026);
            var graph = SaveView(1200m);
            // Changing the year of a saved view and saving again moves the detail to 2026. Its
            // periods are replaced by 202601 through 202612.
            graph.BusinessAccountViews.Cache.SetValueExt<CWABBusinessAccountView.fiscalYear>(graph.BusinessAccountViews.Current, "2026");
            graph.Actions.PressSave();

            var saved = StoredDetail();
            Assert.Equal("2026", saved.FiscalYear);
            Assert.Equal(Enumerable.Range(1, 12).Select(m => $"2026{m:00}"), PXSelect<CWABBusinessAccountDetail>.Select(graph).RowCast<CWABBusinessAccountDetail>().Select(d => d.FinPeriodId).OrderBy(p => p));
        }

        [Fact]
        public void AYearShorterThanTheLongestGetsAZeroDetailForEachOfItsPeriods()
        {
            // A 2024 year with only six periods. The detail gets six zero rows, not twelve, so the
            // count follows that year's calendar.
            AddOnHost.SeedYear(OrganizationId, 2024, periods: 6);
            SaveView("2024", 600m);

            var saved = StoredDetail();
            var periods = PXSelect<CWABBusinessAccountDetail>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABBusinessAccountDetail>().OrderBy(d => d.FinPeriodId).ToList();
            Assert.Equal(Enumerable.Range(1, 6).Select(m => $"2024{m:00}"), periods.Select(d => d.FinPeriodId));
            Assert.All(periods, d => Assert.Equal((saved.NoteId, 0m), (d.RefNoteId, d.Value)));
        }

        [Fact]
        public void DeletingLoadedDetailsTakesTheirShareOffTheLineThenTheLine()
        {
            // Two details of 1200 and 600, spread evenly, come to 100 and 50 per period. Together
            // they make the 150 per period on the shared GL line.
            SaveView(1200m, 600m);
            var budget = OpenBudget();
            Distribute(budget, "Evenly", budget.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().ToArray());
            budget.Actions.PressSave();
            // Sorted by amount, descending, so rows[0] is the 1200 detail and rows[1] is the 600
            // one. This matches the order of the mapping values passed to SaveLoadedLine.
            var rows = PXSelect<CWABBusinessAccountViewDetail>.Select(budget).RowCast<CWABBusinessAccountViewDetail>().OrderByDescending(d => d.Amount).ToList();
            // Both loaded onto one line: 100 + 50 per period.
            var line = GeneralSubledgerTests.SaveLoadedLine(account.AccountID, sub.SubID, null, "BusinessAccount", Enumerable.Repeat(150m, 12).ToArray(),
                (rows[0].NoteId, 1200m), (rows[1].NoteId, 600m));

            var graph = PXGraph.CreateInstance<CWABSubledgerBusinessAccountMaint>();
            graph.BusinessAccountViews.Current = PXSelect<CWABBusinessAccountView>.Select(graph);
            // Deleting the 1200 detail takes its share off the line. The line goes from 1800 to
            // 600 and each period from 150 to 50, and the detail's own period rows are removed.
            graph.BusinessAccountViewDetails.Delete(graph.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().Single(d => d.Amount == 1200m));
            graph.Actions.PressSave();
            var stored = PXSelect<GLBudgetLine>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<GLBudgetLine>().Single();
            Assert.Equal(600m, stored.Amount);
            Assert.All(PXSelect<GLBudgetLineDetail>.Select(graph).RowCast<GLBudgetLineDetail>(), d => Assert.Equal(50m, d.Amount));
            Assert.Empty(StoredPeriods(rows[0].NoteId));

            // A new graph reloads the view. Deleting the last detail leaves nothing mapped, so the
            // line, its period details and every mapping go.
            graph = PXGraph.CreateInstance<CWABSubledgerBusinessAccountMaint>();
            graph.BusinessAccountViews.Current = PXSelect<CWABBusinessAccountView>.Select(graph);
            graph.BusinessAccountViewDetails.Delete(graph.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().Single());
            graph.Actions.PressSave();
            Assert.Empty(PXDatabase.StoredRows(typeof(GLBudgetLine)));
            Assert.Empty(PXDatabase.StoredRows(typeof(GLBudgetLineDetail)));
            Assert.Empty(PXDatabase.StoredRows(typeof(CWABBudgetDistributionMapping)));
        }

        /// <summary>
        /// Evenly over 1000: 1000/12 is 83.333..., and four periods of 83.34 plus eight of 83.33
        /// give 1000.00. SEASON weights January 2 and every other month 1, thirteen parts in all.
        /// Its periods 153.86 + 76.93*2 + 76.92*9 also add up to 1000.00.
        /// </summary>
        [Theory]
        [InlineData("Evenly", 1200, "100*12")]
        [InlineData("Evenly", 1000, "83.34*4 83.33*8")]
        [InlineData("SEASON", 1000, "153.86 76.93*2 76.92*9")]
        public void DistributeSpreadsTheAmountInCents(string method, int amount, string expected)
        {
            // The view is saved with a zero default, and the amount to spread is typed on the
            // budget screen instead.
            SaveView(0m);
            // A distribution assumption whose code, SEASON, is the method name the Distribute
            // dialog is given. It has one value per 2025 period.
            var pattern = AddOnHost.Save(new CWABDistributionAssumption { Code = "SEASON", FiscalYear = "2025", Description = "January twice" });
            for (int month = 1; month <= 12; month++)
                AddOnHost.Save(new CWABDistributionAssumptionDetail { RefNoteId = pattern.NoteId, FiscalYear = "2025", FinPeriodId = $"2025{month:00}", Value = month == 1 ? 2m : 1m });

            var graph = OpenBudget();
            var row = graph.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().Single();
            graph.BusinessAccountViewDetails.Cache.SetValueExt<CWABBusinessAccountViewDetail.amount>(row, (decimal)amount);
            Distribute(graph, method, row);
            graph.Actions.PressSave();

            var stored = StoredDetail();
            Assert.Equal(Expand(expected), StoredPeriods(stored.NoteId));
            // In every case the allocated amount must equal the typed amount exactly.
            Assert.Equal((decimal)amount, stored.AllocatedAmount);
        }

        [Fact]
        public void AnAssumptionCodedEvenlyLeavesOneEvenlyChoice()
        {
            SaveView(0m);
            // This assumption's code is the same as the fixed Evenly method. The method list is
            // expected to hold it only once.
            AddOnHost.Save(new CWABDistributionAssumption { Code = "Evenly", FiscalYear = "2025", Description = "Named like the fixed entry" });

            var graph = OpenBudget();
            // RowSelected is raised by hand so that the method field's allowed values are built
            // before GetStateExt reads them.
            graph.DistributeFilter.Cache.RaiseRowSelected(graph.DistributeFilter.Current);
            var state = (PXStringState)graph.DistributeFilter.Cache.GetStateExt<CWABBusinessAccountDistributeFilter.method>(graph.DistributeFilter.Current);
            Assert.Equal(new[] { "Evenly" }, state.AllowedValues);
        }

        [Fact]
        public void WarnsWhenTheDistributedAmountDiffersFromTheAmount()
        {
            // 100.50 over twelve periods is 8.375 each. After distribution no mismatch error
            // shows, so the periods add up to 100.50.
            SaveView(100.50m);
            var graph = OpenBudget();
            var row = graph.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().Single();
            Distribute(graph, "Evenly", row);
            graph.BusinessAccountViewDetails.Cache.RaiseRowSelected(row);
            Assert.Null(PXUIFieldAttribute.GetError<CWABBusinessAccountViewDetail.accountId>(graph.BusinessAccountViewDetails.Cache, row));

            // A period typed in directly: 8.38 → 10 makes 102.12 distributed.
            graph.BusinessAccountViewDetails.Cache.SetValueExt(row, "Period1", 10m);
            graph.BusinessAccountViewDetails.Cache.RaiseRowSelected(row);
            Assert.Equal(102.12m, row.AllocatedAmount);
            // The mismatch is reported on the accountId field, not on the edited period.
            Assert.Equal("Distributed Amount is not equal to Amount.", PXUIFieldAttribute.GetError<CWABBusinessAccountViewDetail.accountId>(graph.BusinessAccountViewDetails.Cache, row));
        }

        [Fact]
        public void LoadToBudgetSavesTheRowsThenTheGlBudgetScreenRefuses()
        {
            SaveView(1200m);
            var graph = OpenBudget();
            var row = graph.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().Single();
            Distribute(graph, "Evenly", row);
            // The load action lives on a graph extension and is reached through GetExtension.
            var load = graph.GetExtension<CWABBusinessAccountSubledgerBudgetMaintLoadExt>().CWABLoadToBudget;
            // The message is compared across any exception type, so the check holds however the
            // refusal is thrown.
            Assert.Equal(GeneralSubledgerTests.Refused, Assert.ThrowsAny<Exception>(() => load.Press()).Message);

            var stored = StoredDetail();
            // The rows were saved before the refusal. The detail keeps status New and its 100 per
            // period, and no GL line is created.
            Assert.Equal("New", stored.Status.TrimEnd());
            Assert.Equal(Enumerable.Repeat((decimal?)100m, 12), StoredPeriods(stored.NoteId));
            Assert.Empty(PXDatabase.StoredRows(typeof(GLBudgetLine)));
        }

        [Fact]
        public void Rules()
        {
            SaveView(1200m);

            // A row entered without a view is not saved.
            var graph = PXGraph.CreateInstance<CWABBusinessAccountSubledgerBudgetMaint>();
            // The filter has a year but no view, so the row inserted next has no view. After the
            // save only BA1's detail is stored.
            graph.Filter.Cache.SetValueExt<CWABBusinessAccountSubledgerFilter.fiscalYear>(graph.Filter.Current, "2025");
            graph.BusinessAccountViewDetails.Insert(new CWABBusinessAccountViewDetail { AccountId = account.AccountID, SubId = sub.SubID, BranchId = PXAccessInfoDefaults.BranchID, Amount = 10m });
            graph.Actions.PressSave();
            Assert.Single(PXDatabase.StoredRows(typeof(CWABBusinessAccountViewDetail)));

            // A ledger no company of the view's branches uses.
            var other = AddOnHost.Save(new Ledger { LedgerCD = "OTHER", Descr = "Other", BalanceType = LedgerBalanceType.Budget, BaseCuryID = "USD" });
            graph = OpenBudget();
            var row = graph.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().Single();
            // Switching the filter to a ledger that the branch's company does not use flags the
            // row's branchId field once RowSelected runs.
            graph.Filter.Cache.SetValueExt<CWABBusinessAccountSubledgerFilter.ledgerId>(graph.Filter.Current, other.LedgerID);
            graph.BusinessAccountViewDetails.Cache.RaiseRowSelected(row);
            Assert.Equal("View contains branches that are not belonged to the selected Ledger.",
                PXUIFieldAttribute.GetError<CWABBusinessAccountViewDetail.branchId>(graph.BusinessAccountViewDetails.Cache, row));

            // A loaded row whose GL line is past On Hold cannot be deleted.
            var line = GeneralSubledgerTests.SaveLoadedLine(account.AccountID, sub.SubID, "Pending Approval", "BusinessAccount", Enumerable.Repeat(100m, 12).ToArray(), (row.NoteId, 1200m));
            // The screen is reopened after the Pending Approval line and its mapping exist, so the
            // delete check sees them.
            graph = OpenBudget();
            row = graph.BusinessAccountViewDetails.Select().RowCast<CWABBusinessAccountViewDetail>().Single();
            Assert.Equal("Related budget line is not in On Hold status.", Assert.ThrowsAny<PXException>(() => graph.BusinessAccountViewDetails.Delete(row)).Message);

            // Loading over a line entered by hand asks first; only Yes goes on.
            line.GetExtension<CWABGroupGlBudgetLine>().UsrCWABSourceType = "Manually";
            // The line is marked Manually on the in-memory object only and passed in directly. The
            // question goes through the detail view: with no answer the service throws
            // PXDialogRequiredException carrying the text, No gives false and Yes gives true.
            var service = new LoadToBudgetService(graph);
            Assert.Equal("There already exists a Budget Line for 6100-000000 pair. It will be overridden by the data being loaded. Do you want to continue?",
                Assert.Throws<PXDialogRequiredException>(() => service.DoesUserConfirmOperation(new[] { line }, graph.BusinessAccountViewDetails)).Message);
            graph.BusinessAccountViewDetails.View.Answer = WebDialogResult.No;
            Assert.False(service.DoesUserConfirmOperation(new[] { line }, graph.BusinessAccountViewDetails));
            graph.BusinessAccountViewDetails.View.Answer = WebDialogResult.Yes;
            Assert.True(service.DoesUserConfirmOperation(new[] { line }, graph.BusinessAccountViewDetails));
        }
    }
}
