/*
 * ExpressionControl reflects on this type: its six property names, sorted, become the
 * "[PayRate.Name]" entries listed in the formula editor.
 */
using System;

namespace SolraRa.DataViews
{
  public class PayRate
  {
    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public virtual decimal? FteAmount { get; set; }

    public virtual decimal? SalaryPerTier { get; set; }

    public virtual decimal? HourlyAmount { get; set; }

    public virtual decimal? AnnualAmount { get; set; }
  }
}
