/*
 * Validates a budget allocation's source and destination lines against each other and against
 * existing GL budget lines, checks destination weights, and refuses changes to accounts whose
 * budget lines come from other data. The duplicate, existence and percentage checks do not throw;
 * they attach errors to individual rows through the given PXCache, so every line gets checked in
 * one pass. A caller can then call VerifyGraphErrors to turn a graph that reports errors into a
 * single thrown PXException. The weight-range and dependence checks throw at the first problem.
 * All budget line lookups go through GetBudgetLines, keyed by fiscal year, ledger, branch, account
 * and subaccount.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Validators.Interfaces;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.GL.CacheExtensions;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CM;
using PX.Objects.Common.Extensions;
using PX.Objects.GL;

namespace AdvancedBudget.CW.Validators
{
    public class BudgetAllocationValidator : IBudgetAllocationValidator
    {
        #region Public Methods
        /// <summary>
        /// For each source, the whole list is scanned for duplicates and the allocation's source
        /// ledger is searched for a budget line. Duplicate groups are re-flagged once per member,
        /// so with two identical sources both rows receive the same error twice.
        /// </summary>
        public void ValidateBudgetAllocationSource(PXGraph graph,
                                                   List<CWABBudgetAllocationSource> allocationSources,
                                                   CWABBudgetAllocation allocation,
                                                   PXCache sourceCache)
        {
            foreach(CWABBudgetAllocationSource source in allocationSources)
            {
                CheckForDuplicateSource(allocationSources,  //check all sources together
                                        sourceCache, 
                                        source);
                CheckSourceForBudgetExisting(graph,
                                             sourceCache, 
                                             source, 
                                             allocation);
            }
        }

        /// <summary>
        /// Destinations are only checked against each other here; unlike sources, no budget line
        /// lookup is made for them.
        /// </summary>
        public void ValidateBudgetAllocationDestination(PXGraph graph,
                                              List<CWABBudgetAllocationDestination> allocationDestinations,
                                              CWABBudgetAllocation allocation,
                                              PXCache sourceCache)
        {
            foreach (CWABBudgetAllocationDestination destination in allocationDestinations)
            {
                CheckForDuplicateDestination(allocationDestinations,
                                             sourceCache,
                                             destination);
            }
        }

        /// <summary>
        /// Sum over decimal? skips null weights, so weights 50, 30 and null total 80 and fail. The
        /// comparison is exact, so three weights of 33.33 (99.99) also fail. An empty list sums to
        /// 0 and fails, but ForEach has no rows to mark, so no error appears.
        /// </summary>
        public void ValidatePercentageOnAllocationDestination(List<CWABBudgetAllocationDestination> allocationDestinations, PXCache cache)
        {
            if (allocationDestinations.Sum(percentage => percentage.Weight) != 100.0m)
            {
                // The error goes on the weight of every destination, since no single line causes
                // the wrong total.
                allocationDestinations.ForEach(destination => RaiseSumOfDestsinationMustBe100Exception(cache, destination));
            }
        }

        /// <summary>
        /// Zero is excluded and 100 is included: 0 and 100.01 throw, while 0.01 and 100 pass. A
        /// null weight makes both comparisons false, so it passes without an exception.
        /// </summary>
        public void ValidateWeightValueForPercentageAmount(decimal? newWeight)
        {
            if (newWeight <= 0.00m || newWeight > 100.00m)
            {
                throw new PXSetPropertyException(PXMessages.LocalizeFormatNoPrefix("Weight value must be in the range of {0}-{1}.", 0, 100));
            }
        }

        /// <summary>
        /// The approval record is itself checked as the account line, using its own fiscal year and
        /// ledger.
        /// </summary>
        public void CheckApproveAllocationForDependenceOnUnderlyingInfo(PXGraph graph, CWABBudgetAllocationApprove allocationApprove)
        {
            DependOnUnderlyingInfo(graph, allocationApprove, allocationApprove.FiscalYear, allocationApprove.LedgerId);
        }

        /// <summary>
        /// Every source and destination of the allocation is checked against the given year and
        /// ledger. The first dependent line throws, so the lines after it are not checked.
        /// </summary>
        public void CheckAllocationForDependenceOnUnderlyingInfo(PXGraph graph,
                                                                 int?     budgetAllocationId,
                                                                 string   fiscalYear,
                                                                 int?     ledgerId)
        {
            List<CWABBudgetAllocationSource> sources = GetBudgetAllocationSource(graph, budgetAllocationId).ToList();
            List<CWABBudgetAllocationDestination> destinations = GetBudgetAllocationDestination(graph, budgetAllocationId)
                                                                .ToList();
            sources.ForEach(source => DependOnUnderlyingInfo(graph, source, fiscalYear, ledgerId));
            destinations.ForEach(destination => DependOnUnderlyingInfo(graph, destination, fiscalYear, ledgerId));
        }

        /// <summary>
        /// Raises one generic message; the per-row errors added earlier stay on their rows for the
        /// user to review.
        /// </summary>
        public void VerifyGraphErrors(PXGraph graph)
        {
            if (graph.HasErrors())
            {
                string message = string.Format("{0} record raised at least one error. Please review the errors.", "Budget Allocation");
                throw new PXException(message);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Only the first matching budget line is inspected. The call throws when that line's
        /// extension marks it as produced from EmployeeBudget or SubledgerGroup data. If there is
        /// no matching line or no extension, the null checks let it pass silently.
        /// </summary>
        private void DependOnUnderlyingInfo(PXGraph graph,
                                            CWABBudgetAllocationAccountBase allocationBase,
                                            string fiscalYear,
                                            int?   ledgerId)
        {
            GLBudgetLine line = GetBudgetLines(graph,
                                               fiscalYear,
                                               ledgerId,
                                               allocationBase.AccountId,
                                               allocationBase.SubaccountId,
                                               allocationBase.BranchId)
                               .FirstOrDefault();
            if (line != null)
            {
                CWABGroupGlBudgetLine lineExtension = line.GetExtension<CWABGroupGlBudgetLine>();
                if ((lineExtension?.UsrCWABSourceType == "EmployeeBudget")
                 || (lineExtension?.UsrCWABSourceType == "SubledgerGroup"))
                {
                    throw new PXException("Source or Destination Account-Subaccount pairs defined in this Allocation cannot be modified. They are dependent on underlying information.");
                }
            }
        }

        /// <summary>
        /// Two lookups are made in the same year, source ledger and branch: one for the source's
        /// own account and subaccount, one for its contra account and subaccount. A missing contra
        /// pair is an error only when both contra fields are set. For example, a contra account
        /// with no contra subaccount is never checked.
        /// </summary>
        private void CheckSourceForBudgetExisting(PXGraph graph,
                                                  PXCache sourceCache,
                                                  CWABBudgetAllocationSource allocationSource,
                                                  CWABBudgetAllocation      allocation)
        {
            List<GLBudgetLine> budgetLines = GetBudgetLines(graph,
                                                            allocation.FiscalYear,
                                                            allocation.SourceLedgerId,
                                                            allocationSource.AccountId,
                                                            allocationSource.SubaccountId,
                                                            allocationSource.BranchId)
                                            .ToList();
            List<GLBudgetLine> budgetLinesPair = GetBudgetLines(graph,
                                                                allocation.FiscalYear,
                                                                allocation.SourceLedgerId,
                                                                allocationSource.ContrAccountId,
                                                                allocationSource.ContrSubaccountId,
                                                                allocationSource.BranchId)
                                                .ToList();
            if ((budgetLines.Count == 0) 
             || (allocationSource.ContrAccountId.HasValue && allocationSource.ContrSubaccountId.HasValue && budgetLinesPair.Count == 0))
            {
                RaiseCannotFoundOnBudgetsException(sourceCache, allocationSource);
            }
        }

        /// <summary>
        /// The source itself matches the filter, so two or more items means at least one other line
        /// shares its account, subaccount and branch. Nullable == treats null as equal to null, so
        /// two lines with all three fields null also count as duplicates.
        /// </summary>
        private void CheckForDuplicateSource(List<CWABBudgetAllocationSource> allocationSources,
                                             PXCache                           sourceCache,
                                             CWABBudgetAllocationSource        allocationSource)
        {
            List<CWABBudgetAllocationSource> duplicatedSources = allocationSources
                                                                .Where(s => s.AccountId == allocationSource.AccountId
                                                                         && s.SubaccountId == allocationSource.SubaccountId
                                                                         && s.BranchId == allocationSource.BranchId)
                                                                .ToList();
            if (duplicatedSources.HasAtLeastTwoItems())
            {
                duplicatedSources.ForEach(
                    source => 
                        RaiseDuplicateSourceException(sourceCache, source));
            }
        }

        /// <summary>
        /// Uses the same matching rule as sources, including null-equals-null, but raises the
        /// destination message.
        /// </summary>
        private void CheckForDuplicateDestination(List<CWABBudgetAllocationDestination> allocationDestinations,
                                                  PXCache                      sourceCache,
                                                  CWABBudgetAllocationDestination destination)
        {
            List<CWABBudgetAllocationDestination> duplicatedDestinations = allocationDestinations
                                                                .Where(s => s.AccountId == destination.AccountId
                                                                         && s.SubaccountId == destination.SubaccountId
                                                                         && s.BranchId == destination.BranchId)
                                                                .ToList();
            if (duplicatedDestinations.HasAtLeastTwoItems())
            {
                duplicatedDestinations.ForEach(
                    source => 
                        RaiseDuplicateDestinationException(sourceCache, source));
            }
        }

        /// <summary>
        /// Returns every source row of the allocation. Callers materialize the result with ToList
        /// before iterating.
        /// </summary>
        private IEnumerable<CWABBudgetAllocationSource> GetBudgetAllocationSource(PXGraph graph, int? budgetAllocationId)
        {
            return SelectFrom<CWABBudgetAllocationSource>
                   .Where<CWABBudgetAllocationSource.budgetAllocationId.IsEqual<@P.AsInt>>
                   .View.Select(graph, budgetAllocationId).FirstTableItems;
        }

        /// <summary>
        /// Returns every destination row of the allocation, in the same way as the source query.
        /// </summary>
        private IEnumerable<CWABBudgetAllocationDestination> GetBudgetAllocationDestination(PXGraph graph,
                                                                                            int?     budgetAllocationId)
        {
            return SelectFrom<CWABBudgetAllocationDestination>
                  .Where<CWABBudgetAllocationDestination.budgetAllocationId.IsEqual<@P.AsInt>>
                  .View.Select(graph, budgetAllocationId).FirstTableItems;
        }

        /// <summary>
        /// The Select arguments follow the order of the Where clause (year, ledger, branch,
        /// account, sub), not the order of this method's parameters. If the conditions are
        /// reordered, the arguments must be reordered to match.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetBudgetLines(PXGraph graph,
                                                         string  fiscalYear,
                                                         int?    ledgerId,
                                                         int?    accountId,
                                                         int?    subId,
                                                         int?    branchId)
        {
            return SelectFrom<GLBudgetLine>
                  .Where<GLBudgetLine.finYear.Equal<@P.AsString>
                     .And<GLBudgetLine.ledgerID.Equal<@P.AsInt>>
                     .And<GLBudgetLine.branchID.Equal<@P.AsInt>>
                     .And<GLBudgetLine.accountID.Equal<@P.AsInt>>
                     .And<GLBudgetLine.subID.IsEqual<@P.AsInt>>>
                  .View.Select(graph, fiscalYear, ledgerId, branchId, accountId, subId).FirstTableItems;
        }

        /// <summary>
        /// Uses error level Error on the weight field and passes the current weight as the field
        /// value shown with the error.
        /// </summary>
        private void RaiseSumOfDestsinationMustBe100Exception(PXCache cache, CWABBudgetAllocationDestination destination)
        {
            cache.RaiseException<CWABBudgetAllocationDestination.weight>(destination,
                                                                         "The total percentage for destination Budget Ledger Accounts must equal 100%.",
                                                                         destination.Weight,
                                                                         PXErrorLevel.Error);
        }

        /// <summary>
        /// Marks the whole row with RowError, anchored on the account field.
        /// </summary>
        private void RaiseDuplicateSourceException(PXCache cache, CWABBudgetAllocationSource source)
        {
            cache.RaiseException<CWABBudgetAllocationSource.accountId>(
                source,
                "Account-Sub combination can not be included into several source lines.",
                errorLevel:
                PXErrorLevel.RowError);
        }

        /// <summary>
        /// Uses RowError on the destination's account field, like the source duplicate error.
        /// </summary>
        private void RaiseDuplicateDestinationException(PXCache cache, CWABBudgetAllocationDestination source)
        {
            cache.RaiseException<CWABBudgetAllocationDestination.accountId>(
                source,
                "These Allocation destinations have identical accounts settings. Probably, they should be merged.",
                errorLevel:
                PXErrorLevel.RowError);
        }

        /// <summary>
        /// Takes object but always targets CWABBudgetAllocationSource.accountId, so the cache and
        /// row must be for sources.
        /// </summary>
        private void RaiseCannotFoundOnBudgetsException(PXCache cache, object source)
        {
            cache.RaiseException<CWABBudgetAllocationSource.accountId>(
                source,
                "Account-Subaccount pair cannot found on Budgets. Allocation is not possible.",
                errorLevel:
                PXErrorLevel.RowError);
        }
        #endregion
    }
}
