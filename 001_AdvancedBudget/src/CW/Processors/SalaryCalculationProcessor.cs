/*
 * Salary calculation entry point that passes its inputs to the shared period arithmetic, using the
 * budget's contracted FTE.
 */
using System.Collections.Generic;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Processors.Interfaces;
using PX.Data;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors
{
    public class SalaryCalculationProcessor : SalaryCalculationBase, ICalculation
    {
        /// <summary>
        /// Keyed by the salary split type name.
        /// </summary>
        public List<string> Type => new List<string> { nameof(CWABEmployeeBudgetSalarySplit) };

        public PXGraph Graph { get; set; }

        public decimal? Calculate(CWABEmployeeBudget employeeBudget, FinPeriod finPeriod, 
            List<CWABEmployeeBudgetPayRate> intersects, int? subaccountId, int? branchId, List<CWABEmployeeBudgetBonus> bonusIntersects = null, int? daysPerYear = null)
        {
            // Bonus intersects are not used. daysPerYear is passed through as given, so a null
            // value gives a null result.
            return GetPeriodAmount(Graph, intersects, finPeriod, employeeBudget.ContractedFte, daysPerYear, subaccountId, branchId);
        }
    }
}
