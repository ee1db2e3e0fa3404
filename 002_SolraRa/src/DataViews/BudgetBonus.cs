/*
 * Holds no logic; ExpressionControl reflects on its four properties to list BudgetBonus fields for
 * formulas.
 */
using System;

namespace SolraRa.DataViews
{
  public class BudgetBonus
  {
    #region Generic

    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public virtual int? EmployeeBudgetId { get; set; }

    public virtual decimal? AnnualAmount { get; set; }
    #endregion
  }
}
