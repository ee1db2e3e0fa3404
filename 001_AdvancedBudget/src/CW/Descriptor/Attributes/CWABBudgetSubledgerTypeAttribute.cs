/*
 * Defines the subledger types that a budget line can belong to. The stored value is usually also
 * the label, with two exceptions: Events is stored as General, and BusinessAccount is stored as
 * BusAcc but shown as Bus. Acc.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABBudgetSubledgerTypeAttribute : PXStringListAttribute
    {
        public const string Employee = "Employee";
        /// <summary>
        /// The constant name and the stored text differ here. Queries must use the events class or
        /// this constant, not the literal word Events.
        /// </summary>
        public const string Events = "General";
        public const string BusinessAccount = "BusAcc";
        public const string Variable = "Variable";

        public CWABBudgetSubledgerTypeAttribute() : base(
            new[]
            {
                Employee, Events, BusinessAccount, Variable
            },
            new[]
            {
                Employee, Events, "Bus. Acc.", Variable
            })
        {
        }

        #region Constants definition

        public class employee : BqlString.Constant<employee>
        {
            public employee() : base(Employee) { }
        }

        public class events : BqlString.Constant<events>
        {
            public events() : base(Events) { }
        }

        public class businessAccount : BqlString.Constant<businessAccount>
        {
            public businessAccount() : base(BusinessAccount) { }
        }

        public class variable : BqlString.Constant<variable>
        {
            public variable() : base(Variable) { }
        }

        #endregion
    }
}
