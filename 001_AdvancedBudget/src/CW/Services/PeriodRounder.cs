/*
 * Helpers for spreading rounding differences: the remainder methods measure, in whole cents, how
 * far rounded amounts drift from a rounded total, and SetPeriodAmountAccordingRemainder then moves
 * one cent per call into a period amount until that remainder reaches zero.
 */
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.Helpers;

namespace AdvancedBudget.CW.Services
{
    public static class PeriodRounder
    {
        /// <summary>
        /// A negative remainder takes a cent off and a positive one adds a cent, each time stepping
        /// the remainder one closer to zero.
        /// </summary>
        public static void SetPeriodAmountAccordingRemainder(ref decimal periodAmount, ref int remainder)
        {
            if (remainder != 0)
            {
                periodAmount = periodAmount - (remainder < 0
                    ? 0.01m
                    : -0.01m);

                remainder = remainder - (remainder < 0
                    ? -1
                    : 1);
            }
        }

        public static decimal GetRoundedPeriodValue(decimal periodAmount)
        {
            // Checks the third decimal digit; when it is below 5 a cent is added before rounding.
            decimal value = periodAmount * 1000.0m % 10.0m >= 5.0m ? 
                    DecimalHelper.Round(periodAmount, 2) :
                    DecimalHelper.Round(periodAmount + 0.01m, 2);

            return value;
        }

        /// <summary>
        /// Cents lost or gained by rounding each amount; e.g. three 0.333 amounts round to 0.99
        /// while their total rounds to 1.00 with ordinary rounding, giving 1.
        /// </summary>
        public static int GetPeriodRemainder(List<decimal> detailAmounts)
        {
            decimal roundedPeriodSum = detailAmounts
                .Sum(amount => DecimalHelper.Round(amount, 2));

            int remainder = (int)((DecimalHelper.Round(detailAmounts.Sum(), 2) - roundedPeriodSum) * 100);

            return remainder;
        }

        /// <summary>
        /// E.g. 100 split as 33.33 over 3 periods gives (100 - 99.99) * 100 = 1.
        /// </summary>
        public static int GetPeriodRemainder(decimal amount, decimal periodValue, int numberOfEventPeriods)
        {
            int remainder = (int)((DecimalHelper.Round(amount, 2) - DecimalHelper.Round(periodValue, 2) * numberOfEventPeriods) * 100);

            return remainder;
        }
    }
}
