/*
 * Database record for a business-account budget detail at subaccount level. Its distribution
 * fields come from CWABDistributionDetailEntityBase, and this class adds only an identity key.
 */
using AdvancedBudget.GL.Descriptor.Attributes;
using PX.Data;
using PX.Data.BQL;
using System;

namespace AdvancedBudget.CW.DAC
{

	/// <summary>
	/// Business account budget level subaccount Balance
	/// </summary>
	[Serializable]
	[PXCacheName("Business Account Detail")]
	public class CWABBusinessAccountDetail : CWABDistributionDetailEntityBase, IBqlTable
	{
		#region BusinessAccountDetailId
		/// <summary>
		/// Database-generated identity that serves as the record key.
		/// </summary>
		[PXDBIdentity(IsKey = true)]
		public virtual int? BusinessAccountDetailId { get; set; }
		public abstract class businessAccountDetailId : BqlType<IBqlInt, int>.Field<businessAccountDetailId> { }
		#endregion

		#region NoteID
		/// <summary>
		/// BQL field reference for a NoteID column; only the field class is declared here.
		/// </summary>
		public abstract class noteId : BqlType<IBqlGuid, Guid>.Field<noteId> { }
		#endregion

	}

}
