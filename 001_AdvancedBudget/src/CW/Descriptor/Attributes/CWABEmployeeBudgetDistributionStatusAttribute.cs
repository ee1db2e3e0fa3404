/*
 * Lists three distribution statuses for employee budgets: New, Updated and Load. Each stored value
 * equals its label, and each has a matching BQL constant class for queries.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABEmployeeBudgetDistributionStatusAttribute : PXStringListAttribute
    {
        public const string New = "New";
        public const string Updated = "Updated";
        public const string Load = "Load";

        public CWABEmployeeBudgetDistributionStatusAttribute() : base(new[]
            {
                New, Updated, Load
            },
            new[]
            {
                New, Updated, Load
            })
        {
        }

        #region Constants definition

        public class @new : BqlString.Constant<@new>
        {
            public @new() : base(New) { }
        }

        public class updated : BqlString.Constant<updated>
        {
            public updated() : base(Updated) { }
        }

        public class load : BqlString.Constant<load>
        {
            public load() : base(Load) { }
        }

        #endregion
    }
}
