/*
 * Stores the bonus split rows of an employee budget. Each row holds a percentage, an optional date
 * range, and the branch, company and subaccount that the split is charged to. Rows belong to
 * CWABEmployeeBudget through EmployeeBudgetId, which the framework copies from the parent when the
 * row is saved. The branch and company lookups read the ledger of the current parent budget, so
 * they offer choices only while a parent with a ledger is current in the graph. Opening a row
 * navigates to CWABEmployeeBudgetMaint.
 */
using System;
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;
using PX.Objects.GL.Attributes;
using PX.Objects.GL.DAC;

namespace AdvancedBudget.CW.DAC
{
	[Serializable]
	[PXPrimaryGraph(typeof(CWABEmployeeBudgetMaint))]
	[PXCacheName("Bonus Split")]
	public class CWABEmployeeBudgetBonusSplit : BaseCache, IBqlTable, ISubDateEntityBase,
		IEmployeeBudgetSubEntity
	{
		#region Keys

		/// <summary>
		/// Primary key on the identity column; Find looks a split up by that id through the graph
		/// and returns null when no row matches.
		/// </summary>
		public class PK :
			PrimaryKeyOf<CWABEmployeeBudgetBonusSplit>.By<bonusSplitId>
		{
			public static CWABEmployeeBudgetBonusSplit Find(PXGraph graph, int? bonusSplitId) =>
				FindBy(graph, bonusSplitId);
		}

		public static class FK
		{
			/// <summary>
			/// Foreign key to the parent budget; PXForeignReference on EmployeeBudgetId uses it to
			/// block deleting a budget that still has splits.
			/// </summary>
			public class EmployeeBudgetId :
				ForeignKeyOf<CWABEmployeeBudgetBonusSplit>.By<employeeBudgetId>.References<CWABEmployeeBudget>
			{
			}
		}

		#endregion

		#region BonusSplitId
		[PXDBIdentity(IsKey = true)]
		public virtual int? BonusSplitId { get; set; }
		public abstract class bonusSplitId : BqlInt.Field<bonusSplitId> { }
		#endregion
		#region EmployeeBudgetId
		/// <summary>
		/// PXDBDefault copies the parent budget's key when the row is persisted, so a new parent's
		/// temporary id is replaced with its saved id.
		/// </summary>
		[PXDBInt]
		[PXDBDefault(typeof(CWABEmployeeBudget.employeeBudgetId))]
		[PXForeignReference(typeof(FK.EmployeeBudgetId))]
		public virtual int? EmployeeBudgetId { get; set; }
		public abstract class employeeBudgetId : BqlInt.Field<employeeBudgetId> { }
		#endregion
		#region SplitPercentage
		
		/// <summary>
		/// Kept to six decimal places and capped at 100, so 33.333333 is accepted and 150 is
		/// rejected. It defaults to 0, and with the persisting check off a row can be saved with an
		/// empty value.
		/// </summary>
		[PXDBDecimal(6, MaxValue = 100)]
		[PXDefault(TypeCode.Decimal, "0.0",
			PersistingCheck = PXPersistingCheck.Nothing)]
		[PXUIField(DisplayName = "Split %")]
		public virtual decimal? SplitPercentage { get; set; }
		public abstract class splitPercentage : BqlDecimal.Field<splitPercentage> { }
		#endregion
		#region StartDate
		
		/// <summary>
		/// Start and end dates can both stay empty at save time because their persisting checks are
		/// disabled.
		/// </summary>
		[PXDBDate]
		[PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
		[PXUIField(DisplayName = "Start Date", Visibility = PXUIVisibility.SelectorVisible)]
		public DateTime? StartDate { get; set; }
		public abstract class startDate : BqlDateTime.Field<startDate> { }
		#endregion
		#region EndDate
		
		[PXDBDate]
		[PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
		[PXUIField(DisplayName = "End Date", Visibility = PXUIVisibility.SelectorVisible)]
		public DateTime? EndDate { get; set; }
		public abstract class endDate : BqlDateTime.Field<endDate> { }
		#endregion
		#region BrachId
		
		/// <summary>
		/// Lists only branches whose company is linked to the ledger of the current parent budget;
		/// with no current budget the ledger is null and the list is empty. Required makes the
		/// branch mandatory.
		/// </summary>
		[Branch(null, typeof(SelectFrom<Branch>
				.InnerJoin<Organization>
					.On<Organization.organizationID.IsEqual<Branch.organizationID>>
				.InnerJoin<OrganizationLedgerLink>
					.On<OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>
				.Where<OrganizationLedgerLink.ledgerID.IsEqual<CWABEmployeeBudget.ledgerId.FromCurrent>>
				.SearchFor<Branch.branchID>),
			true, true, true, Required = true)]
		public virtual int? BranchId { get; set; }
		public abstract class branchId : BqlInt.Field<branchId> { }
		#endregion
		#region OrganizationId
		
		/// <summary>
		/// Lists companies linked to the current budget's ledger that own the selected branch, or
		/// every linked company while no branch is selected. The branch join returns one row per
		/// branch, so a company with three branches would appear three times without the GroupBy.
		/// </summary>
		[Organization(true,
			typeof(SelectFrom<Organization>
				.InnerJoin<Branch>
					.On<Branch.organizationID.IsEqual<Organization.organizationID>>
				.LeftJoin<OrganizationLedgerLink>
					.On<OrganizationLedgerLink.organizationID.IsEqual<Organization.organizationID>>
				.Where<OrganizationLedgerLink.ledgerID.IsEqual<CWABEmployeeBudget.ledgerId.FromCurrent>
					.And<Branch.branchID.IsEqual<CWABEmployeeBudgetBonusSplit.branchId.FromCurrent>
						.Or<CWABEmployeeBudgetBonusSplit.branchId.FromCurrent.IsNull>>>
				.AggregateTo<GroupBy<Organization.organizationID>>
				.SearchFor<Organization.organizationID>),
			DisplayName = "Company")]
		public virtual int? OrganizationId { get; set; }
		public abstract class organizationId : BqlInt.Field<organizationId> { }
		#endregion
		
		#region SubaccountId
		/// <summary>
		/// PXDefault with no source makes an empty subaccount fail on save; the restrictor rejects
		/// inactive subaccounts with the standard GL message.
		/// </summary>
		[SubAccount(Visibility = PXUIVisibility.Dynamic, Required = true)]
		[PXRestrictor(typeof(Where<Sub.active, Equal<True>>), PX.Objects.GL.Messages.SubaccInactive)]
		[PXDefault]
		public virtual int? SubaccountId { get; set; }
		public abstract class subaccountId : BqlInt.Field<subaccountId> { }
		#endregion
		#region Description
		/// <summary>
		/// Unbound and disabled, so it is not stored; its value is defaulted from the description
		/// of the subaccount selected in SubaccountId.
		/// </summary>
		[PXString(60, IsUnicode = true, IsFixed = true)]
		[PXUIField(DisplayName = "Description", Enabled = false)]
		[PXUnboundDefault(typeof(SearchFor<Sub.description>.
			Where<Sub.subID.IsEqual<CWABEmployeeBudgetBonusSplit.subaccountId.FromCurrent>>))]
		public virtual string Description { get; set; }
		public abstract class description : BqlString.Field<description> { }
		#endregion
	}
}
