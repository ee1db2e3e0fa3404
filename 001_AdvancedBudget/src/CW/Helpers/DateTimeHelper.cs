/*
 * Date-range helpers for budget periods: an overlap test and a day count, both inclusive of both
 * ends.
 */
using System;

namespace AdvancedBudget.CW.Helpers
{
    public static class DateTimeHelper
    {
        public static bool DoPeriodsIntersect(DateTime? firstPeriodStartDate, DateTime? firstPeriodEndDate,
            DateTime? secondPeriodStartDate, DateTime? secondPeriodEndDate)
        {
            // Lifted comparisons with a null bound are false, so any missing date means no
            // intersection. Ranges that share a single day do intersect.
            return firstPeriodStartDate <= secondPeriodEndDate && firstPeriodEndDate >= secondPeriodStartDate;
        }

        public static int GetNumberOfDaysInPeriod(DateTime? startDate, DateTime? endDate)
        {
            if (!endDate.HasValue || !startDate.HasValue)
                return 0;
            
            var periodDuration = endDate.Value - startDate.Value;
            // Both ends are inclusive: Jan 1 to Jan 31 is 30 days plus 1, which is 31. Any time of
            // day is dropped by the cast.
            return (int)periodDuration.TotalDays + 1;
        }
    }
}
