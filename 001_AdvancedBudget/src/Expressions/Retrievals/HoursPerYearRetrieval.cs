/*
 * Gives expression evaluation the hours-per-year records for the fiscal year of a deduction row's
 * employee budget, under the HoursPerYear object type. The row must be a
 * CWABEmployeeBudgetDeduction. Each record becomes a field value, or the record itself when the
 * field name is null, through GetValue on the CWABHoursPerYear cache. If nothing is found,
 * Retrieve returns null.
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
    public class HoursPerYearRetrieval : RetrievalBase, IRetrieval
    {
        public BudgetObjectType BudgetObjectType => BudgetObjectType.HoursPerYear;
        public object Retrieve(string fieldName, object row)
        {
            PXGraph graph = PXGraph.CreateInstance<PXGraph>();

            var hoursPerYears = GetHoursPerYears((CWABEmployeeBudgetDeduction)row, graph);
            var result = hoursPerYears.Select(hoursPerYear => GetValue(fieldName, graph, hoursPerYear, typeof(CWABHoursPerYear))).ToList();

            return result.Any() ? result : null;
        }

        private static IEnumerable<CWABHoursPerYear> GetHoursPerYears(CWABEmployeeBudgetDeduction row, PXGraph graph)
        {
            // The join matches the budget's FiscalYear to the record's Year, so every
            // hours-per-year row for that year is returned.
            return new PXSelectJoin<CWABHoursPerYear,
                InnerJoin<CWABEmployeeBudget, On<CWABEmployeeBudget.fiscalYear, Equal<CWABHoursPerYear.year>>>,
                Where<CWABEmployeeBudget.employeeBudgetId, Equal<Required<CWABEmployeeBudget.employeeBudgetId>>>>
                        (graph).Select(row.EmployeeBudgetId).FirstTableItems;
        }
    }
}
