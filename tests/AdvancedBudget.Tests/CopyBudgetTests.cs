/*
 * Tests the Copy Budget process, which loads budget lines for an organization, ledger and year,
 * then copies selected lines to another ledger or year. Loading from an actual ledger builds lines
 * from GL batches and transactions seeded by Posted. Loading from a budget ledger, and the copy
 * itself, end in a licence refusal, so the checks made before the copy are tested on their own.
 * The constructor creates an ACTUAL ledger linked to the organization and a subaccount. Screen
 * sets up the process filter, Year seeds fiscal periods and Preferences hours, and Line stores a
 * budget line directly.
 */
using System;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Example;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>Copy Budget loads the lines of a budget or actual ledger and copies them to another ledger or year.</summary>
    public class CopyBudgetTests : AddOnTest
    {
        /// <summary>
        /// Set in the constructor; xUnit creates a new instance for each test, so each test gets
        /// these IDs fresh.
        /// </summary>
        private readonly int main, hq, budget, actual, sub, a6000;

        public CopyBudgetTests()
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            hq = PXAccessInfoDefaults.BranchID.Value;
            main = OrganizationId;
            budget = LedgerId;
            actual = AddOnHost.Save(new Ledger { LedgerCD = "ACTUAL", Descr = "Actual", BalanceType = LedgerBalanceType.Actual, BaseCuryID = "USD" }).LedgerID.Value;
            // Linking the ledger to the organization lets the process accept ACTUAL as a source
            // for that organization.
            AddOnHost.Save(new OrganizationLedgerLink { OrganizationID = main, LedgerID = actual });
            sub = AddOnHost.Save(new Sub { SubCD = "000", Description = "Default" }).SubID.Value;
            a6000 = PayRateAccountId;
        }

        /// <summary>
        /// Stores one batch with a single GL line on account a6000 and subaccount "000"; Posted is
        /// true only when the status is Posted, so other statuses leave an unposted batch.
        /// </summary>
        private void Posted(string batchNbr, string period, decimal debit, decimal credit = 0m, string status = BatchStatus.Posted)
        {
            AddOnHost.Save(new Batch { Module = "GL", BatchNbr = batchNbr, BranchID = hq, LedgerID = actual, FinPeriodID = period, CuryID = "USD", Status = status, Posted = status == BatchStatus.Posted });
            AddOnHost.Save(new GLTran { Module = "GL", BatchNbr = batchNbr, LineNbr = 1, BranchID = hq, LedgerID = actual, AccountID = a6000, SubID = sub, FinPeriodID = period, DebitAmt = debit, CreditAmt = credit, Posted = status == BatchStatus.Posted });
        }

        /// <summary>
        /// Edits a copy of the current filter and passes it through Update; the copy-to ledger and
        /// year stay null unless given.
        /// </summary>
        private static CWABCopyBudgetProcess Screen(int organization, int ledger, string year, int? copyLedger = null, string copyYear = null)
        {
            var graph = PXGraph.CreateInstance<CWABCopyBudgetProcess>();
            var filter = (CWABBudgetLineFilter)graph.Filter.Cache.CreateCopy(graph.Filter.Current);
            filter.OrganizationId = organization;
            filter.LedgerId = ledger;
            filter.FiscalYear = year;
            filter.CopyLedgerId = copyLedger;
            filter.CopyFiscalYear = copyYear;
            graph.Filter.Update(filter);
            return graph;
        }

        /// <summary>
        /// Reads the display value of Period1 to Period&lt;count&gt; for a line; a count of 3
        /// returns January to March.
        /// </summary>
        private static decimal?[] Periods(CWABCopyBudgetProcess graph, GLBudgetLine line, int count) =>
            Enumerable.Range(1, count).Select(i => (decimal?)((PXFieldState)graph.BudgetArticles.Cache.GetStateExt(line, "Period" + i)).Value).ToArray();

        [Fact]
        public void LoadFromActualLedgerBuildsOneLinePerAccountWithItsPeriods()
        {
            Posted("B1", "202501", 500m);
            Posted("B2", "202502", 300m);
            Posted("B3", "202502", 100m, 40m);
            // B4 is only Balanced, not posted.
            Posted("B4", "202503", 999m, status: BatchStatus.Balanced);

            var graph = Screen(main, actual, "2025");
            graph.LoadBudget.Press();

            var line = graph.BudgetArticles.Select().RowCast<GLBudgetLine>().Single();
            Assert.Equal((a6000, sub, hq, actual, "2025"), (line.AccountID.Value, line.SubID.Value, line.BranchID.Value, line.LedgerID.Value, line.FinYear));
            // Expense: debit − credit, posted batches only: 500 in January, 300 + 100 − 40 in February.
            Assert.Equal(860m, line.Amount);
            // March is 0 because B4's 999 is left out.
            Assert.Equal(new decimal?[] { 500m, 360m, 0m }, Periods(graph, line, 3));
        }

        [Fact]
        public void LoadFromBudgetLedgerNeedsTheGlBudgetScreenWhichTheLicenceRefuses()
        {
            // The budget-ledger load reads the lines through the GL Budget screen (no point behind that gate).
            var refused = Assert.ThrowsAny<Exception>(() => Screen(main, budget, "2025").LoadBudget.Press());
            // The refusal may be wrapped, so the inner exception's message is used when there is
            // one.
            Assert.Contains("to use this screen", (refused.InnerException ?? refused).Message);
        }

        /// <summary>
        /// Seeds a master fiscal year with a given number of monthly periods for the organization,
        /// and by default an hours row on Preferences.
        /// </summary>
        private void Year(string year, int periods, bool onPreferences = true)
        {
            AddOnHost.Save(new MasterFinYear { Year = year, FinPeriods = (short)periods });
            for (int month = 1; month <= periods; month++)
            {
                var start = new DateTime(int.Parse(year), month, 1);
                // Each period runs from the first of its month to the first of the next; e.g. year
                // "2026", month 3 gives "202603".
                AddOnHost.Save(new FinPeriod { FinPeriodID = $"{year}{month:00}", OrganizationID = main, FinYear = year, PeriodNbr = $"{month:00}", Status = FinPeriod.status.Open, StartDate = start, EndDate = start.AddMonths(1) });
            }
            if (onPreferences)
                AddOnHost.Save(new CWABHoursPerYear { Year = year, Hours = 2000, Days = 250 });
        }

        /// <summary>
        /// Stores a budget line on a6000, subaccount "000" and the HQ branch, with a new GroupID.
        /// </summary>
        private GLBudgetLine Line(int ledger, string year, decimal amount) =>
            AddOnHost.Save(new GLBudgetLine { BranchID = hq, LedgerID = ledger, FinYear = year, GroupID = Guid.NewGuid(), AccountID = a6000, SubID = sub, Amount = amount });

        [Theory]
        [InlineData("actual ledger, no copy ledger", "At least Copy to Ledger should be selected.")]
        [InlineData("no copy ledger or year", "At least one of the Copy to Ledger Or Year should be selected.")]
        [InlineData("nothing selected", "No records were selected.")]
        [InlineData("budget line selected, not answered", "Do you want to copy Budget lines with underlying data?")]
        [InlineData("budget line selected, answered", "license has expired")]
        [InlineData("actual line selected", "license has expired")]
        public void ProcessChecksTheTargetAndSelectionAsksThenTheLicenceRefusesTheCopy(string input, string message)
        {
            Year("2026", 12);
            Posted("B1", "202501", 500m);
            // "nothing selected" also loads from the actual ledger, so the selection check is
            // reached with an unticked line.
            bool fromActual = input.StartsWith("actual") || input == "nothing selected";
            // The copy-to ledger is null for inputs containing "no copy"; the copy-to year is null
            // for "actual line selected" and "no copy ledger or year". For example, "actual
            // ledger, no copy ledger" uses ACTUAL, no copy ledger and year 2026.
            var graph = Screen(main, fromActual ? actual : budget, "2025", input.Contains("no copy") ? (int?)null : budget, input.StartsWith("actual line") || input.Contains("or year") ? null : "2026");
            if (fromActual)
                graph.LoadBudget.Press();
            // From the actual ledger the line comes from the loaded grid (B1's 500); from the
            // budget ledger it is a line stored directly.
            var line = fromActual ? graph.BudgetArticles.Select().RowCast<GLBudgetLine>().Single() : Line(budget, "2025", 1200m);
            if (input != "nothing selected")
            {
                // The user ticks the line in the grid. (A budget ledger's lines reach the grid through Load Budget, which
                // the licence refuses: the stored line is ticked as the grid would post it back.)
                line = (GLBudgetLine)graph.BudgetArticles.Cache.CreateCopy(line);
                line.Selected = true;
                graph.BudgetArticles.Update(line);
            }
            // Presets Yes for the dialog about copying lines with underlying data, so the process
            // moves on to the licence check.
            if (input == "budget line selected, answered")
                graph.BudgetArticles.View.Answer = WebDialogResult.Yes;

            var refused = Assert.ThrowsAny<Exception>(() => graph.Actions["CopyBudgetAction"].Press());

            Assert.Contains(message, (refused.InnerException ?? refused).Message);
            // The loaded actual line was never saved, so no lines are stored; from the budget
            // ledger only the seeded line remains, so nothing was copied.
            Assert.Equal(fromActual ? 0 : 1, PXSelect<GLBudgetLine>.Select(PXGraph.CreateInstance<PXGraph>()).Count);
        }

        [Theory]
        [InlineData("line exists in the target", "The record already exists. The line couldn't be copied.")]
        [InlineData("copy ledger not linked to the company", "Copy to Ledger is not related to selected Company or Branch.")]
        [InlineData("copy year not on Preferences", "Year 2026 firstly must be specified on Preferences screen.")]
        [InlineData("copy year with 6 periods", "2025 and 2026 years have different count of periods. Copy to 2026 year is not possible.")]
        [InlineData("valid", null)]
        public void EachLineIsCheckedAgainstTheTargetBeforeItIsCopied(string input, string message)
        {
            // The source year 2025 has an hours row on Preferences.
            AddOnHost.Save(new CWABHoursPerYear { Year = "2025", Hours = 2000, Days = 250 });
            // The target year gets 6 periods in one case, which differs from the source; in
            // another case it has no hours row.
            Year("2026", input == "copy year with 6 periods" ? 6 : 12, onPreferences: input != "copy year not on Preferences");
            // OTHER is a budget ledger that is not linked to the organization.
            int other = AddOnHost.Save(new Ledger { LedgerCD = "OTHER", Descr = "Other", BalanceType = LedgerBalanceType.Budget, BaseCuryID = "USD" }).LedgerID.Value;
            var line = Line(budget, "2025", 1200m);
            // A 2026 line on the same branch, ledger, account and subaccount is already stored in
            // the target.
            if (input == "line exists in the target")
                Line(budget, "2026", 50m);
            var graph = Screen(main, budget, "2025", input == "copy ledger not linked to the company" ? other : budget, "2026");

            // Behind the licence gate: the checks the process makes on each line before it copies it.
            var refused = Record.Exception(() =>
            {
                // The line is validated first, then the copy-to year; the first failure ends the
                // check.
                graph.CopyBudgetValidator.ValidateBudgetLine(graph, line);
                graph.CopyBudgetValidator.ValidateCopyToYear(graph, line);
            });

            // In the "valid" case neither validator throws, so the exception and its message are
            // both null.
            Assert.Equal(message, refused?.Message);
        }
    }
}
