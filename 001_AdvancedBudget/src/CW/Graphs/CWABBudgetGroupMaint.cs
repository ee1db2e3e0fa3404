/*
 * Maintains budget groups and their subgroups. When a subgroup is flagged as default, the handler
 * clears the flag on any other default subgroup of the current group.
 */
using AdvancedBudget.CW.DAC;
using System.Linq;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CS;
using PX.Objects.GL;

namespace AdvancedBudget.CW.Graphs
{
    public class CWABBudgetGroupMaint : PXGraph<CWABBudgetGroupMaint, CWABBudgetGroup>
    {
        public FbqlSelect<SelectFromBase<CWABBudgetGroup, TypeArrayOf<IFbqlJoin>.Empty>,
            CWABBudgetGroup>.View BudgetGroups;

        /// <summary>
        /// Subgroups are limited to the current group, so the default search below only looks at
        /// that group's rows.
        /// </summary>
        public FbqlSelect<SelectFromBase<CWABBudgetSubGroup, TypeArrayOf<IFbqlJoin>.Empty>.Where<CWABBudgetSubGroup.budgetGroupID.IsEqual<CWABBudgetGroup.groupID.FromCurrent>>, CWABBudgetSubGroup>.View BudgetSubGroups;

        public PXChangeID<CWABBudgetGroup, CWABBudgetGroup.groupCD> changeID;

        protected virtual void _(Events.FieldUpdated<CWABBudgetSubGroup.isDefault> args)
        {
            var updatedSubGroupRow = (CWABBudgetSubGroup)args.Row;
            if(updatedSubGroupRow == null) return;

            // Only a change to true acts. Clearing the flag leaves the other rows as they are.
            if (updatedSubGroupRow.IsDefault == true)
            {
                // The updated row is excluded by SubGroupID, so it never clears its own flag.
                var otherDefaultSubGroup = BudgetSubGroups.Select().RowCast<CWABBudgetSubGroup>()
                    .SingleOrDefault(group => group.SubGroupID != updatedSubGroupRow.SubGroupID && group.IsDefault == true);

                if(otherDefaultSubGroup != null)
                {
                    otherDefaultSubGroup.IsDefault = false;
                    // Marking the row updated makes the cleared flag save, and the refresh shows
                    // it in the grid.
                    args.Cache.MarkUpdated(otherDefaultSubGroup);
                    BudgetSubGroups.View.RequestRefresh();
                }
            }
        }
    }
}
