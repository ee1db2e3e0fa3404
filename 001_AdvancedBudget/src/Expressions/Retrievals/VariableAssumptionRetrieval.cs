/*
 * Gives expression evaluation the variable assumptions for the fiscal year of a deduction row's
 * employee budget, under the VariableAssumption object type. The row must be a
 * CWABEmployeeBudgetDeduction. Each assumption becomes a field value, or the record itself when
 * the field name is null, through GetValue on the CWABVariableAssumption cache. If nothing is
 * found, Retrieve returns null.
 */
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Expressions.Interfaces;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Data.BQL;
using PX.Common;

namespace AdvancedBudget.Expressions.Retrievals
{
    public class VariableAssumptionRetrieval : RetrievalBase, IRetrieval
    {
        public BudgetObjectType BudgetObjectType => BudgetObjectType.VariableAssumption;
        public object Retrieve(string fieldName, object row)
        {
            PXGraph graph = PXGraph.CreateInstance<PXGraph>();

            var variableAssumptions = GetVariableAssumption((CWABEmployeeBudgetDeduction)row, graph);
            var result = variableAssumptions.Select(assumption => GetValue(fieldName, graph, assumption, typeof(CWABVariableAssumption))).ToList();

            return result.Any() ? result : null;
        }

        private static IEnumerable<CWABVariableAssumption> GetVariableAssumption(CWABEmployeeBudgetDeduction row, PXGraph graph)
        {
            // The join matches the budget's FiscalYear to the assumption's FiscalYear, so every
            // assumption for that year is returned.
            return new PXSelectJoin<CWABVariableAssumption,
                InnerJoin<CWABEmployeeBudget, On<CWABEmployeeBudget.fiscalYear, Equal<CWABVariableAssumption.fiscalYear>>>,
                Where<CWABEmployeeBudget.employeeBudgetId, Equal<Required<CWABEmployeeBudget.employeeBudgetId>>>>
                        (graph).Select(row.EmployeeBudgetId).FirstTableItems;
        }
    }
}
