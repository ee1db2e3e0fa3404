/*
 * Checks budget allocations: their source and destination lines, the destination percentages,
 * single weight values, and whether an allocation or its approval depends on underlying budget
 * data. Every method returns void.
 */
using AdvancedBudget.CW.DAC;
using PX.Data;
using System.Collections.Generic;

namespace AdvancedBudget.CW.Validators.Interfaces
{
	public interface IBudgetAllocationValidator
	{
		void VerifyGraphErrors(PXGraph graph);

		void ValidateBudgetAllocationSource(PXGraph graph, List<CWABBudgetAllocationSource> allocationSources, CWABBudgetAllocation allocation, PXCache sourceCache);

		void ValidateBudgetAllocationDestination(PXGraph graph, List<CWABBudgetAllocationDestination> allocationDestinations, CWABBudgetAllocation allocation, PXCache sourceCache);

		void ValidatePercentageOnAllocationDestination(List<CWABBudgetAllocationDestination> allocationDestinations, PXCache sourceCache);

		/// <summary>
		/// Takes a single nullable weight. CWABBudgetAllocationDestination.ValueForWeight holds a
		/// message with a {0}-{1} range.
		/// </summary>
		void ValidateWeightValueForPercentageAmount(decimal? weight);

		void CheckAllocationForDependenceOnUnderlyingInfo(PXGraph graph, int? budgetAllocationId, string fiscalYear, int? ledgerId);
		void CheckApproveAllocationForDependenceOnUnderlyingInfo(PXGraph graph, CWABBudgetAllocationApprove allocationApprove);
	}
}
