/*
 * Tests the assumption screens: distribution assumptions with a value per period, variable
 * assumptions shown by type, hours per year on Preferences, and budget groups with subgroups. Each
 * test drives a graph through cache inserts, SetValueExt calls and actions such as Save, Copy,
 * Paste, Delete and Change ID. It then checks the result through a fresh graph, so what is
 * asserted is what was persisted rather than what one graph still holds in its caches. OnYear sets
 * the filter's fiscal year before rows are inserted or selected, Pattern flattens one assumption's
 * stored details into comparable strings, and Shown unwraps the value a screen cell would display.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Example;
using PX.Data;
using PX.Objects.GL;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>Distribution and variable assumptions, preferences with hours per year, budget groups.</summary>
    public class AssumptionTests : AddOnTest
    {
        /// <summary>
        /// Builds a graph whose CWABAssumptionFilter carries the given fiscal year; the filter row
        /// is created by the cache and passed through Update, so the graph's views see that year
        /// before any row is inserted or selected.
        /// </summary>
        private static T OnYear<T>(string year) where T : PXGraph, new()
        {
            var graph = PXGraph.CreateInstance<T>();
            var filter = (CWABAssumptionFilter)graph.Caches[typeof(CWABAssumptionFilter)].CreateInstance();
            filter.FiscalYear = year;
            graph.Caches[typeof(CWABAssumptionFilter)].Update(filter);
            return graph;
        }

        /// <summary>
        /// Returns null when no CWABDistributionAssumption exists for the code and year, so a
        /// deleted header can be told apart from a header with no details (an empty array).
        /// Otherwise it lists the details linked by the header's NoteId in FinPeriodId order as
        /// "period=value" with at most two decimals, e.g. "202501=10" or "202502=5".
        /// </summary>
        private static string[] Pattern(string code, string year)
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            var assumption = PXSelect<CWABDistributionAssumption, Where<CWABDistributionAssumption.code, Equal<Required<CWABDistributionAssumption.code>>,
                And<CWABDistributionAssumption.fiscalYear, Equal<Required<CWABDistributionAssumption.fiscalYear>>>>>.Select(graph, code, year).RowCast<CWABDistributionAssumption>().SingleOrDefault();
            if (assumption == null) return null;
            return PXSelect<CWABDistributionAssumptionDetail, Where<CWABDistributionAssumptionDetail.refNoteId, Equal<Required<CWABDistributionAssumptionDetail.refNoteId>>>>
                .Select(graph, assumption.NoteId).RowCast<CWABDistributionAssumptionDetail>().OrderBy(d => d.FinPeriodId)
                .Select(d => $"{d.FinPeriodId}={d.Value:0.##}").ToArray();
        }

        /// <summary>The value a screen cell shows (the field state's value).</summary>
        internal static object Shown(PXCache cache, object row, string field)
        {
            // GetValueExt can return a PXFieldState wrapper instead of the bare value; the state's
            // Value is what the cell displays, e.g. a formatted string for a variable.
            object value = cache.GetValueExt(row, field);
            return value is PXFieldState state ? state.Value : value;
        }

        [Fact]
        public void PatternPerPeriodCopiedToAnotherYearAndDeletedWithItsYear()
        {
            // Seeds fiscal year 2026 for the organization, which later serves as the paste target.
            AddOnHost.SeedYear(OrganizationId, 2026);
            var graph = OnYear<CWABDistributionAssumptionsMaint>("2025");
            var season = graph.Assumptions.Insert(new CWABDistributionAssumption { Code = "SEASON", Description = "Seasonal" });
            // Period1 and Period2 are set by name through SetValueExt; the saved assumption ends
            // up with one detail row for each of the twelve periods.
            graph.Assumptions.Cache.SetValueExt(season, "Period1", 10m);
            graph.Assumptions.Cache.SetValueExt(season, "Period2", 5m);
            graph.Actions.PressSave();

            // Range(3, 10) yields months 3 to 12, so the expected list has twelve entries:
            // "202501=10", "202502=5", then "202503=0" through "202512=0".
            string[] expected2025 = new[] { "202501=10", "202502=5" }.Concat(Enumerable.Range(3, 10).Select(m => $"2025{m:00}=0")).ToArray();
            Assert.Equal(expected2025, Pattern("SEASON", "2025"));
            // A fresh graph reads back the saved row; its filter year is set on Current directly,
            // and the single assumption is made current before Copy is pressed.
            var shown = PXGraph.CreateInstance<CWABDistributionAssumptionsMaint>();
            shown.Filter.Current.FiscalYear = "2025";
            shown.Assumptions.Current = shown.Assumptions.Select().RowCast<CWABDistributionAssumption>().Single();
            Assert.Equal(10m, Shown(shown.Assumptions.Cache, shown.Assumptions.Current, "Period1"));

            // Copy 2025, paste into 2026.
            shown.CopyPaste.Press(new PXAdapter(shown.Filter.View) { Menu = "Copy" });
            // Copy and Paste are pressed on the same graph instance, with only the filter year
            // changed in between.
            shown.Filter.Current.FiscalYear = "2026";
            shown.CopyPaste.Press(new PXAdapter(shown.Filter.View) { Menu = "Paste" });
            shown.Actions.PressSave();
            // Replaces the year prefix of each expected entry, so "202501=10" becomes "202601=10".
            Assert.Equal(expected2025.Select(p => "2026" + p.Substring(4)), Pattern("SEASON", "2026"));

            // Deleting the filter year deletes that year's assumptions and their details only.
            var delete = OnYear<CWABDistributionAssumptionsMaint>("2025");
            // Delete is pressed on a graph whose filter year is 2025, so 2026 should be left
            // untouched.
            delete.Actions["Delete"].Press();
            Assert.Null(Pattern("SEASON", "2025"));
            // Queries the detail table by its own fiscalYear column, so the check does not depend
            // on the header still existing.
            Assert.Empty(PXSelect<CWABDistributionAssumptionDetail, Where<CWABDistributionAssumptionDetail.fiscalYear, Equal<Required<CWABDistributionAssumptionDetail.fiscalYear>>>>.Select(PXGraph.CreateInstance<PXGraph>(), "2025"));
            Assert.Equal(12, Pattern("SEASON", "2026").Length);
        }

        /// <summary>
        /// Expected decimal places are 2 for PER and DEC, 4 for CUR and null for NUM; the value is
        /// given as a string and compared with its displayed form.
        /// </summary>
        [Theory]
        [InlineData("PER", "12.5", 2, "12.50%")]
        [InlineData("DEC", "3.14159", 2, "3.14")]
        [InlineData("CUR", "1000", 4, "$1,000.0000")]
        [InlineData("NUM", "7", null, "7")]
        public void VariableShownByTypeWithItsDecimalPlaces(string type, string value, int? decimalPlaces, string shown)
        {
            // The display string depends on the thread culture ("$", thousands separator, decimal
            // point), so it is fixed to en-US here and restored in the finally block.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var graph = OnYear<CWABVariableAssumptionMaint>("2025");
                var variable = graph.Assumptions.Insert(new CWABVariableAssumption { Code = "V", Description = "Variable" });
                // The type is set before the value.
                graph.Assumptions.Cache.SetValueExt<CWABVariableAssumption.type>(variable, type);
                graph.Assumptions.Cache.SetValueExt<CWABVariableAssumption.nValue>(variable, value);
                graph.Actions.PressSave();

                // A new graph reads the saved row, so the asserted type, decimal places and
                // display all come from storage.
                var read = OnYear<CWABVariableAssumptionMaint>("2025");
                var stored = read.Assumptions.Select().RowCast<CWABVariableAssumption>().Single(v => v.Code == "V");
                Assert.Equal((type, decimalPlaces), (stored.Type, stored.DecimalPlaces));    // CommonSetup: DecPlQty 2, DecPlPrcCst 4
                // For example, "3.14159" of type DEC with 2 places shows "3.14", and "1000" of
                // type CUR with 4 places shows "$1,000.0000".
                Assert.Equal(shown, Shown(read.Assumptions.Cache, stored, nameof(CWABVariableAssumption.NValue)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CopyYearPasteIntoAnotherReplacesItsVariables()
        {
            // Source year 2025 gets RATE as a percentage; target year 2026 gets OLD, which the
            // paste must remove.
            var graph = OnYear<CWABVariableAssumptionMaint>("2025");
            var rate = graph.Assumptions.Insert(new CWABVariableAssumption { Code = "RATE", Description = "Rate" });
            graph.Assumptions.Cache.SetValueExt<CWABVariableAssumption.type>(rate, "PER");
            graph.Assumptions.Cache.SetValueExt<CWABVariableAssumption.nValue>(rate, "12.5");
            graph.Actions.PressSave();
            var older = OnYear<CWABVariableAssumptionMaint>("2026");
            // OLD is inserted with only a raw NValue and no type.
            older.Assumptions.Insert(new CWABVariableAssumption { Code = "OLD", Description = "Old", NValue = "1" });
            older.Actions.PressSave();

            var copy = OnYear<CWABVariableAssumptionMaint>("2025");
            // RATE is made current before Copy.
            copy.Assumptions.Current = copy.Assumptions.Select().RowCast<CWABVariableAssumption>().First(v => v.Code == "RATE");
            copy.CopyPaste.Press(new PXAdapter(copy.Filter.View) { Menu = "Copy" });
            copy.Filter.Current.FiscalYear = "2026";
            copy.CopyPaste.Press(new PXAdapter(copy.Filter.View) { Menu = "Paste" });
            copy.Actions.PressSave();

            var year2026 = OnYear<CWABVariableAssumptionMaint>("2026").Assumptions.Select().RowCast<CWABVariableAssumption>().ToList();
            // OLD is absent from 2026 and the list matches the three codes counted in 2025, so
            // Paste replaced 2026's variables rather than adding to them.
            Assert.Equal(new[] { "GALVATEC_SCD", "GALVATEC_SND", "RATE" }, year2026.Select(v => v.Code).OrderBy(c => c));
            // RATE keeps its type, its two decimal places and the unformatted stored string
            // "12.5".
            Assert.Equal(("PER", 2, "12.5"), year2026.Where(v => v.Code == "RATE").Select(v => (v.Type, v.DecimalPlaces, v.NValue)).Single());
            // The source year still has its three variables after the copy.
            Assert.Equal(3, OnYear<CWABVariableAssumptionMaint>("2025").Assumptions.Select().Count);
        }

        [Fact]
        public void ChangedHoursRecalculateThatYearsEmployeeBudgetsAndDuplicateYearIsRefused()
        {
            // Year 2025 starts at 2080 hours.
            AddOnHost.Save(new CWABHoursPerYear { Year = "2025", Hours = 2080, Days = 365 });
            var sub = AddOnHost.Save(new Sub { SubCD = "A", Description = "Sub A", Active = true });
            var budgetGraph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
            // A salaried budget for a future employee at 1.0 FTE in 2025, tied to the test ledger,
            // branch and pay-rate account.
            var budget = budgetGraph.EmployeeBudgets.Insert(new CWABEmployeeBudget());
            (budget.FutureEmployee, budget.EmploymentType, budget.FiscalYear, budget.ContractedFte) = ("New hire", "Salary", "2025", 1m);
            budget.LedgerId = LedgerId;
            budget.OrganizationId = PXAccess.GetParentOrganizationID(PXAccessInfoDefaults.BranchID);
            budget.BranchId = PXAccessInfoDefaults.BranchID;
            budget.PayRateAccountId = PayRateAccountId;
            budgetGraph.EmployeeBudgets.Update(budget);
            // The pay rate covers the whole of 2025 at 52000 a year.
            var rate = budgetGraph.PayRateDetail.Insert(new CWABEmployeeBudgetPayRate { StartDate = new DateTime(2025, 1, 1), EndDate = new DateTime(2025, 12, 31) });
            rate.AnnualAmount = 52000m;
            budgetGraph.PayRateDetail.Update(rate);
            var split = budgetGraph.SalarySplits.Insert(new CWABEmployeeBudgetSalarySplit { SubaccountId = sub.SubID, BranchId = budget.BranchId });
            // Split1 to Split12 are set by name to 100 on the single salary split.
            for (int period = 1; period <= 12; period++)
                budgetGraph.SalarySplits.Cache.SetValueExt(split, "Split" + period, 100m);
            budgetGraph.Actions.PressSave();
            // Reads the one saved budget's ExpectedHours and the one split's Hours, each through a
            // fresh graph.
            Func<(int?, int?)> expectedHours = () => (PXSelect<CWABEmployeeBudget>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABEmployeeBudget>().Single().ExpectedHours,
                PXSelect<CWABEmployeeBudgetSalarySplit>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABEmployeeBudgetSalarySplit>().Single().Hours);
            // With FTE 1, both equal the year's 2080 hours.
            Assert.Equal((2080, 2080), expectedHours());

            // Changes 2025 to 2000 hours and presets the dialog answer on the view, so the
            // confirmation that Save raises is answered without a UI.
            void ChangeHours(WebDialogResult answer)
            {
                var setup = PXGraph.CreateInstance<CWABAssumptionSetupMaint>();
                // Works on a copy of the stored row, so the cache can compare old and new values
                // on Update.
                var hours = (CWABHoursPerYear)setup.HoursPerYear.Cache.CreateCopy(setup.HoursPerYear.Select().RowCast<CWABHoursPerYear>().Single());
                hours.Hours = 2000;
                setup.HoursPerYear.Update(hours);
                setup.HoursPerYear.View.Answer = answer;
                setup.Save.Press();
            }
            // Answering No leaves the stored hours at 2080.
            ChangeHours(WebDialogResult.No);
            Assert.Equal(2080, PXSelect<CWABHoursPerYear>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABHoursPerYear>().Single().Hours);
            // Answering Yes stores 2000 and recalculates both the budget's expected hours and the
            // split's hours to 2000.
            ChangeHours(WebDialogResult.Yes);
            Assert.Equal((2000, 2000), expectedHours());

            var duplicate = PXGraph.CreateInstance<CWABAssumptionSetupMaint>();
            // A second row for year 2025 is inserted, with Yes preset for any dialog.
            var again = duplicate.HoursPerYear.Insert(new CWABHoursPerYear { Year = "2025", Hours = 1900, Days = 365 });
            duplicate.HoursPerYear.View.Answer = WebDialogResult.Yes;
            Assert.ThrowsAny<PXException>(() => duplicate.Save.Press());
            // Save is refused, the error is attached to the year field of the duplicate row, and
            // only the original row remains stored.
            Assert.Equal("Year 2025 has already been added", PXUIFieldAttribute.GetError<CWABHoursPerYear.year>(duplicate.HoursPerYear.Cache, again));
            Assert.Single(PXSelect<CWABHoursPerYear>.Select(PXGraph.CreateInstance<PXGraph>()));
        }

        [Fact]
        public void OneDefaultSubgroupPerGroupAndGroupCodeChanges()
        {
            // Group G9 with default subgroup T1 is saved first, to check that defaults in another
            // group are not affected.
            var other = PXGraph.CreateInstance<CWABBudgetGroupMaint>();
            other.BudgetGroups.Insert(new CWABBudgetGroup { GroupCD = "G9", Descr = "Other" });
            other.BudgetSubGroups.Insert(new CWABBudgetSubGroup { SubGroupCD = "T1", IsDefault = true });
            other.Actions.PressSave();

            var graph = PXGraph.CreateInstance<CWABBudgetGroupMaint>();
            graph.BudgetGroups.Insert(new CWABBudgetGroup { GroupCD = "G1", Descr = "Sales" });
            // S1 starts as G1's default; S2 is made default in a second save.
            graph.BudgetSubGroups.Insert(new CWABBudgetSubGroup { SubGroupCD = "S1", IsDefault = true });
            var s2 = graph.BudgetSubGroups.Insert(new CWABBudgetSubGroup { SubGroupCD = "S2" });
            graph.Actions.PressSave();
            // Locate returns the cached instance of S2; a copy of it is edited so the cache sees
            // IsDefault change.
            s2 = (CWABBudgetSubGroup)graph.BudgetSubGroups.Cache.CreateCopy(graph.BudgetSubGroups.Locate(s2));
            s2.IsDefault = true;
            graph.BudgetSubGroups.Update(s2);
            graph.Actions.PressSave();

            var read = PXGraph.CreateInstance<PXGraph>();
            Func<string[]> defaults = () => PXSelect<CWABBudgetSubGroup, Where<CWABBudgetSubGroup.isDefault, Equal<True>>>.Select(PXGraph.CreateInstance<PXGraph>())
                .RowCast<CWABBudgetSubGroup>().Select(s => s.SubGroupCD).OrderBy(s => s).ToArray();
            // S1 has lost its default flag while T1 keeps its own, so only one default is kept per
            // group.
            Assert.Equal(new[] { "S2", "T1" }, defaults());

            // The surrogate GroupID is captured before the code change.
            int? groupId = graph.BudgetGroups.Current.GroupID;
            var adapter = new PXAdapter(graph.BudgetGroups.View);
            // Change ID reads the new code from the adapter's "CD" argument.
            adapter.Arguments["CD"] = "G2";
            graph.changeID.Press(adapter);
            graph.Actions.PressSave();
            var groups = PXSelect<CWABBudgetGroup>.Select(read).RowCast<CWABBudgetGroup>().ToList();
            // G1 has become G2 with the same GroupID, and S1 and S2 are still found under that ID.
            Assert.Equal(new[] { "G2", "G9" }, groups.Select(g => g.GroupCD).OrderBy(g => g));
            Assert.Equal(groupId, groups.Single(g => g.GroupCD == "G2").GroupID);
            Assert.Equal(new[] { "S1", "S2" }, PXSelect<CWABBudgetSubGroup, Where<CWABBudgetSubGroup.budgetGroupID, Equal<Required<CWABBudgetSubGroup.budgetGroupID>>>>
                .Select(read, groupId).RowCast<CWABBudgetSubGroup>().Select(s => s.SubGroupCD).OrderBy(s => s));
        }
    }
}
