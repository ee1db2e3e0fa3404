/*
 * Gives expression evaluation the employee budget records whose ID matches a deduction row's
 * EmployeeBudgetId, under the EmployeeBudget object type. Retrieve casts the row to
 * CWABEmployeeBudgetDeduction, queries in a new plain graph and passes each record through
 * GetValue.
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
    public class EmployeeBudgetRetrieval : RetrievalBase, IRetrieval
    {
        public BudgetObjectType BudgetObjectType => BudgetObjectType.EmployeeBudget;
        public object Retrieve(string fieldName, object row)
        {
            PXGraph graph = PXGraph.CreateInstance<PXGraph>();

            var employeeBudgets = GetEmployeeBudgets((CWABEmployeeBudgetDeduction)row, graph);
            // A field name gives a list of that field's values; a null name gives the records
            // themselves.
            var result = employeeBudgets.Select(assumption => GetValue(fieldName, graph, assumption, typeof(CWABEmployeeBudget))).ToList();

            // An empty result becomes null, not an empty list.
            return result.Any() ? result : null;
        }

        private static IEnumerable<CWABEmployeeBudget> GetEmployeeBudgets(CWABEmployeeBudgetDeduction row, PXGraph graph)
        {
            return new PXSelect<CWABEmployeeBudget,
                Where<CWABEmployeeBudget.employeeBudgetId, Equal<Required<CWABEmployeeBudget.employeeBudgetId>>>>
                        (graph).Select(row.EmployeeBudgetId).FirstTableItems;
        }
    }
}
