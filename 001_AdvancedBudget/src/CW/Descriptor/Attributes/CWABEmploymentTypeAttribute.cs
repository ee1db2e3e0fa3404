/*
 * Defines the two employment types, Hourly and Salary. Each is stored and shown as the same text,
 * and each has a BQL constant class so queries can compare against it.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABEmploymentTypeAttribute : PXStringListAttribute
    {
        public const string Hourly = "Hourly";
        public const string Salary = "Salary";

        public CWABEmploymentTypeAttribute() : base(
            new[]
            {
                Hourly, Salary
            },
            new[]
            {
                Hourly, Salary
            })
        {
        }

        #region Constants definition

        public class hourly : BqlString.Constant<hourly>
        {
            public hourly() : base(Hourly) { }
        }

        public class salary : BqlString.Constant<salary>
        {
            public salary() : base(Salary) { }
        }

        #endregion
    }
}
