/*
 * Holds the columns shared by distribution detail rows: a required reference GUID, fiscal year,
 * financial period and a base-currency value. It declares no IBqlTable itself, so subclasses such
 * as CWABDistributionAssumptionDetail turn it into a table.
 */
using System;
using AdvancedBudget.Common.DAC;
using PX.Data;
using PX.Data.BQL;
using PX.Objects.CM;


namespace AdvancedBudget.CW.DAC
{
    public class CWABDistributionDetailEntityBase : BaseCache
    {
        #region RefNoteId
        /// <summary>
        /// With false, PXDBGuid does not generate a GUID, so the caller must set one or saving
        /// fails the PXDefault check.
        /// </summary>
        [PXDefault]
        [PXDBGuid(false)]
        public virtual Guid? RefNoteId { get; set; }

        public abstract class refNoteId : BqlGuid.Field<refNoteId>
        {
        }
        #endregion
        #region FiscalYear
        [PXDefault]
        [PXDBString(4, IsFixed = true)]
        public virtual string FiscalYear
        {
            get;
            set;
        }
        public abstract class fiscalYear : BqlString.Field<fiscalYear>
        {
        }
        #endregion
        #region FinPeriodId
        /// <summary>
        /// Six characters with no default drawn from FiscalYear, so both must be supplied
        /// separately.
        /// </summary>
        [PXDefault]
        [PXDBString(6)]
        public virtual string FinPeriodId
        {
            get;
            set;
        }

        public abstract class finPeriodId : BqlString.Field<finPeriodId>
        {
        }
        #endregion
        #region Value
        /// <summary>
        /// Starts at zero in base currency.
        /// </summary>
        [PXUIField(DisplayName = "Value", Visibility = PXUIVisibility.Visible)]
        [PXDBBaseCury()]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? Value
        {
            get;
            set;
        }

        public abstract class value : BqlDecimal.Field<value>
        {
        }
        #endregion
    }
}
