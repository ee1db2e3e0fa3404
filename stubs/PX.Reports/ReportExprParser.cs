// Stand-in for the ERP host: the report formula parser, which checks every name against a report's tables and parameters.
using System;
using System.Collections;
using PX.Common.Parser;
using PX.Reports.Controls;

namespace PX.Reports.Parser
{
    public class ReportAggregateNode : AggregateNode
    {
        private static readonly string[] Names = { "Sum", "Avg", "Count", "Min", "Max" };

        public ReportAggregateNode(string name, ExpressionContext context) : base(name, context) { }

        public static bool IsAggregate(string name) =>
            name != null && Array.Exists(Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }

    public class ReportExprContext : ExpressionContext
    {
        public Report Report { get; }
        public ReportExprContext(Report report) { Report = report; }

        /// <summary>Parameters take their value from the report; fields come from the row.</summary>
        public override object GetValue(NameNode node, object row)
        {
            if (node.IsParameter || (node.Name.IndexOf('.') < 0 && Report?.Parameters[node.Name] != null && !(row is IDictionary d && d.Contains(node.Name))))
                return Report?.Parameters[node.Name]?.Value;
            return base.GetValue(node, row);
        }
    }

    public class ReportExprParser : ExpressionParser
    {
        private readonly Report report;
        private readonly bool isAggregate;

        public ReportExprParser(string text, Report report, bool isAggregate = false) : base(text)
        {
            this.report = report ?? new Report();
            this.isAggregate = isAggregate;
        }

        protected override ExpressionContext CreateContext() => new ReportExprContext(report);

        protected override NameNode CreateNameNode(ExpressionNode node, string tokenString) => new NameNode(node, tokenString, Context);

        protected override bool IsAggregate(string nodeName) => ReportAggregateNode.IsAggregate(nodeName);

        protected override FunctionNode CreateFunctionNode(string name, bool aggregate) =>
            aggregate ? new ReportAggregateNode(name, Context) : base.CreateFunctionNode(name, false);

        /// <summary>
        /// "Table.Field" must name a field of a report table; "@Name" a report parameter; a bare name a
        /// parameter. In an aggregate formula (isAggregate) every field must stand inside an aggregate function.
        /// </summary>
        protected override void ValidateName(NameNode node, string tokenString)
        {
            if (node.IsParameter)
            {
                if (report.Parameters[tokenString] == null) throw new ParserException($"Unknown parameter '@{tokenString}'.");
                return;
            }
            int dot = tokenString.IndexOf('.');
            if (dot < 0)
            {
                if (report.Parameters[tokenString] == null) throw new ParserException($"Unknown name '{tokenString}'.");
                return;
            }
            string tableName = tokenString.Substring(0, dot), fieldName = tokenString.Substring(dot + 1);
            var table = report.Tables[tableName];
            if (table == null) throw new ParserException($"Unknown table '{tableName}' in '{tokenString}'.");
            if (table.Fields[fieldName] == null) throw new ParserException($"The table '{table.Name}' has no field '{fieldName}'.");
            if (isAggregate && node.Aggregate == null)
                throw new ParserException($"The field '{tokenString}' must be used inside an aggregate function.");
        }

        public static object ParseFormulaPanel(string formula, Report report, bool isAggregate)
        {
            return new ReportExprParser(formula, report, isAggregate).Parse();
        }
    }
}
