/*
 * Name node that splits a formula name into an object type and a field name. When evaluated, it
 * hands itself to the budget context, which reads the value for the row.
 */
using System.Collections.Generic;
using AdvancedBudget.GL.CacheExtensions;
using PX.Common.Parser;

namespace AdvancedBudget.Expressions
{
    public class BudgetNameNode : NameNode
    {
        public BudgetObjectType ObjectName { get; private set; }
        public string FieldName { get; private set; }

        public BudgetNameNode(ExpressionNode node, string name, ExpressionContext context) : base(node, name, context)
        {
            // A name with exactly two parts selects an object, matched without regard to case:
            // "payRate.Amount" gives PayRate and Amount. A name with one part, or with three or
            // more, becomes an EmployeeBudget field as a whole.
            string[] names = Name.Split(new char[] {'.'});
            if (names.Length == 2)
            {
                ProcessCommonEntity(names);
            }
            else
            {
                ObjectName = BudgetObjectType.EmployeeBudget;
                FieldName = Name;
            }
        }

        private void ProcessCommonEntity(IReadOnlyList<string> names)
        {
            // Throws ArgumentException when the prefix is not a member of BudgetObjectType.
            ObjectName = (BudgetObjectType) System.Enum.Parse(typeof(BudgetObjectType), names[0], true);
            FieldName = names[1];
        }

        public override object Eval(object row)
        {
            return ((BudgetExpressionContext) context).Evaluate(this, row);
        }
    }
}
