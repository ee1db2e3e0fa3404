/*
 * Defines a string list with two distribution methods, stored as the one-letter codes C and W and
 * shown as By Percent and By Weight. The nested constant classes let BQL queries compare a field
 * against either stored code.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABBudgetAllocationDistributionMethodAttribute : PXStringListAttribute
    {
        public const string ByPercent = "C";
        public const string ByWeight = "W";

        public CWABBudgetAllocationDistributionMethodAttribute() :
            base(
                new[]
                {
                    ByPercent, ByWeight
                },
                new[]
                {
                    "By Percent", "By Weight"
                })
        {
        }

        #region Constants definition

        public class byPercent : BqlString.Constant<byPercent>
        {
            public byPercent() : base(ByPercent) { }
        }

        public class byWeight : BqlString.Constant<byWeight>
        {
            public byWeight() : base(ByWeight) { }
        }

        #endregion
    }
}
