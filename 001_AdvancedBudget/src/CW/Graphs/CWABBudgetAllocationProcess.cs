/*
 * Runs a mass-processing screen that turns active budget allocations into approval rows: each
 * allocation's source budget lines are split into a kept remainder and a distributed amount, and
 * the distributed amount is spread over destination accounts by weight. The grid lists active
 * allocations narrowed in memory by the filter row. Processing runs in a fresh graph instance, one
 * allocation at a time, each in its own transaction. Within one allocation the steps are validate,
 * delete old approval rows, write source remainders for every source, then write or add to
 * destination rows for every source, with the approval cache as the shared state.
 */
using System.Collections;

using AdvancedBudget.CW.DAC;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using System.Collections.Generic;
using AdvancedBudget.CW.Validators.Interfaces;
using PX.Objects.GL;
using System;
using System.Linq;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using PX.Common;
using PX.Objects.Common.Extensions;

namespace AdvancedBudget.CW.Graphs
{
	public class CWABBudgetAllocationProcess : PXGraph<CWABBudgetAllocationProcess>
	{
		public PXFilter<CWABBudgetAllocationFilter> Filter;

		[PXFilterable]
		public PXFilteredProcessing<CWABBudgetAllocation, CWABBudgetAllocationFilter> BudgetAllocations;

		public PXSelect<CWABBudgetAllocationApprove> BudgetAllocationApprove;

		[InjectDependency]
		public IBudgetAllocationValidator BudgetAllocationValidator { get; set; }

		public CWABBudgetAllocationProcess()
			: base()
		{
			// The license is checked once when the graph is built, and the result is captured by
			// the processing delegate below, so the delegate does not check again.
			CWABLicenseHelper abLicenseHelper = new CWABLicenseHelper(null, null);
			bool isLicenseValid = abLicenseHelper.IsTheLicenseValid();

			this.BudgetAllocations.SetProcessDelegate(
				delegate (List<CWABBudgetAllocation> allocationApproves)
				{
					CWABBudgetAllocationProcess.Process(allocationApproves, isLicenseValid);
				});
		}

		public static void Process(List<CWABBudgetAllocation> budgetAllocations, bool isTheLicenseValid)
		{
			// An invalid license fails the whole batch before any allocation is touched.
			if (!isTheLicenseValid)
			{
				throw new System.Exception("Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to process items");
			}

			var graph = CreateInstance<CWABBudgetAllocationProcess>();

			try
			{
				graph.CalculateBudgetAllocation(budgetAllocations);
			}
			finally
			{
				// Runs whether calculation succeeded or not, so the long operation always reports
				// completion; per-row failures are recorded separately by
				// PerformAllocationCalculation.
				PXLongOperation.SetCustomInfo(true, "Calculation Process Finished");
			}
		}

		/// <summary>
		/// Grid data delegate: loads every active allocation, then narrows the list in memory with
		/// the current filter values.
		/// </summary>
		public virtual IEnumerable budgetAllocations()
		{
			var budgetAllocations = SelectFrom<CWABBudgetAllocation>
										.Where<CWABBudgetAllocation.active.IsEqual<True>>
										.View
										.Select(this)
										.FirstTableItems;

			return GetFilteredBudgetAllocations(budgetAllocations);
		}

		protected virtual void _(Events.FieldUpdated<CWABBudgetAllocationFilter.branchId> args)
		{
			// Keeps the filter consistent: if the chosen branch belongs to another organization
			// than the one selected, the organization filter is cleared rather than left
			// contradicting the branch.
			if (args.Row is CWABBudgetAllocationFilter filter &&
				PXAccess.GetParentOrganizationID(filter.BranchId) != filter.OrganizationId)
			{
				filter.OrganizationId = default(int?);
			}
		}

		/// <summary>
		/// Each filter field is applied only when set, so an empty filter returns every active
		/// allocation. The filters combine with AND.
		/// </summary>
		private IEnumerable<CWABBudgetAllocation> GetFilteredBudgetAllocations(IEnumerable<CWABBudgetAllocation> budgetAllocations)
		{
			CWABBudgetAllocationFilter filter = Filter.Current;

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
				budgetAllocations = budgetAllocations.Where(allocation => allocation.AllocationLedgerId == filter.LedgerId);
			}

			if (filter.FiscalYear != null)
			{
				budgetAllocations = budgetAllocations.Where(allocation => allocation.FiscalYear == filter.FiscalYear);
			}

			return budgetAllocations;
		}

		private void CalculateBudgetAllocation(IReadOnlyList<CWABBudgetAllocation> budgetAllocations)
		{
			// The index is passed along, not just the row, because PXProcessing.SetError reports
			// errors by position in the processed list.
			Enumerable.Range(0, budgetAllocations.Count)
				.ForEach(index => PerformAllocationCalculation(budgetAllocations, index));
		}

		private void PerformAllocationCalculation(IReadOnlyList<CWABBudgetAllocation> budgetAllocations, int index)
		{
			var budgetAllocation = budgetAllocations[index];

			try
			{
				// Deletion, inserts and updates for one allocation are committed together; if
				// anything throws before Complete, the scope is left uncompleted so that
				// allocation's work is not committed while earlier allocations stay committed.
				using (var transaction = new PXTransactionScope())
				{
					PerformCalculation(budgetAllocations, budgetAllocation);
					Persist();
					transaction.Complete();
				}
			}
			catch (Exception exception)
			{
				// Clearing the approval cache drops rows left by the failed allocation, so the
				// next allocation's Persist does not also save them.
				BudgetAllocationApprove.Cache.Clear();
				BudgetAllocationApprove.Cache.ClearQueryCache();
				PXProcessing<CWABBudgetAllocation>.SetError(index, exception.Message);
			}
		}

		private void PerformCalculation(IReadOnlyList<CWABBudgetAllocation> budgetAllocations, CWABBudgetAllocation budgetAllocation)
		{
			ValidateProcessingBudgetAllocation(budgetAllocations, budgetAllocation);
			CleanExistingBudgetAllocations(budgetAllocation.BudgetAllocationCd);
			var sources = GetBudgetAllocationSource(budgetAllocation.BudgetAllocationId).ToList();
			// All sources write their remainder rows before any destination rows are calculated.
			sources.ForEach(source => PerformSourceAccounts(budgetAllocation, source));
			sources.ForEach(source => PerformDestinationAccounts(budgetAllocation, source));
		}
		private void ValidateProcessingBudgetAllocation(IReadOnlyList<CWABBudgetAllocation> budgetAllocations, CWABBudgetAllocation budgetAllocation)
		{
			CheckAllocationSortOrder(budgetAllocations, budgetAllocation);
			BudgetAllocationValidator.CheckAllocationForDependenceOnUnderlyingInfo(this, budgetAllocation.BudgetAllocationId, budgetAllocation.FiscalYear, budgetAllocation.SourceLedgerId);
		}

		/// <summary>
		/// Only when the same organization, fiscal year and ledgers have at least two active
		/// allocations: each one with a lower sort order must have a counterpart in the batch being
		/// processed.
		/// </summary>
		private void CheckAllocationSortOrder(IReadOnlyList<CWABBudgetAllocation> budgetAllocations, CWABBudgetAllocation budgetAllocation)
		{
			var tempAllocations = GetBudgetAllocations(budgetAllocation).ToList();

			if (tempAllocations.HasAtLeastTwoItems())
			{
				var sortedBudgetAllocations = tempAllocations.Where(allocation => allocation.SortOrder < budgetAllocation.SortOrder).ToList();
				sortedBudgetAllocations.ForEach(allocation => CheckForAllocationProcessing(budgetAllocations.ToList(), allocation));
			}
		}

		private void CheckForAllocationProcessing(IEnumerable<CWABBudgetAllocation> budgetAllocations, CWABBudgetAllocation budgetAllocation)
		{
			// Matches on fiscal year, source ledger, organization, sort order and Active only; if
			// no row in the processed list matches, the exception below stops this allocation.
			bool anyIncompleteAllocations = budgetAllocations.Where(allocation => allocation.FiscalYear == budgetAllocation.FiscalYear &&
														allocation.SourceLedgerId == budgetAllocation.SourceLedgerId &&
														allocation.OrganizationId == budgetAllocation.OrganizationId &&
														allocation.SortOrder == budgetAllocation.SortOrder &&
														allocation.Active == true)
													.ToList()
													.Any();

			if (!anyIncompleteAllocations)
			{
				throw new PXException("This Budget Allocation cannot be processed. There are Budget Allocations with higher priority that must be executed first.");
			}
		}

		/// <summary>
		/// Deletes every approval row with this allocation code and persists at once, so
		/// reprocessing starts from nothing instead of adding to old amounts.
		/// </summary>
		private void CleanExistingBudgetAllocations(string budgetAllocationCd)
		{
			var currentApproval = GetBudgetAllocationApprove(budgetAllocationCd);
			BudgetAllocationApprove.Cache.DeleteAll(currentApproval);
			Persist();
		}

		/// <summary>
		/// The source account keeps what is not distributed. Example: a source budget line of 1000
		/// with LimitPercent 25 distributes 250, so a row of 750 is inserted on the source ledger.
		/// </summary>
		private void PerformSourceAccounts(CWABBudgetAllocation budgetAllocation, CWABBudgetAllocationSource source)
		{
			decimal? budgetLineAmount = GetBudgetLineAmount(budgetAllocation, source, budgetAllocation.SourceLedgerId);
			decimal? distributedAmount = CalculateDistributionSum(source, budgetLineAmount);
			decimal? remainderSourceAmount = budgetLineAmount - distributedAmount;
			int? organizationId = PXAccess.GetParentOrganizationID(source.BranchId);
			InsertBudgetAllocationApprove(budgetAllocation, source, organizationId, budgetAllocation.SourceLedgerId, remainderSourceAmount);
		}

		private void PerformDestinationAccounts(CWABBudgetAllocation budgetAllocation, CWABBudgetAllocationSource source)
		{
			var destinations = GetBudgetAllocationDestination(budgetAllocation.BudgetAllocationId).ToList();
			// Weights are not required to total 100; each destination's share is its weight
			// divided by this sum.
			decimal? totalWeightPercent = destinations.Sum(d => d.Weight);
			destinations.ForEach(destination => CalculateDestinationAccount(budgetAllocation, source, destination, totalWeightPercent));
		}

		private void CalculateDestinationAccount(CWABBudgetAllocation budgetAllocation, CWABBudgetAllocationSource source, CWABBudgetAllocationDestination destination, decimal? totalWeightPercent)
		{
			// Source amounts are recomputed for every destination, using the same source budget
			// line on the source ledger.
			decimal? budgetLineAmount = GetBudgetLineAmount(budgetAllocation, source, budgetAllocation.SourceLedgerId);
			decimal? distributedAmount = CalculateDistributionSum(source, budgetLineAmount);
			int? organizationId = PXAccess.GetParentOrganizationID(destination.BranchId);
			// Looks up an approval row for this allocation code, destination account, subaccount,
			// branch, organization, allocation ledger and fiscal year.
			var currentBudgetAllocation = GetBudgetAllocationApprove(budgetAllocation, destination, organizationId, budgetAllocation.AllocationLedgerId);

			// The first time, the row gets the destination's own budget line plus its share. When
			// the row already exists, the share is added to the stored amount, so several sources
			// add up into one row.
			if (currentBudgetAllocation == null)
			{
				decimal? amount = CalculateAmount(budgetAllocation, source, destination, totalWeightPercent, budgetLineAmount);
				InsertBudgetAllocationApprove(budgetAllocation, destination, organizationId, budgetAllocation.AllocationLedgerId, amount);
			}
			else
			{
				// Example: existing amount 650, weight 60 of 100, this source distributes 100,
				// giving 650 + 60 = 710.
				decimal? amount = CalculateAmount(destination.Weight, distributedAmount, totalWeightPercent, currentBudgetAllocation.AllocationAmount);
				UpdateBudgetAllocationApprove(currentBudgetAllocation, amount);
			}
		}

		private decimal? CalculateAmount(CWABBudgetAllocation budgetAllocation, CWABBudgetAllocationSource source, CWABBudgetAllocationDestination destination, decimal? totalWeightPercent,
			decimal? budgetLineAmount)
		{
			// Recomputes the distributed amount, then replaces budgetLineAmount with the
			// destination's own budget line on the allocation ledger, so the result is that line
			// plus the weighted share.
			decimal? allocationAmount = source != null ? CalculateDistributionSum(source, budgetLineAmount) : 0m;
			budgetLineAmount = GetBudgetLineAmount(budgetAllocation, destination, budgetAllocation.AllocationLedgerId);
			return CalculateAmount(destination.Weight, allocationAmount, totalWeightPercent, budgetLineAmount);
		}

		private void UpdateBudgetAllocationApprove(CWABBudgetAllocationApprove currentBudgetAllocation, decimal? amount)
		{
			currentBudgetAllocation.AllocationAmount = amount;
			BudgetAllocationApprove.Cache.Update(currentBudgetAllocation);
		}

		private void InsertBudgetAllocationApprove(CWABBudgetAllocation budgetAllocation, CWABBudgetAllocationAccountBase budgetAllocationAccount, int? organizationId, int? ledgerId, decimal? amount)
		{
			var newBudgetAllocation = CreateBudgetAllocationApprove(budgetAllocation, budgetAllocationAccount, amount, organizationId, ledgerId);
			BudgetAllocationApprove.Cache.Insert(newBudgetAllocation);
		}

		/// <summary>
		/// With LimitPercent set, returns that percent of the line: 25 of 1000 gives 250. With
		/// LimitPercent zero, LimitAmount applies but is capped at the line: limit 300 of 1000
		/// gives 300, limit 1500 gives 1000. With both zero, nothing is distributed.
		/// </summary>
		private decimal? CalculateDistributionSum(CWABBudgetAllocationSource source, decimal? budgetLineAmount)
		{
			const int oneHundredPercent = 100;

			return source.LimitPercent == 0
					? (source.LimitAmount != 0 &&
					   source.LimitAmount >= budgetLineAmount
						? budgetLineAmount
						: source.LimitAmount)
					: (budgetLineAmount * source.LimitPercent) / oneHundredPercent;
		}

		private decimal? GetBudgetLineAmount(CWABBudgetAllocation budgetAllocation, CWABBudgetAllocationAccountBase accountBase, int? ledgerId)
		{
			GLBudgetLine budgetLine = GetBudgetLine(accountBase, budgetAllocation.FiscalYear, ledgerId);
			// A missing budget line counts as zero, so accounts without a budget still get rows.
			return budgetLine?.Amount ?? 0m;
		}

		#region Data providers
		private IEnumerable<CWABBudgetAllocationSource> GetBudgetAllocationSource(int? budgetAllocationId)
		{
			return SelectFrom<CWABBudgetAllocationSource>
				.Where<CWABBudgetAllocationSource.budgetAllocationId.IsEqual<@P.AsInt>>
				.View
				.Select(this, budgetAllocationId)
				.FirstTableItems;
		}

		private IEnumerable<CWABBudgetAllocationDestination> GetBudgetAllocationDestination(int? budgetAllocationId)
		{
			return SelectFrom<CWABBudgetAllocationDestination>
				.Where<CWABBudgetAllocationDestination.budgetAllocationId.IsEqual<@P.AsInt>>
				.View.Select(this, budgetAllocationId)
				.FirstTableItems;
		}

		private IEnumerable<CWABBudgetAllocationApprove> GetBudgetAllocationApprove(string budgetAllocationCd)
		{
			return SelectFrom<CWABBudgetAllocationApprove>
				.Where<CWABBudgetAllocationApprove.budgetAllocationCd.IsEqual<@P.AsString>>
				.View
				.Select(this, budgetAllocationCd)
				.FirstTableItems;
		}

		private GLBudgetLine GetBudgetLine(CWABBudgetAllocationAccountBase accountBase, string fiscalYear, int? ledgerId)
		{
			// The result set is converted to its first row, or null when no budget line matches.
			return SelectFrom<GLBudgetLine>
				.Where<GLBudgetLine.finYear.IsEqual<@P.AsString>
					.And<GLBudgetLine.ledgerID.IsEqual<@P.AsInt>>
					.And<GLBudgetLine.branchID.IsEqual<@P.AsInt>>
					.And<GLBudgetLine.accountID.IsEqual<@P.AsInt>>
					.And<GLBudgetLine.subID.IsEqual<@P.AsInt>>>
				.View
				.Select(this, fiscalYear, ledgerId, accountBase.BranchId, accountBase.AccountId, accountBase.SubaccountId);
		}

		/// <summary>
		/// Finds active allocations sharing organization, fiscal year, source ledger and allocation
		/// ledger; CheckAllocationSortOrder compares sort orders among them.
		/// </summary>
		private IEnumerable<CWABBudgetAllocation> GetBudgetAllocations(CWABBudgetAllocation budgetAllocation)
		{
			return SelectFrom<CWABBudgetAllocation>
				.Where<CWABBudgetAllocation.active.IsEqual<True>
					.And<CWABBudgetAllocation.organizationId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocation.fiscalYear.IsEqual<@P.AsString>>
					.And<CWABBudgetAllocation.sourceLedgerId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocation.allocationLedgerId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocation.active.IsEqual<True>>>
				.View
				.Select(this, budgetAllocation.OrganizationId, budgetAllocation.FiscalYear, budgetAllocation.SourceLedgerId, budgetAllocation.AllocationLedgerId)
				.FirstTableItems;
		}

		private CWABBudgetAllocationApprove GetBudgetAllocationApprove(CWABBudgetAllocation budgetAllocation,
			CWABBudgetAllocationAccountBase accountBase, int? organizationId, int? ledgerId)
		{
			return SelectFrom<CWABBudgetAllocationApprove>
				.Where<CWABBudgetAllocationApprove.budgetAllocationCd.IsEqual<@P.AsString>
					.And<CWABBudgetAllocationAccountBase.accountId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocationAccountBase.subaccountId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocationApprove.ledgerId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocationApprove.organizationId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocationAccountBase.branchId.IsEqual<@P.AsInt>>
					.And<CWABBudgetAllocationApprove.fiscalYear.IsEqual<@P.AsString>>>
				.View
				.Select(this, budgetAllocation.BudgetAllocationCd, accountBase.AccountId, accountBase.SubaccountId, ledgerId,
			 organizationId, accountBase.BranchId, budgetAllocation.FiscalYear);
		}
		#endregion

		#region Static methods
		private static decimal? CalculateAmount(decimal? weight, decimal? amountToDistribute, decimal? totalWeightPercent, decimal? budgetLineAmount)
		{
			// Example: 250 to distribute, weight 40, total weight 100 gives 100, plus a budget
			// line of 500 gives 600. A total weight of zero makes the division throw, which
			// PerformAllocationCalculation records as an error on that row.
			var amount = (amountToDistribute * weight) / totalWeightPercent;
			return amount + budgetLineAmount;
		}

		private static CWABBudgetAllocationApprove CreateBudgetAllocationApprove(CWABBudgetAllocation budgetAllocation,
			CWABBudgetAllocationAccountBase budgetAllocationAccountBase, decimal? amount, int? organizationId, int? ledgerId)
		{
			// Account, subaccount and branch come from the source or destination passed in, so one
			// method builds both kinds of rows.
			return new CWABBudgetAllocationApprove
			{
				AccountId = budgetAllocationAccountBase.AccountId,
				SubaccountId = budgetAllocationAccountBase.SubaccountId,
				AllocationAmount = amount,
				BranchId = budgetAllocationAccountBase.BranchId,
				OrganizationId = organizationId,
				BudgetAllocationCd = budgetAllocation.BudgetAllocationCd,
				FiscalYear = budgetAllocation.FiscalYear,
				LedgerId = ledgerId
			};
		} 
		#endregion
	}
}
