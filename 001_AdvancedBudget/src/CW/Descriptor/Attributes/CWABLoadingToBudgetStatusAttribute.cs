/*
 * Lists the statuses for loading data into a budget: New, In Process and Loaded. Each has a BQL
 * constant class for queries.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABLoadingToBudgetStatusAttribute : PXStringListAttribute
    {
        public const string New = "New";
        /// <summary>
        /// The stored value contains a space, so any field using this list needs room for the full
        /// text.
        /// </summary>
        public const string InProcess = "In Process";
        public const string Loaded = "Loaded";

        public CWABLoadingToBudgetStatusAttribute() : base(
            new[]
            {
                New, InProcess, Loaded
            },
            new[]
            {
                New, InProcess, Loaded
            })
        {
        }

        #region Constants definition

        public class @new : BqlString.Constant<@new>
        {
            public @new() : base(New) { }
        }

        public class inProcess : BqlString.Constant<inProcess>
        {
            public inProcess() : base(InProcess) { }
        }

        public class loaded : BqlString.Constant<loaded>
        {
            public loaded() : base(Loaded) { }
        }

        #endregion
    }
}
