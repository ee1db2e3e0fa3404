/*
 * Reads a named field from a row of one BudgetObjectType.
 */
namespace AdvancedBudget.Expressions.Interfaces
{
    public interface IRetrieval
    {
        BudgetObjectType BudgetObjectType { get; }
        object Retrieve(string fieldName, object row);
    }
}
