/*
 * Parses budget formulas with the platform expression parser, plugging in name nodes that read
 * budget data and a context built around a BudgetEngine. Parse is the entry point: it parses the
 * text and then evaluates it against a single row.
 */
using AdvancedBudget.Expressions.Interfaces;
using CommonServiceLocator;
using PX.Common.Parser;
using PX.Reports.Parser;

namespace AdvancedBudget.Expressions
{
    public class BudgetExpressionParser : ExpressionParser
    {
        private BudgetExpressionParser(string text) : base(text)
        {
        }

        protected override ExpressionContext CreateContext()
        {
            var expressionRetrievalFactory = ServiceLocator.Current?.GetInstance<IRetrievalFactory>();
            return new BudgetExpressionContext(new BudgetEngine(expressionRetrievalFactory));
        }

        protected override NameNode CreateNameNode(ExpressionNode node, string tokenString)
        {
            return new BudgetNameNode(node, tokenString, Context);
        }

        /// <summary>
        /// Left empty, so the parser accepts any name. An unknown object prefix fails only when the
        /// BudgetNameNode constructor parses it, which happens while parsing.
        /// </summary>
        protected override void ValidateName(NameNode node, string tokenString)
        {
        }

        protected override bool IsAggregate(string nodeName)
        {
            return ReportAggregateNode.IsAggregate(nodeName);
        }

        public static object Parse(string formula, object row)
        {
            // A leading '=' is optional, so "=PayRate.Rate" and "PayRate.Rate" parse the same way.
            // The formula must not be null.
            if (formula.StartsWith("="))
            {
                formula = formula.Substring(1);
            }
            var parsedNode = new BudgetExpressionParser(formula).Parse();
            return parsedNode.Eval(row);
        }
    }
}
