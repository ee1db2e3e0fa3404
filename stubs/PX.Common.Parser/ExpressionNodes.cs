// Stand-in for the ERP host: the formula language's nodes (evaluated against a row) and their operators.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PX.Common.Parser
{
    public abstract class ExpressionNode
    {
        public abstract object Eval(object row);
    }

    public class ConstNode : ExpressionNode
    {
        public object Value { get; }
        public ConstNode(object value) { Value = value; }
        public override object Eval(object row) => Value;
    }

    /// <summary>A field or parameter reference; its value comes from the context.</summary>
    public class NameNode : ExpressionNode
    {
        protected ExpressionContext context;
        public ExpressionNode Parent { get; }
        public string Name { get; }
        public bool IsParameter { get; set; }
        /// <summary>The aggregate function this name stands inside, if any.</summary>
        public AggregateNode Aggregate { get; set; }

        public NameNode(ExpressionNode node, string name, ExpressionContext context)
        {
            Parent = node;
            Name = name;
            this.context = context;
        }

        public override object Eval(object row) => context.GetValue(this, row);
    }

    public class UnaryNode : ExpressionNode
    {
        public string Operator { get; }
        public ExpressionNode Operand { get; }
        public UnaryNode(string op, ExpressionNode operand) { Operator = op; Operand = operand; }

        public override object Eval(object row)
        {
            object v = Operand.Eval(row);
            if (v == null) return null;
            switch (Operator)
            {
                case "-": return -Values.ToDecimal(v);
                case "+": return Values.ToDecimal(v);
                default: return !Values.ToBool(v);
            }
        }
    }

    public class BinaryNode : ExpressionNode
    {
        public string Operator { get; }
        public ExpressionNode Left { get; }
        public ExpressionNode Right { get; }
        public BinaryNode(string op, ExpressionNode left, ExpressionNode right) { Operator = op; Left = left; Right = right; }

        public override object Eval(object row)
        {
            if (Operator == "&&") return Values.ToBool(Left.Eval(row)) && Values.ToBool(Right.Eval(row));
            if (Operator == "||") return Values.ToBool(Left.Eval(row)) || Values.ToBool(Right.Eval(row));
            object l = Left.Eval(row), r = Right.Eval(row);
            switch (Operator)
            {
                case "=": return Values.Compare(l, r) == 0;
                case "<>": return Values.Compare(l, r) != 0;
                case "<": return l != null && r != null && Values.Compare(l, r) < 0;
                case ">": return l != null && r != null && Values.Compare(l, r) > 0;
                case "<=": return l != null && r != null && Values.Compare(l, r) <= 0;
                case ">=": return l != null && r != null && Values.Compare(l, r) >= 0;
            }
            if (Operator == "+" && (l is string || r is string)) return Values.ToText(l) + Values.ToText(r);
            if (l == null || r == null) return null;
            if (Operator == "+" && l is DateTime dl) return dl.AddDays((double)Values.ToDecimal(r));
            if (Operator == "-" && l is DateTime d1)
                return r is DateTime d2 ? (object)(decimal)(d1 - d2).TotalDays : d1.AddDays(-(double)Values.ToDecimal(r));
            decimal a = Values.ToDecimal(l), b = Values.ToDecimal(r);
            switch (Operator)
            {
                case "+": return a + b;
                case "-": return a - b;
                case "*": return a * b;
                case "/": if (b == 0) throw new ParserException("Division by zero."); return a / b;
                case "%": if (b == 0) throw new ParserException("Division by zero."); return a % b;
            }
            throw new ParserException($"Unknown operator '{Operator}'.");
        }
    }

    public class FunctionNode : ExpressionNode
    {
        protected ExpressionContext context;
        public string Name { get; }
        public List<ExpressionNode> Arguments { get; } = new List<ExpressionNode>();

        public FunctionNode(string name, ExpressionContext context) { Name = name; this.context = context; }

        public override object Eval(object row) => context.CallFunction(Name, Arguments, row);
    }

    /// <summary>
    /// Sum/Avg/Count/Min/Max. Over a row that is a set of rows (IEnumerable, not a string) the argument is
    /// evaluated for each of them; over a single row it is that row's value (Count gives 1).
    /// Min/Max with several arguments give the smallest/largest argument.
    /// </summary>
    public class AggregateNode : FunctionNode
    {
        public AggregateNode(string name, ExpressionContext context) : base(name, context) { }

        public override object Eval(object row)
        {
            string fn = Name.ToUpperInvariant();
            if (Arguments.Count > 1 && (fn == "MIN" || fn == "MAX"))
                return context.CallFunction(Name, Arguments, row);
            IEnumerable<object> rows = row is IEnumerable set && !(row is string) && !(row is IDictionary)
                ? set.Cast<object>() : new[] { row };
            var arg = Arguments.Count > 0 ? Arguments[0] : null;
            var values = rows.Select(r => arg?.Eval(r)).ToList();
            if (fn == "COUNT") return (decimal)(arg == null ? values.Count : values.Count(v => v != null));
            var present = values.Where(v => v != null).ToList();
            if (present.Count == 0) return fn == "SUM" ? (object)0m : null;
            switch (fn)
            {
                case "SUM": return present.Sum(Values.ToDecimal);
                case "AVG": return present.Average(Values.ToDecimal);
                case "MIN": return present.Aggregate((x, y) => Values.Compare(x, y) <= 0 ? x : y);
                case "MAX": return present.Aggregate((x, y) => Values.Compare(x, y) >= 0 ? x : y);
            }
            throw new ParserException($"Unknown aggregate '{Name}'.");
        }
    }

    /// <summary>Conversions and comparison shared by the operators and functions.</summary>
    public static class Values
    {
        public static bool IsNumber(object v) =>
            v is decimal || v is int || v is long || v is short || v is byte || v is double || v is float || v is uint || v is ulong || v is ushort || v is sbyte;

        public static decimal ToDecimal(object v)
        {
            switch (v)
            {
                case null: return 0m;
                case decimal d: return d;
                case bool b: return b ? 1m : 0m;
                case string s:
                    if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var r)) return r;
                    throw new ParserException($"Cannot convert '{s}' to a number.");
                case DateTime _:
                    throw new ParserException($"Cannot convert the date '{v}' to a number.");
            }
            if (IsNumber(v)) return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            throw new ParserException($"Cannot convert '{v}' to a number.");
        }

        public static bool ToBool(object v)
        {
            switch (v)
            {
                case null: return false;
                case bool b: return b;
                case string s:
                    if (bool.TryParse(s, out var r)) return r;
                    return ToDecimal(s) != 0;
            }
            return ToDecimal(v) != 0;
        }

        public static string ToText(object v) =>
            v == null ? string.Empty : v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();

        public static DateTime ToDate(object v)
        {
            if (v is DateTime d) return d;
            if (v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var r)) return r;
            throw new ParserException($"Cannot convert '{v}' to a date.");
        }

        /// <summary>Nulls first; numbers by value; dates; otherwise text, ignoring case.</summary>
        public static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if ((IsNumber(a) || a is bool) && (IsNumber(b) || b is bool)) return ToDecimal(a).CompareTo(ToDecimal(b));
            if (IsNumber(a) && b is string sb && decimal.TryParse(sb, NumberStyles.Float, CultureInfo.InvariantCulture, out var nb)) return ToDecimal(a).CompareTo(nb);
            if (IsNumber(b) && a is string sa && decimal.TryParse(sa, NumberStyles.Float, CultureInfo.InvariantCulture, out var na)) return na.CompareTo(ToDecimal(b));
            if (a is DateTime || b is DateTime) return ToDate(a).CompareTo(ToDate(b));
            return string.Compare(ToText(a), ToText(b), StringComparison.OrdinalIgnoreCase);
        }
    }
}
