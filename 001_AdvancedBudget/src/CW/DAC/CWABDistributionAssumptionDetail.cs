/*
 * Stores one distribution assumption detail row, adding only an identity key to the reference,
 * year, period and value columns inherited from CWABDistributionDetailEntityBase.
 */
using System;
using PX.Data;
using PX.Data.BQL;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXCacheName("Distribution Assumptions Detail")]
    public class CWABDistributionAssumptionDetail : CWABDistributionDetailEntityBase, IBqlTable
    {
        #region AssumptionDetailId
        [PXDBIdentity(IsKey = true)]
        public virtual int? AssumptionDetailId { get; set; }
        public abstract class assumptionDetailId : BqlInt.Field<assumptionDetailId>
        {
        }
        #endregion
    }
}
