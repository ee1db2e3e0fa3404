/*
 * Holds the unbound filter for choosing an event view to load into a budget line. The selector
 * joins events to their view details. It keeps views whose event matches the current
 * GLBudgetLine's subaccount, fiscal year, ledger and branch, and whose detail row carries the
 * line's account.
 */
using System;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.CM;
using PX.Objects.CS;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.DAC;
using PX.Objects.EP;

using AdvancedBudget.CW.Descriptor.Attributes;


namespace AdvancedBudget.CW.DAC
{
	[PXCacheName("CWABLoadEventFilter")]
	public class CWABLoadEventFilter : IBqlTable
	{
		#region ViewId
		/// <summary>
		/// Unlike the other load filters, this selector has no status condition, so views are
		/// offered whatever state their rows are in. Grouping by view ID removes the duplicates
		/// that the detail join produces. The list shows only the view ID column.
		/// </summary>
		[PXUnboundDefault]
		[PXString(20, IsUnicode = true, IsFixed = true)]
		[PXUIField(DisplayName = "View", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		[PXSelector(typeof(SearchFor<CWABEvent.viewId>.
			In<SelectFrom<CWABEvent>.InnerJoin<CWABViewDetail>.On<CWABEvent.viewId.IsEqual<CWABViewDetail.viewId>>.
			Where<CWABEvent.subaccountId.IsEqual<GLBudgetLine.subID.FromCurrent>.
			And<CWABViewDetail.account.IsEqual<GLBudgetLine.accountID.FromCurrent>>.
			And<CWABEvent.fiscalYear.IsEqual<GLBudgetLine.finYear.FromCurrent>>.
			And<CWABEvent.ledgerId.IsEqual<GLBudgetLine.ledgerID.FromCurrent>>.
			And<CWABEvent.branchId.IsEqual<GLBudgetLine.branchID.FromCurrent>>>.
			AggregateTo<GroupBy<CWABEvent.viewId>>>),
			new Type[] { typeof(CWABEvent.viewId) })]
		public virtual string ViewId { get; set; }
		public abstract class viewId : PX.Data.BQL.BqlString.Field<viewId> { }
		#endregion
		#region Account
		[PXUIField(DisplayName = "Account", Enabled = false, Visibility = PXUIVisibility.SelectorVisible)]
		[PXString(IsUnicode = true)]
		public virtual string Account { get; set; }
		public abstract class account : PX.Data.BQL.BqlString.Field<account> { }
		#endregion
		#region SubaccountId
		[SubAccount(DisplayName = "Subaccount", Enabled = false, Visibility = PXUIVisibility.SelectorVisible)]
		public virtual int? SubaccountId { get; set; }
		public abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
		#endregion
	}
}
