/*
 * Adds an employee budget id to the shared sub-entity members.
 */
namespace AdvancedBudget.CW.Bases.Interfaces
{
    public interface IEmployeeBudgetSubEntity : ISubEntityBase
    {
        int? EmployeeBudgetId { get; set; }
    }
}
