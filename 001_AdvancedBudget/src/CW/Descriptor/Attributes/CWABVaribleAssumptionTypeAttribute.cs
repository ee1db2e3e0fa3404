/*
 * Defines the value types a variable assumption can hold. They are stored as three-letter codes:
 * DEC for Decimal, NUM for Number, CUR for Currency and PER for Percentage. Matching BQL constants
 * are included, plus two length constants.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABVaribleAssumptionTypeAttribute : PXStringListAttribute
    {
        public const string Decimal = "DEC";
        public const string Number = "NUM";
        public const string Currency = "CUR";
        public const string Percentage = "PER";

        public CWABVaribleAssumptionTypeAttribute() : base(
            new[]
            {
                Decimal, Number, Currency, Percentage
            },
            new[]
            {
                "Decimal", "Number", "Currency", "Percentage"
            })
        {
        }

        #region Constatns definition

        /// <summary>
        /// Named decimalV because decimal is a C# keyword.
        /// </summary>
        public class decimalV : BqlString.Constant<decimalV>
        {
            public decimalV() : base(Decimal) { }
        }

        public class number : BqlString.Constant<number>
        {
            public number() : base(Number) { }
        }

        public class currency : BqlString.Constant<currency>
        {
            public currency() : base(Currency) { }
        }

        public class percentage : BqlString.Constant<percentage>
        {
            public percentage() : base(Percentage) { }
        }

        #endregion

        #region Length definition

        /// <summary>
        /// Both lengths are 20, and code that sizes currency or percentage fields from these
        /// constants follows any change made here.
        /// </summary>
        public const int CurrencyLength = 20;
        public const int PercentageLength = 20;

        #endregion
    }
}
