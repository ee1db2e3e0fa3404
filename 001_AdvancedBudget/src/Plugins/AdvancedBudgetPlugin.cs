/*
 * Backfills data when UpdateDatabase runs. It requests numbering sequences, converts untyped
 * variables to decimal ones, and fills null columns in setup, subgroup and released budget line
 * rows. It then completes the setup row with decimal places, the lock flag, and default currency
 * and number variables, creating those variables when no variable with their code exists. Each
 * step changes only rows or fields that are still null, so a second run leaves completed data as
 * it is.
 */
using System;
using System.Linq;
using AdvancedBudget.Common.Initializers.Interfaces;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.GL.CacheExtensions;
using CommonServiceLocator;
using Customization;
using PX.Common;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.Common.Extensions;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.Plugins
{
    public class AdvancedBudgetPlugin : CustomizationPlugin
    {
        private readonly INumberingSequenceInitializer numberingInitializer;
        
        private const string DEFAULT_CURRENCY_VARIABLE_CODE = "GALVATEC_SCD";
        private const string DEFAULT_NUMBER_VARIABLE_CODE = "GALVATEC_SND";

        private const string DEFAULT_SYSTEM_VARIABLE_DESC = "GALVATEC System Current Default";

        /// <summary>
        /// The initializer comes from the service locator. When the locator has no current
        /// container, it stays null and CreateNumberingSequences does nothing.
        /// </summary>
        public AdvancedBudgetPlugin()
        {
            numberingInitializer = ServiceLocator.Current?.GetInstance<INumberingSequenceInitializer>();
        }

        public override void UpdateDatabase()
        {
            CreateNumberingSequences();
            UpdateOldVariablesToDecimalVariables();

            var graph = PXGraph.CreateInstance<CWABAssumptionSetupMaint>();
            UpdateBudgetLineStatusForReleasedLines(graph);
            UpdateBudgetSubGroupIsDefault(graph);
            UpdateEnableSubAcctVisibilyRestrictionsDefaultValue(graph);
            // Saving the setup row checks its required fields, so the flag above is filled first.
            UpdateDefaultSetupValues();
        }

        private void UpdateEnableSubAcctVisibilyRestrictionsDefaultValue(PXGraph graph)
        {
            // Sets the flag to true only on setup rows where it is null. Rows that already have a
            // value are not touched.
            PXUpdate<Set<CWABAssumptionSetup.enableSubAcctVisibilyRestrictions, Required<CWABAssumptionSetup.enableSubAcctVisibilyRestrictions>>, CWABAssumptionSetup,
                     Where<CWABAssumptionSetup.enableSubAcctVisibilyRestrictions, IsNull>>.Update(graph, true);
        }

        private void UpdateBudgetSubGroupIsDefault(PXGraph graph)
        {
            // Sets isDefault to false only where it is null, so subgroups that already have a
            // value keep it.
            PXUpdate<Set<CWABBudgetSubGroup.isDefault, Required<CWABBudgetSubGroup.isDefault>>, CWABBudgetSubGroup,
                    Where<CWABBudgetSubGroup.isDefault, IsNull>>.Update(graph, false);
        }

        private void UpdateBudgetLineStatusForReleasedLines(PXGraph graph)
        {
            // Only released lines with no status get "Released". Unreleased lines and lines that
            // have any status stay as they are.
            PXUpdate<Set<CWABGLBudgetLineExt.usrCWABStatus, Required<CWABGLBudgetLineExt.usrCWABStatus>>, GLBudgetLine,
                    Where<CWABGLBudgetLineExt.usrCWABStatus, IsNull, And<GLBudgetLine.released, Equal<True>>>>
                .Update(graph, "Released");
        }

        private void UpdateDefaultSetupValues()
        {
            var assumptionSetupMaint = PXGraph.CreateInstance<CWABAssumptionSetupMaint>();
            
            CWABAssumptionSetup setup = assumptionSetupMaint.Setup.Select();
            // Setting Current lets the steps below edit and save this row through Setup.Current.
            assumptionSetupMaint.Setup.Current = setup;

            CWABVariableAssumptionMaint assumptionMaint = null;
            // currentPeriod is not assigned in this method, so CreateVariableAssumption looks up
            // the latest open period itself.
            FinPeriod currentPeriod = null;
            // With no setup row there is nothing to default, and the method returns before any
            // variable is looked up or created.
            if (setup == null)
            {
                return;
            }

            if (setup.DecimalPlaces == null)
            {
                CommonSetup commonsetup = PXSelect<CommonSetup>.Select(assumptionSetupMaint);

                // Decimal places come from the common setup's DecPlPrcCst when it has a value,
                // otherwise from the graph's GetDefaultDecimalPlaces. If that returns null, the
                // field stays empty.
                var defaultDecimalPlaces = commonsetup?.DecPlPrcCst.HasValue == true
                    ? Convert.ToInt32(commonsetup.DecPlPrcCst)
                    : assumptionSetupMaint.GetDefaultDecimalPlaces();

                if (defaultDecimalPlaces != null)
                {
                    assumptionSetupMaint.Setup.Current.DecimalPlaces = defaultDecimalPlaces;
                    assumptionSetupMaint.Setup.Cache.Update(assumptionSetupMaint.Setup.Current);
                }
            }

            if (setup.LockSubmittedBudgetLines == null)
            {
                assumptionSetupMaint.Setup.Current.LockSubmittedBudgetLines = false;
                assumptionSetupMaint.Setup.Cache.Update(assumptionSetupMaint.Setup.Current);
            }

            if (setup.DefaultCurrencyVariableID == null)
            {
                // One variable graph is created when first needed and shared by the currency and
                // number branches.
                assumptionMaint = assumptionMaint ?? PXGraph.CreateInstance<CWABVariableAssumptionMaint>();
                var defaultCurrencyVariable = GetDefaultVariable(assumptionMaint, DEFAULT_CURRENCY_VARIABLE_CODE);
                // An existing variable with the fixed code is reused, so the variable is inserted
                // only once.
                if (defaultCurrencyVariable == null)
                {
                    defaultCurrencyVariable = CreateVariableAssumption(currentPeriod, assumptionMaint,
                        new CWABVariableAssumption
                        {
                            Code = DEFAULT_CURRENCY_VARIABLE_CODE,
                            Description = DEFAULT_SYSTEM_VARIABLE_DESC,
                            Type = "CUR",
                            DecimalPlaces = 2
                        });
                }

                setup.DefaultCurrencyVariableID = defaultCurrencyVariable.AssumptionId;
                assumptionSetupMaint.Setup.Cache.Update(assumptionSetupMaint.Setup.Current);
            }

            if (setup.DefaultNumberVariableID == null)
            {
                assumptionMaint = assumptionMaint ?? PXGraph.CreateInstance<CWABVariableAssumptionMaint>();
                var defaultNumberVariable = GetDefaultVariable(assumptionMaint, DEFAULT_NUMBER_VARIABLE_CODE);

                if (defaultNumberVariable == null)
                {
                    defaultNumberVariable = CreateVariableAssumption(currentPeriod, assumptionMaint,
                        new CWABVariableAssumption()
                        {
                            Code = DEFAULT_NUMBER_VARIABLE_CODE,
                            Description = DEFAULT_SYSTEM_VARIABLE_DESC,
                            Type = "NUM"
                        });
                }

                setup.DefaultNumberVariableID = defaultNumberVariable.AssumptionId;
                assumptionSetupMaint.Setup.Cache.Update(assumptionSetupMaint.Setup.Current);
            }

            // Writes updates only. The setup row is never inserted here, which matches the early
            // return when the row is missing.
            assumptionSetupMaint.Setup.Cache.Persist(PXDBOperation.Update);
        }

        /// <summary>
        /// Sets the filter's fiscal year from the period, then inserts a copy that holds only Code,
        /// Description, Type and DecimalPlaces. It saves the copy and reads it back by code, so the
        /// result carries the ID assigned on save. With no open period, nothing is inserted and a
        /// new empty row is returned.
        /// </summary>
        private CWABVariableAssumption CreateVariableAssumption(FinPeriod currentFinPeriod, CWABVariableAssumptionMaint variableAssumptionGraph, CWABVariableAssumption defaultVariable)
        {
            var period = currentFinPeriod ?? GetLatestFinPeriod(variableAssumptionGraph);
            if (period != null)
            {
                variableAssumptionGraph.Filter.Current.FiscalYear = period.FinYear;

                var neededVariable = defaultVariable;

                variableAssumptionGraph.Assumptions.Insert(
                    new CWABVariableAssumption
                    {
                        Code = neededVariable.Code,
                        Description = neededVariable.Description,
                        Type = neededVariable.Type,
                        DecimalPlaces = neededVariable.DecimalPlaces
                    });

                variableAssumptionGraph.Persist();
                return GetDefaultVariable(variableAssumptionGraph, defaultVariable.Code);
            }

            return new CWABVariableAssumption();
        }

        private FinPeriod GetLatestFinPeriod(PXGraph graph)
        {
            // Open periods are sorted by FinPeriodID from highest to lowest, so the first one is
            // the open period with the highest ID. The result is null when no period is open.
            return PXSelect<FinPeriod,
                    Where<FinPeriod.status, Equal<FinPeriod.status.open>>,
                    OrderBy<Desc<FinPeriod.finPeriodID>>>
                .Select(graph).RowCast<FinPeriod>().FirstOrDefault();
        }

        private CWABVariableAssumption GetDefaultVariable(PXGraph graph, string variableName)
        {
            // Returns the first variable with the given code, or null when none matches.
            return PXSelect<CWABVariableAssumption, Where<CWABVariableAssumption.code, Equal<Required<CWABVariableAssumption.code>>>>.Select(graph,
                    variableName);
        }

        private void CreateNumberingSequences()
        {
            if (numberingInitializer != null)
            {
                // All four sequences are requested on every run. Whether each one is inserted is
                // left to InsertNumberingSequenceIfRequired.
                numberingInitializer.InsertNumberingSequenceIfRequired("EVENTCOL", "C", "Event Column");
                numberingInitializer.InsertNumberingSequenceIfRequired("EMPLBUDG", "B", "Employee Subledger Budget");
                numberingInitializer.InsertNumberingSequenceIfRequired("BUDGALLC", "A", "Budget Allocations");
                numberingInitializer.InsertNumberingSequenceIfRequired("VARSBUDG", "V", "Variable Subledger Budget");
            }
        }

        private void UpdateOldVariablesToDecimalVariables()
        {
            var graph = PXGraph.CreateInstance<CWABVariableAssumptionMaint>();
            // Variables to convert are those with a Value but no Type. A variable with neither is
            // left alone.
            var results = PXSelect<CWABVariableAssumption, Where<CWABVariableAssumption.type, IsNull, And<CWABVariableAssumption.value, IsNotNull>>>.Select(graph);

            // With nothing to convert, CommonSetup is not read and no cache is built.
            if (results.Count == 0)
            {
                return;
            }

            CommonSetup commonsetup = PXSelect<CommonSetup>.Select(graph);

            // Decimal places come from CommonSetup.DecPlQty, or 2 when no common setup row exists.
            // A null DecPlQty converts to 0.
            int defaultDecimalPlaces = commonsetup == null ? 2 : Convert.ToInt32(commonsetup.DecPlQty);

            // A cache created directly on the graph holds the edited rows until the single Persist
            // below.
            var cache = new PXCache<CWABVariableAssumption>(graph);
            foreach (CWABVariableAssumption item in results)
            {
                item.Type = "DEC";
                item.DecimalPlaces = defaultDecimalPlaces;
                // NValue's formula resets it when Type changes, so the text goes on the updated row.
                ((CWABVariableAssumption)cache.Update(item)).NValue = item.Value.ToString();
            }

            // Writes updates only, and saves every converted row in this one call.
            cache.Persist(PXDBOperation.Update);
        }
    }
}
