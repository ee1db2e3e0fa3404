/*
 * Stores the distribution lines of an employee budget. Each line records an account, subaccount,
 * branch and amount, along with a status and a separate distributed amount. Lines belong to
 * CWABEmployeeBudget through EmployeeBudgetId, which is copied from the parent on save, and they
 * implement IBudgetLine. Unlike deductions and bonus splits, none of account, subaccount or branch
 * is flagged as required here, so a line can be saved with any of them empty.
 */
using System;
using AdvancedBudget.CW.DataTransferObjects;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CM;
using PX.Objects.GL;

namespace AdvancedBudget.CW.DAC
{
	[Serializable]
	[PXPrimaryGraph(typeof(CWABEmployeeBudgetMaint))]
	[PXCacheName("Employee Subledger Budget Distribution")]
	
	public class CWABEmployeeBudgetDistribution : BaseCache, IBqlTable, IBudgetLine
	{
		
		#region Keys

		public class PK :
			PrimaryKeyOf<CWABEmployeeBudgetDistribution>.By<distributionId>
		{
			public static CWABEmployeeBudgetDistribution Find(PXGraph graph, int? distributionId) =>
				FindBy(graph, distributionId);
		}

		public static class FK
		{
			public class EmployeeBudgetId :
				ForeignKeyOf<CWABEmployeeBudgetDistribution>.By<employeeBudgetId>.References<CWABEmployeeBudget>
			{
			}
		}

		#endregion

		#region DistributionId
		[PXDBIdentity(IsKey = true)]
		public virtual int? DistributionId { get; set; }
		public abstract class distributionId : BqlInt.Field<distributionId> { }
		#endregion
		#region EmployeeBudgetId
		/// <summary>
		/// Receives the parent budget's key when persisted; the foreign reference blocks deleting a
		/// budget that still has distribution lines.
		/// </summary>
		[PXDBInt]
		[PXDBDefault(typeof(CWABEmployeeBudget.employeeBudgetId))]
		[PXForeignReference(typeof(FK.EmployeeBudgetId))]
		public virtual int? EmployeeBudgetId { get; set; }
		public abstract class employeeBudgetId : BqlInt.Field<employeeBudgetId> { }
		#endregion
		#region AccountId
		/// <summary>
		/// Uses the same user-access and employee-subledger filter as the deduction account, but
		/// sets no default and is not required.
		/// </summary>
		[Account(null,
			typeof(Search<Account.accountID, 
				Where2<Match<Current<AccessInfo.userName>>,
					And<Where<CWABAccountExt.usrCWABBudgetSubledgerType,
						Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>>),
			DescriptionField = typeof(Account.description),
			DisplayName = "Account")]
		public virtual int? AccountId { get; set; }
		public abstract class accountId : BqlInt.Field<accountId> { }
		#endregion
		#region SubaccountId
		/// <summary>
		/// Rejects inactive subaccounts and has no default, so the value stays null until one is
		/// chosen.
		/// </summary>
		[SubAccount(Visibility = PXUIVisibility.Dynamic)]
		[PXRestrictor(typeof(Where<Sub.active, Equal<True>>), PX.Objects.GL.Messages.SubaccInactive)]
		
		public virtual int? SubaccountId { get; set; }
		public abstract class subaccountId : BqlInt.Field<subaccountId> { }
		#endregion
		#region BranchId
		
		/// <summary>
		/// Branch selector with no restricting query, whereas the bonus split limits branches to
		/// the budget's ledger.
		/// </summary>
		[Branch(null, null, true, true, false)]
		
		public virtual int? BranchId { get; set; }
		public abstract class branchId : BqlInt.Field<branchId> { }
		#endregion
		#region Amount
		/// <summary>
		/// Base-currency amount with no default, so it stays null until set.
		/// </summary>
		[PXDBBaseCury]
		[PXUIField(DisplayName = "Amount", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual decimal? Amount { get; set; }
		public abstract class amount : BqlDecimal.Field<amount> { }
		#endregion
		#region Status
		/// <summary>
		/// Defaults to New without a persisting check, and the CWABEmployeeBudgetDistributionStatus
		/// attribute is also applied to the field.
		/// </summary>
		[PXDBString(255, IsFixed = true)]
		[PXDefault("New",
			PersistingCheck = PXPersistingCheck.Nothing)]
		[CWABEmployeeBudgetDistributionStatus]
		public virtual string Status { get; set; }
		public abstract class status : BqlString.Field<status> { }
		#endregion
		#region DistributedAmount
		/// <summary>
		/// Base-currency total kept apart from Amount, with no default value.
		/// </summary>
		[PXDBBaseCury]
		[PXUIField(DisplayName = "Distributed Amount", Visibility = PXUIVisibility.SelectorVisible)]
		
		public virtual decimal? DistributedAmount { get; set; }
		public abstract class distributedAmount : BqlDecimal.Field<distributedAmount> { }
		#endregion
		#region NoteId
		public abstract class noteId : BqlGuid.Field<noteId> { }
		#endregion
	}
}
