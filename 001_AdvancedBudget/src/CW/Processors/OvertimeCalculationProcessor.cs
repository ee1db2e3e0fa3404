/*
 * Computes one financial period's overtime amount for an employee budget and a subaccount and
 * branch. It takes the first pay rate overlapping the period. It finds the overtime split for that
 * subaccount, branch and budget, then that split's distribution value for the period. The result
 * is that value times the rate's hourly amount times the budget's overtime hourly amount.
 */
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Processors.Interfaces;
using PX.Data;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors
{
    public class OvertimeCalculationProcessor : ICalculation
    {
        /// <summary>
        /// The key this processor answers to. A new list is built on each read.
        /// </summary>
        public List<string> Type => new List<string> { "CWABEmployeeBudgetOvertimeSplit" };

        /// <summary>
        /// The queries below run against this graph, so it must be set before Calculate.
        /// </summary>
        public PXGraph Graph { get; set; }

        public decimal? Calculate(CWABEmployeeBudget employeeBudget, FinPeriod finPeriod,
            List<CWABEmployeeBudgetPayRate> intersects, int? subaccountId, int? branchId, List<CWABEmployeeBudgetBonus> bonusIntersects = null, int? daysPerYear = null)
        {
            // Only the first overlapping pay rate is used. Later overlapping rates in the same
            // period add nothing.
            var intersect =
                intersects.FirstOrDefault(rate => DateTimeHelper.DoPeriodsIntersect(finPeriod.StartDateUI, finPeriod.EndDateUI, rate.StartDate, rate.EndDate));
            if (intersect == null)
                return 0m;
            var overtimeSplit = GetOvertimeSplit(subaccountId, branchId, employeeBudget.EmployeeBudgetId);
            var periodOvertimeSplit = GetBudgetDistributionDetail(overtimeSplit.NoteId, finPeriod.FinPeriodID);
            // Null when no distribution detail exists for the period.
            var regularHours = periodOvertimeSplit?.Value * intersect.HourlyAmount;

            // Any null factor gives 0. For example, a split value of 10, an hourly amount of 20
            // and an overtime amount of 1.5 give 10 × 20 × 1.5 = 300.
            return regularHours * employeeBudget.OvertimeHourlyAmount ?? 0m;
        }

        private CWABEmployeeBudgetOvertimeSplit GetOvertimeSplit(
            int? subId,
            int? branchId,
            int? employeeBudgetId)
        {
            // All three keys are passed explicitly, including the budget ID taken from the
            // employee budget argument.
            return PXSelect<
                    CWABEmployeeBudgetOvertimeSplit,
                    Where<CWABEmployeeBudgetOvertimeSplit.subaccountId, Equal<Required<CWABEmployeeBudgetOvertimeSplit.subaccountId>>,
                        And<CWABEmployeeBudgetOvertimeSplit.branchId, Equal<Required<CWABEmployeeBudgetOvertimeSplit.branchId>>,
                        And<CWABEmployeeBudgetOvertimeSplit.employeeBudgetId, Equal<Required<CWABEmployeeBudgetOvertimeSplit.employeeBudgetId>>>>>>
                .Select(Graph, subId, branchId, employeeBudgetId);
        }

        private CWABEmployeeBudgetDistributionDetail GetBudgetDistributionDetail(
            System.Guid? refNoteId,
            string finPeriodId)
        {
            // The split's NoteId links it to its per-period distribution rows.
            return PXSelect<
                    CWABEmployeeBudgetDistributionDetail,
                    Where<CWABEmployeeBudgetDistributionDetail.refNoteId, Equal<Required<CWABEmployeeBudgetDistributionDetail.refNoteId>>,
                        And<CWABEmployeeBudgetDistributionDetail.finPeriodId, Equal<Required<CWABEmployeeBudgetDistributionDetail.finPeriodId>>>>>
                .Select(Graph, refNoteId, finPeriodId);
        }
    }
}
