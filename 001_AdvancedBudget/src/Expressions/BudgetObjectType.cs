/*
 * Kinds of budget records whose fields an IRetrieval reads.
 */
namespace AdvancedBudget.Expressions
{
    public enum BudgetObjectType
    {
        PayRate,
        VariableAssumption,
        EpEmployee,
        BudgetBonus,
        HoursPerYear,
        EmployeeBudget,
        MasterFinPeriod
    }
}
