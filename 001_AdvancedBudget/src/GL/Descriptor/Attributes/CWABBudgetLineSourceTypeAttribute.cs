/*
 * Defines the list of budget line source types and BQL constants for comparing against them in
 * queries. The stored codes differ from the labels for EmployeeBudget, SubledgerGroup and
 * BusinessAccount.
 */
using PX.Data;

namespace AdvancedBudget.GL.Descriptor.Attributes
{
    public class CWABBudgetLineSourceTypeAttribute : PXStringListAttribute
    {
        public const string Manually = "Manually";
        public const string EmployeeBudget = "EmployeeBudget";
        public const string SubledgerGroup = "SubledgerGroup"; // general subledger group
        public const string BusinessAccount = "BusinessAccount";

        /// <summary>
        /// Values and labels pair by position, so "EmployeeBudget" is stored but shown as "Employee
        /// Subledger Budget". CWABGroupGlBudgetLine treats Manually as not loaded and every other
        /// value as loaded.
        /// </summary>
        public CWABBudgetLineSourceTypeAttribute()
            : base(new[] { Manually, EmployeeBudget, SubledgerGroup, BusinessAccount },
                  new[] { Manually, "Employee Subledger Budget", "General Subledger Budget", "Business Account" })
        { }

        /// <summary>
        /// These wrappers let the codes appear as constants inside BQL conditions.
        /// </summary>
        public sealed class manually : PX.Data.BQL.BqlString.Constant<manually>
        {
            public manually() : base(Manually) { }
        }
        public sealed class employeeBudget : PX.Data.BQL.BqlString.Constant<employeeBudget>
        {
            public employeeBudget() : base(EmployeeBudget) { }
        }

        public sealed class subledgerGroup : PX.Data.BQL.BqlString.Constant<subledgerGroup>
        {
            public subledgerGroup() : base(SubledgerGroup) { }
        }

        public sealed class businessAccount : PX.Data.BQL.BqlString.Constant<businessAccount>
        {
            public businessAccount() : base(BusinessAccount) { }
        }
    }
}
