/*
 * Drives the Employee Subledger Budget graph the way a user would. The constructor seeds a 2025
 * hours-per-year row (2080 hours, 365 days), sub "A" and three employee-subledger expense
 * accounts. Each test builds a budget through NewBudget, adds pay rates and splits through the
 * typed-in helpers, and saves. Results are then read on a fresh graph through Reread and
 * Distributions, so the asserts see what was persisted rather than the editing graph's cache.
 * Worked numbers come from the seeded 2080 hours and 365 days, with each period weighted by its
 * days (31/365 for January).
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.CW.GraphExtensions;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.Example;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using PX.Data;
using PX.Objects.GL;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>The Employee Subledger Budget screen (calculate, deductions, distributions, load, import).</summary>
    public class EmployeeBudgetTests : AddOnTest
    {
        /// <summary>
        /// Every budget here is for fiscal year 2025, and these two dates bound any rate, bonus or
        /// split that covers the whole year.
        /// </summary>
        private static readonly DateTime Jan1 = new DateTime(2025, 1, 1), Dec31 = new DateTime(2025, 12, 31);

        public EmployeeBudgetTests()
        {
            // Later asserts derive from these numbers: 25 per hour × 2080 hours gives the 52000
            // annual amount, and period shares use days out of 365.
            AddOnHost.Save(new CWABHoursPerYear { Year = "2025", Hours = 2080, Days = 365 });
            AddOnHost.Save(new Sub { SubCD = "A", Description = "Sub A", Active = true });
            // In the tests below, 6100 is the deduction account, 6200 the overtime account and
            // 6300 the bonus account.
            foreach (var (cd, name) in new[] { ("6100", "Payroll taxes"), ("6200", "Overtime"), ("6300", "Bonuses") })
            {
                var account = new Account { AccountCD = cd, Description = name, Type = AccountType.Expense };
                account.GetExtension<CWABAccountExt>().UsrCWABBudgetSubledgerType = CWABBudgetSubledgerTypeAttribute.Employee;
                AddOnHost.Save(account);
            }
        }

        /// <summary>
        /// Inserts an unsaved header for the given employee in 2025 on the only ledger and branch,
        /// with pay rates booked to account 6000. Single() makes the helper throw if the data holds
        /// more or fewer than one ledger or branch, and Account throws unless 6000 exists exactly
        /// once.
        /// </summary>
        private static CWABEmployeeBudgetMaint NewBudget(decimal fte = 1m, string type = "Salary", string who = "New hire")
        {
            var graph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
            var ledger = PXSelect<Ledger>.Select(graph).RowCast<Ledger>().Single();
            var branch = PXSelect<Branch>.Select(graph).RowCast<Branch>().Single();
            Edit(graph.EmployeeBudgets, graph.EmployeeBudgets.Insert(new CWABEmployeeBudget()), budget =>
            {
                budget.FutureEmployee = who;
                budget.EmploymentType = type;
                budget.FiscalYear = "2025";
                budget.LedgerId = ledger.LedgerID;
                budget.OrganizationId = branch.OrganizationID;
                budget.BranchId = branch.BranchID;
                budget.ContractedFte = fte;
                budget.PayRateAccountId = Account(graph, "6000");
            });
            return graph;
        }

        /// <summary>Cells of a row typed in on the screen: the row's copy changed, then updated through the view.</summary>
        private static T Edit<T>(PXSelectBase<T> view, T row, Action<T> change) where T : class, IBqlTable, new()
        {
            // Changing a copy rather than the cached row lets Update compare the old and new
            // values. Field-updated events then fire and derived fields recompute as they would
            // from the screen.
            var copy = PXCache<T>.CreateCopy(row);
            change(copy);
            // The row returned is the cache's row after the update, which is why callers read
            // computed values such as FteAmount from it.
            return view.Update(copy);
        }

        /// <summary>A new grid line, then its amount typed in.</summary>
        private static CWABEmployeeBudgetPayRate AddRate(CWABEmployeeBudgetMaint graph, decimal? annual, DateTime start, DateTime end, decimal? hourly = null) =>
            Edit(graph.PayRateDetail, graph.PayRateDetail.Insert(new CWABEmployeeBudgetPayRate { StartDate = start, EndDate = end }), rate =>
            {
                // A null annual amount leaves the field alone so that hourly rates get it derived,
                // as in 25 × 2080 = 52000 in the hourly test. The hourly amount is assigned either
                // way, null included.
                if (annual != null) rate.AnnualAmount = annual;
                rate.HourlyAmount = hourly;
            });

        /// <summary>A salary split on sub A with the same Split% typed in each of the 12 period cells.</summary>
        private static CWABEmployeeBudgetSalarySplit AddSalarySplit(CWABEmployeeBudgetMaint graph, decimal percent)
        {
            var split = graph.SalarySplits.Insert(new CWABEmployeeBudgetSalarySplit { SubaccountId = SubA(graph), BranchId = graph.EmployeeBudgets.Current.BranchId });
            for (int period = 1; period <= 12; period++)
                graph.SalarySplits.Cache.SetValueExt(split, "Split" + period, percent);
            return split;
        }

        /// <summary>
        /// Throws unless exactly one account has the code, and returns that account's ID for the
        /// header and distribution checks.
        /// </summary>
        private static int? Account(PXGraph graph, string cd) =>
            PXSelect<Account, Where<Account.accountCD, Equal<Required<Account.accountCD>>>>.Select(graph, cd).RowCast<Account>().Single().AccountID;

        /// <summary>
        /// The same single-row lookup for sub "A", which the constructor saves.
        /// </summary>
        private static int? SubA(PXGraph graph) => PXSelect<Sub, Where<Sub.subCD, Equal<Required<Sub.subCD>>>>.Select(graph, "A").RowCast<Sub>().Single().SubID;

        private static CWABEmployeeBudget Reread(string cd)
        {
            // A new graph is used so the header comes from the database rather than from unsaved
            // changes in the graph that created it.
            var graph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
            return PXSelect<CWABEmployeeBudget, Where<CWABEmployeeBudget.employeeBudgetCd, Equal<Required<CWABEmployeeBudget.employeeBudgetCd>>>>.Select(graph, cd);
        }

        [Fact]
        public void PayRateAndSplitGiveFteSalaryHoursAndRemaining()
        {
            // A full-year rate of 52000 at 1.0 contracted FTE gives the rate an FTE of 1 and a
            // tier salary of 52000. The header expects 1 FTE and 2080 hours, and a 100 % split in
            // every period uses all of it, leaving 0 remaining.
            var graph = NewBudget();
            var rate = AddRate(graph, 52000m, Jan1, Dec31);
            var split = AddSalarySplit(graph, 100m);
            graph.Actions.PressSave();

            var budget = Reread(graph.EmployeeBudgets.Current.EmployeeBudgetCd);
            Assert.Equal((1m, 52000m), (rate.FteAmount, rate.SalaryPerTier));
            Assert.Equal((1m, 2080, 52000m), (budget.ExpectedFte, budget.ExpectedHours, budget.TotalSalary));
            // FTE values are rounded to four places before comparing because they are built from
            // day-weighted period shares and can carry more digits.
            Assert.Equal((1m, 2080), (Math.Round(split.FteAmount.Value, 4), split.Hours));
            Assert.Equal((0m, 0), (Math.Round(budget.RemainingFte.Value, 4), budget.RemainingHours));
        }

        private static (CWABEmployeeBudgetDistribution Distribution, decimal[] Periods)[] Distributions(string cd)
        {
            // Pairs each stored distribution of the budget with its per-period detail values,
            // matched by the distribution's NoteId and ordered by financial period. The
            // .Value.Value call throws if a detail holds no value.
            var graph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
            // Making the reread header current is what scopes the extension's distribution view to
            // this budget.
            graph.EmployeeBudgets.Current = Reread(cd);
            return graph.GetExtension<CWABEmployeeBudgetMaintDistributionsExt>().CWABDistributions.Select().RowCast<CWABEmployeeBudgetDistribution>()
                .Select(d => (d, PXSelect<CWABEmployeeBudgetDistributionDetail, Where<CWABDistributionDetailEntityBase.refNoteId, Equal<Required<CWABDistributionDetailEntityBase.refNoteId>>>,
                        OrderBy<Asc<CWABDistributionDetailEntityBase.finPeriodId>>>.Select(graph, d.NoteId).RowCast<CWABEmployeeBudgetDistributionDetail>().Select(x => x.Value.Value).ToArray()))
                .ToArray();
        }

        [Fact]
        public void SaveRebuildsThePerPeriodSalaryDistribution()
        {
            var graph = NewBudget();
            AddRate(graph, 52000m, Jan1, Dec31);
            AddSalarySplit(graph, 100m);
            graph.Actions.PressSave();
            string cd = graph.EmployeeBudgets.Current.EmployeeBudgetCd;

            // One 100 % split on one sub yields exactly one distribution, for account 6000 and sub
            // A.
            var (distribution, periods) = Assert.Single(Distributions(cd));
            Assert.Equal((Account(graph, "6000"), SubA(graph), 52000.00m), (distribution.AccountId, distribution.SubaccountId, distribution.Amount));
            Assert.Equal(12, periods.Length);
            // January gets 52000 × 31 / 365 = 4416.44 and February gets 52000 × 28 / 365 =
            // 3989.04. All twelve periods still add up to exactly 52000.00.
            Assert.Equal((4416.44m, 3989.04m), (periods[0], periods[1]));
            Assert.Equal(52000.00m, periods.Sum());

            // A second save rebuilds the set: still one distribution, not two.
            graph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
            // Changing only the employee name gives the second save something to persist, and that
            // save must replace the distributions rather than add to them.
            Edit(graph.EmployeeBudgets, graph.EmployeeBudgets.Current = Reread(cd), budget => budget.FutureEmployee = "New hire (2)");
            graph.Actions.PressSave();
            Assert.Equal(52000.00m, Assert.Single(Distributions(cd)).Distribution.Amount);
        }

        [Fact]
        public void HourlyRateOvertimeAndBonusGiveTotalsAndTheirDistributions()
        {
            // An hourly budget with overtime at 1.5 × the pay rate and a bonus account. The rate
            // is entered as 25 per hour with no annual amount, which the graph derives.
            var graph = NewBudget(type: "Hourly");
            var budget = Edit(graph.EmployeeBudgets, graph.EmployeeBudgets.Current, b =>
            {
                b.OvertimeAccountId = Account(graph, "6200");
                b.BonusAccountId = Account(graph, "6300");
                b.OvertimeHourlyAmount = 1.5m;
            });
            var rate = AddRate(graph, null, Jan1, Dec31, hourly: 25m);
            AddSalarySplit(graph, 100m);
            // Overtime hours are typed into P01 only, so the whole 375 lands in that period of the
            // overtime distribution.
            var overtime = graph.OvertimeSplits.Insert(new CWABEmployeeBudgetOvertimeSplit { SubaccountId = SubA(graph), BranchId = budget.BranchId });
            graph.OvertimeSplits.Cache.SetValueExt(overtime, "Hours1", 10m);
            Edit(graph.BonusDetail, graph.BonusDetail.Insert(new CWABEmployeeBudgetBonus { StartDate = Jan1, EndDate = Dec31 }), bonus => bonus.AnnualAmount = 3650m);
            // A 100 % bonus split over the full year spreads the 3650 by days, as checked after
            // the save.
            graph.BonusSplits.Insert(new CWABEmployeeBudgetBonusSplit { SubaccountId = SubA(graph), BranchId = budget.BranchId, SplitPercentage = 100m, StartDate = Jan1, EndDate = Dec31 });

            Assert.Equal(52000m, rate.AnnualAmount);                      // 25/h × 2080 h
            Assert.Equal((10, 375m, 3650m), (overtime.Hours, budget.OvertimeAnnualAmount, budget.TotalBonus));   // 10 h × 25 × 1.5
            graph.Actions.PressSave();

            budget = Reread(budget.EmployeeBudgetCd);
            // Total income is salary plus overtime plus bonus: 52000 + 375 + 3650 = 56025.
            Assert.Equal((375m, 56025m), (budget.OvertimeAnnualAmount, budget.TotalIncomeAmount));
            // Keyed by account because salary, overtime and bonus each get their own distribution.
            var distributions = Distributions(budget.EmployeeBudgetCd).ToDictionary(d => d.Distribution.AccountId);
            // Periods[0] is P01, the first in period order.
            Assert.Equal((375m, 375m), (distributions[Account(graph, "6200")].Distribution.Amount, distributions[Account(graph, "6200")].Periods[0]));
            Assert.Equal((3650m, 310m), (distributions[Account(graph, "6300")].Distribution.Amount, distributions[Account(graph, "6300")].Periods[0]));   // 3650/365 × 31
            Assert.Equal(52000m, distributions[Account(graph, "6000")].Distribution.Amount);
        }

        [Fact]
        public void OvertimeIsPricedAtThePayRateOfItsOwnPeriod()
        {
            // Two hourly rates cover January to March at 22 and April to December at 24. Overtime
            // hours in P01, P03 and P04 must each take the rate in force in their own period,
            // whatever the order the rates were entered in.
            var graph = NewBudget(type: "Hourly");
            var budget = Edit(graph.EmployeeBudgets, graph.EmployeeBudgets.Current, b =>
            {
                b.OvertimeAccountId = Account(graph, "6200");
                b.OvertimeHourlyAmount = 1.5m;
            });
            AddRate(graph, null, new DateTime(2025, 4, 1), Dec31, hourly: 24m);    // entered first: starts on P03's end date
            AddRate(graph, null, Jan1, new DateTime(2025, 3, 31), hourly: 22m);
            var overtime = graph.OvertimeSplits.Insert(new CWABEmployeeBudgetOvertimeSplit { SubaccountId = SubA(graph), BranchId = budget.BranchId });
            // Hours in P01 and P03 fall under the 22 rate (13 × 33 = 429) and those in P04 under
            // the 24 rate (6 × 36 = 216).
            foreach (var (period, hours) in new[] { (1, 8m), (3, 5m), (4, 6m) })
                graph.OvertimeSplits.Cache.SetValueExt(overtime, "Hours" + period, hours);

            Assert.Equal(645m, graph.EmployeeBudgets.Current.OvertimeAnnualAmount);    // (8 + 5) × 22 × 1.5 + 6 × 24 × 1.5
        }

        /// <summary>Saves a budget with the given rates (100 % split) and adds a deduction with the formula.</summary>
        private static CWABEmployeeBudgetMaint BudgetWithDeduction(string formula, params (decimal Annual, DateTime Start, DateTime End)[] rates)
        {
            // The budget is saved before the deduction is added, so the deduction row stays
            // inserted but unsaved until the caller saves again.
            var graph = NewBudget();
            foreach (var rate in rates)
                AddRate(graph, rate.Annual, rate.Start, rate.End);
            AddSalarySplit(graph, 100m);
            graph.Actions.PressSave();
            // The formula text goes into Value; Result is filled by Calculate, as the tests below
            // check.
            Edit(graph.Deductions, graph.Deductions.Insert(new CWABEmployeeBudgetDeduction()), deduction =>
            {
                deduction.DeductionAccount = Account(graph, "6100");
                deduction.Value = formula;
            });
            return graph;
        }

        /// <summary>Calculate, then the deduction distribution on save (salary type: P01 = salary P01 × Result / TotalSalary).</summary>
        [Theory]
        [InlineData(3224.00, 273.82, 52000)]
        [InlineData(3472.00, 316.14, 30000, 26000)]    // 316.13 + the rounding cent, spread from P01
        public void CalculateSumsTheDeductionFormulaOverEachPayRate(decimal expected, decimal expectedP01, params int[] annualAmounts)
        {
            // Splits the year evenly among the amounts using integer month arithmetic. One amount
            // covers Jan 1 to Dec 31. Two amounts cover Jan 1 to Jun 30 and Jul 1 to Dec 31,
            // because AddMonths(6) minus one day gives the half-year end.
            var rates = annualAmounts.Select((a, i) => ((decimal)a, Jan1.AddMonths(12 * i / annualAmounts.Length), Jan1.AddMonths(12 * (i + 1) / annualAmounts.Length).AddDays(-1))).ToArray();
            // The formula is evaluated per pay rate and summed: 52000 × 0.062 = 3224, and 30000 ×
            // 0.062 + 26000 × 0.062 = 3472.
            var graph = BudgetWithDeduction("=[PayRate.AnnualAmount]*0.062", rates);
            graph.CaclulateDeduction.Press();
            Assert.Equal(expected, graph.Deductions.Select().RowCast<CWABEmployeeBudgetDeduction>().Single().Result);

            graph.Actions.PressSave();
            // The predicate picks the 6100 deduction distribution from among the salary one and
            // any others.
            var (distribution, periods) = Assert.Single(Distributions(graph.EmployeeBudgets.Current.EmployeeBudgetCd), d => d.Distribution.AccountId == Account(graph, "6100"));
            // With one rate, the P01 share is 4416.44 × 3224 / 52000 = 273.82, and the periods sum
            // back to the full result.
            Assert.Equal((expected, expected, expectedP01), (distribution.Amount, periods.Sum(), periods[0]));
        }

        [Fact]
        public void CalculateReadsAFractionalAmountOnAServerWithADecimalComma()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma separator. The expected 52000.50 × 0.1 = 5200.05
            // requires the fractional part to survive evaluation under that culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var graph = BudgetWithDeduction("=[PayRate.AnnualAmount]*0.1", (52000.50m, Jan1, Dec31));
                graph.CaclulateDeduction.Press();
                Assert.Equal(5200.05m, graph.Deductions.Select().RowCast<CWABEmployeeBudgetDeduction>().Single().Result);
            }
            finally
            {
                // The culture is restored in finally so that a failing assert does not leave the
                // thread running later tests under de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CalculatedResultsAreSavedWithWhatWasTypedBefore()
        {
            var graph = BudgetWithDeduction("=[PayRate.AnnualAmount]*0.0145", (48000m, Jan1, Dec31));
            // A second deduction on the same account. Both are calculated before the save that
            // stores them: 48000 × 0.0145 = 696 and 48000 × 0.05 = 2400.
            Edit(graph.Deductions, graph.Deductions.Insert(new CWABEmployeeBudgetDeduction()), deduction =>
            {
                deduction.DeductionAccount = Account(graph, "6100");
                deduction.Value = "=[PayRate.AnnualAmount]*0.05";
            });
            string cd = graph.EmployeeBudgets.Current.EmployeeBudgetCd;
            // Reads results through a plain new graph, ordered by DeductionId so the two rows keep
            // their insertion order.
            decimal?[] StoredResults() => PXSelect<CWABEmployeeBudgetDeduction>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABEmployeeBudgetDeduction>()
                .OrderBy(d => d.DeductionId).Select(d => d.Result).ToArray();
            graph.CaclulateDeduction.Press();
            graph.Actions.PressSave();
            Assert.Equal(new decimal?[] { 696.00m, 2400.00m }, StoredResults());

            // In the second round the rate is raised to 60000 and saved. The header is then
            // changed and Calculate pressed in the same unsaved session, and one save must store
            // both the new results (60000 × 0.0145 = 870 and 60000 × 0.05 = 3000) and the new
            // name.
            graph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
            graph.EmployeeBudgets.Current = Reread(cd);
            Edit(graph.PayRateDetail, graph.PayRateDetail.Select().RowCast<CWABEmployeeBudgetPayRate>().Single(), rate => rate.AnnualAmount = 60000m);
            graph.Actions.PressSave();
            Edit(graph.EmployeeBudgets, graph.EmployeeBudgets.Current, budget => budget.FutureEmployee = "Renamed");
            graph.CaclulateDeduction.Press();
            // The graph is dirty after Calculate, so the following save writes the recalculated
            // results together with the name typed before it.
            Assert.True(graph.IsDirty);
            graph.Actions.PressSave();
            Assert.Equal(new decimal?[] { 870.00m, 3000.00m }, StoredResults());
            Assert.Equal("Renamed", Reread(cd).FutureEmployee);
        }

        /// <summary>Every error and warning message held on a row of the graph's caches.</summary>
        private static string[] Errors(PXGraph graph) =>
            graph.Caches.Values.SelectMany(cache => cache.Cached.Cast<object>().SelectMany(row => PXUIFieldAttribute.GetErrors(cache, row).Values)).Distinct().ToArray();

        /// <summary>
        /// The message thrown when rows carry errors; the individual reasons are read off the rows
        /// through Errors.
        /// </summary>
        private const string GraphError = "Employee Subledger Budgets record raised at least one error. Please review the errors.";

        /// <summary>The save stops on the header's checks (thrown) and the validator's row checks (marked on the rows, then thrown).</summary>
        [Theory]
        [InlineData("zero FTE", "'contractedFte' cannot be empty.", null)]
        [InlineData("duplicate", "Employee Subledger Budget already exists.", null)]
        [InlineData("no pay rate", "At least one Pay Rate has to be added.", null)]
        [InlineData("bonus account, no bonus", "At least one Bonus has to be added.", null)]
        [InlineData("overlapping rates", GraphError, "Current period is included in another period.")]
        [InlineData("start after end", GraphError, "Start date must be less or equal to the end date.")]
        [InlineData("bonus split periods differ", GraphError, "Periods for different subaccounts should be matched.")]
        [InlineData("bonus split under 100", GraphError, "Split percentage must be equal 100.")]
        public void SaveIsRefused(string input, string thrown, string rowError)
        {
            // A first budget with identical header fields is saved so the second one collides.
            // That is why the final count expects one stored budget in this case.
            if (input == "duplicate")
            {
                var first = NewBudget();
                AddRate(first, 52000m, Jan1, Dec31);
                first.Actions.PressSave();
            }
            var graph = NewBudget(fte: input == "zero FTE" ? 0m : 1m);
            var budget = graph.EmployeeBudgets.Current;
            // "start after end" uses Dec 31 to Jan 1, and "no pay rate" adds no rate. Every other
            // case adds a rate starting Jan 1. In the overlapping case that rate ends Aug 1, and a
            // second rate from Jul 1 overlaps it through July.
            if (input == "start after end")
                AddRate(graph, 52000m, Dec31, Jan1);
            else if (input != "no pay rate")
                AddRate(graph, 52000m, Jan1, input == "overlapping rates" ? Jan1.AddMonths(7) : Dec31);
            if (input == "overlapping rates")
                AddRate(graph, 26000m, Jan1.AddMonths(6), Dec31);
            // Both bonus-split cases also start with "bonus", so they set the bonus account too;
            // "bonus account, no bonus" sets only the account.
            if (input.StartsWith("bonus"))
                Edit(graph.EmployeeBudgets, budget, b => b.BonusAccountId = Account(graph, "6300"));
            if (input.StartsWith("bonus split"))
            {
                Edit(graph.BonusDetail, graph.BonusDetail.Insert(new CWABEmployeeBudgetBonus { StartDate = Jan1, EndDate = Dec31 }), b => b.AnnualAmount = 1000m);
                var subB = AddOnHost.Save(new Sub { SubCD = "B", Description = "Sub B", Active = true }).SubID;
                // Sub A takes 60 %. With sub B's 40 % the total reaches 100, but B's period ends
                // Jul 1 instead of Dec 31; without B the total stays at 60.
                graph.BonusSplits.Insert(new CWABEmployeeBudgetBonusSplit { SubaccountId = SubA(graph), BranchId = budget.BranchId, SplitPercentage = 60m, StartDate = Jan1, EndDate = Dec31 });
                if (input == "bonus split periods differ")
                    graph.BonusSplits.Insert(new CWABEmployeeBudgetBonusSplit { SubaccountId = subB, BranchId = budget.BranchId, SplitPercentage = 40m, StartDate = Jan1, EndDate = Jan1.AddMonths(6) });
            }

            // ThrowsAny accepts any PXException subtype, so each case is identified by its message
            // instead.
            var e = Assert.ThrowsAny<PXException>(() => graph.Actions.PressSave());
            Assert.Equal(thrown, e.Message);
            if (rowError != null)
                Assert.Contains(rowError, Errors(graph));
            // Nothing from the refused graph reaches the database: no budgets are stored, or only
            // the first one in the duplicate case.
            Assert.Equal(input == "duplicate" ? 1 : 0, PXSelect<CWABEmployeeBudget>.Select(PXGraph.CreateInstance<PXGraph>()).Count);
        }

        /// <summary>Splits over the expected amounts: 100 % all year plus 10 % in P01 (FTE 1.0085, 2098 h against 1.0 and 2080 h).</summary>
        [Fact]
        public void SplitsOverTheExpectedFteHoursAndPeriodPercentageAreRefused()
        {
            var graph = NewBudget();
            AddRate(graph, 52000m, Jan1, Dec31);
            AddSalarySplit(graph, 100m);
            var subB = AddOnHost.Save(new Sub { SubCD = "B", Description = "Sub B", Active = true }).SubID;
            var extra = graph.SalarySplits.Insert(new CWABEmployeeBudgetSalarySplit { SubaccountId = subB, BranchId = graph.EmployeeBudgets.Current.BranchId });
            // Sub B gets 10 % in P01 only, on top of sub A's 100 % in every period, so P01 totals
            // 110 %.
            graph.SalarySplits.Cache.SetValueExt(extra, "Split1", 10m);

            var e = Assert.ThrowsAny<PXException>(() => graph.Actions.PressSave());
            Assert.Equal(GraphError, e.Message);
            var budget = graph.EmployeeBudgets.Current;
            // The FTE and hours checks are reported on the header's remaining fields, while the
            // period check is reported on the split row.
            Assert.Equal("FTE cannot exceed the Expected FTE.", PXUIFieldAttribute.GetError<CWABEmployeeBudget.remainingFte>(graph.EmployeeBudgets.Cache, budget));
            Assert.Equal("Hours cannot exceed the Expected Hours.", PXUIFieldAttribute.GetError<CWABEmployeeBudget.remainingHours>(graph.EmployeeBudgets.Cache, budget));
            Assert.Contains("Split% 01 cannot be more then 100.", Errors(graph));
        }

        /// <summary>
        /// The employee load is gated with no point behind the gate: "Load To Budget" first builds the GL Budget graph
        /// (LoadToBudgetService.PrepareBudgetGraph), which the refused licence stops, and every later step (the remaining-FTE
        /// check, the "Manually" confirmation, PerformLoadToBudget and its CleanExistingMappings) runs on that graph.
        /// </summary>
        [Fact]
        public void LoadToBudgetIsRefusedByTheLicenceAndLoadsNothing()
        {
            var graph = NewBudget();
            AddRate(graph, 52000m, Jan1, Dec31);
            AddSalarySplit(graph, 100m);
            // Saved first so the load is attempted against a stored budget.
            graph.Actions.PressSave();

            // The action is looked up by name. The thrown exception may wrap the licence message,
            // hence the InnerException ?? e below.
            var e = Assert.ThrowsAny<Exception>(() => graph.Actions["CWABLoadToBudget"].Press());
            Assert.Equal("Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to use this screen", (e.InnerException ?? e).Message);
            var reader = PXGraph.CreateInstance<PXGraph>();
            Assert.Empty(PXSelect<GLBudgetLine>.Select(reader));
            Assert.Empty(PXSelect<CWABBudgetDistributionMapping>.Select(reader));
            // TrimEnd drops trailing spaces from the stored status. The status stays New because
            // nothing was loaded.
            Assert.Equal("New", Reread(graph.EmployeeBudgets.Current.EmployeeBudgetCd).Status.TrimEnd());
        }

        /// <summary>An imported salary-split row; the Excel cell "50" is made an amount before the row is created.</summary>
        [Fact]
        public void ImportedSplitColumnsBecomePeriodPercentagesAndFte()
        {
            var graph = NewBudget();
            AddRate(graph, 52000m, Jan1, Dec31);
            // Only the pay rate is saved; the split arrives through the import.
            graph.Actions.PressSave();

            // The keys are field names, and Split1 holds text as an Excel cell would.
            var row = new Hashtable { ["SubaccountId"] = SubA(graph), ["BranchId"] = graph.EmployeeBudgets.Current.BranchId, ["Split1"] = "50" };
            // Imports into the SalarySplits view, named as the screen's upload names it.
            PXImportAttribute.Import(graph, nameof(graph.SalarySplits), new IDictionary[] { row });

            var split = Assert.Single(graph.SalarySplits.Select().RowCast<CWABEmployeeBudgetSalarySplit>());
            // Period percentages are stored as distribution details linked by the split's NoteId,
            // and P01 is period 202501.
            var detail = Assert.Single(graph.DistributionsDetails.Select().RowCast<CWABEmployeeBudgetDistributionDetail>(), d => d.RefNoteId == split.NoteId);
            Assert.Equal(("202501", 50.00m), (detail.FinPeriodId, detail.Value));
            Assert.Equal(0.0425m, Math.Round(split.FteAmount.Value, 4));                      // 1.0 / 365 × 31 × 50 %
            // Remaining FTE is the expected 1.0 minus the split's 0.0425.
            Assert.Equal(0.9575m, Math.Round(graph.EmployeeBudgets.Current.RemainingFte.Value, 4));
        }

        /// <summary>Through Calculate: formulas the engine cannot evaluate stop the whole calculation.</summary>
        [Theory]
        [InlineData("=[Salary.AnnualAmount]*0.062", typeof(ArgumentException), "Requested value 'Salary' was not found.")]   // unknown prefix
        [InlineData("=[PayRate.AnnualAmount]*", typeof(PX.Common.Parser.ParserException), "Unexpected end of expression: an operand is missing.")]
        [InlineData("=[PayRate.StartDate]", typeof(Exception), "Cannot parse Deduction value")]                          // not a number
        public void DeductionFormulasTheEngineCannotEvaluateStopCalculate(string formula, Type error, string message)
        {
            var graph = BudgetWithDeduction(formula, (52000m, Jan1, Dec31));
            // Assert.Throws needs the exact type, so the Exception case passes only when that base
            // type itself is thrown.
            var e = Assert.Throws(error, () => graph.CaclulateDeduction.Press());
            Assert.Equal(message, e.Message);
            // The deduction's Result stays 0 after the failed calculation.
            Assert.Equal(0m, graph.Deductions.Select().RowCast<CWABEmployeeBudgetDeduction>().Single().Result);
        }
    }
}
