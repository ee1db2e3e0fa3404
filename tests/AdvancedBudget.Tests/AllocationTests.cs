/*
 * Runs the budget allocation add-on end to end on a freshly seeded database. Each test saves GL
 * budget lines with Line, enters an allocation on the maintenance graph through Enter, and stores
 * it with Save, which raises RowSelected on the header and each grid row before pressing Save. The
 * tests then call the calculation and approval processes' static Process methods directly, because
 * pressing their Process actions fails with a licence error. Results are read back from the
 * approve rows (ApproveRows), the GL budget lines and PXProcessing.Messages. The constructor adds
 * ledger ALLOC, a subaccount and accounts 5000 and 6100, and looks up the seeded BUDGET ledger and
 * account 6000.
 */
using System;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Example;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>Budget allocation rules, their calculation and the approval into GL budget lines.</summary>
    public class AllocationTests : AddOnTest
    {
        /// <summary>
        /// Ids created or looked up once per test: the branch, the BUDGET source ledger, the ALLOC
        /// allocation ledger, the subaccount and the accounts 5000, 6000 and 6100.
        /// </summary>
        private readonly int hq, budget, alloc, sub, a5000, a6000, a6100;

        public AllocationTests()
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            hq = PXAccessInfoDefaults.BranchID.Value;
            // BUDGET and account 6000 come from the seeded install; Single throws unless exactly
            // one row matches, so the seed must hold each of them once.
            budget = PXSelect<Ledger, Where<Ledger.ledgerCD, Equal<Required<Ledger.ledgerCD>>>>.Select(graph, "BUDGET").RowCast<Ledger>().Single().LedgerID.Value;
            int main = OrganizationId;
            // A second ledger of balance type Budget that receives the allocated amounts. It is
            // linked to the seeded company just below.
            alloc = AddOnHost.Save(new Ledger { LedgerCD = "ALLOC", Descr = "Allocated", BalanceType = LedgerBalanceType.Budget, BaseCuryID = "USD" }).LedgerID.Value;
            AddOnHost.Save(new OrganizationLedgerLink { OrganizationID = main, LedgerID = alloc });
            sub = AddOnHost.Save(new Sub { SubCD = "000", Description = "Default" }).SubID.Value;
            a5000 = AddOnHost.Save(new Account { AccountCD = "5000", Description = "Rent", Type = AccountType.Expense }).AccountID.Value;
            a6000 = PXSelect<Account, Where<Account.accountCD, Equal<Required<Account.accountCD>>>>.Select(graph, "6000").RowCast<Account>().Single().AccountID.Value;
            a6100 = AddOnHost.Save(new Account { AccountCD = "6100", Description = "Office", Type = AccountType.Expense }).AccountID.Value;
        }

        /// <summary>
        /// Saves a 2025 budget line under a new GroupID. Each value in periods becomes a detail row
        /// of the same group, numbered from 202501; for example, periods 60 and 40 give 202501 = 60
        /// and 202502 = 40.
        /// </summary>
        private GLBudgetLine Line(int ledger, int account, decimal amount, string sourceType = null, params decimal[] periods)
        {
            var line = new GLBudgetLine { BranchID = hq, LedgerID = ledger, FinYear = "2025", GroupID = Guid.NewGuid(), AccountID = account, SubID = sub, Amount = amount };
            // The extension's source type is set before the save, so it is stored with the line.
            // The tests use "EmployeeBudget" to mark a line as having underlying data.
            line.GetExtension<CWABGroupGlBudgetLine>().UsrCWABSourceType = sourceType;
            line = AddOnHost.Save(line);
            for (int i = 0; i < periods.Length; i++)
                AddOnHost.Save(new GLBudgetLineDetail { BranchID = hq, LedgerID = ledger, FinYear = "2025", GroupID = line.GroupID, FinPeriodID = $"2025{i + 1:00}", AccountID = account, SubID = sub, Amount = periods[i] });
            return line;
        }

        /// <summary>Enters an allocation on the screen (header, source 5000, the destinations), as the user does.</summary>
        private CWABBudgetAllocationMaint Enter(string method, int sortOrder, Action<CWABBudgetAllocationMaint> sources, params (int account, decimal weight)[] destinations)
        {
            var graph = PXGraph.CreateInstance<CWABBudgetAllocationMaint>();
            var header = graph.BudgetAllocations.Insert(new CWABBudgetAllocation
            {
                Description = "Rent " + sortOrder, FiscalYear = "2025", SourceLedgerId = budget, AllocationLedgerId = alloc,
                DistributionMethod = method, SortOrder = sortOrder,
            });
            graph.BudgetAllocations.Current = header;
            sources(graph);
            foreach (var (account, weight) in destinations)
                graph.Destination.Insert(new CWABBudgetAllocationDestination { BranchId = hq, AccountId = account, SubaccountId = sub, Weight = weight });
            return graph;
        }

        /// <summary>
        /// The usual case takes source 5000, limited by percent, and splits it over 6000 at weight
        /// 60 and 6100 at weight 40, which totals 100.
        /// </summary>
        private CWABBudgetAllocationMaint Enter(string method, decimal percent, int sortOrder = 1)
            => Enter(method, sortOrder, g => g.Source.Insert(new CWABBudgetAllocationSource { BranchId = hq, AccountId = a5000, SubaccountId = sub, LimitPercent = percent }), (a6000, 60m), (a6100, 40m));

        /// <summary>The screen shows the allocation and its grids (RowSelected validates them), then Save.</summary>
        private static CWABBudgetAllocation Save(CWABBudgetAllocationMaint graph)
        {
            graph.BudgetAllocations.Cache.RaiseRowSelected(graph.BudgetAllocations.Current);
            graph.Source.SelectMain().ToList().ForEach(row => graph.Source.Cache.RaiseRowSelected(row));
            graph.Destination.SelectMain().ToList().ForEach(row => graph.Destination.Cache.RaiseRowSelected(row));
            graph.Actions.PressSave();
            // Current after PressSave is the stored header, including the BudgetAllocationCd
            // assigned during the save, which the first test compares after reading it back.
            return graph.BudgetAllocations.Current;
        }

        /// <summary>
        /// Gathers the distinct field errors of every cached row into one string joined by " | ",
        /// so a test can find a message whether it sits on a row or a cell. The result is empty
        /// when there are none.
        /// </summary>
        private static string Errors(PXCache cache) =>
            string.Join(" | ", cache.Cached.Cast<object>().SelectMany(row => PXUIFieldAttribute.GetErrors(cache, row).Values).Distinct());

        [Fact]
        public void AllocationWithSourceOnBudgetAndDestinationsOf100PercentIsSaved()
        {
            Line(budget, a5000, 1000m);
            var graph = Enter("C", 100m);
            // An amount limit above the source line is capped at the line, and clears the percentage.
            var source = graph.Source.SelectMain().Single();
            // Example: the source line is 1000, so a limit amount of 5000 becomes 1000 and the
            // percentage drops to 0.
            graph.Source.Cache.SetValueExt<CWABBudgetAllocationSource.limitAmount>(source, 5000m);
            Assert.Equal((1000m, 0m), (source.LimitAmount, source.LimitPercent));
            // Setting the amount back to 0 makes the percentage 100 again, as the next assertion
            // checks.
            graph.Source.Cache.SetValueExt<CWABBudgetAllocationSource.limitAmount>(source, 0m);
            Assert.Equal(100m, source.LimitPercent);

            var saved = Save(graph);

            // A fresh graph reads the saved rows back, so the checks below see stored values
            // rather than the entry graph's cache.
            var read = PXGraph.CreateInstance<CWABBudgetAllocationMaint>();
            read.BudgetAllocations.Current = PXSelect<CWABBudgetAllocation>.Select(read).RowCast<CWABBudgetAllocation>().Single();
            Assert.Equal(saved.BudgetAllocationCd, read.BudgetAllocations.Current.BudgetAllocationCd);
            Assert.Equal(new[] { (a5000, 100m) }, read.Source.SelectMain().Select(s => (s.AccountId.Value, s.LimitPercent.Value)));
            Assert.Equal(new[] { (a6000, 60m), (a6100, 40m) }, read.Destination.SelectMain().Select(d => (d.AccountId.Value, d.Weight.Value)).OrderBy(d => d.Item1));
            // WeightTotal is checked only after RowSelected is raised on a destination row; it
            // must be 60 + 40 = 100.
            read.Destination.Cache.RaiseRowSelected(read.Destination.SelectMain().First());
            Assert.Equal(100m, read.CurrentBudgetAllocation.Current.WeightTotal);
        }

        /// <summary>
        /// Each input breaks one rule and expects that rule's message. The "weights 150/50" case
        /// uses method W and must save without error, so neither the range rule nor the 100 % total
        /// refuses those weights there.
        /// </summary>
        [Theory]
        [InlineData("no source", "You have to specify one or more source Budget Accounts.")]
        [InlineData("no destination", "You have to specify one or more destination Budget Accounts.")]
        [InlineData("not on budgets", "Account-Subaccount pair cannot found on Budgets. Allocation is not possible.")]
        [InlineData("source twice", "Account-Sub combination can not be included into several source lines.")]
        [InlineData("destination twice", "These Allocation destinations have identical accounts settings. Probably, they should be merged.")]
        [InlineData("total 90", "The total percentage for destination Budget Ledger Accounts must equal 100%.")]
        [InlineData("weight 150", "Weight value must be in the range of 0-100.")]
        [InlineData("underlying data", "Account-Subaccount pair has an underlying data on Budgets. Allocation is not possible.")]
        [InlineData("weights 150/50", null)]
        public void RulesRefuseTheSave(string input, string message)
        {
            // Every case except "not on budgets" has a budget line for 5000. For "underlying data"
            // that line is marked as loaded from an employee budget.
            if (input != "not on budgets")
                Line(budget, a5000, 1000m, input == "underlying data" ? "EmployeeBudget" : null);
            // One shared object, so "source twice" inserts the same account and subaccount pair
            // two times.
            var source = new CWABBudgetAllocationSource { BranchId = hq, AccountId = a5000, SubaccountId = sub, LimitPercent = 100m };
            CWABBudgetAllocationMaint graph = null;
            // The entry and the save run inside Record.Exception. graph is assigned inside the
            // lambda, so its caches can still be searched for row errors after the save is
            // refused.
            Exception refused = Record.Exception(() =>
            {
                graph = Enter(input == "weights 150/50" ? "W" : "C", 1,
                    g => { if (input != "no source") g.Source.Insert(source); if (input == "source twice") g.Source.Insert(source); },
                    input switch
                    {
                        "no destination" => new (int, decimal)[0],
                        "destination twice" => new[] { (a6000, 50m), (a6000, 50m) },
                        "total 90" => new[] { (a6000, 60m), (a6100, 30m) },
                        "weights 150/50" => new[] { (a6000, 150m), (a6100, 50m) },
                        _ => new[] { (a6000, 60m), (a6100, 40m) },
                    });
                // This case starts from the valid 60/40 split and edits one cell to 150, so the
                // range rule is hit by a field update.
                if (input == "weight 150")
                    graph.Destination.Cache.SetValueExt<CWABBudgetAllocationDestination.weight>(graph.Destination.SelectMain().First(), 150m);
                Save(graph);
            });

            if (message == null)
            {
                Assert.Null(refused);
                return;
            }
            Assert.NotNull(refused);
            // The save refuses with a summary; the cause is the message on the grid row (or, for a weight, the cell).
            Assert.Contains(message, refused.Message + " | " + Errors(graph.Source.Cache) + " | " + Errors(graph.Destination.Cache));
            // Inputs starting with "no " may fail with any message that contains the text. For the
            // other inputs, if the exception's own message differs from the expected text, it must
            // be the generic summary.
            if (!input.StartsWith("no ") && refused.Message != message)
                Assert.Equal("Budget Allocation record raised at least one error. Please review the errors.", refused.Message);
            // A refused save must leave no allocation stored.
            Assert.Empty(PXSelect<CWABBudgetAllocation>.Select(PXGraph.CreateInstance<PXGraph>()));
        }

        /// <summary>
        /// Reads every approve row as (account, ledger, amount) and sorts them, so the comparisons
        /// do not depend on insertion order.
        /// </summary>
        private (int account, int ledger, decimal amount)[] ApproveRows() =>
            PXSelect<CWABBudgetAllocationApprove>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABBudgetAllocationApprove>()
                .Select(r => (r.AccountId.Value, r.LedgerId.Value, r.AllocationAmount.Value)).OrderBy(r => r).ToArray();

        [Fact]
        public void CalculationGivesSourceRemainderAndWeightedDestinationShares()
        {
            Line(budget, a5000, 1000m);
            Line(alloc, a6000, 100m);
            Save(Enter("C", 50m));

            var graph = PXGraph.CreateInstance<CWABBudgetAllocationProcess>();
            var row = graph.BudgetAllocations.SelectMain().Single();
            row.Selected = true;
            graph.BudgetAllocations.Update(row);
            // The Process action is refused by the licence check, so the calculation below calls
            // the static method directly.
            var licence = Assert.ThrowsAny<Exception>(() => graph.Actions["Process"].Press());
            Assert.Contains("license has expired", licence.Message);
            // Behind the licence gate: the process's static work method, with the selected rows.
            var selected = graph.BudgetAllocations.SelectMain().Where(a => a.Selected == true).ToList();
            CWABBudgetAllocationProcess.Process(selected, true);
            // A second run still leaves exactly the three rows asserted below, so recalculating
            // does not duplicate or change the pending rows.
            CWABBudgetAllocationProcess.Process(selected, true);

            // 1000 × 50 % = 500 distributed: the source keeps 500; 6000 gets 500 × 60/100 + its line 100, 6100 gets 200.
            Assert.Equal(new[] { (a5000, budget, 500m), (a6000, alloc, 400m), (a6100, alloc, 200m) }.OrderBy(r => r), ApproveRows());
            // A clean run records no error message for any row.
            Assert.Empty(PXProcessing.Messages.Values.Where(m => m.IsError));
        }

        [Fact]
        public void AmountLimitDistributesAtMostTheSourceLine()
        {
            Line(budget, a5000, 1000m);
            var entry = Enter("C", 100m);
            entry.Source.Cache.SetValueExt<CWABBudgetAllocationSource.limitAmount>(entry.Source.SelectMain().Single(), 300m);
            Save(entry);

            CWABBudgetAllocationProcess.Process(PXGraph.CreateInstance<CWABBudgetAllocationProcess>().BudgetAllocations.SelectMain().ToList(), true);

            // Example: a limit amount of 300 leaves 1000 − 300 = 700 on the source. 6000 gets 300
            // × 60/100 = 180 and 6100 gets 120, with no existing allocation line to add.
            Assert.Equal(new[] { (a5000, budget, 700m), (a6000, alloc, 180m), (a6100, alloc, 120m) }.OrderBy(r => r), ApproveRows());
        }

        [Theory]
        [InlineData("higher priority not selected", "This Budget Allocation cannot be processed. There are Budget Allocations with higher priority that must be executed first.")]
        [InlineData("underlying data", "Source or Destination Account-Subaccount pairs defined in this Allocation cannot be modified. They are dependent on underlying information.")]
        [InlineData("both priorities selected", null)]
        public void RowsThatCannotBeCalculatedGetTheirErrorOnTheGrid(string input, string error)
        {
            // The line is kept so that the "underlying data" case can change its source type after
            // both allocations are saved.
            var line = Line(budget, a5000, 1000m);
            Save(Enter("C", 100m, 1));
            Save(Enter("C", 100m, 2));
            if (input == "underlying data")
            {
                // The source line was loaded from an employee budget after the allocation was saved.
                var graph = PXGraph.CreateInstance<PXGraph>();
                // The cached copy is used if this graph's cache already holds the line; otherwise
                // the saved object is used.
                line = (GLBudgetLine)graph.Caches[typeof(GLBudgetLine)].Locate(line) ?? line;
                graph.Caches[typeof(GLBudgetLine)].SetValue<CWABGroupGlBudgetLine.usrCWABSourceType>(line, "EmployeeBudget");
                graph.Caches[typeof(GLBudgetLine)].Update(line);
                graph.Persist();
            }
            var all = PXGraph.CreateInstance<CWABBudgetAllocationProcess>().BudgetAllocations.SelectMain().OrderBy(a => a.SortOrder).ToList();
            // With sort order 1 left out, only the second allocation is processed, and it must be
            // refused because the first has not run.
            var selected = input == "higher priority not selected" ? all.Skip(1).ToList() : all;

            CWABBudgetAllocationProcess.Process(selected, true);

            // Processing messages are keyed by position in the list passed to Process, so the last
            // selected row is index Count − 1: index 0 when one row is selected, index 1
            // otherwise.
            Assert.Equal(error, PXProcessing.Messages.TryGetValue(selected.Count - 1, out var message) && message.IsError ? message.Message : null);
            // On success, each of the two allocations yields three rows (source, 6000 and 6100),
            // six in all. With an error, no approve row is left.
            Assert.Equal(error == null ? 6 : 0, ApproveRows().Length);
        }

        [Fact]
        public void ApprovalWritesTheAllocatedAmountsIntoTheGlBudgetLines()
        {
            Line(budget, a5000, 1000m);
            // The allocation ledger already has 100 on 6000, split 60 and 40 over two periods. The
            // calculation then gives 5000 → 500, 6000 → 400 and 6100 → 200.
            Line(alloc, a6000, 100m, null, 60m, 40m);
            Save(Enter("C", 50m));
            CWABBudgetAllocationProcess.Process(PXGraph.CreateInstance<CWABBudgetAllocationProcess>().BudgetAllocations.SelectMain().ToList(), true);

            var graph = PXGraph.CreateInstance<CWABBudgetAllocationApproveProcess>();
            foreach (var row in graph.ApproveBudgetAllocations.SelectMain())
            {
                row.Selected = true;
                graph.ApproveBudgetAllocations.Update(row);
            }
            Assert.Contains("license has expired", Assert.ThrowsAny<Exception>(() => graph.Actions["Process"].Press()).Message);
            // Behind the licence gate: the static work method with the selected rows (6000 first, 6100, then 5000).
            var selected = graph.ApproveBudgetAllocations.SelectMain().Where(r => r.Selected == true).OrderBy(r => r.LedgerId == budget).ThenBy(r => r.AccountId == a6100 ? 1 : 0).ToList();
            CWABBudgetAllocationApproveProcess.Process(selected, true);

            var read = PXGraph.CreateInstance<PXGraph>();
            var lines = PXSelect<GLBudgetLine>.Select(read).RowCast<GLBudgetLine>().ToList();
            // The budget source line loses the 500 it distributed: 1000 − 500 = 500.
            Assert.Equal(500m, lines.Single(l => l.LedgerID == budget && l.AccountID == a5000).Amount);
            var line6000 = lines.Single(l => l.LedgerID == alloc && l.AccountID == a6000);
            Assert.Equal((400m, 0m), (line6000.Amount.Value, line6000.AllocatedAmount.Value));
            Assert.Empty(PXSelect<GLBudgetLineDetail>.Select(read).RowCast<GLBudgetLineDetail>().Where(d => d.GroupID == line6000.GroupID));
            // 6100 has no line in the allocation ledger: creating one needs the GL Budget screen, which the licence refuses,
            // so that row keeps its error and stays to be approved.
            Assert.DoesNotContain(lines, l => l.AccountID == a6100);
            Assert.Contains("to use this screen", PXProcessing.Messages[1].Message);
            // Approved rows are removed, so only the refused 6100 row remains pending.
            Assert.Equal(new[] { (a6100, alloc, 200m) }, ApproveRows());
        }

        [Fact]
        public void DeletingAnAllocationRemovesItsPendingApproveRows()
        {
            Line(budget, a5000, 1000m);
            Save(Enter("C", 100m, 1));
            Save(Enter("C", 100m, 2));
            // Each of the two allocations creates three approve rows (5000, 6000 and 6100) before
            // one of them is deleted.
            CWABBudgetAllocationProcess.Process(PXGraph.CreateInstance<CWABBudgetAllocationProcess>().BudgetAllocations.SelectMain().ToList(), true);

            var graph = PXGraph.CreateInstance<CWABBudgetAllocationMaint>();
            graph.BudgetAllocations.Current = graph.BudgetAllocations.SelectMain().Single(a => a.SortOrder == 1);
            graph.BudgetAllocations.Delete(graph.BudgetAllocations.Current);
            graph.Actions.PressSave();

            string kept = PXSelect<CWABBudgetAllocation>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABBudgetAllocation>().Single().BudgetAllocationCd;
            // Exactly three rows remain, all carrying the kept allocation's code, so deleting an
            // allocation removes all of its pending rows and no others.
            Assert.Equal(new[] { kept, kept, kept }, PXSelect<CWABBudgetAllocationApprove>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABBudgetAllocationApprove>().Select(r => r.BudgetAllocationCd));
        }
    }
}
