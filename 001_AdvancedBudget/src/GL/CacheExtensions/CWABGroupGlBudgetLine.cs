/*
 * Adds source and state fields to budget lines. The stored source type is reported through a
 * getter that hides it on group lines and on lines without an account, and it falls back to
 * Manually when blank. The Loaded flag is computed from that reported source, while Distribute,
 * group type and Duplicated are plain unbound holders.
 */
using AdvancedBudget.GL.Descriptor.Attributes;
using PX.Data;
using PX.Objects.GL;
using System;

namespace AdvancedBudget.GL.CacheExtensions
{
    [Serializable]
    public sealed class CWABGroupGlBudgetLine : PXCacheExtension<GLBudgetLine>
    {
        #region UsrCWABSourceType
        public new abstract class usrCWABSourceType : PX.Data.BQL.BqlString.Field<usrCWABSourceType> { }

        /// <summary>
        /// Holds the raw stored value. The getter below decides what callers actually see.
        /// </summary>
        private string _UsrCWABSourceType;
        [PXDBString()]
        [CWABBudgetLineSourceType()]
        [PXDefault(CWABBudgetLineSourceTypeAttribute.Manually, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Created from", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public new string UsrCWABSourceType
        {
            // For example, a group line reports "" even if "BusinessAccount" is stored. A line
            // with an account but a null or empty stored value reports "Manually".
            get => Base.IsGroup == true || Base.AccountID == null ? string.Empty :
                string.IsNullOrEmpty(_UsrCWABSourceType) ? CWABBudgetLineSourceTypeAttribute.Manually : _UsrCWABSourceType;
            set { _UsrCWABSourceType = value; }
        }
        #endregion

        #region UsrCWABLoaded
        public new abstract class usrCWABLoaded : PX.Data.BQL.BqlBool.Field<usrCWABLoaded> { }
        [PXBool()]
        [PXUIField(DisplayName = "Loaded", Enabled = false, Visibility = PXUIVisibility.Invisible, Visible = false)]
        public new bool? UsrCWABLoaded
        {
            get
            {
                // Has no setter and is recomputed on each read. It is true for EmployeeBudget,
                // SubledgerGroup and BusinessAccount, and false for Manually and for the empty
                // value that group lines and lines without an account report.
                return UsrCWABSourceType != CWABBudgetLineSourceTypeAttribute.Manually && !string.IsNullOrEmpty(UsrCWABSourceType);
            }
        }
        #endregion

        #region UsrCWABDistribute
        public new abstract class usrCWABDistribute : PX.Data.BQL.BqlBool.Field<usrCWABDistribute> { }
        [PXBool()]
        [PXUIField(DisplayName = "Distribute", Enabled = false, Visibility = PXUIVisibility.Invisible, Visible = false)]
        public new bool? UsrCWABDistribute { get; set; }
        #endregion

        #region UsrCWABGroupType
        public new abstract class usrCWABGroupType : PX.Data.BQL.BqlString.Field<usrCWABGroupType> { }
        [PXString()]
        public new string UsrCWABGroupType { get; set; }
        #endregion

        #region UsrCWABDuplicated
        public new abstract class usrCWABDuplicated : PX.Data.BQL.BqlBool.Field<usrCWABDuplicated> { }
        /// <summary>
        /// New rows start with false, so code reading this flag gets a value instead of null.
        /// </summary>
        [PXBool]
        [PXUnboundDefault(false)]
        public new bool? UsrCWABDuplicated { get; set; }
        #endregion
    }
}
