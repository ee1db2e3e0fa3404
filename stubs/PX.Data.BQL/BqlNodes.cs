// Stand-in for the ERP host: the in-memory query evaluator: condition/operand nodes and value semantics (SQL-like comparisons, LIKE, aggregates).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;

namespace PX.Data
{
    // ======================= nodes =======================

    internal abstract class BqlOperandNode
    {
        public abstract object Eval(BqlContext ctx);
        public virtual IEnumerable<object> EvalList(BqlContext ctx)
        {
            var v = Eval(ctx);
            if (v is IEnumerable en && !(v is string)) return en.Cast<object>();
            return new[] { v };
        }
    }

    internal sealed class BqlFieldNode : BqlOperandNode
    {
        private readonly Type _field;
        public BqlFieldNode(Type field) { _field = field; }
        public override object Eval(BqlContext ctx) => ctx.FieldValue(_field);
    }

    internal sealed class BqlCurrentNode : BqlOperandNode
    {
        private readonly Type _field;
        public BqlCurrentNode(Type field) { _field = field; }
        public override object Eval(BqlContext ctx) => ctx.CurrentValue(_field);
    }

    internal sealed class BqlParamNode : BqlOperandNode
    {
        private readonly int _index;
        private readonly Type _fallbackCurrent;
        public BqlParamNode(int index, Type fallbackCurrent) { _index = index; _fallbackCurrent = fallbackCurrent; }

        public override object Eval(BqlContext ctx)
        {
            if (_fallbackCurrent != null && !ctx.HasParameter(_index)) return ctx.CurrentValue(_fallbackCurrent);
            return ctx.Parameter(_index);
        }

        public override IEnumerable<object> EvalList(BqlContext ctx)
        {
            var v = Eval(ctx);
            if (v is IEnumerable en && !(v is string)) return en.Cast<object>();
            // an array passed through 'params' arrives spread out: the last parameter takes the rest
            if (_index == ctx.ParamCount - 1 && ctx.Parameters.Length > _index + 1)
                return ctx.Parameters.Skip(_index);
            return new[] { v };
        }
    }

    internal sealed class BqlConstNode : BqlOperandNode
    {
        private readonly object _value;
        public BqlConstNode(object value) { _value = value; }
        public override object Eval(BqlContext ctx) => _value;
    }

    internal abstract class BqlCondNode
    {
        public abstract bool Eval(BqlContext ctx);
    }

    internal sealed class BqlTrueNode : BqlCondNode
    {
        public override bool Eval(BqlContext ctx) => true;
    }

    internal sealed class BqlNotNode : BqlCondNode
    {
        private readonly BqlCondNode _inner;
        public BqlNotNode(BqlCondNode inner) { _inner = inner; }
        public override bool Eval(BqlContext ctx) => !_inner.Eval(ctx);
    }

    /// <summary>A flat chain of AND/OR items, evaluated with AND before OR.</summary>
    internal sealed class BqlChainNode : BqlCondNode
    {
        public readonly List<KeyValuePair<bool, BqlCondNode>> Items = new List<KeyValuePair<bool, BqlCondNode>>(); // isOr, node

        public override bool Eval(BqlContext ctx)
        {
            bool result = false, group = true;
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0 && Items[i].Key)
                {
                    result |= group;
                    group = true;
                }
                if (group) group = Items[i].Value.Eval(ctx);
            }
            return result | group;
        }
    }

    internal sealed class BqlCompareNode : BqlCondNode
    {
        private readonly BqlCmp _op;
        private readonly BqlOperandNode _left, _right;
        public BqlCompareNode(BqlCmp op, BqlOperandNode left, BqlOperandNode right) { _op = op; _left = left; _right = right; }

        public override bool Eval(BqlContext ctx)
        {
            var l = _left.Eval(ctx);
            var r = _right.Eval(ctx);
            if (!BqlEval.TryCompare(l, r, out int c)) return false;
            switch (_op)
            {
                case BqlCmp.Eq: return c == 0;
                case BqlCmp.Ne: return c != 0;
                case BqlCmp.Gt: return c > 0;
                case BqlCmp.Ge: return c >= 0;
                case BqlCmp.Lt: return c < 0;
                default: return c <= 0;
            }
        }
    }

    internal sealed class BqlNullNode : BqlCondNode
    {
        private readonly BqlOperandNode _operand;
        private readonly bool _isNull;
        public BqlNullNode(BqlOperandNode operand, bool isNull) { _operand = operand; _isNull = isNull; }
        public override bool Eval(BqlContext ctx) => (_operand.Eval(ctx) == null) == _isNull;
    }

    internal sealed class BqlInNode : BqlCondNode
    {
        private readonly BqlOperandNode _left, _list;
        private readonly bool _not;
        public BqlInNode(BqlOperandNode left, BqlOperandNode list, bool not) { _left = left; _list = list; _not = not; }

        public override bool Eval(BqlContext ctx)
        {
            var l = _left.Eval(ctx);
            if (l == null) return false;
            bool found = false;
            foreach (var v in _list.EvalList(ctx))
                if (BqlEval.TryCompare(l, v, out int c) && c == 0) { found = true; break; }
            return found != _not;
        }
    }

    internal enum BqlLikeMode { Like, StartsWith, EndsWith, Contains }

    internal sealed class BqlLikeNode : BqlCondNode
    {
        private readonly BqlOperandNode _left, _pattern;
        private readonly BqlLikeMode _mode;
        private readonly bool _not;
        public BqlLikeNode(BqlOperandNode left, BqlOperandNode pattern, BqlLikeMode mode, bool not) { _left = left; _pattern = pattern; _mode = mode; _not = not; }

        public override bool Eval(BqlContext ctx)
        {
            var l = _left.Eval(ctx);
            var p = _pattern.Eval(ctx);
            if (l == null || p == null) return false;
            string value = Convert.ToString(l, CultureInfo.InvariantCulture);
            string pattern = Convert.ToString(p, CultureInfo.InvariantCulture);
            bool match;
            switch (_mode)
            {
                case BqlLikeMode.StartsWith: match = value.StartsWith(pattern.TrimEnd(), StringComparison.OrdinalIgnoreCase); break;
                case BqlLikeMode.EndsWith: match = value.TrimEnd().EndsWith(pattern.TrimEnd(), StringComparison.OrdinalIgnoreCase); break;
                case BqlLikeMode.Contains: match = value.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0; break;
                default:
                    var re = BqlEval.LikeRegex(pattern);
                    match = re.IsMatch(value) || re.IsMatch(value.TrimEnd());
                    break;
            }
            return match != _not;
        }
    }

    internal sealed class BqlBetweenNode : BqlCondNode
    {
        private readonly BqlOperandNode _left, _from, _to;
        private readonly bool _not;
        public BqlBetweenNode(BqlOperandNode left, BqlOperandNode from, BqlOperandNode to, bool not) { _left = left; _from = from; _to = to; _not = not; }

        public override bool Eval(BqlContext ctx)
        {
            var l = _left.Eval(ctx);
            if (!BqlEval.TryCompare(l, _from.Eval(ctx), out int a) || !BqlEval.TryCompare(l, _to.Eval(ctx), out int b)) return false;
            return (a >= 0 && b <= 0) != _not;
        }
    }


    // ======================= value semantics =======================

    internal static class BqlEval
    {
        public static List<object> RowsOf(PXGraph graph, Type dac)
            => graph.Caches[dac].RowsForSelect().Where(r => r != null).ToList();

        /// <summary>Rows of the main table as a database returns them: saved rows by key, then the rows inserted in the cache.</summary>
        public static List<object> RowsInKeyOrder(PXGraph graph, Type dac)
        {
            var cache = graph.Caches[dac];
            var rows = RowsOf(graph, dac);
            var keys = cache.Keys;
            if (keys == null || keys.Count == 0 || rows.Count < 2) return rows;
            var inserted = rows.Where(r => cache.GetStatus(r) == PXEntryStatus.Inserted).ToList();
            var saved = rows.Except(inserted).Select(r => new KeyValuePair<object, object[]>(r, keys.Select(k => PXCache.GetRowValue(r, k)).ToArray())).ToList();
            var ordered = saved.OrderBy(x => x.Value, Comparer<object[]>.Create((a, b) =>
            {
                for (int i = 0; i < a.Length; i++)
                {
                    int c = SortCompare(a[i], b[i]);
                    if (c != 0) return c;
                }
                return 0;
            })).Select(x => x.Key);
            return ordered.Concat(inserted).ToList();
        }

        private static bool IsNumeric(object o)
            => o is int || o is long || o is short || o is byte || o is decimal || o is double || o is float
               || o is sbyte || o is ushort || o is uint || o is ulong || o is Enum;

        /// <summary>SQL-like comparison: false when either side is null or the values cannot be compared.</summary>
        public static bool TryCompare(object a, object b, out int result)
        {
            result = 0;
            if (a == null || b == null) return false;
            if (a is string sa && b is string sb)
            {
                result = string.Compare(sa.TrimEnd(), sb.TrimEnd(), StringComparison.OrdinalIgnoreCase);
                return true;
            }
            if (a is bool ba && b is bool bb) { result = ba.CompareTo(bb); return true; }
            if (IsNumeric(a) && IsNumeric(b))
            {
                try { result = Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b)); }
                catch (OverflowException) { result = Convert.ToDouble(a).CompareTo(Convert.ToDouble(b)); }
                return true;
            }
            if (a.GetType() == b.GetType() && a is IComparable ca) { result = ca.CompareTo(b); return true; }
            // mixed types: bring the other side to the type of the non-string side
            try
            {
                // A string on one side that does not parse as the other side's type makes the
                // comparison false here, where SQL Server instead fails the query with a
                // conversion error.
                if (a is string) { var conv = ConvertTo(a, b.GetType()); return TryCompare(conv, b, out result) && conv != null; }
                if (b is string) { var conv = ConvertTo(b, a.GetType()); return TryCompare(a, conv, out result) && conv != null; }
                if (IsNumeric(a) && b is bool bb2) { result = Convert.ToDecimal(a).CompareTo(bb2 ? 1m : 0m); return true; }
                if (a is bool ba2 && IsNumeric(b)) { result = (ba2 ? 1m : 0m).CompareTo(Convert.ToDecimal(b)); return true; }
            }
            catch (FormatException) { return false; }
            catch (InvalidCastException) { return false; }
            if (a.Equals(b)) return true;
            return false;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type == typeof(Guid)) return Guid.Parse((string)value);
            if (type == typeof(DateTime)) return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse((string)value);
            if (type.IsEnum) return Enum.Parse(type, (string)value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Ordering: nulls first, then values.</summary>
        public static int SortCompare(object a, object b)
        {
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            return TryCompare(a, b, out int c) ? c : string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public static bool KeysEqual(object[] x, object[] y)
        {
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] == null && y[i] == null) continue;
                if (!TryCompare(x[i], y[i], out int c) || c != 0) return false;
            }
            return true;
        }

        public static object AggregateValues(BqlAggKind kind, List<object> values)
        {
            var present = values.Where(v => v != null).ToList();
            switch (kind)
            {
                case BqlAggKind.Count: return present.Count;
                case BqlAggKind.Sum: return present.Count == 0 ? null : (object)present.Sum(v => Convert.ToDecimal(v));
                case BqlAggKind.Avg: return present.Count == 0 ? null : (object)present.Average(v => Convert.ToDecimal(v));
                case BqlAggKind.Max:
                    return present.Count == 0 ? null : present.Aggregate((m, v) => SortCompare(v, m) > 0 ? v : m);
                case BqlAggKind.Min:
                    return present.Count == 0 ? null : present.Aggregate((m, v) => SortCompare(v, m) < 0 ? v : m);
            }
            return null;
        }

        /// <summary>Converts an aggregate result to the type of the field's values (e.g. decimal sum of ints → int).</summary>
        public static object ConvertLike(object value, object sample)
        {
            if (value == null || sample == null || value.GetType() == sample.GetType()) return value;
            try { return Convert.ChangeType(value, sample.GetType(), CultureInfo.InvariantCulture); }
            catch { return value; }
        }

        private static readonly System.Reflection.MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>A detached copy of a row (with its extension values) for aggregated results.</summary>
        public static object CloneRow(PXGraph graph, object row)
            => graph != null ? graph.Caches[row.GetType()].CreateCopy(row) : MemberwiseCloneMethod.Invoke(row, null);

        private static readonly Dictionary<string, Regex> LikeCache = new Dictionary<string, Regex>();

        /// <summary>SQL LIKE pattern (% any run, _ one char, [..] a set) as a case-insensitive regex.</summary>
        public static Regex LikeRegex(string pattern)
        {
            lock (LikeCache)
            {
                if (LikeCache.TryGetValue(pattern, out var re)) return re;
                var sb = new StringBuilder("^");
                for (int i = 0; i < pattern.Length; i++)
                {
                    char ch = pattern[i];
                    if (ch == '%') sb.Append(".*");
                    else if (ch == '_') sb.Append('.');
                    else if (ch == '[')
                    {
                        int end = pattern.IndexOf(']', i + 1);
                        if (end < 0) { sb.Append(Regex.Escape("[")); continue; }
                        var set = pattern.Substring(i + 1, end - i - 1);
                        if (set.StartsWith("^")) set = "^" + Regex.Escape(set.Substring(1)).Replace("\\-", "-");
                        else set = Regex.Escape(set).Replace("\\-", "-");
                        sb.Append('[').Append(set).Append(']');
                        i = end;
                    }
                    else sb.Append(Regex.Escape(ch.ToString()));
                }
                sb.Append('$');
                re = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                LikeCache[pattern] = re;
                return re;
            }
        }
    }
}
