/*
 * Serves only as a source of names: ExpressionControl reads these nine property names by
 * reflection and offers them as "[EmployeeBudget.Name]" entries, so renaming a property changes
 * which references the editor offers.
 */
namespace SolraRa.DataViews
{
  public class EmployeeBudget
  {
    public virtual decimal? ContractedFte { get; set; }

    public virtual decimal? ExpectedFte { get; set; }

    public virtual int? ExpectedHours { get; set; }

    public virtual decimal? TotalSalary { get; set; }

    public virtual decimal? OvertimeHourlyAmount { get; set; }

    public virtual decimal? OvertimeAnnualAmount { get; set; }

    public virtual decimal? TotalIncomeAmount { get; set; }

    public virtual decimal? RemainingFte { get; set; }

    public virtual int? RemainingHours { get; set; }
  }
}
