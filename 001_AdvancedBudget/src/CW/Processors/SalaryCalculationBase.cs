/*
 * Shared salary arithmetic for one financial period. For each pay rate it clips the rate's dates
 * to the period, counts the days, and prorates the annual amount by days per year and contracted
 * FTE. It then scales by the salary split's percentage for that period and sums over all rates.
 */
using System;
using System.Collections.Generic;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Helpers;
using PX.Data;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors
{
    public class SalaryCalculationBase
    {
        protected decimal? GetPeriodAmount(
            PXGraph graph,
            List<CWABEmployeeBudgetPayRate> intersects,
            FinPeriod finPeriod,
            decimal? contractedFte,
            int? daysPerYear,
            int? subaccountId,
            int? branchId)
        {
            // Split values are percentages, so the product is divided by 100.
            const int hoursInPercentage = 100;

            decimal? amount = 0m;

            foreach (var intersect in intersects)
            {
                // Takes the later of the two starts and the earlier of the two ends, giving the
                // part of the period that the pay rate covers.
                var startPeriod = intersect.StartDate > finPeriod.StartDateUI ? intersect.StartDate : finPeriod.StartDateUI;
                var endPeriod = intersect.EndDate > finPeriod.EndDateUI ? finPeriod.EndDateUI : intersect.EndDate;
                var calendarDays = DateTimeHelper.GetNumberOfDaysInPeriod(startPeriod, endPeriod);

                // The split's employee budget comes from the graph's Current CWABEmployeeBudget,
                // so that row must be current before this runs.
                var salarySplit = GetSalarySplit(graph, subaccountId, branchId);
                var periodSalarySplit = GetBudgetDistributionDetail(graph, salarySplit?.NoteId, finPeriod.FinPeriodID);

                // For example, an annual amount of 36500, 365 days per year, 30 days, FTE 1 and a
                // split of 50 give 100 × 30 × 1 × 50 / 100 = 1500. A null daysPerYear, annual
                // amount or FTE makes the term null, and a null term turns the running total null.
                // A missing split counts as 0.
                amount += (intersect.AnnualAmount / daysPerYear) * calendarDays * contractedFte * 
                          (periodSalarySplit?.Value ?? 0) / hoursInPercentage;
            }

            return amount;
        }

        private CWABEmployeeBudgetSalarySplit GetSalarySplit(PXGraph graph, int? subId, int? branchId)
        {
            return PXSelect<
                    CWABEmployeeBudgetSalarySplit,
                    Where<CWABEmployeeBudgetSalarySplit.subaccountId, Equal<Required<CWABEmployeeBudgetSalarySplit.subaccountId>>,
                        And<CWABEmployeeBudgetSalarySplit.branchId, Equal<Required<CWABEmployeeBudgetSalarySplit.branchId>>,
                        And<CWABEmployeeBudgetSalarySplit.employeeBudgetId, Equal<Current<CWABEmployeeBudget.employeeBudgetId>>>>>>
                .Select(graph, subId, branchId);
        }

        private CWABEmployeeBudgetDistributionDetail GetBudgetDistributionDetail(
            PXGraph graph,
            Guid? refNoteId,
            string finPeriodId)
        {
            return PXSelect<
                    CWABEmployeeBudgetDistributionDetail,
                    Where<CWABEmployeeBudgetDistributionDetail.refNoteId, Equal<Required<CWABEmployeeBudgetDistributionDetail.refNoteId>>,
                        And<CWABEmployeeBudgetDistributionDetail.finPeriodId, Equal<Required<CWABEmployeeBudgetDistributionDetail.finPeriodId>>>>>
                .Select(graph, refNoteId, finPeriodId);
        }
    }
}
