/*
 * Validates an employee budget row so that exactly one of the internal employee and future
 * employee fields is filled. If both or neither are set, the row fails with an error.
 */
using AdvancedBudget.CW.DAC;
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABEmployeeRequiredAttribute : PXUIVerifyAttribute
    {
        public CWABEmployeeRequiredAttribute() : 
            base(typeof(
            Where<CWABEmployeeBudget.internalEmployee, IsNotNull,
            And<CWABEmployeeBudget.futureEmployee, IsNull,
            Or<CWABEmployeeBudget.internalEmployee, IsNull,
            And<CWABEmployeeBudget.futureEmployee, IsNotNull>>>>),
                PXErrorLevel.Error, "Employee Name could be specified only once.")
        {
            // With these three checks turned off, the rule is not evaluated on insert, on row
            // selection or on field verification.
            CheckOnInserted = false;
            CheckOnRowSelected = false;
            CheckOnVerify = false;
        }
    }
}
