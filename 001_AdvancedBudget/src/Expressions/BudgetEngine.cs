/*
 * Resolves a formula name to a value: it asks the retrieval factory for the retrieval registered
 * for the object type, and that retrieval reads the named field for the row.
 * BudgetExpressionContext calls Evaluate for every name node.
 */
using AdvancedBudget.Expressions.Interfaces;
using AdvancedBudget.GL.CacheExtensions;
using PX.Common.Parser;

namespace AdvancedBudget.Expressions
{
    public sealed class BudgetEngine
    {
        private readonly IRetrievalFactory retrievalFactory;

        public BudgetEngine(IRetrievalFactory retrievalFactory)
        {
            this.retrievalFactory = retrievalFactory;
        }

        public object Evaluate(BudgetObjectType objectName, string fieldName, object row)
        {
            var retrieval = retrievalFactory.GetRetrieval(objectName);
            return retrieval.Retrieve(fieldName, row);
        }
    }
}
