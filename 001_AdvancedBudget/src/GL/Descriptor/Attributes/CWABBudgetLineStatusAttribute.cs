/*
 * Defines the list of budget line statuses, where each stored value is also its label, plus BQL
 * constants for each status.
 */
using PX.Data;

namespace AdvancedBudget.GL.Descriptor.Attributes
{
    public class CWABBudgetLineStatusAttribute : PXStringListAttribute
    {
        public const string Approved = "Approved";
        /// <summary>
        /// Stored values are the label text, so "On Hold" and "Pending Approval" are what is saved.
        /// Changing a label changes the persisted data.
        /// </summary>
        public const string Hold = "On Hold";
        public const string Released = "Released";
        public const string Open = "Pending Approval";
        public const string Rejected = "Rejected";

        /// <summary>
        /// The array serves as both values and labels. Its order (Hold, Approved, Rejected,
        /// Released, Open) sets the dropdown order.
        /// </summary>
        private static readonly string[] AllowedValues = new[] { Hold, Approved, Rejected, Released, Open };
        public CWABBudgetLineStatusAttribute() : base(AllowedValues, AllowedValues)
        {
        }

        /// <summary>
        /// BQL constants allow status comparisons inside queries.
        /// </summary>
        public sealed class hold : PX.Data.BQL.BqlString.Constant<hold>
        {
            public hold() : base(Hold) { }
        }

        public sealed class approved : PX.Data.BQL.BqlString.Constant<approved>
        {
            public approved() : base(Approved) { }
        }

        public sealed class rejected : PX.Data.BQL.BqlString.Constant<rejected>
        {
            public rejected() : base(Rejected) { }
        }

        public sealed class released : PX.Data.BQL.BqlString.Constant<released>
        {
            public released() : base(Released) { }
        }

        public sealed class open : PX.Data.BQL.BqlString.Constant<open>
        {
            public open() : base(Open) { }
        }
    }
}
