/*
 * Checks the add-on's startup in three steps: services resolving from the container that
 * AddOnHost.Start builds, the publish step on a fresh install that also upgrades leftover rows,
 * and the opening of every screen. The last two tests reset the in-memory database and then call
 * Start, SeedInstall and Publish in that order, because publish works on the seeded setup and
 * rows. The publish test runs publish twice and compares row counts and default IDs, showing that
 * the second run adds and changes nothing.
 */
using System;
using System.Linq;
using AdvancedBudget.Common.Initializers.Interfaces;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Factories.Interfaces;
using AdvancedBudget.CW.Processors.Interfaces;
using AdvancedBudget.CW.Services;
using AdvancedBudget.CW.Validators.Interfaces;
using AdvancedBudget.Example;
using AdvancedBudget.Expressions.Interfaces;
using AdvancedBudget.GL.CacheExtensions;
using Autofac;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.GL;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>The start as the ERP does it, the Autofac module and the publish plugin.</summary>
    public class StartTests
    {
        /// <summary>
        /// Resolving each interface shows the module registers it. The array resolves count
        /// implementations; retrievals are counted by distinct type, so one type registered twice
        /// counts once.
        /// </summary>
        [Fact]
        public void ModuleResolvesEveryService()
        {
            IContainer container = AddOnHost.Start();
            Assert.NotNull(container.Resolve<INumberingSequenceInitializer>());
            Assert.NotNull(container.Resolve<IMultiReferencedFormulaSplitter>());
            Assert.NotNull(container.Resolve<IEmployeeBudgetValidator>());
            Assert.NotNull(container.Resolve<IBudgetAllocationValidator>());
            Assert.NotNull(container.Resolve<ICopyBudgetValidator>());
            Assert.NotNull(container.Resolve<IRetrievalFactory>());
            Assert.NotNull(container.Resolve<ICalculationFactory>());
            Assert.NotNull(container.Resolve<SubaccountVisibilityService>());
            Assert.Equal(3, container.Resolve<ICalculation[]>().Length);
            Assert.Equal(7, container.Resolve<IRetrieval[]>().Select(r => r.GetType()).Distinct().Count());
        }

        [Fact]
        public void PluginFillsAnInstallOnceAndAgainChangesNothing()
        {
            // Reset drops rows left by earlier tests. Without it, the counts and Single calls
            // below would see extra rows.
            PXDatabase.Reset();
            AddOnHost.Start();
            AddOnHost.SeedInstall();
            // Rows an older version left behind.
            PXDatabase.StoredRows(typeof(CWABVariableAssumption)).Add(new CWABVariableAssumption { AssumptionId = 90, Code = "OLD", Description = "Old rate", FiscalYear = "2025", Value = 12.5m });
            // These leftover rows lack what publish adds: the assumption has no Type or
            // DecimalPlaces, the subgroup has no IsDefault, and neither budget line has a status.
            PXDatabase.StoredRows(typeof(CWABBudgetSubGroup)).Add(new CWABBudgetSubGroup { SubGroupID = 91, SubGroupCD = "SG", BudgetGroupID = 1 });
            // Each budget line gets its own GroupID so it can be found again after publish.
            var released = new GLBudgetLine { BranchID = 1, LedgerID = 1, FinYear = "2025", GroupID = Guid.NewGuid(), Released = true };
            var unreleased = new GLBudgetLine { BranchID = 1, LedgerID = 1, FinYear = "2025", GroupID = Guid.NewGuid(), Released = false };
            PXDatabase.StoredRows(typeof(GLBudgetLine)).Add(released);
            PXDatabase.StoredRows(typeof(GLBudgetLine)).Add(unreleased);

            // Publish is expected to add four numberings, create the assumption setup with default
            // currency and number variables, and complete the leftover rows.
            AddOnHost.Publish();

            var graph = PXGraph.CreateInstance<PXGraph>();
            Assert.Equal(new[] { "BUDGALLC", "EMPLBUDG", "EVENTCOL", "VARSBUDG" },
                PXSelect<Numbering>.Select(graph).RowCast<Numbering>().Select(n => n.NumberingID).OrderBy(n => n));
            // The EVENTCOL sequence is checked for its starting number.
            Assert.Equal("C000000", PXSelect<NumberingSequence, Where<NumberingSequence.numberingID, Equal<Required<NumberingSequence.numberingID>>>>.Select(graph, "EVENTCOL").RowCast<NumberingSequence>().Single().StartNbr);

            CWABAssumptionSetup setup = PXSelect<CWABAssumptionSetup>.Select(graph);
            Assert.Equal(4, setup.DecimalPlaces);    // CommonSetup.DecPlPrcCst
            Assert.False(setup.LockSubmittedBudgetLines);
            Assert.True(setup.EnableSubAcctVisibilyRestrictions);
            // The setup only stores the two default variable IDs; each is looked up to check its
            // code, type and fiscal year.
            CWABVariableAssumption currency = PXSelect<CWABVariableAssumption, Where<CWABVariableAssumption.assumptionId, Equal<Required<CWABVariableAssumption.assumptionId>>>>.Select(graph, setup.DefaultCurrencyVariableID);
            CWABVariableAssumption number = PXSelect<CWABVariableAssumption, Where<CWABVariableAssumption.assumptionId, Equal<Required<CWABVariableAssumption.assumptionId>>>>.Select(graph, setup.DefaultNumberVariableID);
            Assert.Equal(("GALVATEC_SCD", "CUR", "2025"), (currency.Code, currency.Type, currency.FiscalYear));
            Assert.Equal(("GALVATEC_SND", "NUM", "2025"), (number.Code, number.Type, number.FiscalYear));

            CWABVariableAssumption old = PXSelect<CWABVariableAssumption, Where<CWABVariableAssumption.code, Equal<Required<CWABVariableAssumption.code>>>>.Select(graph, "OLD");
            // The leftover assumption becomes type DEC, and its Value is written as text into
            // NValue, so 12.5m becomes "12.5".
            Assert.Equal(("DEC", 2, "12.5"), (old.Type, old.DecimalPlaces, old.NValue));    // CommonSetup.DecPlQty
            // The existing subgroup is not turned into a default one.
            Assert.False(PXSelect<CWABBudgetSubGroup>.Select(graph).RowCast<CWABBudgetSubGroup>().Single().IsDefault);
            var lines = PXSelect<GLBudgetLine>.Select(graph).RowCast<GLBudgetLine>().ToList();
            // Only the released line is given the Released status; the unreleased line keeps a
            // null status.
            Assert.Equal("Released", lines.Single(l => l.GroupID == released.GroupID).GetExtension<CWABGLBudgetLineExt>().UsrCWABStatus);
            Assert.Null(lines.Single(l => l.GroupID == unreleased.GroupID).GetExtension<CWABGLBudgetLineExt>().UsrCWABStatus);

            // Counts are taken before the second publish. Equal counts and equal default IDs
            // afterwards show that publish reuses the existing numberings, variables and setup
            // instead of creating new ones.
            int rowsBefore = PXDatabase.StoredRows(typeof(Numbering)).Count + PXDatabase.StoredRows(typeof(CWABVariableAssumption)).Count;
            AddOnHost.Publish();
            var again = PXGraph.CreateInstance<PXGraph>();
            CWABAssumptionSetup setupAgain = PXSelect<CWABAssumptionSetup>.Select(again);
            Assert.Equal(rowsBefore, PXDatabase.StoredRows(typeof(Numbering)).Count + PXDatabase.StoredRows(typeof(CWABVariableAssumption)).Count);
            Assert.Equal((setup.DefaultCurrencyVariableID, setup.DefaultNumberVariableID), (setupAgain.DefaultCurrencyVariableID, setupAgain.DefaultNumberVariableID));
        }

        [Fact]
        public void HostOpensEveryScreenAndTheGlBudgetScreenRefusesWithoutLicence()
        {
            // The same start sequence as above, so the screens open on a complete install.
            PXDatabase.Reset();
            AddOnHost.Start();
            AddOnHost.SeedInstall();
            AddOnHost.Publish();
            // OpenScreens yields one string per entry in Screens. Exactly one of them may contain
            // "refused": the GL budget entry screen, which fails its licence check.
            var screens = AddOnHost.OpenScreens().ToList();
            Assert.Equal(AddOnHost.Screens.Length, screens.Count);
            Assert.Equal("GLBudgetEntry: refused: Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to use this screen",
                Assert.Single(screens, s => s.Contains("refused")));
        }
    }
}
