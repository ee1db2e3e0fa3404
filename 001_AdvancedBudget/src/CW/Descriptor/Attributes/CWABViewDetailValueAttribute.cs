/*
 * Defines the sign setting of a view detail, stored as P for Positive, N for Negative and Z for
 * Null. Each code has a BQL constant class for queries.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABViewDetailValueAttribute : PXStringListAttribute
    {
        public const string Positive = "P";
        public const string Negative = "N";
        /// <summary>
        /// The stored code is Z, and only the label reads Null, so the field holds a real value
        /// rather than a database null.
        /// </summary>
        public const string NullValue = "Z";

        public CWABViewDetailValueAttribute() : base(
            new[]
            {
                Positive, Negative, NullValue
            },
            new[]
            {
                "Positive", "Negative", "Null"
            })
        {
        }

        #region Constants definition

        public class positive : BqlString.Constant<positive>
        {
            public positive() : base(Positive) { }
        }

        public class negative : BqlString.Constant<negative>
        {
            public negative() : base(Negative) { }
        }

        public class nullValue : BqlString.Constant<nullValue>
        {
            public nullValue() : base(NullValue) { }
        }

        #endregion
    }
}
