/*
 * Unbound filter that holds the distribution method chosen for a business-account budget.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Data;

namespace AdvancedBudget.CW.DAC
{
	/// <summary>
	/// Distribute filter for Business Account Budget
	/// </summary>
	[PXCacheName("CWABBusinessAccountDistributeFilter")]
	public class CWABBusinessAccountDistributeFilter : IBqlTable
	{
		#region Method
		/// <summary>
		/// Allowed values come from CWABDistributionList; the value starts as "Evenly", and a null
		/// value does not trigger a persisting error.
		/// </summary>
		[PXString(IsUnicode = false)]
		[PXUIField(DisplayName = "Method")]
		[CWABDistributionList]
		[PXDefault("Evenly", PersistingCheck = PXPersistingCheck.Nothing)]
		public string Method { get; set; }
		public abstract class method : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<method> { }
		#endregion
	}

}
