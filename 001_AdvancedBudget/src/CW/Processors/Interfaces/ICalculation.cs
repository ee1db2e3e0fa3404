/*
 * Computes one employee budget amount for a financial period from overlapping pay rates and
 * optional bonuses. Type lists the type strings an implementation answers to, and Graph can only
 * be set.
 */
using System.Collections.Generic;
using AdvancedBudget.CW.DAC;
using PX.Data;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors.Interfaces
{
	public interface ICalculation
	{
		List<string> Type { get; }
		PXGraph Graph { set; }

		decimal? Calculate(CWABEmployeeBudget employeeBudget, FinPeriod finPeriod, List<CWABEmployeeBudgetPayRate> intersects,
			int? subaccountId, int? branchId, List<CWABEmployeeBudgetBonus> bonusIntersects = null,
			int? daysPerYear = null);
	}
}
