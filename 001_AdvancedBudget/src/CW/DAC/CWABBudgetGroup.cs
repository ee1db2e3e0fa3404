/*
 * Defines a budget group record with an identity number, a user-entered code and a description,
 * built on the BaseCache base class. PK finds a group by its identity number, while the code is
 * the key the cache uses to tell rows apart.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Data.EP;

using AdvancedBudget.Common.DAC;

namespace AdvancedBudget.CW.DAC
{
    [PXCacheName("CWABBudgetGroup")]
    public class CWABBudgetGroup : BaseCache, IBqlTable
    {
        #region Keys
        public class PK : PrimaryKeyOf<CWABBudgetGroup>.By<groupID>
        {
            public static CWABBudgetGroup Find(PXGraph graph, int? groupID) => FindBy(graph, groupID);
        }
        #endregion
        #region GroupID
        /// <summary>
        /// Identity assigned by the database on save. PXReferentialIntegrityCheck looks for rows
        /// that still refer to this group before the group is deleted.
        /// </summary>
        [PXDBIdentity()]
        [PXReferentialIntegrityCheck]
        public virtual Int32? GroupID
        {
            get;
            set;
        }
        public abstract class groupID : PX.Data.BQL.BqlInt.Field<groupID> { }
        #endregion
        #region GroupCD
        /// <summary>
        /// The mask upper-cases typed letters and allows up to 30 characters, so a code typed as
        /// "ops" is stored as "OPS". The selector searches codes, and its results are cached
        /// globally.
        /// </summary>
        [PXDBString(30, IsKey = true, IsUnicode = true, InputMask = ">CCCCCCCCCCCCCCCCCCCCCCCCCCCCCC")]
        [PXUIField(DisplayName = "Group ID", Visibility = PXUIVisibility.SelectorVisible)]
        [PXSelector(typeof(Search<groupCD>), CacheGlobal = true, SubstituteKey = typeof(groupCD))]
        [PXDefault()]
        public virtual String GroupCD
        {
            get;
            set;
        }
        public abstract class groupCD : PX.Data.BQL.BqlString.Field<groupCD> { }
        #endregion
        #region Descr
        /// <summary>
        /// Up to 60 Unicode characters. PXFieldDescription marks this field as the record's
        /// description text.
        /// </summary>
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
        [PXFieldDescription]
        public virtual String Descr
        {
            get;
            set;
        }
        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        #endregion
    }
}
