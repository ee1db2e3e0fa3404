/*
 * Holds the destination lines of a budget allocation, edited through CWABBudgetAllocationMaint.
 * Each line belongs to one CWABBudgetAllocation record and adds a weight to the account fields
 * inherited from the base class. PK finds a line by its identity, and FK ties the line to its
 * parent allocation.
 */
using System;
using PX.Common;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABBudgetAllocationMaint))]
    [PXCacheName("Budget Allocation Destination")]
    public class CWABBudgetAllocationDestination : CWABBudgetAllocationAccountBase, PX.Data.IBqlTable
    {
        #region Keys
        public class PK : PrimaryKeyOf<CWABBudgetAllocationDestination>.By<budgetAllocationDestinationId>
        {
            public static CWABBudgetAllocationDestination Find(PXGraph graph, int? budgetAllocationDestinationId) => FindBy(graph, budgetAllocationDestinationId);
        }
        public static class FK
        {
            public class BudgetAllocationId : PrimaryKeyOf<CWABBudgetAllocation>.By<CWABBudgetAllocation.budgetAllocationId>.ForeignKeyOf<CWABBudgetAllocationDestination>.By<budgetAllocationId> { }
        }
        #endregion

        #region BudgetAllocationDestinationId
        [PXDBIdentity(IsKey = true)]
        public virtual int? BudgetAllocationDestinationId { get; set; }
        public abstract class budgetAllocationDestinationId : PX.Data.BQL.BqlInt.Field<budgetAllocationDestinationId> { }
        #endregion

        #region BudgetAllocationId
        /// <summary>
        /// PXDBDefault copies the parent allocation's ID when the line is saved, so a line added
        /// under a new parent gets the parent's real identity once the parent is stored.
        /// PXForeignReference ties the field to the FK declaration for referential integrity
        /// checks.
        /// </summary>
        [PXDBInt()]
        [PXForeignReference(typeof(FK.BudgetAllocationId))]
        [PXDBDefault(typeof(CWABBudgetAllocation.budgetAllocationId))]
        public virtual int? BudgetAllocationId { get; set; }
        public abstract class budgetAllocationId : PX.Data.BQL.BqlInt.Field<budgetAllocationId> { }
        #endregion

        #region Weight
        /// <summary>
        /// Required, with six decimal places. The label lets the value be read either as a weight
        /// or as a percentage.
        /// </summary>
        [PXDefault()]
        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Weight/Percent")]
        public virtual decimal? Weight { get; set; }
        public abstract class weight : PX.Data.BQL.BqlDecimal.Field<weight> { }
        #endregion
    }
}
