/*
 * Returns an IRetrieval, selected either by BudgetObjectType or by CLR Type.
 */
using System;
using AdvancedBudget.Expressions;

namespace AdvancedBudget.Expressions.Interfaces
{
    public interface IRetrievalFactory
    {
        IRetrieval GetRetrieval(BudgetObjectType type);

        IRetrieval GetRetrieval(Type type);
    }
}
