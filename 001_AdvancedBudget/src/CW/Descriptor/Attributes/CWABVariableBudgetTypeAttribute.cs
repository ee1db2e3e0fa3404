/*
 * Defines the kinds of variable budget as one-letter codes. X and Y are the two variables, M is
 * the Budget Group Multiplier and P is Projection. Each code has a BQL constant class.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABVariableBudgetTypeAttribute : PXStringListAttribute
    {
        public const string VarX = "X";
        public const string VarY = "Y";
        public const string BudgetGroupMultiplier = "M";
        public const string Projection = "P";

        public CWABVariableBudgetTypeAttribute() : base(
            new[]
            {
                VarX, VarY, BudgetGroupMultiplier, Projection
            },
            new[]
            {
                "Variable X", "Variable Y", "Budget Group Multiplier", "Projection"
            })
        {
        }

        #region Constants definition

        public class varX : BqlString.Constant<varX>
        {
            public varX() : base(VarX) { }
        }

        public class varY : BqlString.Constant<varY>
        {
            public varY() : base(VarY) { }
        }

        /// <summary>
        /// The class name is shortened, but it compares against the stored code M.
        /// </summary>
        public class bGM : BqlString.Constant<bGM>
        {
            public bGM() : base(BudgetGroupMultiplier) { }
        }

        public class projection : BqlString.Constant<projection>
        {
            public projection() : base(Projection) { }
        }

        #endregion
    }
}
