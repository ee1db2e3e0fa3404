/*
 * Holds the unbound filter used to choose an employee subledger budget to load into a budget line.
 * The selector reaches budgets through their distribution rows. It matches branch, account and
 * subaccount on the distribution, and fiscal year and ledger on the budget header, against the
 * current GLBudgetLine. Distributions still in new status are excluded. Account and subaccount are
 * shown read-only beside the choice.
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
using PX.Common;

using AdvancedBudget.CW.Descriptor.Attributes;


namespace AdvancedBudget.CW.DAC
{
	[PXCacheName("CWABLoadEmployeeBudgetFilter")]
	public class CWABLoadEmployeeBudgetFilter : IBqlTable
	{
		#region EmployeeBudgetId
		/// <summary>
		/// The stored value is the integer budget ID, while SubstituteKey lets the user see and
		/// type the budget code instead. Grouping by the ID turns a budget with many matching
		/// distribution rows into a single entry. The listed columns show code, internal and future
		/// employee, year, organization and ledger for each budget.
		/// </summary>
		[PXUnboundDefault]
		[PXInt]
		[PXUIField(DisplayName = "Employee Subledger Budget", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		[PXSelector(typeof(SearchFor<CWABEmployeeBudget.employeeBudgetId>.
     In<SelectFrom<CWABEmployeeBudget>.InnerJoin<CWABEmployeeBudgetDistribution>.On<CWABEmployeeBudgetDistribution.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId>>.
     Where<CWABEmployeeBudgetDistribution.branchId.IsEqual<GLBudgetLine.branchID.FromCurrent>.
       And<CWABEmployeeBudgetDistribution.accountId.IsEqual<GLBudgetLine.accountID.FromCurrent>>.
       And<CWABEmployeeBudgetDistribution.subaccountId.IsEqual<GLBudgetLine.subID.FromCurrent>>.
       And<CWABEmployeeBudgetDistribution.status.IsNotEqual<CWABEmployeeBudgetDistributionStatusAttribute.@new>>.
       And<CWABEmployeeBudget.fiscalYear.IsEqual<GLBudgetLine.finYear.FromCurrent>>.
       And<CWABEmployeeBudget.ledgerId.IsEqual<GLBudgetLine.ledgerID.FromCurrent>>>.
     AggregateTo<GroupBy<CWABEmployeeBudget.employeeBudgetId>>>),
			new Type[] { typeof(CWABEmployeeBudget.employeeBudgetCd), typeof(CWABEmployeeBudget.internalEmployee), typeof(CWABEmployeeBudget.futureEmployee), typeof(CWABEmployeeBudget.fiscalYear), typeof(CWABEmployeeBudget.organizationId), typeof(CWABEmployeeBudget.ledgerId) },
			SubstituteKey = typeof(CWABEmployeeBudget.employeeBudgetCd))]
		public virtual int? EmployeeBudgetId { get; set; }
		public abstract class employeeBudgetId : PX.Data.BQL.BqlInt.Field<employeeBudgetId> { }
		#endregion
		#region Account
		[PXString(IsUnicode = true)]
		[PXUIField(DisplayName = "Account", Enabled = false, Visibility = PXUIVisibility.SelectorVisible)]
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
