/*
 * Stores bonus rows for an employee budget, each with a required annual amount and optional start
 * and end dates. Each row is linked to its parent CWABEmployeeBudget through the parent's integer
 * id and is edited on the same maintenance graph.
 */
namespace AdvancedBudget.CW.DAC
{
    using PX.Data;
    using PX.Data.ReferentialIntegrity.Attributes;
    using System;
    using AdvancedBudget.Common.DAC;
    using AdvancedBudget.CW.Graphs;
    using PX.Objects.CM;
    using AdvancedBudget.CW.Bases.Interfaces;
    using PX.Data.BQL;

    [Serializable]
    [PXPrimaryGraph(typeof(CWABEmployeeBudgetMaint))]
    [PXCacheName("Bonus")]
    public class CWABEmployeeBudgetBonus : BaseCache, IDateEntityBase, IBqlTable
    {
        #region Keys
        public static class FK
        {
            #region EmployeeBudgetId
            public class EmployeeBudgetId : PrimaryKeyOf<CWABEmployeeBudget>.By<CWABEmployeeBudget.employeeBudgetId>.ForeignKeyOf<CWABEmployeeBudgetBonus>.By<employeeBudgetId> { }
            #endregion
        }

        /// <summary>
        /// Unlike the parent, the identity column here is itself the key, so Find looks up a bonus
        /// by the id alone.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABEmployeeBudgetBonus>.By<bonusId>
        {
            public static CWABEmployeeBudgetBonus Find(PXGraph graph, int? bonusId) => FindBy(graph, bonusId);
        }
        #endregion

        #region BonusId
        [PXDBIdentity(IsKey = true)]
        public virtual int? BonusId { get; set; }
        public abstract class bonusId : BqlInt.Field<bonusId> { }
        #endregion

        #region EmployeeBudgetId
        /// <summary>
        /// PXDBDefault copies the parent's id when the row is saved, so a bonus added alongside a
        /// new, unsaved budget receives the database-assigned id rather than a temporary one; the
        /// parent must be current in the graph for this.
        /// </summary>
        [PXDBInt()]
        [PXDBDefault(typeof(CWABEmployeeBudget.employeeBudgetId))]
        [PXForeignReference(typeof(FK.EmployeeBudgetId))]
        public virtual int? EmployeeBudgetId { get; set; }
        public abstract class employeeBudgetId : BqlInt.Field<employeeBudgetId> { }
        #endregion        

        #region Calculated Bonus Annual Amount
        /// <summary>
        /// This amount is required: PXDefault supplies no value, so saving fails while it is empty.
        /// </summary>
        [PXDBBaseCury()]
        [PXDefault]
        [PXUIField(DisplayName = "Annual", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual decimal? AnnualAmount { get; set; }
        public abstract class annualAmount : BqlDecimal.Field<annualAmount> { }
        #endregion

        #region StartDate
        /// <summary>
        /// Both dates may be left empty on save, since their defaults skip the persisting check.
        /// </summary>
        [PXDBDate]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Start Date", Visibility = PXUIVisibility.SelectorVisible)]
        public DateTime? StartDate { get; set; }
        public abstract class startDate : BqlDateTime.Field<startDate> { }
        #endregion

        #region EndDate
        [PXDBDate]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "End Date", Visibility = PXUIVisibility.SelectorVisible)]
        public DateTime? EndDate { get; set; }
        public abstract class endDate : BqlDateTime.Field<endDate> { }
        #endregion
    }
}
