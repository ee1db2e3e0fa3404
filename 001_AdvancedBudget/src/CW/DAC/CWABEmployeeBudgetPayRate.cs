/*
 * Stores a dated pay rate under an employee budget: an hourly and an annual amount plus read-only
 * FTE and salary-per-tier figures, covering the span from StartDate to EndDate. Each row takes its
 * parent's EmployeeBudgetId on save and can be found by its identity key. HourlyAmount,
 * AnnualAmount and both dates carry a PXDefault with no value, so a row with any of them null
 * cannot be saved.
 */
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;
using PX.Common;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CM;
using System;

namespace AdvancedBudget.CW.DAC
{
    [PXPrimaryGraph(typeof(CWABEmployeeBudgetMaint))]
    [PXCacheName("Pay Rate")]
    [Serializable]
    public class CWABEmployeeBudgetPayRate : BaseCache, IDateEntityBase
    {
        #region Keys
        public static class FK
        {
            /// <summary>
            /// Ties each pay rate to its parent budget and is the key EmployeeBudgetId registers
            /// for referential-integrity checks.
            /// </summary>
            public class EmployeeBudgetId : CWABEmployeeBudget.PK.ForeignKeyOf<CWABEmployeeBudgetPayRate>.By<employeeBudgetId>
            { }
        }
        public class PK : PrimaryKeyOf<CWABEmployeeBudgetPayRate>.By<payRateId>
        {
            /// <summary>
            /// Returns the pay rate with this identity, or null when none matches.
            /// </summary>
            public static CWABEmployeeBudgetPayRate Find(PXGraph graph, int? payRateId) => FindBy(graph, payRateId);
        }
        #endregion

        #region PayRateId
        [PXDBIdentity(IsKey = true)]
        public virtual int? PayRateId { get; set; }
        public abstract class payRateId : PX.Data.BQL.BqlInt.Field<payRateId> { }
        #endregion

        #region EmployeeBudgetId
        /// <summary>
        /// Copied from the current parent budget when the row is persisted, replacing any temporary
        /// parent identity.
        /// </summary>
        [PXDBInt]
        [PXDBDefault(typeof(CWABEmployeeBudget.employeeBudgetId))]
        [PXForeignReference(typeof(FK.EmployeeBudgetId))]
        public virtual int? EmployeeBudgetId { get; set; }
        public abstract class employeeBudgetId : PX.Data.BQL.BqlInt.Field<employeeBudgetId> { }
        #endregion

        #region FteAmount
        /// <summary>
        /// Has no default and is disabled, so it can stay null; it is shown in selector lookups
        /// along with the other amounts.
        /// </summary>
        [PXDBBaseCury]
        [PXUIField(DisplayName = "FTE", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual decimal? FteAmount { get; set; }
        public abstract class fteAmount : PX.Data.BQL.BqlDecimal.Field<fteAmount> { }
        #endregion

        #region SalaryPerTier
        /// <summary>
        /// Read-only and without a default, so a null value does not block saving.
        /// </summary>
        [PXDBBaseCury]
        [PXUIField(DisplayName = "Salary per Tier", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual decimal? SalaryPerTier { get; set; }
        public abstract class salaryPerTier : PX.Data.BQL.BqlDecimal.Field<salaryPerTier> { }
        #endregion

        #region HourlyAmount
        /// <summary>
        /// The only amount a user can edit on this record; it must hold a value before the row can
        /// be saved.
        /// </summary>
        [PXDBBaseCury]
        [PXDefault]
        [PXUIField(DisplayName = "Hourly", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        public virtual decimal? HourlyAmount { get; set; }
        public abstract class hourlyAmount : PX.Data.BQL.BqlDecimal.Field<hourlyAmount> { }
        #endregion

        #region AnnualAmount
        /// <summary>
        /// Required yet disabled on screen, so a save succeeds only once code has given it a value;
        /// the user cannot enter it.
        /// </summary>
        [PXDBBaseCury]
        [PXDefault]
        [PXUIField(DisplayName = "Annual", Visibility = PXUIVisibility.SelectorVisible, Required = true, Enabled = false)]
        public virtual decimal? AnnualAmount { get; set; }
        public abstract class annualAmount : PX.Data.BQL.BqlDecimal.Field<annualAmount> { }
        #endregion

        #region StartDate
        /// <summary>
        /// Both dates are required and together mark the period this rate covers.
        /// </summary>
        [PXDBDate]
        [PXDefault]
        [PXUIField(DisplayName = "Start Date", Visibility = PXUIVisibility.SelectorVisible)]
        public DateTime? StartDate { get; set; }
        public abstract class startDate : PX.Data.BQL.BqlDateTime.Field<startDate> { }
        #endregion

        #region EndDate
        [PXDBDate]
        [PXDefault]
        [PXUIField(DisplayName = "End Date", Visibility = PXUIVisibility.SelectorVisible)]
        public DateTime? EndDate { get; set; }
        public abstract class endDate : PX.Data.BQL.BqlDateTime.Field<endDate> { }
        #endregion
    }
}
