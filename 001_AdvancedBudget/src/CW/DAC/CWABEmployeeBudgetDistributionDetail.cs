/*
 * Stores the detail rows of an employee budget distribution, adding only a database identity key
 * to what CWABDistributionDetailEntityBase defines.
 */
using System;
using PX.Data;
using PX.Data.BQL;

namespace AdvancedBudget.CW.DAC
{
	[Serializable]
	[PXCacheName("Employee Subledger Budget Distribution Detail")]
	public class CWABEmployeeBudgetDistributionDetail : CWABDistributionDetailEntityBase, IBqlTable
	{
		#region DistributionDetailId
		/// <summary>
		/// Database identity column; it is the only key field this class declares.
		/// </summary>
		[PXDBIdentity(IsKey = true)]
		public virtual int? DistributionDetailId { get; set; }
		public abstract class distributionDetailId : BqlInt.Field<distributionDetailId> { }
		#endregion
		#region NoteId
		public abstract class noteId : BqlGuid.Field<noteId> { }
		#endregion
	}
}
