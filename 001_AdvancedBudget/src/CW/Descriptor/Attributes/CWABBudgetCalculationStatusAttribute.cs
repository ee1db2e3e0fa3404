/*
 * Defines the calculation status list as three one-letter codes: N for Not Calculated, C for
 * Calculated and O for Outdated. Each code has a BQL constant class for use in queries.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABBudgetCalculationStatusAttribute : PXStringListAttribute
    {
        /// <summary>
        /// The code arrays and label arrays below pair up by position, so both must keep the same
        /// order.
        /// </summary>
        public const string NotCalculated = "N";
        public const string Calculated = "C";
        public const string Outdated = "O";

        public CWABBudgetCalculationStatusAttribute() : base(new[]
            {
                NotCalculated, Calculated, Outdated
            },
            new[]
            {
                "Not Calculated", "Calculated", "Outdated"
            })
        {
        }

        #region Constants definition

        public class notCalculated : BqlString.Constant<notCalculated>
        {
            public notCalculated() : base(NotCalculated) { }
        }

        public class calculated : BqlString.Constant<calculated>
        {
            public calculated() : base(Calculated) { }
        }

        public class outdated : BqlString.Constant<outdated>
        {
            public outdated() : base(Outdated) { }
        }

        #endregion
    }
}
