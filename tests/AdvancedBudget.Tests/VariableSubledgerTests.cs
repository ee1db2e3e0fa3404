/*
 * Drives the Variable Subledger Budget entry graph the way a user would: inserting X, Y and
 * multiplier lines with text period cells, saving, pressing its actions, and reading stored rows
 * back through a newly opened graph. The constructor seeds the shared data: the periods, four
 * variable assumptions typed CUR, NUM, PER and NUM, two budget groups each with a default
 * subgroup, and an account and subaccount. NewBudget sets the start period with events so that the
 * end period is derived or an error is raised, and Open finds a saved budget by its CD.
 * CopiedBudgets builds a source budget and a second budget holding a copy of the source line,
 * which the copy, refresh and delete tests then change from either side.
 */
using System;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Example;
using PX.Data;
using PX.Objects.GL;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>The Variable Subledger Budget screen (projection, duplicate, copy, multiply by one, refresh, delete).</summary>
    public class VariableSubledgerTests : AddOnTest
    {
        /// <summary>
        /// These are the four variable IDs, two group IDs, and the account and subaccount that Line
        /// puts on every line.
        /// </summary>
        private readonly int? sales, units, rate, mult, g1, g2, account, sub;

        public VariableSubledgerTests()
        {
            AddOnHost.SeedYear(OrganizationId, 2026);    // the 12 periods after 202501 reach into 2026
            sales = Variable("SALES", "CUR");
            units = Variable("UNITS", "NUM");
            rate = Variable("RATE", "PER");
            mult = Variable("MULT", "NUM");
            g1 = Group("G1");
            g2 = Group("G2");
            account = PayRateAccountId;
            sub = AddOnHost.Save(new Sub { SubCD = "A", Description = "Sub A", Active = true }).SubID;
        }

        /// <summary>
        /// Every variable belongs to one fiscal year and has two decimal places. The tests rely on
        /// Type: CUR for amounts, NUM for counts and multipliers, and PER for a rate that the
        /// calculation reads as a percentage.
        /// </summary>
        private static int? Variable(string code, string type) =>
            AddOnHost.Save(new CWABVariableAssumption { FiscalYear = "2025", Code = code, Description = code, Type = type, DecimalPlaces = 2 }).AssumptionId;

        private static int? Group(string cd)
        {
            // Groups are saved through their maintenance graph, which links the default subgroup
            // to the new group. GroupID is read from Current once the save has assigned it.
            var graph = PXGraph.CreateInstance<CWABBudgetGroupMaint>();
            graph.BudgetGroups.Insert(new CWABBudgetGroup { GroupCD = cd, Descr = cd });
            graph.BudgetSubGroups.Insert(new CWABBudgetSubGroup { SubGroupCD = cd + "S1", IsDefault = true });
            graph.Actions.PressSave();
            return graph.BudgetGroups.Current.GroupID;
        }

        private static CWABVariableSubledgerBudgetEntry NewBudget(string startPeriod = "202501")
        {
            var graph = PXGraph.CreateInstance<CWABVariableSubledgerBudgetEntry>();
            var ledger = PXSelect<Ledger>.Select(graph).RowCast<Ledger>().Single();
            var budget = graph.VariableBudgets.Insert(new CWABVariableSubledgerBudget { Descr = "Plan", LedgerId = ledger.LedgerID });
            // SetValueExt runs the field's events, which fill EndPeriod or set the error that
            // StartPeriodAndVariableRules checks; a plain SetValue would skip them.
            graph.VariableBudgets.Cache.SetValueExt<CWABVariableSubledgerBudget.startPeriod>(budget, startPeriod);
            return graph;
        }

        private static CWABVariableSubledgerBudgetEntry Open(string cd)
        {
            var graph = PXGraph.CreateInstance<CWABVariableSubledgerBudgetEntry>();
            // The graph is opened fresh each time, so it shows only saved rows and not another
            // graph's cache.
            graph.VariableBudgets.Current = graph.VariableBudgets.Search<CWABVariableSubledgerBudget.variableSubledgerBudgetCD>(cd);
            return graph;
        }

        /// <summary>A new grid line, then its period cells typed in.</summary>
        private T Line<T>(PXSelectBase<T> view, int? assumption, int? group, params string[] periods) where T : CWABVariableSubledgerBudgetDetailBase, new()
        {
            // The line is inserted first so the graph assigns its line number and defaults. The
            // cells are then set by name on a copy, Period1, Period2 and so on, and passed through
            // Update, which recomputes Amount as the sum of the cells: 1000, empty and 250 give
            // 1250.
            var row = view.Insert(new T { VariableAssumptionId = assumption, BudgetGroupId = group, AccountId = account, SubaccountId = sub });
            var copy = (T)view.Cache.CreateCopy(row);
            for (int i = 0; i < periods.Length; i++)
                view.Cache.SetValue(copy, "Period" + (i + 1), periods[i]);
            return view.Update(copy);
        }

        /// <summary>
        /// Projection lines are read through a new graph, so only what the calculation saved is
        /// counted.
        /// </summary>
        private static CWABVariableSubledgerBudgetDetailP[] Projection(string cd) =>
            Open(cd).BudgetProjection.Select().RowCast<CWABVariableSubledgerBudgetDetailP>().ToArray();

        /// <summary>
        /// Cells are strings; an empty cell maps to null so a blank period can be told apart from
        /// zero.
        /// </summary>
        private static decimal? Value(string cell) => string.IsNullOrEmpty(cell) ? (decimal?)null : decimal.Parse(cell);

        [Fact]
        public void CalculateMultipliesXByYAndTheGroupMultiplierIntoOneProjectionLine()
        {
            var graph = NewBudget();
            // The inputs are X cells 1000 and 500, Y rates 10 and 20 typed PER, and a multiplier
            // whose only cell is 2.
            Line(graph.XVariables, sales, g1, "1000", "500");
            Line(graph.YVariables, rate, g1, "10", "20");
            Line(graph.BudgetGroupMultiplierVariables, mult, g1, "2");
            graph.Actions.PressSave();
            string cd = graph.VariableBudgets.Current.VariableSubledgerBudgetCD;
            // Saving keeps the start period and derives an end period twelve periods on, counting
            // the start.
            Assert.Equal(("202501", "202512"), (graph.VariableBudgets.Current.StartPeriod, graph.VariableBudgets.Current.EndPeriod));

            // Period 1 gives 1000 × 10% × 2 = 200. Amount is 200 + 100 = 300, and period 3 stays
            // empty because no input has a third cell.
            graph.CalculateBudget.Press();

            var line = Assert.Single(Projection(cd));
            Assert.Equal((g1, 200m, 100m, 300m), (line.BudgetGroupId, Value(line.Period1), Value(line.Period2), Value(line.Amount)));    // P2: 500 × 20% × (empty multiplier = 1)
            Assert.Null(Value(line.Period3));
            // A successful calculation sets CalculationStatus to C.
            Assert.Equal("C", Open(cd).VariableBudgets.Current.CalculationStatus);

            // Calculating again replaces the line's periods and its Amount.
            graph = Open(cd);
            // The edit goes through a copy on a fresh graph. Period 1 then gives 1500 × 10% × 2 =
            // 300 and Amount 300 + 100 = 400, still in a single line.
            var x = (CWABVariableSubledgerBudgetDetailX)graph.XVariables.Cache.CreateCopy(graph.XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().Single());
            x.Period1 = "1500";
            graph.XVariables.Update(x);
            graph.Actions.PressSave();
            graph.CalculateBudget.Press();
            line = Assert.Single(Projection(cd));
            Assert.Equal((300m, 100m, 400m), (Value(line.Period1), Value(line.Period2), Value(line.Amount)));
        }

        [Fact]
        public void EmptyCellOfALaterVariableKeepsTheSumOfTheEarlierOnes()
        {
            var graph = NewBudget();
            // Two X lines of one variable and group each fill a different period. Their cells are
            // added per period before Y applies, so period 1 is 1000 × 10% = 100 and period 2 is
            // 500 × 10% = 50, with no multiplier.
            Line(graph.XVariables, sales, g1, "1000", "");
            Line(graph.XVariables, sales, g1, "", "500");
            Line(graph.YVariables, rate, g1, "10", "10");
            graph.Actions.PressSave();

            graph.CalculateBudget.Press();

            var line = Assert.Single(Projection(graph.VariableBudgets.Current.VariableSubledgerBudgetCD));
            Assert.Equal((100m, 50m), (Value(line.Period1), Value(line.Period2)));
        }

        /// <summary>
        /// In the first case both lines share G1 but neither is CUR. In the second, X is in G1 and
        /// Y in G2, so no group has a pair. Either way the press throws and no projection line is
        /// stored.
        /// </summary>
        [Theory]
        [InlineData("UNITS", "RATE", false, "At least one set of variables of this group must be currency: X Variables Line Nbr(s): 1; Y Variables Line Nbr(s): 1")]
        [InlineData("SALES", "RATE", true, "There are no enough X and Y variables belonging to the same group key (Account, Subaccount, Budget Group, Budget Subgroup) or with not empty amounts to make any calculations. Please review the variables")]
        public void CalculateRefusesGroupsItCannotPair(string x, string y, bool otherGroup, string message)
        {
            var graph = NewBudget();
            // This looks up a variable's ID by its code, so the inline data can name variables.
            int? Id(string code) => PXSelect<CWABVariableAssumption, Where<CWABVariableAssumption.code, Equal<Required<CWABVariableAssumption.code>>>>.Select(graph, code).RowCast<CWABVariableAssumption>().Single().AssumptionId;
            Line(graph.XVariables, Id(x), g1, "1000");
            Line(graph.YVariables, Id(y), otherGroup ? g2 : g1, "10");
            graph.Actions.PressSave();

            Assert.Equal(message, Assert.ThrowsAny<PXException>(() => graph.CalculateBudget.Press()).Message);
            Assert.Empty(Projection(graph.VariableBudgets.Current.VariableSubledgerBudgetCD));
        }

        [Fact]
        public void StartPeriodAndVariableRules()
        {
            // From this start, twelve periods would run past the last seeded one, so the field
            // gets an error and EndPeriod stays null. A start with no seeded period at all throws
            // instead.
            var late = NewBudget("202601");    // only 11 periods follow 202601
            Assert.Equal("There are not enough generated financial periods to calculate 12 consecutive periods from the starting period. Please select another start period or generate the required periods in the Master Calendar",
                PXUIFieldAttribute.GetError<CWABVariableSubledgerBudget.startPeriod>(late.VariableBudgets.Cache, late.VariableBudgets.Current));
            Assert.Null(late.VariableBudgets.Current.EndPeriod);
            Assert.Equal("Start Period not found in the system", Assert.ThrowsAny<PXException>(() => NewBudget("209901")).Message);

            // Lines in one group must share a variable type, so a NUM line after a CUR line in G1
            // throws. Clear drops the cached lines so the next inserts begin from empty.
            var graph = NewBudget();
            var x = Line(graph.XVariables, sales, g1, "1000");
            Assert.Equal("Same group key (Budget Group, Budget Subgroup) variables must be of the same type",
                Assert.ThrowsAny<PXException>(() => Line(graph.XVariables, units, g1, "5")).Message);
            graph.XVariables.Cache.Clear();
            x = Line(graph.XVariables, sales, g1, "1000");
            // No cells are typed, so this line's Amount is empty.
            var empty = Line(graph.XVariables, sales, g1);
            // The lines are spread out so each warning case appears: Y in G2 has no X, the X in G1
            // has no Y, and the multiplier's new group G3 has neither.
            var y = Line(graph.YVariables, rate, g2, "10");
            var m = Line(graph.BudgetGroupMultiplierVariables, mult, Group("G3"), "2");
            string Warning(PXCache cache, object row)
            {
                // The warnings on Amount are set by the row-selected handlers, so the event is
                // raised before reading.
                cache.RaiseRowSelected(row);
                return PXUIFieldAttribute.GetError(cache, row, nameof(CWABVariableSubledgerBudgetDetailBase.Amount));
            }
            Assert.Equal("This variable will be excluded from calculation because it has an empty amount", Warning(graph.XVariables.Cache, empty));
            Assert.Equal("This variable will be excluded from calculation because it does not have a Y variable to be paired with", Warning(graph.XVariables.Cache, x));
            Assert.Equal("This variable will be excluded from calculation because it does not have a X variable to be paired with", Warning(graph.YVariables.Cache, y));
            Assert.Equal("There are no X or Y variables that belongs to the same group of this multiplier", Warning(graph.BudgetGroupMultiplierVariables.Cache, m));
        }

        [Fact]
        public void PeriodCaptionsOfEveryGridFollowTheStartPeriod()
        {
            // After a start period is set, the Period1 caption is the same in all four grids and
            // is not the default label. Clearing the start period returns every grid to the
            // default label.
            var graph = NewBudget("202503");
            var budget = graph.VariableBudgets.Current;
            string[] Captions()
            {
                graph.VariableBudgets.Cache.RaiseRowSelected(budget);
                // Distinct merges the four captions, so Single and the array check both show that
                // the grids agree.
                return new PXCache[] { graph.XVariables.Cache, graph.YVariables.Cache, graph.BudgetGroupMultiplierVariables.Cache, graph.BudgetProjection.Cache }
                    .Select(cache => PXUIFieldAttribute.GetDisplayName(cache, "Period1")).Distinct().ToArray();
            }
            Assert.NotEqual("Period 01", Assert.Single(Captions()));

            graph.VariableBudgets.Cache.SetValueExt<CWABVariableSubledgerBudget.startPeriod>(budget, null);
            Assert.Equal(new[] { "Period 01" }, Captions());
        }

        [Fact]
        public void DuplicateCopiesTheSelectedVariableWithItsPeriods()
        {
            var graph = NewBudget();
            // Duplicate acts on the Current line, so the new line is made Current first.
            graph.XVariables.Current = Line(graph.XVariables, sales, g1, "1000", "", "250");
            graph.XDuplicateSelectedVar.Press();

            var lines = graph.XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().OrderBy(l => l.LineNbr).ToList();
            Assert.Equal(2, lines.Count);
            // The copy gets the next line number, the same variable and cells, and Amount 1000 +
            // 250 = 1250.
            Assert.Equal((2, sales, "1000", "", "250", 1250m), (lines[1].LineNbr, lines[1].VariableAssumptionId, lines[1].Period1, lines[1].Period2, lines[1].Period3, Value(lines[1].Amount)));

            // The copy has no group yet: the save is refused until the user enters it.
            Assert.Equal("'Budget Group' cannot be empty.", Assert.ThrowsAny<PXException>(() => graph.Actions.PressSave()).Message);
            // Once group, account and subaccount are filled in, the save goes through and both
            // lines are stored.
            var duplicate = (CWABVariableSubledgerBudgetDetailX)graph.XVariables.Cache.CreateCopy(lines[1]);
            (duplicate.BudgetGroupId, duplicate.AccountId, duplicate.SubaccountId) = (g1, account, sub);
            graph.XVariables.Update(duplicate);
            graph.Actions.PressSave();
            Assert.Equal(2, Open(graph.VariableBudgets.Current.VariableSubledgerBudgetCD).XVariables.Select().Count);

            var saved = Open(graph.VariableBudgets.Current.VariableSubledgerBudgetCD);
            // No line is Current on a freshly opened graph, so all three duplicate buttons refuse
            // with the same message.
            foreach (PXAction action in new PXAction[] { saved.XDuplicateSelectedVar, saved.YDuplicateSelectedVar, saved.BgmDuplicateSelectedVar })
                Assert.Equal("You must select a variable with an existing code to procced.", Assert.ThrowsAny<PXException>(() => action.Press()).Message);
        }

        /// <summary>Budget A with one X line (P1 1000, P2 10), and budget B with A's X line copied into its grid of the given type.</summary>
        private (string a, string b, Guid? origin) CopiedBudgets<T>(Func<CWABVariableSubledgerBudgetEntry, PXAction> button, Func<CWABVariableSubledgerBudgetEntry, PXSelectBase<T>> grid)
            where T : CWABVariableSubledgerBudgetDetailBase, new()
        {
            var a = NewBudget();
            // This line's cells are 1000 and 10, so every copy of it has Amount 1010.
            var origin = Line(a.XVariables, sales, g1, "1000", "10");
            a.Actions.PressSave();
            var b = NewBudget();
            b.Actions.PressSave();

            // The filter names A as the source, so the selection grid lists A's lines, and each
            // one is marked Selected.
            b.VariableBudgetFilter.Current.VariableSubledgerBudgetID = a.VariableBudgets.Current.VariableSubledgerBudgetID;
            foreach (var row in b.XVarialesFromExternalBudget.Select().RowCast<CWABVariableSubledgerBudgetDetailXCopy>().ToList())
            {
                row.Selected = true;
                b.XVarialesFromExternalBudget.Update(row);
            }
            // Answer is preset to OK so the dialog raised when the button is pressed is confirmed
            // without a user.
            b.VariableBudgets.View.Answer = WebDialogResult.OK;
            button(b).Press();
            foreach (T row in grid(b).Select().RowCast<T>().ToList())
            {
                var copy = (T)grid(b).Cache.CreateCopy(row);
                copy.BudgetGroupId = g1;    // the copy brings periods and code; the user picks the group
                grid(b).Update(copy);
            }
            b.Actions.PressSave();
            // The source line's ID is returned so tests can compare it with a copy's
            // OriginVariableBudgetDetailId.
            return (a.VariableBudgets.Current.VariableSubledgerBudgetCD, b.VariableBudgets.Current.VariableSubledgerBudgetCD, origin.VariableBudgetDetailId);
        }

        [Fact]
        public void CopySelectedVariablesOfAnotherBudgetKeepingTheOrigin()
        {
            // Copying into Y brings A's X line's variable and cells into B's Y grid, with its
            // origin set to A's line; B's X grid stays empty.
            var (_, b, origin) = CopiedBudgets(g => g.CopyVarFromBudgetToYVariables, g => g.YVariables);

            var copied = Assert.Single(Open(b).YVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailY>());
            Assert.Equal((sales, "1000", "10", 1010m, origin), (copied.VariableAssumptionId, copied.Period1, copied.Period2, Value(copied.Amount), copied.OriginVariableBudgetDetailId));
            Assert.Empty(Open(b).XVariables.Select());
        }

        [Fact]
        public void MultiplySelectedByOneAddsANeutralYLine()
        {
            var graph = NewBudget();
            graph.XVariables.Current = Line(graph.XVariables, sales, g1, "1000");
            graph.Actions.PressSave();
            // MultiplyByOne acts on the Current X line, adding a Y line in the same group with the
            // setup's default number variable. That leaves the X values unchanged, so period 1
            // stays 1000.
            graph.MultiplyByOne.Press();
            graph.CalculateBudget.Press();

            var y = Assert.Single(graph.YVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailY>());
            var setup = PXSelect<CWABAssumptionSetup>.Select(graph).RowCast<CWABAssumptionSetup>().Single();
            Assert.Equal((setup.DefaultNumberVariableID, g1, "12"), (y.VariableAssumptionId, y.BudgetGroupId, y.Amount));
            var line = Assert.Single(Projection(graph.VariableBudgets.Current.VariableSubledgerBudgetCD));
            Assert.Equal(1000m, Value(line.Period1));
        }

        [Fact]
        public void UpdateRelatedVariablesTakesTheOriginsPeriodsAgain()
        {
            // The source line is changed after the copy is made. UpdateRelatedVariables on B reads
            // the origin's cells again, so period 1 becomes 1100 and Amount 1100 + 10 = 1110.
            var (a, b, _) = CopiedBudgets(g => g.CopyVarFromBudgetToXVariables, g => g.XVariables);
            var source = Open(a);
            var origin = (CWABVariableSubledgerBudgetDetailX)source.XVariables.Cache.CreateCopy(source.XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().Single());
            origin.Period1 = "1100";
            source.XVariables.Update(origin);
            source.Actions.PressSave();

            Open(b).UpdateRelatedVariables.Press();

            var copied = Assert.Single(Open(b).XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>());
            Assert.Equal(("1100", "10", 1110m), (copied.Period1, copied.Period2, Value(copied.Amount)));
        }

        [Fact]
        public void DeletingAReferencedVariableAsksAndClearsTheReference()
        {
            var (a, b, originId) = CopiedBudgets(g => g.CopyVarFromBudgetToYVariables, g => g.YVariables);
            // The reference is read through a newly opened B each time, so it reflects only what
            // was saved.
            Func<Guid?> reference = () => Open(b).YVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailY>().Single().OriginVariableBudgetDetailId;

            var source = Open(a);
            var origin = source.XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().Single();
            // Deleting a line that another budget refers to asks first. Answering No keeps the
            // line and B's reference; answering Yes deletes it and clears B's
            // OriginVariableBudgetDetailId.
            source.VariableBudgets.View.Answer = WebDialogResult.No;
            source.XVariables.Delete(origin);
            source.Actions.PressSave();
            Assert.Single(Open(a).XVariables.Select());
            Assert.Equal(originId, reference());

            source = Open(a);
            source.VariableBudgets.View.Answer = WebDialogResult.Yes;
            source.XVariables.Delete(source.XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().Single());
            source.Actions.PressSave();
            Assert.Empty(Open(a).XVariables.Select());
            Assert.Null(reference());
        }

        [Fact]
        public void DeletingABudgetClearsReferencesToItsLines()
        {
            var (a, b, _) = CopiedBudgets(g => g.CopyVarFromBudgetToYVariables, g => g.YVariables);
            var source = Open(a);
            // With Yes preset, the Delete action removes the whole budget and clears the origin
            // reference on B's copied line.
            source.VariableBudgets.View.Answer = WebDialogResult.Yes;
            source.Actions["Delete"].Press();

            Assert.Null(Open(a).VariableBudgets.Current);
            Assert.Null(Open(b).YVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailY>().Single().OriginVariableBudgetDetailId);
        }

        [Fact]
        public void ProjectionStatusFollowsChangesAndDeletes()
        {
            var graph = NewBudget();
            var x = Line(graph.XVariables, sales, g1, "1000");
            Line(graph.YVariables, rate, g1, "10");
            graph.Actions.PressSave();
            string cd = graph.VariableBudgets.Current.VariableSubledgerBudgetCD;
            // Before any calculation the status is N. A saved change to a variable after
            // calculating turns it to O with a warning, and deleting the only projection line sets
            // it back to N.
            Assert.Equal("N", Open(cd).VariableBudgets.Current.CalculationStatus);
            graph.CalculateBudget.Press();

            var edit = Open(cd);
            x = (CWABVariableSubledgerBudgetDetailX)edit.XVariables.Cache.CreateCopy(edit.XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().Single());
            x.Period1 = "2000";
            edit.XVariables.Update(x);
            edit.Actions.PressSave();
            var current = edit.VariableBudgets.Current;
            // The warning is set by the row-selected handler, so the event is raised before it is
            // read.
            edit.VariableBudgets.Cache.RaiseRowSelected(current);
            Assert.Equal("O", current.CalculationStatus);
            Assert.Equal("O", Open(cd).VariableBudgets.Current.CalculationStatus);
            Assert.Equal("They were changes on the variables that might left current projection outdated. Please calculate again to get the latest projection",
                PXUIFieldAttribute.GetWarning<CWABVariableSubledgerBudget.calculationStatus>(edit.VariableBudgets.Cache, current));

            edit.BudgetProjection.Delete(edit.BudgetProjection.Select().RowCast<CWABVariableSubledgerBudgetDetailP>().Single());
            edit.Actions.PressSave();
            Assert.Equal("N", Open(cd).VariableBudgets.Current.CalculationStatus);
        }
    }
}
