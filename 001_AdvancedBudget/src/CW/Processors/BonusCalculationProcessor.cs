/*
 * Works out a period's bonus amount for one employee budget: each bonus overlapping the financial
 * period contributes a day-prorated share of its annual amount, scaled by the split percentage for
 * the given subaccount and branch. The split lookup reads the employee budget that is current on
 * Graph, so Graph must be set and positioned on that budget before Calculate is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Processors.Interfaces;
using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors
{
    public class BonusCalculationProcessor : ICalculation
    {
        /// <summary>
        /// Names the bonus split table as the record type this calculation handles.
        /// </summary>
        public List<string> Type => new() {nameof(CWABEmployeeBudgetBonusSplit)};

        public PXGraph Graph { get; set; }

        public decimal? Calculate(CWABEmployeeBudget employeeBudget, FinPeriod finPeriod,
            List<CWABEmployeeBudgetPayRate> intersects, int? subaccountId, int? branchId,
            List<CWABEmployeeBudgetBonus> bonusIntersects = null, int? daysPerYear = null)
        {
            const int percentMultiplier = 100;
            // Stays zero when bonusIntersects is null or empty.
            decimal? fiscalYearAmount = 0;

            if (bonusIntersects != null)
            {
                foreach (CWABEmployeeBudgetBonus bonus in bonusIntersects)
                {
                    // Clamps the bonus dates to the period so only the overlapping days are
                    // counted.
                    DateTime? bonusStartDate = bonus.StartDate > finPeriod.StartDateUI ? bonus.StartDate : finPeriod.StartDateUI;
                    DateTime? bonusEndDate = bonus.EndDate > finPeriod.EndDateUI ? finPeriod.EndDateUI : bonus.EndDate;

                    int numDaysFullBonusPeriod = DateTimeHelper.GetNumberOfDaysInPeriod(bonus.StartDate, bonus.EndDate);
                    int numDaysCurrentPeriod = DateTimeHelper.GetNumberOfDaysInPeriod(bonusStartDate, bonusEndDate);

                    decimal? splitPercentage = GetSplitPercentage(bonusStartDate, bonusEndDate, subaccountId, branchId);
                    // Daily rate over the whole bonus span, times overlap days, times percentage;
                    // e.g. 3650 over a 365-day bonus, 30 overlap days and a 50 split gives
                    // 3650/365*30*50/100 = 150.
                    fiscalYearAmount += bonus.AnnualAmount / numDaysFullBonusPeriod *
                                        numDaysCurrentPeriod * splitPercentage / percentMultiplier;
                }
            }

            return fiscalYearAmount;
        }
        /// <summary>
        /// Returns the percentage of the first split for this subaccount and branch whose dates
        /// intersect the overlap, or 0 when none match, which zeroes that bonus's contribution.
        /// </summary>
        private decimal? GetSplitPercentage(DateTime? startDate, DateTime? endDate, int? subaccountId, int? branchId)
        {
            List<CWABEmployeeBudgetBonusSplit> splits = GetBonusSplits()
                .Where(split => split.SubaccountId == subaccountId && split.BranchId == branchId).ToList();

            List<CWABEmployeeBudgetBonusSplit> splitIntersects = splits
                .Where(rate =>
                    DateTimeHelper.DoPeriodsIntersect(startDate, endDate, rate.StartDate, rate.EndDate)).ToList();

            return  !splitIntersects.Any() ? 0 : splitIntersects.FirstOrDefault()?.SplitPercentage;
        }

        /// <summary>
        /// Queries all splits of the current employee budget on each call, so it runs once per
        /// bonus.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetBonusSplit> GetBonusSplits() =>
            SelectFrom<CWABEmployeeBudgetBonusSplit>
                .Where<CWABEmployeeBudgetBonusSplit.employeeBudgetId.IsEqual<
                    CWABEmployeeBudget.employeeBudgetId.FromCurrent>>.Config.Select(Graph)
                .FirstTableItems;
    }
}
