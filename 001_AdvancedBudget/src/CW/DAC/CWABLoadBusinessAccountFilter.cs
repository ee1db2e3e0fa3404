/*
 * Holds the unbound filter fields of a dialog that picks one business account view to load into a
 * budget line. The view selector reads the current GLBudgetLine, so it only works inside a graph
 * that has a current budget line. It offers only views with a detail row for that line's account,
 * subaccount, branch and fiscal year whose status is not new. Account and subaccount are read-only
 * display fields beside the choice.
 */
using System;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.CM;
using PX.Objects.CS;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.DAC;
using PX.Objects.GL;

using AdvancedBudget.CW.Descriptor.Attributes;


namespace AdvancedBudget.CW.DAC
{
	[PXCacheName("CWABLoadBusinessAccountFilter")]
	public class CWABLoadBusinessAccountFilter : IBqlTable
	{
		#region ViewId
		/// <summary>
		/// Grouping by view ID collapses a view that has several matching detail rows into one
		/// selector entry. Required = true marks the field as mandatory in the UI.
		/// </summary>
		[PXUnboundDefault]
		[PXString(20, IsUnicode = true, IsFixed = true)]
		[PXUIField(DisplayName = "View", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		[PXSelector(typeof(SearchFor<CWABBusinessAccountView.viewId>.
			In<SelectFrom<CWABBusinessAccountView>.InnerJoin<CWABBusinessAccountViewDetail>.On<CWABBusinessAccountView.viewId.IsEqual<CWABBusinessAccountViewDetail.viewId>>.
			Where<CWABBusinessAccountViewDetail.subId.IsEqual<GLBudgetLine.subID.FromCurrent>.
			And<CWABBusinessAccountViewDetail.accountId.IsEqual<GLBudgetLine.accountID.FromCurrent>>.
			And<CWABBusinessAccountView.fiscalYear.IsEqual<GLBudgetLine.finYear.FromCurrent>>.
			And<CWABBusinessAccountViewDetail.status.IsNotEqual<CWABLoadingToBudgetStatusAttribute.@new>>.
			And<CWABBusinessAccountViewDetail.branchId.IsEqual<GLBudgetLine.branchID.FromCurrent>>>.
			AggregateTo<GroupBy<CWABBusinessAccountView.viewId>>>),
			new Type[] { typeof(CWABBusinessAccountView.viewId), typeof(CWABBusinessAccountView.description), typeof(CWABBusinessAccountView.description) })]
		public virtual string ViewId { get; set; }
		public abstract class viewId : PX.Data.BQL.BqlString.Field<viewId> { }
		#endregion
		#region Account
		[PXUIField(DisplayName = "Account", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
		[PXString(IsUnicode = true)]
		public virtual string Account { get; set; }
		public abstract class account : PX.Data.BQL.BqlString.Field<account> { }
		#endregion
		#region SubaccountId
		/// <summary>
		/// The platform subaccount attribute lets the integer key be shown as a subaccount code,
		/// and Enabled = false keeps the user from changing it.
		/// </summary>
		[SubAccount(DisplayName = "Subaccount", Enabled = false)]
		public virtual int? SubaccountId { get; set; }
		public abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
		#endregion
	}
}
