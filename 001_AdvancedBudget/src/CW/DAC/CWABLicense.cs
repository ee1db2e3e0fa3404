/*
 * Declares a virtual table with one hidden flag that records whether the module is licensed.
 */
using PX.Data;
using PX.Data.BQL;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// PXVirtual marks the table as having no database backing, so its rows live only in the cache.
    /// </summary>
    [System.Serializable]
    [PXVirtual]
    [PXCacheName("CWISLicense")]
    public class CWABLicense : IBqlTable
    {
        #region IsLicensed
        /// <summary>
        /// Whether the module is licensed or not.
        /// </summary>
        [PXBool]
        [PXUIField(DisplayName = "Licensed", Visible = false)]
        public virtual bool? IsLicensed {get; set; }
        public abstract class isLicensed : BqlBool.Field<isLicensed> { }
        #endregion
    }
}
