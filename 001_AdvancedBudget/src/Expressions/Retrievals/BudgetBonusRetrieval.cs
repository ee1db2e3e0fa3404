/*
 * Returns the bonuses of the employee budget that a deduction row points to, each passed through
 * the inherited GetValue with the requested field name. The row must be a
 * CWABEmployeeBudgetDeduction, or the cast throws. Every call creates a new graph. When no bonus
 * matches, the result is null rather than an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Expressions.Interfaces;
using PX.Data;

namespace AdvancedBudget.Expressions.Retrievals
{
    public class BudgetBonusRetrieval : RetrievalBase, IRetrieval
    {
        public BudgetObjectType BudgetObjectType => BudgetObjectType.BudgetBonus;

        public object Retrieve(string fieldName, object row)
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            var result = GetBonus((CWABEmployeeBudgetDeduction)row, graph);
            var bonuses = result.Select(bonus => GetValue(fieldName, graph, bonus, typeof(CWABEmployeeBudgetBonus))).ToList();
            return bonuses.Any() ? bonuses : null;
        }

        private static IEnumerable<CWABEmployeeBudgetBonus> GetBonus(
            CWABEmployeeBudgetDeduction row, PXGraph graph)
        {
            return PXSelect<CWABEmployeeBudgetBonus,
                    Where<CWABEmployeeBudgetBonus.employeeBudgetId,
                        Equal<Required<CWABEmployeeBudgetBonus.employeeBudgetId>>>>
                .Select(graph, row.EmployeeBudgetId).FirstTableItems;
        }
    }
}
