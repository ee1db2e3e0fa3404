/*
 * Gives expression evaluation the employees linked to a deduction row's employee budget, under the
 * EpEmployee object type. The row must be a CWABEmployeeBudgetDeduction, or the cast throws. Each
 * found employee becomes a field value, or the record itself when the field name is null, through
 * GetValue. If nothing is found, Retrieve returns null.
 */
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Expressions.Interfaces;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Data.BQL;
using PX.Objects.EP;
using PX.Common;

namespace AdvancedBudget.Expressions.Retrievals
{
    public class EmployeeRetrieval : RetrievalBase, IRetrieval
    {
        public BudgetObjectType BudgetObjectType => BudgetObjectType.EpEmployee;
        public object Retrieve(string fieldName, object row)
        {
            PXGraph graph = PXGraph.CreateInstance<PXGraph>();

            var employees = GetEmployees((CWABEmployeeBudgetDeduction)row, graph);
            var result = employees.Select(assumption => GetValue(fieldName, graph, assumption, typeof(EPEmployee))).ToList();

            return result.Any() ? result : null;
        }

        private static IEnumerable<EPEmployee> GetEmployees(CWABEmployeeBudgetDeduction row, PXGraph graph)
        {
            // Links budgets to employees through InternalEmployee equal to BAccountID.
            // FirstTableItems keeps only the EPEmployee part of each joined row.
            return new PXSelectJoin<EPEmployee,
                InnerJoin<CWABEmployeeBudget, On<CWABEmployeeBudget.internalEmployee, Equal<EPEmployee.bAccountID>>>,
                Where<CWABEmployeeBudget.employeeBudgetId, Equal<Required<CWABEmployeeBudget.employeeBudgetId>>>>
                        (graph).Select(row.EmployeeBudgetId).FirstTableItems;
        }
    }
}
