/*
 * Turns a stored assumption value into display text based on its variable type code.
 */
using System;

namespace AdvancedBudget.CW.Helpers
{
    public static class VariableAssumptionHelper
    {
        public static string GetFieldValue(string vartype, string fieldValue, int? decimalPlaces)
        {
            // An empty type, an unknown type or an unparsable number all end at the final return
            // null.
            if (!String.IsNullOrEmpty(vartype)) //if vartype is not empty
            {
                switch (vartype)
                {
                    //formats the value according to the type
                    case "DEC":
                        double dTemp;
                        // Parsed and formatted with the current culture to decimalPlaces fixed
                        // digits. For example, "3.14159" with 2 gives "3.14" in a culture that
                        // uses a dot. A null decimalPlaces leaves the format as "F", which uses
                        // the culture's default digits.
                        return double.TryParse(fieldValue, out dTemp) ? dTemp.ToString("F" + decimalPlaces.ToString(), System.Globalization.CultureInfo.CurrentCulture) : null;
                    case "NUM":
                        // The text is returned unchanged, with no parsing.
                        return fieldValue?.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    case "CUR":
                        double cTemp;
                        // Uses the current culture's currency symbol and layout with decimalPlaces
                        // digits.
                        return double.TryParse(fieldValue, out cTemp) ? cTemp.ToString("C" + decimalPlaces.ToString(), System.Globalization.CultureInfo.CurrentCulture) : null;
                    case "PER":
                        double pTemp;
                        // Formatted with the invariant culture and followed by a literal percent
                        // sign. For example, "12.5" with 1 gives "12.5%".
                        return double.TryParse(fieldValue, out pTemp) ? pTemp.ToString("F" + decimalPlaces.ToString(), System.Globalization.CultureInfo.InvariantCulture) + '%' : null;
                }
            }
            return null;
        }
    }
}
