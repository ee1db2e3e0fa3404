/*
 * Gives expression evaluation the pay rate rows of a deduction row's employee budget, under the
 * PayRate object type. The row must be a CWABEmployeeBudgetDeduction. Each pay rate becomes a
 * field value, or the record itself when the field name is null, through GetValue. If no pay rate
 * exists, Retrieve returns null.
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
    public class PayRateRetrieval : RetrievalBase, IRetrieval
    {
        public BudgetObjectType BudgetObjectType => BudgetObjectType.PayRate;
        public object Retrieve(string fieldName, object row)
        {
            PXGraph graph = PXGraph.CreateInstance<PXGraph>();

            var payRates = GetPayRates((CWABEmployeeBudgetDeduction)row, graph);
            var result = payRates.Select(payRate => GetValue(fieldName, graph, payRate, typeof(CWABEmployeeBudgetPayRate))).ToList();

            return result.Any() ? result : null;
        }

        private static IEnumerable<CWABEmployeeBudgetPayRate> GetPayRates(CWABEmployeeBudgetDeduction row, PXGraph graph)
        {
            // Matches pay rates directly by EmployeeBudgetId, with no join, so a budget with
            // several rates yields several values.
            return new PXSelect<CWABEmployeeBudgetPayRate,
                Where<CWABEmployeeBudgetPayRate.employeeBudgetId, Equal<Required<CWABEmployeeBudgetPayRate.employeeBudgetId>>>>
                        (graph).Select(row.EmployeeBudgetId).FirstTableItems;
        }
    }
}
