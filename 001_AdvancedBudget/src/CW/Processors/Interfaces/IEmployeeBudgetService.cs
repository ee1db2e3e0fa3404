/*
 * Recomputes the derived amounts of an employee budget: remaining and expected values, salary and
 * overtime split FTE and hours, pay rate amount details, and salary, bonus and overtime totals.
 * Each Update method returns the type of its first argument.
 */
using AdvancedBudget.CW.DAC;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors.Interfaces
{
	public interface IEmployeeBudgetService
	{
		CWABEmployeeBudget UpdateRemainingAmounts(CWABEmployeeBudget employeeBudget);

		CWABEmployeeBudget UpdateExpectedAmounts(CWABEmployeeBudget employeeBudget, string fiscalYear);

		CWABEmployeeBudgetSalarySplit UpdateSalarySplitFte(CWABEmployeeBudgetSalarySplit salarySplit, CWABEmployeeBudget employeeBudget);

		CWABEmployeeBudgetOvertimeSplit UpdateOvertimeSplitFteHours(CWABEmployeeBudgetOvertimeSplit overtimeSplit,
			CWABEmployeeBudget employeeBudget);

		CWABEmployeeBudgetPayRate UpdateAmountDetails(CWABEmployeeBudgetPayRate payRate, CWABEmployeeBudget employeeBudget);

		CWABEmployeeBudget UpdateTotalSalary(CWABEmployeeBudget employeeBudget);

		CWABEmployeeBudget UpdateTotalBonus(CWABEmployeeBudget employeeBudget);

		CWABEmployeeBudget UpdateOvertimeAmountDetails(CWABEmployeeBudget employeeBudget);

		CWABEmployeeBudget UpdateOvertimeTotalAmounts(CWABEmployeeBudget employeeBudget);

		/// <summary>
		/// Returns one period's amount for a type string, narrowed by subaccount and branch. These
		/// are the same inputs ICalculation.Calculate receives.
		/// </summary>
		decimal? CalculatePeriodAmount(CWABEmployeeBudget employeeBudget, FinPeriod finPeriod, string type,
			int? subaccountId, int? branchId);
	}
}
