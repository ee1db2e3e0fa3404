/*
 * Unbound filter for the business-account screen. It holds a view, fiscal year, ledger, company,
 * branch, account and subaccount, and each lookup narrows by fields set earlier. The fiscal-year
 * list depends on the chosen view. The company list depends on the ledger, and the branch list
 * depends on the ledger and company. The subaccount depends on the account and branch. A null
 * upstream value removes that restriction instead of emptying the list, except where noted. The
 * ledger starts from a budget ledger, so the company and branch lists are narrowed from the start.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.GL.CacheExtensions;
using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.GL.Attributes;
using PX.Objects.GL.DAC;
using PX.SM;

namespace AdvancedBudget.CW.DAC
{

	/// <summary>
	/// Filter class of the Business account Screen
	/// </summary>
	[PXCacheName("CWABBusinessAccountSubledgerFilter")]
	public class CWABBusinessAccountSubledgerFilter : IBqlTable
	{

		#region ViewId
		/// <summary>
		/// Starts null even though the UI marks it required; the user picks from existing
		/// CWABBusinessAccountView IDs.
		/// </summary>
		[PXUnboundDefault]
		[PXString(20, IsUnicode = true, IsFixed = true)]
		[PXUIField(DisplayName = "View", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		[PXSelector(typeof(Search<CWABBusinessAccountView.viewId>))]
		public virtual string ViewId { get; set; }

		/// <summary>
		/// Read through FromCurrent by the FiscalYear lookup.
		/// </summary>
		public abstract class viewId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<viewId> { }
		#endregion

		#region LedgerId
		/// <summary>
		/// The default runs the same budget-ledger search as the lookup and takes the first row it
		/// returns. If no budget ledger exists, the value stays null. PersistingCheck.Nothing keeps
		/// a null value from raising a persisting error.
		/// </summary>
		[PXInt]
		[PXUnboundDefault(
			typeof(
				SelectFromBase<Ledger, TypeArrayOf<IFbqlJoin>.Empty>
					.Where<Ledger.balanceType
						.IsEqual<LedgerBalanceType.budget>>
					.SearchFor<Ledger.ledgerID>),
						PersistingCheck = PXPersistingCheck.Nothing)]
		[PXSelector(typeof(SelectFromBase<Ledger, TypeArrayOf<IFbqlJoin>.Empty>
            .Where<Ledger.balanceType
                .IsEqual<LedgerBalanceType.budget>>
            .SearchFor<Ledger.ledgerID>),
                SubstituteKey = typeof(Ledger.ledgerCD),
                DescriptionField = typeof(Ledger.descr))]
		[PXUIField(DisplayName = "Ledger", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		public int? LedgerId { get; set; }

		/// <summary>
		/// Read through FromCurrent by the company and branch lookups to keep only entities linked
		/// to this ledger.
		/// </summary>
		public abstract class ledgerId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<ledgerId> { }
		#endregion

		#region FiscalYear
		/// <summary>
		/// Lists only the fiscal years for which a CWABBusinessAccountView row with the current
		/// ViewId exists. The column list shows just the year.
		/// </summary>
		[PXString(4, IsFixed = true)]
		[PXUnboundDefault]
		[PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		[PXSelector(
			typeof(SelectFromBase<CWABBusinessAccountView, TypeArrayOf<IFbqlJoin>.Empty>
			.Where<CWABBusinessAccountView.viewId
				.IsEqual<viewId.FromCurrent>>
			.SearchFor<CWABBusinessAccountView.fiscalYear>),
            new[] { typeof(CWABBusinessAccountView.fiscalYear) })]
		public virtual string FiscalYear { get; set; }

		public abstract class fiscalYear : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<fiscalYear> { }
		#endregion

		#region BranchId
		/// <summary>
		/// Both inner joins keep only branches whose organization is linked to a ledger. Brackets
		/// wrap each Or pair, so the ledger test and the company test are each checked and then
		/// combined with And. GroupBy on branchID collapses duplicate rows. For example, with
		/// LedgerId null, a branch whose organization is linked to two ledgers joins twice and is
		/// shown once.
		/// </summary>
		[Branch(
			null,
			typeof(SelectFromBase<Branch, TypeArrayOf<IFbqlJoin>.Empty>
			.InnerJoin<Organization>.On<Organization.organizationID.IsEqual<Branch.organizationID>>
			.InnerJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>
			.Where<PX.Data.BQL.Brackets<OrganizationLedgerLink.ledgerID.IsEqual<ledgerId.FromCurrent>
				.Or<Current<ledgerId>.IsNull>>
			.And<PX.Data.BQL.Brackets<Branch.organizationID.IsEqual<organizationId.FromCurrent>
				.Or<Current<organizationId>.IsNull>>>>
			.Aggregate<To<GroupBy<Branch.branchID>>>
			.SearchFor<Branch.branchID>
			)
		,
		DescriptionField =  typeof(Branch.acctName),
		Required = false
        )]
		public virtual int? BranchId { get; set; }

		/// <summary>
		/// Also passed to SubAccount, so the subaccount is resolved in this branch's context.
		/// </summary>
		public abstract class branchId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<branchId> { }
		#endregion

		#region OrganizationId
		/// <summary>
		/// Both searches restrict companies to those linked to the current ledger, or allow all
		/// when the ledger is null. The first groups by organizationID, so an organization linked
		/// to several ledgers is not repeated.
		/// </summary>
		[Organization(
			true,
			typeof(SelectFromBase<Organization, TypeArrayOf<IFbqlJoin>.Empty>
			.InnerJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID
				.IsEqual<Organization.organizationID>>			
			.Where<OrganizationLedgerLink.ledgerID.IsEqual<ledgerId.FromCurrent>
				.Or<Current<ledgerId>.IsNull>>
			.Aggregate<To<GroupBy<Organization.organizationID>>>
			.SearchFor<Organization.organizationID>),
		typeof(SelectFromBase<Organization, TypeArrayOf<IFbqlJoin>.Empty>
			.InnerJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID
				.IsEqual<Organization.organizationID>>
			.Where<OrganizationLedgerLink.ledgerID.IsEqual<ledgerId.FromCurrent>
				.Or<Current<ledgerId>.IsNull>>
			.SearchFor<Organization.organizationID>)
				,
				DescriptionField = typeof(Organization.organizationName),
				DisplayName = "Company", Required = false
			),]
		public virtual int? OrganizationId { get; set; }

		/// <summary>
		/// Read through FromCurrent by the branch lookup.
		/// </summary>
		public abstract class organizationId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<organizationId> { }
		#endregion

		#region AccountId
		/// <summary>
		/// Match on the current user name hides accounts outside the user's row-level access
		/// groups. The And clause keeps only accounts whose subledger-type extension field is
		/// businessAccount.
		/// </summary>
		[Account(
			null,
			typeof(Search<Account.accountID, 
			Where2<
				Match<Current<AccessInfo.userName>>,
				And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, 
					Equal<CWABBudgetSubledgerTypeAttribute.businessAccount>>>>>
		),
				DescriptionField = typeof(Account.description),
			DisplayName = "Account"
			)]
		public virtual int? AccountId { get; set; }

		/// <summary>
		/// Passed to SubAccount as the account the subaccount is chosen for.
		/// </summary>
		public abstract class accountId : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<accountId> { }
		#endregion

		#region SubId

		

		/// <summary>
		/// PXRestrictor removes inactive subaccounts from the list. When a value fails the check,
		/// it shows the message with the subaccount filled in for {0}.
		/// </summary>
		[SubAccount(
			typeof(accountId),
			typeof(branchId), false,
			DisplayName = "Subaccount",
			Visibility = PXUIVisibility.SelectorVisible
		),
		PXRestrictor(typeof(Where<Sub.active, Equal<True>>), 
			"Subaccount {0} is inactive.")]
		public int? SubId { get; set; }

		#endregion
	}

}
