// Stand-in for the ERP host: the formula context (name values from a row, the built-in functions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace PX.Common.Parser
{
    public class ExpressionContext
    {
        private sealed class Fn
        {
            public int Min, Max;
            public Func<object[], object> Body;
        }

        private static readonly Dictionary<string, Fn> Functions = new Dictionary<string, Fn>(StringComparer.OrdinalIgnoreCase);

        private static void Def(string name, int min, int max, Func<object[], object> body) =>
            Functions[name] = new Fn { Min = min, Max = max, Body = body };

        static ExpressionContext()
        {
            // Conversion
            Def("CStr", 1, 1, a => Values.ToText(a[0]));
            Def("CInt", 1, 1, a => a[0] == null ? null : (object)(int)Math.Round(Values.ToDecimal(a[0]), MidpointRounding.AwayFromZero));
            Def("CDec", 1, 1, a => a[0] == null ? null : (object)Values.ToDecimal(a[0]));
            Def("CDbl", 1, 1, a => a[0] == null ? null : (object)(double)Values.ToDecimal(a[0]));
            Def("CBool", 1, 1, a => Values.ToBool(a[0]));
            Def("CDate", 1, 1, a => a[0] == null ? null : (object)Values.ToDate(a[0]));
            // Text
            Def("Len", 1, 1, a => (decimal)Values.ToText(a[0]).Length);
            Def("Left", 2, 2, a => { var s = Values.ToText(a[0]); return s.Substring(0, Clamp(a[1], s.Length)); });
            Def("Right", 2, 2, a => { var s = Values.ToText(a[0]); int n = Clamp(a[1], s.Length); return s.Substring(s.Length - n); });
            Def("Substring", 2, 3, a =>
            {
                var s = Values.ToText(a[0]);
                int start = Clamp(a[1], s.Length);
                return a.Length > 2 ? s.Substring(start, Clamp(a[2], s.Length - start)) : s.Substring(start);
            });
            Def("Concat", 1, 32, a => string.Concat(a.Select(Values.ToText)));
            Def("UCase", 1, 1, a => Values.ToText(a[0]).ToUpperInvariant());
            Def("LCase", 1, 1, a => Values.ToText(a[0]).ToLowerInvariant());
            Def("Trim", 1, 1, a => Values.ToText(a[0]).Trim());
            Def("Replace", 3, 3, a => Values.ToText(a[0]).Replace(Values.ToText(a[1]), Values.ToText(a[2])));
            Def("InStr", 2, 2, a => (decimal)Values.ToText(a[0]).IndexOf(Values.ToText(a[1]), StringComparison.OrdinalIgnoreCase));
            Def("PadLeft", 2, 3, a => Values.ToText(a[0]).PadLeft((int)Values.ToDecimal(a[1]), a.Length > 2 ? Values.ToText(a[2]).FirstOrDefault() : ' '));
            Def("PadRight", 2, 3, a => Values.ToText(a[0]).PadRight((int)Values.ToDecimal(a[1]), a.Length > 2 ? Values.ToText(a[2]).FirstOrDefault() : ' '));
            Def("Format", 1, 32, a => string.Format(CultureInfo.InvariantCulture, Values.ToText(a[0]), a.Skip(1).ToArray()));
            // Math
            Def("Abs", 1, 1, a => a[0] == null ? null : (object)Math.Abs(Values.ToDecimal(a[0])));
            Def("Round", 1, 2, a => a[0] == null ? null : (object)Math.Round(Values.ToDecimal(a[0]), a.Length > 1 ? (int)Values.ToDecimal(a[1]) : 0, MidpointRounding.AwayFromZero));
            Def("Floor", 1, 1, a => a[0] == null ? null : (object)Math.Floor(Values.ToDecimal(a[0])));
            Def("Ceiling", 1, 1, a => a[0] == null ? null : (object)Math.Ceiling(Values.ToDecimal(a[0])));
            Def("Truncate", 1, 1, a => a[0] == null ? null : (object)Math.Truncate(Values.ToDecimal(a[0])));
            Def("Sign", 1, 1, a => (decimal)Math.Sign(Values.ToDecimal(a[0])));
            Def("Pow", 2, 2, a => (decimal)Math.Pow((double)Values.ToDecimal(a[0]), (double)Values.ToDecimal(a[1])));
            Def("Sqrt", 1, 1, a => (decimal)Math.Sqrt((double)Values.ToDecimal(a[0])));
            Def("Min", 2, 32, a => a.Where(v => v != null).Aggregate((x, y) => Values.Compare(x, y) <= 0 ? x : y));
            Def("Max", 2, 32, a => a.Where(v => v != null).Aggregate((x, y) => Values.Compare(x, y) >= 0 ? x : y));
            // Date/Time
            Def("Now", 0, 0, a => DateTime.Now);
            Def("Today", 0, 0, a => DateTime.Today);
            Def("Year", 1, 1, a => (decimal)Values.ToDate(a[0]).Year);
            Def("Month", 1, 1, a => (decimal)Values.ToDate(a[0]).Month);
            Def("Day", 1, 1, a => (decimal)Values.ToDate(a[0]).Day);
            Def("DayOfWeek", 1, 1, a => (decimal)(int)Values.ToDate(a[0]).DayOfWeek);
            Def("AddDays", 2, 2, a => Values.ToDate(a[0]).AddDays((double)Values.ToDecimal(a[1])));
            Def("AddMonths", 2, 2, a => Values.ToDate(a[0]).AddMonths((int)Values.ToDecimal(a[1])));
            Def("AddYears", 2, 2, a => Values.ToDate(a[0]).AddYears((int)Values.ToDecimal(a[1])));
            Def("DateDiff", 3, 3, a => DateDiff(Values.ToText(a[0]), Values.ToDate(a[1]), Values.ToDate(a[2])));
            // Other (IIf, Switch and IsNull evaluate lazily, see CallFunction)
            Def("IIf", 3, 3, null);
            Def("Switch", 2, 64, null);
            Def("IsNull", 2, 2, null);
            Def("IsNullOrEmpty", 1, 1, a => string.IsNullOrEmpty(a[0] as string ?? a[0]?.ToString()));
        }

        private static int Clamp(object n, int max) => Math.Max(0, Math.Min(max, (int)Values.ToDecimal(n)));

        private static decimal DateDiff(string unit, DateTime a, DateTime b)
        {
            switch (unit.ToLowerInvariant())
            {
                case "d": case "day": case "days": return (decimal)Math.Floor((b - a).TotalDays);
                case "m": case "month": case "months": return (b.Year - a.Year) * 12 + b.Month - a.Month;
                case "y": case "year": case "years": return b.Year - a.Year;
                case "h": case "hour": case "hours": return (decimal)Math.Floor((b - a).TotalHours);
                default: throw new ParserException($"Unknown DateDiff unit '{unit}'.");
            }
        }

        public virtual bool HasFunction(string name) => Functions.ContainsKey(name);

        public virtual void CheckArguments(string name, int count, bool aggregate)
        {
            if (aggregate)
            {
                if (count == 0 && !string.Equals(name, "Count", StringComparison.OrdinalIgnoreCase))
                    throw new ParserException($"The function '{name}' needs an argument.");
                return;
            }
            var fn = Functions[name];
            if (count < fn.Min || count > fn.Max)
                throw new ParserException(fn.Min == fn.Max
                    ? $"The function '{name}' takes {fn.Min} argument(s), not {count}."
                    : $"The function '{name}' takes {fn.Min} to {fn.Max} arguments, not {count}.");
        }

        public virtual object CallFunction(string name, IList<ExpressionNode> args, object row)
        {
            switch (name.ToUpperInvariant())
            {
                case "IIF": return Values.ToBool(args[0].Eval(row)) ? args[1].Eval(row) : args[2].Eval(row);
                case "ISNULL": return args[0].Eval(row) ?? args[1].Eval(row);
                case "SWITCH":
                    for (int i = 0; i + 1 < args.Count; i += 2)
                        if (Values.ToBool(args[i].Eval(row))) return args[i + 1].Eval(row);
                    return args.Count % 2 == 1 ? args[args.Count - 1].Eval(row) : null;
            }
            if (!Functions.TryGetValue(name, out var fn)) throw new ParserException($"Unknown function '{name}'.");
            return fn.Body(args.Select(a => a.Eval(row)).ToArray());
        }

        /// <summary>
        /// The value of a name on a row: a dictionary entry under the whole name (or its last part), or the
        /// row's property/field named by the last part of the name ("PayRate.AnnualAmount" → AnnualAmount).
        /// </summary>
        public virtual object GetValue(NameNode node, object row)
        {
            if (row == null) return null;
            string name = node.Name;
            string last = name.Substring(name.LastIndexOf('.') + 1);
            if (row is IDictionary dict)
            {
                if (dict.Contains(name)) return dict[name];
                if (dict.Contains(last)) return dict[last];
                throw new ParserException($"The row has no value named '{name}'.");
            }
            var type = row.GetType();
            var prop = type.GetProperty(last, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop != null) return prop.GetValue(row, null);
            var field = type.GetField(last, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (field != null) return field.GetValue(row);
            throw new ParserException($"'{type.Name}' has no field named '{last}'.");
        }

        /// <summary>Names of the built-in functions (for editors).</summary>
        public static IEnumerable<string> FunctionNames => Functions.Keys;
    }
}
