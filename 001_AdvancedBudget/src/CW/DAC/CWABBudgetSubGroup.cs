/*
 * Database record for a budget subgroup, stored as a child of CWABBudgetGroup. SubGroupID is a
 * database-generated identity and is the field the PK class looks up by. SubGroupCD is the
 * user-entered code marked as the key for the UI. BudgetGroupID ties each row to its parent group.
 * Shared members come from BaseCache.
 */
using AdvancedBudget.Common.DAC;
using PX.Data;
using PX.Data.BQL;
using PX.Data.EP;
using PX.Data.ReferentialIntegrity.Attributes;
using System;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// the DAC that is stored budget subGroup data
    /// </summary>
	[PXCacheName("CWABBudgetSubGroup")]
    public class CWABBudgetSubGroup : BaseCache, IBqlTable
    {
		#region SubGroupID
		/// <summary>
		/// Identity filled by the database on insert; PK.Find searches on this value, not on
		/// SubGroupCD.
		/// </summary>
		[PXDBIdentity]
		public virtual int? SubGroupID { get; set; }

		public abstract class subGroupID : BqlType<IBqlInt, int>.Field<subGroupID> { }
		#endregion

		#region SubGroupCD
		/// <summary>
		/// The '&gt;' mask uppercases input, up to 30 characters; PXDefault with the default
		/// persisting check blocks saving a null code.
		/// </summary>
		[PXDBString(30, IsUnicode = true, IsKey = true, InputMask = ">CCCCCCCCCCCCCCCCCCCCCCCCCCCCCC")]
		[PXUIField(DisplayName = "Sub Group ID", Visibility = PXUIVisibility.SelectorVisible)]
		[PXDefault]
		public virtual string SubGroupCD { get; set; }
		public abstract class subGroupCD : BqlType<IBqlString, string>.Field<subGroupCD> { }
		#endregion

		#region BudgetGroupID

		/// <summary>
		/// Foreign Key to <see cref="CWABBudgetGroup"/>
		/// </summary>
		[PXDBInt()]
		[PXUIField(DisplayName = "Budget Group ID")]
		[PXParent(typeof(Select<CWABBudgetGroup, Where<CWABBudgetGroup.groupID, Equal<Current<CWABBudgetSubGroup.budgetGroupID>>>>))]
		[PXDBDefault(typeof(CWABBudgetGroup.groupID))]
		[PXSelector(typeof(Search<CWABBudgetGroup.groupID>), SubstituteKey = typeof(CWABBudgetGroup.groupCD), DescriptionField = typeof(CWABBudgetGroup.descr))]
		public virtual int? BudgetGroupID { get; set; }
		/// <summary>
		/// PXParent makes the group the parent of this row in the cache. PXDBDefault copies the
		/// parent's groupID when the row is created, and takes its database value when the parent
		/// is saved first.
		/// </summary>
		public abstract class budgetGroupID : BqlType<IBqlInt, int>.Field<budgetGroupID> { }
		#endregion

		#region Descr
		[PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
        [PXFieldDescription]
		public virtual String Descr { get; set; }
        /// <summary>
        /// PXFieldDescription marks Descr as the text that describes this record to the framework.
        /// </summary>
        public abstract class descr : BqlType<IBqlString, string>.Field<descr> { }
        #endregion

        #region IsDefault
        /// <summary>
        /// Starts false; PersistingCheck.Nothing means a null value does not stop the save.
        /// </summary>
        [PXDBBool()]
        [PXUIField(DisplayName = "Is Default", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
		public virtual bool? IsDefault { get; set; }
        public abstract class isDefault : BqlType<IBqlByte, byte>.Field<isDefault> { }
        #endregion

        #region PK class
        /// <summary>
        /// Primary key of <see cref="CWABBudgetSubGroup"/>
        /// </summary>
        public class PK : PrimaryKeyOf<CWABBudgetSubGroup>.By<subGroupID>
        {
            /// <summary>
            /// Finds the specified DAC in the database using its primary key fields. Returns null if nothing is found.
            /// </summary>
            /// <param name="graph">The graph.</param>
            public static CWABBudgetSubGroup Find(PXGraph graph, int? subGroupID) => FindBy(graph, subGroupID);
        }
        #endregion
    }
}
