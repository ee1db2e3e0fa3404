/*
 * Checks a budget copy: the mandatory target ledger, year and balance type, the lines to copy,
 * each individual line, and the target year.
 */
using PX.Data;
using PX.Objects.GL;
using System.Collections.Generic;
using AdvancedBudget.CW.Graphs;

namespace AdvancedBudget.CW.Validators.Interfaces
{
	public interface ICopyBudgetValidator
	{
		void ValidateMandatoryFields(PXCache cache, int? copyLedgerId, 
			string copyFiscalYear, string ledgerBalanceType);

		void ValidateCopyBudget(IEnumerable<GLBudgetLine> budgetAllocations);

		void ValidateBudgetLine(CWABCopyBudgetProcess graph, GLBudgetLine budgetLine);

		void ValidateCopyToYear(CWABCopyBudgetProcess graph, GLBudgetLine budgetLine);
	}
}
