/*
 * Rounding helpers that always round midpoints away from zero and treat null as zero.
 */
using System;

namespace AdvancedBudget.CW.Helpers
{
    public static class DecimalHelper
    {
        public static decimal ParseAmountValue(object obj, int precision = 2)
        {
            var result = (obj != null && !String.IsNullOrWhiteSpace(obj.ToString()));
            // Null or blank input gives 0. Other input is converted through double before
            // rounding, so it carries double precision. For example, 12.5 with precision 0 gives
            // 13.
            return (result ? (decimal)(Math.Round(Convert.ToDouble(obj), precision, MidpointRounding.AwayFromZero)) : decimal.Zero);
        }
        
        public static int Round(this decimal? dec)
        {
            // 2.5 gives 3, and -2.5 gives -3.
            return (int)Math.Round(dec ?? 0, MidpointRounding.AwayFromZero);
        }

        public static decimal Round(this decimal? number, int precision)
        {
            return Math.Round(number ?? decimal.Zero, precision, MidpointRounding.AwayFromZero);
        }
    }
}
