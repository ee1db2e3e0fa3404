/*
 * Keeps an employee's budget record aligned with the employee's parent business account. The view
 * reads budget rows whose internal employee is the current employee. When the parent account
 * changes, the branch belonging to that account is looked up, and the budget row takes that branch
 * and the branch's parent organization.
 */
using AdvancedBudget.CW.DAC;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.EP;
using PX.Objects.GL;

namespace AdvancedBudget.EP.GraphExtensions
{
    public class CWABEmployeeMaintExt : PXGraphExtension<EmployeeMaint>
    {
        #region Views
        public FbqlSelect<SelectFromBase<CWABEmployeeBudget,
                           TypeArrayOf<IFbqlJoin>.Empty>
                         .Where<CWABEmployeeBudget.internalEmployee
                             .IsEqual<EPEmployee.bAccountID.FromCurrent>>,
                     CWABEmployeeBudget
                        >.View CWABEmployeeBudget;
        #endregion

        #region Events
        /// <summary>
        /// If no branch has the new parent account, the lookup returns null and the budget's
        /// BranchId is cleared.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<EPEmployee.parentBAccountID> args)
        {
            EPEmployee row = args.Row as EPEmployee;
            if (row != null)
            {
                // Only the first budget row for the employee is updated, even if several exist.
                CWABEmployeeBudget budget = CWABEmployeeBudget.Select();
                if (budget != null)
                {
                    Branch branch = GetEmployeeBranch();

                    budget.BranchId = branch?.BranchID;
                    budget.OrganizationId = PXAccess.GetParentOrganizationID(branch?.BranchID);

                    CWABEmployeeBudget.Update(budget);
                }
            }
        }
        #endregion

        #region Private Methods
        private Branch GetEmployeeBranch()
        {
            // Reads the parent account from the current employee record rather than from the
            // event's row.
            Branch branch = SelectFrom<Branch>
                            .Where<Branch.bAccountID.IsEqual<EPEmployee.parentBAccountID.FromCurrent>>
                            .View.Select(Base);
            return branch;
        }
        #endregion
    }
}
