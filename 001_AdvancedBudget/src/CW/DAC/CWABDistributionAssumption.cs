/*
 * Defines a distribution assumption header that the database identifies by an identity column.
 * Fiscal year, code and description must all be filled before the record can be saved, and
 * CWABDistributionAssumptionsMaint is its edit screen.
 */
using System;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.CW.Graphs;
using PX.Data;
using PX.Data.BQL;
using PX.Objects.GL.FinPeriods;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABDistributionAssumptionsMaint))]
    [PXCacheName("Distribution Assumptions")]
    public class CWABDistributionAssumption : BaseCache, IBqlTable
    {
        #region AssumptionId
        [PXDBIdentity(IsKey = true)]
        public virtual int? AssumptionId { get; set; }

        public abstract class assumptionId : BqlInt.Field<assumptionId>
        {
        }
        #endregion
        #region FiscalYear
        [PXDefault]
        [PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDBString(4, IsFixed = true)]
        [PXSelector(typeof(Search3<MasterFinYear.year,
            OrderBy<Desc<MasterFinYear.year>>>))]
        public virtual string FiscalYear { get; set; }

        public abstract class fiscalYear : BqlString.Field<fiscalYear>
        {
        }
        #endregion
        #region Code
        [PXDefault]
        [PXUIField(DisplayName = "Code", Visibility = PXUIVisibility.Visible)]
        [PXDBString(255, IsUnicode = true)]
        public virtual string Code { get; set; }

        public abstract class code : BqlString.Field<code>
        {
        }
        #endregion
        #region Description
        /// <summary>
        /// Limited to 60 characters, while Code allows 255.
        /// </summary>
        [PXDefault]
        [PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDBString(60, IsUnicode = true)]
        public virtual string Description { get; set; }

        public abstract class description : BqlString.Field<description>
        {
        }
        #endregion
    }
}
