/*
 * Gives expression evaluation the master financial periods of the fiscal year of a deduction row's
 * employee budget, under the MasterFinPeriod object type. The row must be a
 * CWABEmployeeBudgetDeduction. Each period becomes a field value, or the record itself when the
 * field name is null, through GetValue. If nothing is found, Retrieve returns null.
 */
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Expressions.Interfaces;
using System.Collections.Generic;
using System.Linq;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL.FinPeriods;

namespace AdvancedBudget.Expressions.Retrievals
{
    public class MasterFinPeriodRetrieval : RetrievalBase, IRetrieval
    {
        public BudgetObjectType BudgetObjectType => BudgetObjectType.MasterFinPeriod;
        public object Retrieve(string fieldName, object row)
        {
            PXGraph graph = PXGraph.CreateInstance<PXGraph>();

            var masterFinPeriods = GetMasterFinPeriod((CWABEmployeeBudgetDeduction)row, graph);
            var result = masterFinPeriods.Select(assumption => GetValue(fieldName, graph, assumption, typeof(MasterFinPeriod))).ToList();

            return result.Any() ? result : null;
        }

        private static IEnumerable<MasterFinPeriod> GetMasterFinPeriod(CWABEmployeeBudgetDeduction row, PXGraph graph)
        {
            // Every period whose FinYear equals the budget's FiscalYear is returned, so a year of
            // 12 periods yields a list of 12 values.
            return new PXSelectJoin<MasterFinPeriod,
                InnerJoin<CWABEmployeeBudget, On<CWABEmployeeBudget.fiscalYear, Equal<MasterFinPeriod.finYear>>>,
                Where<CWABEmployeeBudget.employeeBudgetId, Equal<Required<CWABEmployeeBudget.employeeBudgetId>>>>
                        (graph).Select(row.EmployeeBudgetId).FirstTableItems;
        }
    }
}
