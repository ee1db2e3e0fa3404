/*
 * Checks the date ranges, split percentages and FTE and hour totals of employee budget detail rows
 * (pay rates, bonuses, bonus splits, subaccount and salary splits). Each failure is reported by
 * calling RaiseException on the supplied PXCache with the offending row, so several rows can be
 * marked in one pass. The overlap checks share DoPeriodsIntersect and compare every row with every
 * row in the same list, itself included. VerifyGraphErrors then turns any errors the graph reports
 * into one PXException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Validators.Interfaces;
using AdvancedBudget.Common.Extensions;
using PX.Data;
using PX.Objects.Common.Extensions;

namespace AdvancedBudget.CW.Validators
{
    public class EmployeeBudgetValidator : IEmployeeBudgetValidator
    {
        public void ValidatePayRateDates(List<CWABEmployeeBudgetPayRate> payRates, PXCache cache)
        {
            foreach (var payRate in payRates)
            {
                // The list includes payRate itself whenever its dates are set, so two or more
                // items means at least one other rate overlaps it. Bounds are inclusive, so 1
                // Jan–31 Mar and 31 Mar–30 Jun count as overlapping and both rows are flagged.
                var rates = payRates.Where(rate =>
                        DoPeriodsIntersect(rate.StartDate, rate.EndDate, payRate.StartDate, payRate.EndDate))
                    .ToList();

                if (rates.HasAtLeastTwoItems())
                {
                    rates.ForEach(sameDateRate => RaiseDateException(sameDateRate, cache));
                }
            }
        }

        public void ValidateBonusDates(List<CWABEmployeeBudgetBonus> bonuses, PXCache cache)
        {
            foreach (var bonus in bonuses)
            {
                // Same inclusive overlap rule as pay rates: a bonus matches itself, and any second
                // match marks every bonus in the group.
                var relatedBonuses = bonuses.Where(budgetBonus => DoPeriodsIntersect(
                    budgetBonus.StartDate, budgetBonus.EndDate, bonus.StartDate, bonus.EndDate))
                    .ToList();

                if (relatedBonuses.HasAtLeastTwoItems())
                {
                    relatedBonuses.ForEach(sameDateRate => RaiseDateException(sameDateRate, cache));
                }
            }
        }

        public void ValidateSubaccountSplitDates(List<ISubDateEntityBase> subaccountSplits, PXCache cache)
        {
            // Runs in three stages: each row's own start/end order, then exact-period matching
            // across subaccounts, then overlaps within the same subaccount and branch.
            subaccountSplits.ForEach(salarySplit => ValidateDateOrder(salarySplit, cache));
            ValidateDifferentSubaccountsPeriods(subaccountSplits, cache);

            foreach (var subaccountSplit in subaccountSplits)
            {
                var splits = GetSamePeriodSubaccountSplits(subaccountSplit, subaccountSplits);

                if (splits.HasAtLeastTwoItems())
                {
                    splits.ForEach(sameDateRate => RaiseDateException(sameDateRate, cache));
                }
            }
        }

        public void ValidateBonusSplitPercentage(List<CWABEmployeeBudgetBonusSplit> bonusSplits, PXCache cache)
        {
            foreach (var bonusSplit in bonusSplits)
            {
                // Collects overlapping rows whose subaccount or branch differs from bonusSplit,
                // which leaves out bonusSplit itself and its own subaccount/branch rows; the
                // condition reduces to a different subaccount or a different branch.
                var splits = bonusSplits.Where(split =>
                    DoPeriodsIntersect(split.StartDate, split.EndDate, bonusSplit.StartDate, bonusSplit.EndDate) &&
                    (split.SubaccountId != bonusSplit.SubaccountId ||
                     split.SubaccountId == bonusSplit.SubaccountId && split.BranchId != bonusSplit.BranchId)).ToList();

                // Sum skips null percentages, but a null SplitPercentage on bonusSplit makes the
                // total null, which never equals 100. Example: sub1 at 60% overlapping sub2 at 40%
                // gives 40 + 60 = 100 for each row, so neither is flagged.
                var allSplitsPercentage = splits.Sum(rate => rate.SplitPercentage) + bonusSplit.SplitPercentage;

                VerifyBonusPeriodSplitPercentage(bonusSplit, splits.Any(), allSplitsPercentage, cache);
            }
        }

        public void VerifyExpectedSalarySplitAmount(List<CWABEmployeeBudgetSalarySplit> salarySplits, CWABEmployeeBudget employeeBudget, PXCache cache)
        {
            // Both totals are checked independently, so both errors can be raised on the same
            // budget.
            VerifySalarySplitTotalFte(salarySplits, employeeBudget, cache);
            VerifySalarySplitTotalHours(salarySplits, employeeBudget, cache);
        }

        public void ValidateDateOrder(IDateEntityBase dateEntity, PXCache cache)
        {
            var startDate = dateEntity.StartDate;
            var endDate = dateEntity.EndDate;

            // A missing start or end date skips the check. The error is placed on the field named
            // startDate, whatever the row type.
            if (startDate.HasValue && endDate.HasValue && startDate > endDate)
            {
                string fieldName = nameof(CWABEmployeeBudgetBonusSplit.startDate);

                cache.RaiseException(
                    fieldName,
                    dateEntity,
                    "Start date must be less or equal to the end date.",
                    dateEntity.StartDate,
                    PXErrorLevel.Error);
            }
        }

        public void ValidateSalarySplitPeriodPercentage(IEnumerable<CWABEmployeeBudgetDistributionDetail> salarySplitPeriods
            , List<CWABEmployeeBudgetSalarySplit> salarySplits, int fieldNbr, PXCache cache)
        {
            const int maxPercentage = 100;
            // Null rows and null values count as 0. If the sum exceeds 100, every salary split in
            // the list gets the row error, not only the rows behind this period.
            var periodPercentange = salarySplitPeriods.Aggregate((decimal?)0, (current, splitPeriod) => current + (splitPeriod?.Value ?? 0));
            if (periodPercentange > maxPercentage)
            {
                // fieldNbr is zero-padded to two digits, so 3 produces "Split% 03".
                var fieldName = $"{"Split%"} {fieldNbr:00}";
                var errorMessage = $"{fieldName} cannot be more then 100.";
                salarySplits.ForEach(split => RaiseSalaryPercentageException(split, errorMessage, cache));
            }
        }

        public void VerifyGraphErrors(PXGraph graph)
        {
            if (graph.HasErrors())
            {
                var exceptionMsg = $"{"Employee Subledger Budgets"} record raised at least one error. Please review the errors.";
                throw new PXException(exceptionMsg);
            }
        }

        private void RaiseSalaryPercentageException(CWABEmployeeBudgetSalarySplit salarySplit, string errorMessage, PXCache cache)
        {
            // The error is attached to organizationId at row level, with no value passed.
            cache.RaiseException<CWABEmployeeBudgetSalarySplit.organizationId>(salarySplit, errorMessage, null, PXErrorLevel.RowError);
        }

        private void VerifySalarySplitTotalFte(IEnumerable<CWABEmployeeBudgetSalarySplit> salarySplits
            , CWABEmployeeBudget employeeBudget, PXCache cache)
        {
            // Sum ignores splits whose FteAmount is null.
            var totalFte = salarySplits.Sum(split => split.FteAmount);

            // Both sides pass through DecimalHelper.Round with 2 before the comparison. A null
            // ExpectedFte makes the comparison false, so no error is raised.
            if (DecimalHelper.Round(totalFte, 2) > DecimalHelper.Round(employeeBudget.ExpectedFte, 2))
            {
                cache.RaiseException<CWABEmployeeBudget.remainingFte>(
                    employeeBudget,
                    "FTE cannot exceed the Expected FTE.",
                    employeeBudget.RemainingFte,
                    PXErrorLevel.Error);
            }
        }

        private void VerifySalarySplitTotalHours(IEnumerable<CWABEmployeeBudgetSalarySplit> salarySplits,
            CWABEmployeeBudget employeeBudget, PXCache cache)
        {
            // The hours used by the splits (expected minus remaining) must not exceed the expected
            // hours.
            if (employeeBudget.ExpectedHours - employeeBudget.RemainingHours > employeeBudget.ExpectedHours)
            {
                // The condition above holds only when RemainingHours is negative. For example,
                // expected 160 and remaining -8 gives 168 > 160. If either value is null, the
                // condition is false.
                cache.RaiseException<CWABEmployeeBudget.remainingHours>(
                    employeeBudget,
                    "Hours cannot exceed the Expected Hours.",
                    employeeBudget.RemainingHours,
                    PXErrorLevel.Error);
            }
        }

        private void ValidateDifferentSubaccountsPeriods(
            IReadOnlyCollection<ISubDateEntityBase> subaccountEntities,
            PXCache cache)
        {
            foreach (var subaccountEntity in subaccountEntities)
            {
                // The group of rows overlapping subaccountEntity includes subaccountEntity itself.
                var alreadyValidatedSubaccounts = subaccountEntities.Where(entity => DoPeriodsIntersect(entity.StartDate, entity.EndDate,
                    subaccountEntity.StartDate, subaccountEntity.EndDate))
                    .ToList();

                ValidateIntersectSubaccounts(alreadyValidatedSubaccounts, cache);
            }
        }

        private void ValidateIntersectSubaccounts(IReadOnlyCollection<ISubDateEntityBase> intersectSubaccounts, PXCache cache)
        {
            foreach (var intersectSubaccount in intersectSubaccounts)
            {
                // Within an overlapping group, a row with a different subaccount must have exactly
                // the same start and end dates. For example, sub1 Jan–Jun overlapping sub2 Mar–Dec
                // flags both rows. Comparing a null date with a set date counts as different.
                var notMatchedSubaccounts = intersectSubaccounts.Where(
                    sub => (intersectSubaccount.StartDate != sub.StartDate ||
                            intersectSubaccount.EndDate != sub.EndDate) &&
                           intersectSubaccount.SubaccountId != sub.SubaccountId).ToList();

                if (notMatchedSubaccounts.Any())
                {
                    notMatchedSubaccounts.ForEach(notMatchedSubaccount =>
                        RaisePeriodsShouldMatchException(notMatchedSubaccount, cache));
                }
            }
        }

        private void RaisePeriodsShouldMatchException(IDateEntityBase dateEntity, PXCache cache)
        {
            var fieldName = nameof(CWABEmployeeBudgetBonusSplit.startDate);
            cache.RaiseException(
                fieldName,
                dateEntity,
                "Periods for different subaccounts should be matched.",
                dateEntity.StartDate,
                PXErrorLevel.RowError);
        }

        private void VerifyBonusPeriodSplitPercentage(CWABEmployeeBudgetBonusSplit bonusSplit,
            bool hasCrossPeriods, decimal? periodPercentage, PXCache cache)
        {
            const int maxPercentage = 100;

            // When rows of other subaccounts or branches overlap, the combined total must be
            // exactly 100. A row with no such overlap must be 100 on its own.
            var percentageFromSplits = hasCrossPeriods
                ? periodPercentage == maxPercentage
                : bonusSplit.SplitPercentage == maxPercentage;

            if (!percentageFromSplits)
            {
                RaiseBonusSplitPercentageException(bonusSplit, cache);
            }
        }

        private bool DoPeriodsIntersect(
            DateTime? firstPeriodStartDate,
            DateTime? firstPeriodEndDate,
            DateTime? secondPeriodStartDate,
            DateTime? secondPeriodEndDate)
        {
            // Both bounds are inclusive. Any null date makes a lifted comparison false, so a row
            // with a missing date intersects nothing, not even itself.
            return firstPeriodStartDate <= secondPeriodEndDate &&
                   firstPeriodEndDate >= secondPeriodStartDate;
        }

        private List<ISubDateEntityBase> GetSamePeriodSubaccountSplits(ISubDateEntityBase baseSplit,
            IEnumerable<ISubDateEntityBase> splits)
        {
            // Matches rows that overlap baseSplit and share both its subaccount and branch,
            // baseSplit included.
            return splits.Where(split =>
                    DoPeriodsIntersect(split.StartDate, split.EndDate, baseSplit.StartDate, baseSplit.EndDate) &&
                    split.SubaccountId == baseSplit.SubaccountId && split.BranchId == baseSplit.BranchId)
                .ToList();
        }

        private void RaiseDateException<T>(T dateEntity, PXCache cache)
        {
            // Generic so any row type can be flagged. The row-level error always names startDate
            // and passes no value.
            string fieldName = nameof(CWABEmployeeBudgetBonusSplit.startDate);

            cache.RaiseException(
                fieldName,
                dateEntity,
                "Current period is included in another period.",
                null,
                PXErrorLevel.RowError);
        }

        private void RaiseBonusSplitPercentageException(CWABEmployeeBudgetBonusSplit bonusSplit, PXCache cache)
        {
            cache.RaiseException<CWABEmployeeBudgetBonusSplit.splitPercentage>(
                bonusSplit,
                "Split percentage must be equal 100.",
                bonusSplit.SplitPercentage,
                PXErrorLevel.Error);
        }
    }
}
