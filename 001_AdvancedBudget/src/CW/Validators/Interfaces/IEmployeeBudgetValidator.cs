/*
 * Checks employee budget data: the dates of pay rates, bonuses and subaccount splits, bonus split
 * percentages, and date order. It also checks salary split amounts against the budget and
 * per-period split percentages.
 */
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.DAC;
using PX.Data;
using System.Collections.Generic;

namespace AdvancedBudget.CW.Validators.Interfaces
{
	public interface IEmployeeBudgetValidator
	{
		void ValidatePayRateDates(List<CWABEmployeeBudgetPayRate> payRates, PXCache cache);

		void ValidateBonusDates(List<CWABEmployeeBudgetBonus> bonuses, PXCache cache);

		void ValidateSubaccountSplitDates(List<ISubDateEntityBase> subaccountSplits, PXCache cache);

		void ValidateBonusSplitPercentage(List<CWABEmployeeBudgetBonusSplit> bonusSplits, PXCache cache);

		void ValidateDateOrder(IDateEntityBase dateEntity, PXCache cache);

		void VerifyExpectedSalarySplitAmount(List<CWABEmployeeBudgetSalarySplit> salarySplits, CWABEmployeeBudget employeeBudget, PXCache cache);

		/// <summary>
		/// fieldNbr is a plain int that selects which period field of the distribution details is
		/// checked.
		/// </summary>
		void ValidateSalarySplitPeriodPercentage(IEnumerable<CWABEmployeeBudgetDistributionDetail> salarySplitPeriods,
			List<CWABEmployeeBudgetSalarySplit> salarySplit, int fieldNbr, PXCache cache);

		void VerifyGraphErrors(PXGraph graph);
	}
}
