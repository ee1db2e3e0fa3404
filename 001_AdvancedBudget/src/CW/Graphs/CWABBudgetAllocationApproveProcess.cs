using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Services;
using AdvancedBudget.CW.Validators.Interfaces;

using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;

namespace AdvancedBudget.CW.Graphs
{

	/// <summary>
	/// Processing operations for measuring of the amount of budget allocation.
	/// </summary>
	public class CWABBudgetAllocationApproveProcess : PXGraph<CWABBudgetAllocationApproveProcess>
	{

		#region Selects

		public PXFilter<CWABBudgetAllocationFilter> Filter;

		[PXFilterable]
		public PXFilteredProcessing<CWABBudgetAllocationApprove, CWABBudgetAllocationFilter> ApproveBudgetAllocations;

		public SelectFrom<GLBudgetLine>.View BudgetLine;
		public SelectFrom<GLBudgetLineDetail>.View BudgetLineDetail;

		#endregion

		#region Properties

		[InjectDependency]
		public IBudgetAllocationValidator BudgetAllocationValidator { get; set; }

		[InjectDependency]
		public SubaccountVisibilityService SubaccountVisibilityService { get; set; }

		#endregion

		#region Ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="CWABBudgetAllocationApproveProcess" /> class.
		/// </summary>
		public CWABBudgetAllocationApproveProcess()
		{
			// The license is read once when the graph is built and then captured by the process
			// delegate, so a license change takes effect only for a newly built graph.
			CWABLicenseHelper licenseHelper = new CWABLicenseHelper(null, null);
			bool isLicenseValid = licenseHelper.IsTheLicenseValid();

			ApproveBudgetAllocations
				.SetProcessDelegate(
					allocationApproves =>
					{
						Process(allocationApproves, isLicenseValid);
					});
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Processes the selected Budget Allocations.
		/// </summary>
		/// <param name="allocationApproves">Budget allocations list.</param>
		public static void Process(List<CWABBudgetAllocationApprove> allocationApproves, bool isTheLicenseValid)
		{
			// An invalid license stops the whole batch before any allocation is touched, so no
			// record is marked with a per-row error.
			if (!isTheLicenseValid)
			{
				throw new Exception("Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to process items");
			}

			// Processing runs on a fresh graph instance because this method is static and the
			// delegate may run as a long operation.
			CWABBudgetAllocationApproveProcess graph = PXGraph.CreateInstance<CWABBudgetAllocationApproveProcess>();

			try
			{
				graph.CalculateBudgetAllocationApprove(allocationApproves);
			}
			finally
			{
				// This runs in a finally block, so the completion info is set even when processing
				// throws.
				PXLongOperation.SetCustomInfo(true, "Calculation Process Finished");
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Approves Budget Allocation.
		/// </summary>
		/// <returns>Enumeration of Allocation.</returns>
		public virtual IEnumerable approveBudgetAllocations()
		{
			// Only allocations whose account the current user may access and whose subaccount is
			// visible are listed; the rest never reach processing.
			IEnumerable<int?> accessedAccounts = GetAccessedAccounts().Select(account => account.AccountID);
			// This filtering happens in memory after the full select, so every pending allocation
			// is loaded before rows are dropped.
			IEnumerable <CWABBudgetAllocationApprove> budgetAllocations = SelectFrom<CWABBudgetAllocationApprove>.View.Select(this).FirstTableItems.
				Where(allocationApprove => allocationApprove.AccountId.IsIn(accessedAccounts) && SubaccountVisibilityService.IsSubVisible(allocationApprove.SubaccountId, this));

			return GetFilteredBudgetAllocations(budgetAllocations);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Calculates budget allocation.
		/// </summary>
		/// <param name="budgetAllocations">List of budget allocation approves.</param>
		private void CalculateBudgetAllocationApprove(IReadOnlyList<CWABBudgetAllocationApprove> budgetAllocations)
		{
			Enumerable
				.Range(0, budgetAllocations.Count)
				.ForEach(index => PerformAllocationCalculation(budgetAllocations, index));
		}

		/// <summary>
		/// Performs allocation calculation.
		/// </summary>
		/// <param name="budgetAllocations">The budget allocations.</param>
		/// <param name="index">The index.</param>
		private void PerformAllocationCalculation(IReadOnlyList<CWABBudgetAllocationApprove> budgetAllocations, int index)
		{
			CWABBudgetAllocationApprove budgetAllocation = budgetAllocations[index];

			try
			{
				// Each allocation gets its own transaction, so a failure rolls back only that
				// allocation and the rest of the list still runs.
				using (PXTransactionScope transactionScope = new PXTransactionScope())
				{
					PerformCalculation(budgetAllocation);
					Persist();
					transactionScope.Complete();
				}
			}
			catch (Exception exception)
			{
				Clear();

				// The index must match the position in the list the processing framework passed
				// in, or the error lands on the wrong row.
				PXProcessing<CWABBudgetAllocationApprove>.SetError(index, exception.Message);
			}
		}

		/// <summary>
		/// Performs the calculation of the amount of budget allocation.
		/// </summary>
		/// <param name="budgetAllocation">Budget allocation for calculation.</param>
		private void PerformCalculation(CWABBudgetAllocationApprove budgetAllocation)
		{
			ValidateProcessingBudgetAllocation(budgetAllocation);

			GLBudgetLine glBudgetLine = GetBudgetLine(budgetAllocation);

			if (glBudgetLine != null)
			{
				// Detail rows for the line's group, year, account and subaccount are deleted and
				// persisted before the amount is replaced, so the new amount starts with no
				// leftover distribution.
				CleanExistingAllocationDetails(glBudgetLine);

				UpdateBudgetAmount(budgetAllocation, glBudgetLine);
			}
			else
			{
				InsertNewBudgetLine(budgetAllocation);
			}

			// The pending record is deleted only after the budget line is written. It is persisted
			// with the same transaction, so a failure keeps it for another try.
			CleanBudgetAllocationApprove(budgetAllocation);
		}

		private void CleanBudgetAllocationApprove(CWABBudgetAllocationApprove budgetAllocation)
		{
			ApproveBudgetAllocations.Cache.Delete(budgetAllocation);
			ApproveBudgetAllocations.View.RequestRefresh();
		}

		/// <summary>
		/// Inserts the new budget line.
		/// </summary>
		/// <param name="budgetAllocation">The budget allocation.</param>
		private void InsertNewBudgetLine(CWABBudgetAllocationApprove budgetAllocation)
		{
			// A new line goes through a separate budget entry graph, which persists on its own
			// rather than through this graph's caches.
			GLBudgetEntry budgetEntryGraph = LoadToBudgetService.PrepareBudgetGraph(budgetAllocation.FiscalYear, budgetAllocation.LedgerId);
			// The fiscal year is not set on the new line. The budget entry graph is prepared with
			// the year and ledger of the allocation.
			GLBudgetLine newBudgetLine = CreateBudgetLine(budgetAllocation);

			budgetEntryGraph.BudgetArticles.Insert(newBudgetLine);
			budgetEntryGraph.Persist();
		}

		/// <summary>
		/// Validates the underlying information before processing the budget allocation.
		/// </summary>
		/// <param name="allocationApprove">Currently processing budget allocation to be validated.</param>
		/// <exception cref="PXException"></exception>
		private void ValidateProcessingBudgetAllocation(CWABBudgetAllocationApprove allocationApprove)
		{
			BudgetAllocationValidator.CheckApproveAllocationForDependenceOnUnderlyingInfo(this, allocationApprove);
		}

		/// <summary>
		/// Updates the amount of the budget in the budget line.
		/// </summary>
		/// <param name="budgetAllocation">Budget Allocation.</param>
		/// <param name="budgetLine">Budget Line to be updated.</param>
		private void UpdateBudgetAmount(CWABBudgetAllocationApprove budgetAllocation, GLBudgetLine budgetLine)
		{
			// The allocation amount replaces the line amount rather than adding to it, and the
			// allocated amount drops to zero because the details were just removed.
			budgetLine.Amount = budgetAllocation.AllocationAmount;
			budgetLine.AllocatedAmount = decimal.Zero;

			BudgetLine.Cache.Update(budgetLine);
		}

		/// <summary>
		/// Cleans up existing allocation details.
		/// </summary>
		/// <param name="budgetLine">The budget line.</param>
		private void CleanExistingAllocationDetails(GLBudgetLine budgetLine)
		{
			IEnumerable<GLBudgetLineDetail> budgetLineDetails = GetBudgetLineDetail(budgetLine);

			BudgetLineDetail.Cache.DeleteAll(budgetLineDetails);
			Persist();
		}

		/// <summary>
		/// Gets filtered budget allocations.
		/// </summary>
		/// <param name="budgetAllocations">Not filtered budget allocations.</param>
		/// <returns>Filtered budget allocations.</returns>
		private IEnumerable<CWABBudgetAllocationApprove> GetFilteredBudgetAllocations(IEnumerable<CWABBudgetAllocationApprove> budgetAllocations)
		{
			CWABBudgetAllocationFilter filter = Filter.Current;

			// A filter field left empty applies no restriction. An empty filter lists every
			// visible allocation.
			if (filter.OrganizationId.HasValue)
			{
				budgetAllocations = budgetAllocations.Where(allocation => allocation.OrganizationId == filter.OrganizationId);
			}

			if (filter.BranchId.HasValue)
			{
				budgetAllocations = budgetAllocations.Where(allocation => allocation.BranchId == filter.BranchId);
			}

			if (filter.LedgerId.HasValue)
			{
				budgetAllocations = budgetAllocations.Where(allocation => allocation.LedgerId == filter.LedgerId);
			}

			// Fiscal year is a string, so it is checked against null rather than with HasValue.
			if (filter.FiscalYear != null)
			{
				budgetAllocations = budgetAllocations.Where(allocation => allocation.FiscalYear == filter.FiscalYear);
			}

			return budgetAllocations;
		}

		/// <summary>
		/// Gets the budget line detail.
		/// </summary>
		/// <param name="budgetLine">The budget line.</param>
		/// <returns></returns>
		private IEnumerable<GLBudgetLineDetail> GetBudgetLineDetail(GLBudgetLine budgetLine)
		{
			// Materialising with ToList keeps the rows from being enumerated again while the cache
			// deletes them.
			return SelectFrom<GLBudgetLineDetail>
				.Where<GLBudgetLineDetail.groupID.IsEqual<@P.AsGuid>
					.And<GLBudgetLineDetail.finYear.IsEqual<@P.AsString>>
					.And<GLBudgetLineDetail.accountID.IsEqual<@P.AsInt>>
					.And<GLBudgetLineDetail.subID.IsEqual<@P.AsInt>>>
					.View
					.Select(this, budgetLine.GroupID, budgetLine.FinYear, budgetLine.AccountID, budgetLine.SubID)
					.FirstTableItems
					.ToList();
		}

		/// <summary>
		/// Gets budget line by allocations approve.
		/// </summary>
		/// <param name="allocationApprove">Allocation approve.</param>
		/// <returns></returns>
		private GLBudgetLine GetBudgetLine(CWABBudgetAllocationApprove allocationApprove)
		{
			// Only the first line matching year, ledger, branch, account and subaccount is
			// returned. Null means no line exists yet, which leads to an insert.
			return SelectFrom<GLBudgetLine>.
				Where<GLBudgetLine.finYear.IsEqual<@P.AsString>.
				And<GLBudgetLine.ledgerID.IsEqual<@P.AsInt>>.
				And<GLBudgetLine.branchID.IsEqual<@P.AsInt>>.
				And<GLBudgetLine.accountID.IsEqual<@P.AsInt>>.
				And<GLBudgetLine.subID.IsEqual<@P.AsInt>>>.
				View.Select(this, allocationApprove.FiscalYear, allocationApprove.LedgerId, allocationApprove.BranchId, allocationApprove.AccountId, allocationApprove.SubaccountId);
		}

		/// <summary>
		/// Gets the accessed accounts.
		/// </summary>
		/// <returns>Enumeration of accounts.</returns>
		private IEnumerable<Account> GetAccessedAccounts()
		{
			return SelectFrom<Account>.
				Where<Match<Current<AccessInfo.userName>>>.
				View.Select(this).FirstTableItems;
		}

		/// <summary>
		/// Creates the budget line.
		/// </summary>
		/// <param name="allocationApprove">The allocation approve.</param>
		/// <returns></returns>
		private GLBudgetLine CreateBudgetLine(CWABBudgetAllocationApprove allocationApprove)
		{
			return new GLBudgetLine()
			{
				AccountID = allocationApprove.AccountId,
				SubID = allocationApprove.SubaccountId,
				BranchID = allocationApprove.BranchId,
				LedgerID = allocationApprove.LedgerId,
				Amount = allocationApprove.AllocationAmount
			};
		}

		#endregion
	}

}
