/*
 * Expression context used by budget name nodes. Each BudgetNameNode's Eval casts its context to
 * this type, which passes the node's object type and field name on to the engine.
 */
using PX.Common.Parser;

namespace AdvancedBudget.Expressions
{
    public class BudgetExpressionContext : ExpressionContext
    {
        private readonly BudgetEngine commissionEngine;

        public BudgetExpressionContext(BudgetEngine commissionEngine)
        {
            this.commissionEngine = commissionEngine;
        }

        public object Evaluate(BudgetNameNode node, object row)
        {
            return commissionEngine.Evaluate(node.ObjectName, node.FieldName, row);
        }
    }
}
