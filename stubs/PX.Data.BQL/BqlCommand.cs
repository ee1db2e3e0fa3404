// Stand-in for the ERP host: BqlCommand and the in-memory query evaluator (classic and fluent BQL).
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
    /// <summary>A query built from a BQL type (Select&lt;..&gt;, Search&lt;..&gt;, SelectFrom&lt;..&gt;...).</summary>
    public abstract class BqlCommand
    {
        /// <summary>Builds the command from a BQL type, or from a generic definition followed by its arguments.</summary>
        public static BqlCommand CreateInstance(params Type[] types)
        {
            if (types == null || types.Length == 0) throw new ArgumentException("no BQL type", nameof(types));
            var type = types.Length == 1 ? types[0] : Compose(types);
            return new BqlQueryCommand(type);
        }

        /// <summary>Turns a flat list (generic definition, its arguments, ...) into one closed type.</summary>
        public static Type Compose(params Type[] types)
        {
            int pos = 0;
            var t = ComposeNext(types, ref pos);
            if (pos != types.Length) throw new ArgumentException("extra types in BQL composition");
            return t;
        }

        private static Type ComposeNext(Type[] types, ref int pos)
        {
            var t = types[pos++];
            if (!t.IsGenericTypeDefinition) return t;
            var args = new Type[t.GetGenericArguments().Length];
            for (int i = 0; i < args.Length; i++) args[i] = ComposeNext(types, ref pos);
            return t.MakeGenericType(args);
        }

        public abstract Type CommandType { get; }
        public abstract Type GetFirstTable();
        public abstract Type[] GetTables();
        /// <summary>The F of Search&lt;F,..&gt; / SearchFor&lt;F&gt;; null otherwise.</summary>
        public abstract Type SearchField { get; }
        internal abstract List<object> Evaluate(PXGraph graph, object[] currents, object[] parameters);

        /// <summary>True when <paramref name="item"/> (a row of the first table) satisfies the command's Where.</summary>
        public abstract bool Meet(PXCache cache, object item, params object[] parameters);

        /// <summary>The DAC a field class belongs to (a cache-extension field → the extension's base DAC).</summary>
        public static Type GetItemType(Type bqlField)
        {
            if (bqlField == null) return null;
            var t = typeof(IBqlField).IsAssignableFrom(bqlField) && bqlField.DeclaringType != null ? bqlField.DeclaringType : bqlField;
            if (typeof(PXCacheExtension).IsAssignableFrom(t))
            {
                for (var b = t; b != null; b = b.BaseType)
                    if (b.IsGenericType && b.GetGenericTypeDefinition().Name.StartsWith("PXCacheExtension"))
                    {
                        var args = b.GetGenericArguments();
                        return args[args.Length - 1];
                    }
            }
            return t;
        }

        /// <summary>Property name of a field class: its name with the first letter upper-cased.</summary>
        public static string GetFieldName(Type bqlField)
        {
            var n = bqlField.Name;
            return n.Length == 0 ? n : char.ToUpperInvariant(n[0]) + n.Substring(1);
        }

        public override string ToString() => CommandType.ToString();

        // ---- helpers shared with the views ----

        internal static object ReadField(object item, Type field)
        {
            var dac = GetItemType(field);
            object row = item;
            if (item is PXResult r)
            {
                row = null;
                for (int i = 0; i < r.TableCount && row == null; i++) if (r.GetItemType(i) == dac) row = r[i];
                for (int i = 0; i < r.TableCount && row == null; i++) if (r[i] != null && dac.IsInstanceOfType(r[i])) row = r[i];
                if (row == null && r.TableCount > 0) row = r[0];
            }
            return row == null ? null : PXCache.GetRowValue(row, GetFieldName(field));
        }

        internal static bool ValuesEqual(object a, object b) => BqlEval.TryCompare(a, b, out int c) && c == 0;

        internal static int ExecuteUpdate(PXGraph graph, Type assignments, Type table, Type where, object[] pars)
        {
            var parser = new BqlParser();
            var sets = new List<KeyValuePair<Type, BqlOperandNode>>();
            for (var a = assignments; a != null;)
            {
                if (!a.IsGenericType || (a.GetGenericTypeDefinition() != typeof(Set<,>) && a.GetGenericTypeDefinition() != typeof(Set<,,>)))
                    throw new NotSupportedException("PXUpdate assignment " + a);
                var args = a.GetGenericArguments();
                sets.Add(new KeyValuePair<Type, BqlOperandNode>(args[0], parser.ParseOperand(args[1])));
                a = args.Length == 3 ? args[2] : null;
            }
            var cond = parser.ParseCondition(where);
            var tables = new[] { table };
            int count = 0;
            foreach (var row in PXDatabase.StoredRows(table).ToList())
            {
                var ctx = new BqlContext(graph, null, pars, parser.ParamCount, tables) { Tuple = new[] { row } };
                if (!cond.Eval(ctx)) continue;
                var values = sets.Select(s => s.Value.Eval(ctx)).ToList();
                for (int i = 0; i < sets.Count; i++)
                    PXCache.SetRowValue(row, GetFieldName(sets[i].Key), values[i]);
                count++;
            }
            return count;
        }
    }

    internal sealed class BqlQueryCommand : BqlCommand
    {
        private readonly Type _type;
        private BqlQuery _query;

        public BqlQueryCommand(Type type) { _type = type; }

        private BqlQuery Query => _query ?? (_query = BqlParser.ParseQuery(_type));
        public override Type CommandType => _type;
        public override Type GetFirstTable() => Query.Table;
        public override Type[] GetTables() => new[] { Query.Table }.Concat(Query.Joins.Select(j => j.Table)).ToArray();
        public override Type SearchField => Query.SearchField;
        internal override List<object> Evaluate(PXGraph graph, object[] currents, object[] parameters)
            => Query.Execute(graph, currents, parameters);

        public override bool Meet(PXCache cache, object item, params object[] parameters)
        {
            var q = Query;
            if (q.Where == null) return true;
            var tables = new[] { q.Table }.Concat(q.Joins.Select(j => j.Table)).ToArray();
            var ctx = new BqlContext(cache?.Graph, null, parameters, q.ParamCount, tables) { Tuple = new object[tables.Length] };
            ctx.Tuple[0] = item;
            return q.Where.Eval(ctx);
        }
    }

    // ======================= compiled query model =======================

    internal enum BqlJoinKind { Inner, Left, Cross }
    internal enum BqlCmp { Eq, Ne, Gt, Ge, Lt, Le }
    internal enum BqlAggKind { GroupBy, Sum, Max, Min, Avg, Count }

    internal sealed class BqlJoin
    {
        public BqlJoinKind Kind;
        public Type Table;
        public Type OnType;
        public BqlCondNode On;
    }

    internal sealed class BqlQuery
    {
        public Type Table;
        public readonly List<BqlJoin> Joins = new List<BqlJoin>();
        public readonly List<Type> WhereTypes = new List<Type>();
        public BqlCondNode Where;
        public readonly List<KeyValuePair<Type, bool>> Orders = new List<KeyValuePair<Type, bool>>(); // field, descending
        public readonly List<KeyValuePair<BqlAggKind, Type>> Aggregates = new List<KeyValuePair<BqlAggKind, Type>>();
        public Type SearchField;
        public int ParamCount;

        public List<object> Execute(PXGraph graph, object[] currents, object[] parameters)
        {
            var tables = new[] { Table }.Concat(Joins.Select(j => j.Table)).ToArray();
            var ctx = new BqlContext(graph, currents, parameters, ParamCount, tables);

            var tuples = new List<object[]>();
            foreach (var row in BqlEval.RowsOf(graph, Table))
            {
                var t = new object[tables.Length];
                t[0] = row;
                tuples.Add(t);
            }

            for (int j = 0; j < Joins.Count; j++)
            {
                var join = Joins[j];
                int slot = j + 1;
                var candidates = BqlEval.RowsOf(graph, join.Table);
                var next = new List<object[]>();
                foreach (var t in tuples)
                {
                    bool matched = false;
                    foreach (var c in candidates)
                    {
                        t[slot] = c;
                        ctx.Tuple = t;
                        if (join.Kind == BqlJoinKind.Cross || join.On.Eval(ctx))
                        {
                            next.Add((object[])t.Clone());
                            matched = true;
                        }
                    }
                    if (!matched && join.Kind == BqlJoinKind.Left)
                    {
                        t[slot] = Activator.CreateInstance(join.Table);
                        next.Add((object[])t.Clone());
                    }
                    t[slot] = null;
                }
                tuples = next;
            }

            if (Where != null)
                tuples = tuples.Where(t => { ctx.Tuple = t; return Where.Eval(ctx); }).ToList();

            if (Aggregates.Count > 0)
                tuples = Aggregate(ctx, tuples);

            if (Orders.Count > 0)
            {
                var keys = tuples.Select(t =>
                {
                    ctx.Tuple = t;
                    return Orders.Select(o => ctx.FieldValue(o.Key)).ToArray();
                }).ToList();
                var idx = Enumerable.Range(0, tuples.Count).ToList();
                var sorted = idx.OrderBy(i => i, Comparer<int>.Create((a, b) =>
                {
                    for (int k = 0; k < Orders.Count; k++)
                    {
                        int c = BqlEval.SortCompare(keys[a][k], keys[b][k]);
                        if (c != 0) return Orders[k].Value ? -c : c;
                    }
                    return 0;
                })).ToList();
                tuples = sorted.Select(i => tuples[i]).ToList();
            }

            if (Joins.Count == 0)
                return tuples.Select(t => t[0]).ToList();
            return tuples.Select(t => (object)PXResult.Create(tables, t)).ToList();
        }

        private List<object[]> Aggregate(BqlContext ctx, List<object[]> tuples)
        {
            var groupFields = Aggregates.Where(a => a.Key == BqlAggKind.GroupBy).Select(a => a.Value).ToList();
            var funcs = Aggregates.Where(a => a.Key != BqlAggKind.GroupBy).ToList();
            var groups = new List<KeyValuePair<object[], List<object[]>>>();
            foreach (var t in tuples)
            {
                ctx.Tuple = t;
                var key = groupFields.Select(f => ctx.FieldValue(f)).ToArray();
                var g = groups.FirstOrDefault(x => BqlEval.KeysEqual(x.Key, key));
                if (g.Value == null)
                {
                    g = new KeyValuePair<object[], List<object[]>>(key, new List<object[]>());
                    groups.Add(g);
                }
                g.Value.Add(t);
            }
            var result = new List<object[]>();
            foreach (var g in groups)
            {
                var first = g.Value[0];
                if (funcs.Count == 0) { result.Add(first); continue; }
                var copy = first.Select(r => r == null ? null : BqlEval.CloneRow(ctx.Graph, r)).ToArray();
                foreach (var f in funcs)
                {
                    var values = g.Value.Select(t => { ctx.Tuple = t; return ctx.FieldValue(f.Value); }).ToList();
                    object v = BqlEval.AggregateValues(f.Key, values);
                    if (f.Key == BqlAggKind.Count && f.Value == null) continue;
                    ctx.Tuple = copy;
                    int slot = ctx.SlotOf(BqlCommand.GetItemType(f.Value));
                    if (slot >= 0 && copy[slot] != null)
                        PXCache.SetRowValue(copy[slot], BqlCommand.GetFieldName(f.Value), BqlEval.ConvertLike(v, values.FirstOrDefault(x => x != null)));
                }
                result.Add(copy);
            }
            return result;
        }
    }

    // ======================= evaluation context =======================

    internal sealed class BqlContext
    {
        public readonly PXGraph Graph;
        public readonly object[] Currents;
        public readonly object[] Parameters;
        public readonly int ParamCount;
        public readonly Type[] Tables;
        public object[] Tuple;
        private readonly Dictionary<Type, int> _slots = new Dictionary<Type, int>();

        public BqlContext(PXGraph graph, object[] currents, object[] parameters, int paramCount, Type[] tables)
        {
            Graph = graph;
            Currents = currents;
            Parameters = parameters ?? new object[0];
            ParamCount = paramCount;
            Tables = tables;
        }

        public int SlotOf(Type dac)
        {
            if (_slots.TryGetValue(dac, out int s)) return s;
            s = Array.IndexOf(Tables, dac);
            if (s < 0) s = Array.FindIndex(Tables, t => t.IsSubclassOf(dac));
            if (s < 0) s = Array.FindIndex(Tables, t => dac.IsSubclassOf(t));
            if (s < 0 && Tables.Length == 1) s = 0;
            _slots[dac] = s;
            return s;
        }

        public object FieldValue(Type field)
        {
            int slot = SlotOf(BqlCommand.GetItemType(field));
            if (slot < 0 || Tuple == null || Tuple[slot] == null) return null;
            return PXCache.GetRowValue(Tuple[slot], BqlCommand.GetFieldName(field));
        }

        public object CurrentValue(Type field)
        {
            var dac = BqlCommand.GetItemType(field);
            object row = null;
            if (Currents != null)
            {
                row = Currents.FirstOrDefault(c => c != null && c.GetType() == dac)
                      ?? Currents.FirstOrDefault(c => c != null && dac.IsInstanceOfType(c));
            }
            if (row == null && Graph != null && !dac.IsAbstract) row = Graph.Caches[dac].Current;
            return row == null ? null : PXCache.GetRowValue(row, BqlCommand.GetFieldName(field));
        }

        public bool HasParameter(int index) => index < Parameters.Length;
        public object Parameter(int index) => index < Parameters.Length ? Parameters[index] : null;
    }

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

    // ======================= parser (BQL type → model) =======================

    internal sealed class BqlParser
    {
        public int ParamCount;

        private static readonly Dictionary<Type, BqlQuery> Cache = new Dictionary<Type, BqlQuery>();

        public static BqlQuery ParseQuery(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out var q)) return q;
                q = new BqlQuery();
                var parser = new BqlParser();
                parser.CollectCommand(type, q);
                if (q.Table == null) throw new NotSupportedException("BQL command without a table: " + type);
                foreach (var j in q.Joins)
                    if (j.OnType != null) j.On = parser.ParseCondition(j.OnType);
                if (q.WhereTypes.Count == 1) q.Where = parser.ParseCondition(q.WhereTypes[0]);
                else if (q.WhereTypes.Count > 1)
                {
                    var chain = new BqlChainNode();
                    foreach (var w in q.WhereTypes) chain.Items.Add(new KeyValuePair<bool, BqlCondNode>(false, parser.ParseCondition(w)));
                    q.Where = chain;
                }
                q.ParamCount = parser.ParamCount;
                Cache[type] = q;
                return q;
            }
        }

        private static Type Def(Type t) => t.IsGenericType ? t.GetGenericTypeDefinition() : t;

        private static bool Is(Type def, params Type[] defs) => defs.Contains(def);

        // ---- commands ----

        private void CollectCommand(Type t, BqlQuery q)
        {
            var def = Def(t);
            var a = t.IsGenericType ? t.GetGenericArguments() : Type.EmptyTypes;

            // classic Select*
            if (def == typeof(Select<>)) { q.Table = a[0]; return; }
            if (def == typeof(Select<,>)) { q.Table = a[0]; q.WhereTypes.Add(a[1]); return; }
            if (def == typeof(Select<,,>)) { q.Table = a[0]; q.WhereTypes.Add(a[1]); AddOrder(a[2], q); return; }
            if (def == typeof(Select2<,>)) { q.Table = a[0]; AddClassicJoins(a[1], q); return; }
            if (def == typeof(Select2<,,>)) { q.Table = a[0]; AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); return; }
            if (def == typeof(Select2<,,,>)) { q.Table = a[0]; AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); AddOrder(a[3], q); return; }
            if (def == typeof(Select3<,>)) { q.Table = a[0]; AddOrder(a[1], q); return; }
            if (def == typeof(Select3<,,>)) { q.Table = a[0]; AddClassicJoins(a[1], q); AddOrder(a[2], q); return; }
            if (def == typeof(Select4<,>)) { q.Table = a[0]; AddAggregate(a[1], q); return; }
            if (def == typeof(Select4<,,>)) { q.Table = a[0]; q.WhereTypes.Add(a[1]); AddAggregate(a[2], q); return; }
            if (def == typeof(Select4<,,,>)) { q.Table = a[0]; q.WhereTypes.Add(a[1]); AddAggregate(a[2], q); AddOrder(a[3], q); return; }
            if (def == typeof(Select5<,,>)) { q.Table = a[0]; AddClassicJoins(a[1], q); AddAggregate(a[2], q); return; }
            if (def == typeof(Select5<,,,>)) { q.Table = a[0]; AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); AddAggregate(a[3], q); return; }
            if (def == typeof(Select5<,,,,>)) { q.Table = a[0]; AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); AddAggregate(a[3], q); AddOrder(a[4], q); return; }
            if (def == typeof(Select6<,,>)) { q.Table = a[0]; AddAggregate(a[1], q); AddOrder(a[2], q); return; }

            // classic Search*
            if (Is(def, typeof(Search<>), typeof(Search<,>), typeof(Search<,,>), typeof(Search2<,>), typeof(Search2<,,>), typeof(Search2<,,,>),
                typeof(Search3<,>), typeof(Search3<,,>), typeof(Search4<,>), typeof(Search4<,,>), typeof(Search4<,,,>),
                typeof(Search5<,,>), typeof(Search5<,,,>), typeof(Search5<,,,,>), typeof(Search6<,,>), typeof(Search6<,,,>)))
            {
                q.SearchField = a[0];
                q.Table = BqlCommand.GetItemType(a[0]);
                if (def == typeof(Search<,>)) q.WhereTypes.Add(a[1]);
                else if (def == typeof(Search<,,>)) { q.WhereTypes.Add(a[1]); AddOrder(a[2], q); }
                else if (def == typeof(Search2<,>)) AddClassicJoins(a[1], q);
                else if (def == typeof(Search2<,,>)) { AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); }
                else if (def == typeof(Search2<,,,>)) { AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); AddOrder(a[3], q); }
                else if (def == typeof(Search3<,>)) AddOrder(a[1], q);
                else if (def == typeof(Search3<,,>)) { AddClassicJoins(a[1], q); AddOrder(a[2], q); }
                else if (def == typeof(Search4<,>)) AddAggregate(a[1], q);
                else if (def == typeof(Search4<,,>)) { q.WhereTypes.Add(a[1]); AddAggregate(a[2], q); }
                else if (def == typeof(Search4<,,,>)) { q.WhereTypes.Add(a[1]); AddAggregate(a[2], q); AddOrder(a[3], q); }
                else if (def == typeof(Search5<,,>)) { AddClassicJoins(a[1], q); AddAggregate(a[2], q); }
                else if (def == typeof(Search5<,,,>)) { AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); AddAggregate(a[3], q); }
                else if (def == typeof(Search5<,,,,>)) { AddClassicJoins(a[1], q); q.WhereTypes.Add(a[2]); AddAggregate(a[3], q); AddOrder(a[4], q); }
                else if (def == typeof(Search6<,,>)) { AddAggregate(a[1], q); AddOrder(a[2], q); }
                else if (def == typeof(Search6<,,,>)) { AddClassicJoins(a[1], q); AddAggregate(a[2], q); AddOrder(a[3], q); }
                return;
            }

            // fluent
            if (def == typeof(SelectFromBase<,>)) { q.Table = a[0]; AddFluentJoins(a[1], q); return; }
            if (def == typeof(SelectFromBase<,>.Where<>))
            {
                CollectCommand(typeof(SelectFromBase<,>).MakeGenericType(a[0], a[1]), q);
                q.WhereTypes.Add(a[2]);
                return;
            }
            if (Is(def, typeof(FbqlSelect<,>.OrderBy<>), typeof(FbqlSelect<,>.OrderBy<,>), typeof(FbqlSelect<,>.OrderBy<,,>), typeof(FbqlSelect<,>.OrderBy<,,,>)))
            {
                CollectCommand(a[0], q);
                for (int i = 2; i < a.Length; i++) AddOrder(a[i], q);
                return;
            }
            if (def == typeof(FbqlSelect<,>.Order<>))
            {
                CollectCommand(a[0], q);
                foreach (var s in a[2].GetGenericArguments()) AddOrder(s, q);
                return;
            }
            if (def == typeof(FbqlSelect<,>.Aggregate<>))
            {
                CollectCommand(a[0], q);
                foreach (var f in a[2].GetGenericArguments()) AddAggregate(f, q);
                return;
            }
            if (def.IsNested && def.DeclaringType == typeof(FbqlSelect<,>) && def.Name.StartsWith("AggregateTo`"))
            {
                CollectCommand(a[0], q);
                for (int i = 2; i < a.Length; i++) AddAggregate(a[i], q);
                return;
            }
            if (def == typeof(FbqlSelect<,>.SearchFor<>))
            {
                CollectCommand(a[0], q);
                q.SearchField = a[2];
                return;
            }
            if (def == typeof(SearchFor<>.In<>))
            {
                CollectCommand(a[1], q);
                q.SearchField = a[0];
                return;
            }
            if (def == typeof(SearchFor<>.Where<>))
            {
                q.Table = BqlCommand.GetItemType(a[0]);
                q.SearchField = a[0];
                q.WhereTypes.Add(a[1]);
                return;
            }
            if (typeof(IViewConfig).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            {
                CollectCommand(((IViewConfig)Activator.CreateInstance(t)).Command, q);
                return;
            }
            if (t.BaseType != null && t.BaseType != typeof(object))
            {
                CollectCommand(t.BaseType, q);
                return;
            }
            throw new NotSupportedException("BQL command not supported by the stand-in: " + t);
        }

        private void AddClassicJoins(Type j, BqlQuery q)
        {
            while (j != null)
            {
                var def = Def(j);
                var a = j.GetGenericArguments();
                Type next = null;
                if (def == typeof(InnerJoin<,>) || def == typeof(InnerJoin<,,>) || def == typeof(RightJoin<,>) || def == typeof(RightJoin<,,>))
                    q.Joins.Add(new BqlJoin { Kind = BqlJoinKind.Inner, Table = a[0], OnType = a[1] });
                else if (def == typeof(LeftJoin<,>) || def == typeof(LeftJoin<,,>))
                    q.Joins.Add(new BqlJoin { Kind = BqlJoinKind.Left, Table = a[0], OnType = a[1] });
                else if (def == typeof(CrossJoin<>) || def == typeof(CrossJoin<,>))
                    q.Joins.Add(new BqlJoin { Kind = BqlJoinKind.Cross, Table = a[0] });
                else throw new NotSupportedException("BQL join not supported by the stand-in: " + j);
                if (def == typeof(CrossJoin<,>)) next = a[1];
                else if (a.Length == 3) next = a[2];
                j = next;
            }
        }

        private void AddFluentJoins(Type list, BqlQuery q)
        {
            var def = Def(list);
            if (def == typeof(TypeArrayOf<>.Empty)) return;
            if (def.IsNested && def.DeclaringType == typeof(TypeArrayOf<>))
            {
                foreach (var item in list.GetGenericArguments().Skip(1)) AddFluentJoins(item, q);
                return;
            }
            var a = list.GetGenericArguments();
            if (def == typeof(SelectFromBase<,>.InnerJoin<>.On<>) || def == typeof(SelectFromBase<,>.RightJoin<>.On<>))
                q.Joins.Add(new BqlJoin { Kind = BqlJoinKind.Inner, Table = a[2], OnType = a[3] });
            else if (def == typeof(SelectFromBase<,>.LeftJoin<>.On<>))
                q.Joins.Add(new BqlJoin { Kind = BqlJoinKind.Left, Table = a[2], OnType = a[3] });
            else if (def == typeof(SelectFromBase<,>.CrossJoin<>))
                q.Joins.Add(new BqlJoin { Kind = BqlJoinKind.Cross, Table = a[2] });
            else throw new NotSupportedException("fluent join not supported by the stand-in: " + list);
        }

        private void AddOrder(Type s, BqlQuery q)
        {
            var def = Def(s);
            var a = s.IsGenericType ? s.GetGenericArguments() : Type.EmptyTypes;
            if (def == typeof(OrderBy<>)) { AddOrder(a[0], q); return; }
            if (def == typeof(Asc<>) || def == typeof(Desc<>)) { q.Orders.Add(new KeyValuePair<Type, bool>(a[0], def == typeof(Desc<>))); return; }
            if (def == typeof(Asc<,>) || def == typeof(Desc<,>)) { q.Orders.Add(new KeyValuePair<Type, bool>(a[0], def == typeof(Desc<,>))); AddOrder(a[1], q); return; }
            if (def == typeof(BqlField<,>.Asc) || def == typeof(BqlField<,>.Desc)) { q.Orders.Add(new KeyValuePair<Type, bool>(a[0], def == typeof(BqlField<,>.Desc))); return; }
            if (typeof(IBqlField).IsAssignableFrom(s)) { q.Orders.Add(new KeyValuePair<Type, bool>(s, false)); return; }
            if (def.Namespace == "PX.Data.BQL.Fluent" && def.Name.StartsWith("By`")) { foreach (var x in a) AddOrder(x, q); return; }
            throw new NotSupportedException("BQL ordering not supported by the stand-in: " + s);
        }

        private void AddAggregate(Type f, BqlQuery q)
        {
            var def = Def(f);
            var a = f.IsGenericType ? f.GetGenericArguments() : Type.EmptyTypes;
            if (def == typeof(Aggregate<>)) { AddAggregate(a[0], q); return; }
            if (def.Namespace == "PX.Data.BQL.Fluent" && def.Name.StartsWith("To`")) { foreach (var x in a) AddAggregate(x, q); return; }
            BqlAggKind kind;
            if (def == typeof(GroupBy<>) || def == typeof(GroupBy<,>)) kind = BqlAggKind.GroupBy;
            else if (def == typeof(Sum<>) || def == typeof(Sum<,>)) kind = BqlAggKind.Sum;
            else if (def == typeof(Max<>) || def == typeof(Max<,>)) kind = BqlAggKind.Max;
            else if (def == typeof(Min<>) || def == typeof(Min<,>)) kind = BqlAggKind.Min;
            else if (def == typeof(Avg<>) || def == typeof(Avg<,>)) kind = BqlAggKind.Avg;
            else if (def == typeof(Count<>)) kind = BqlAggKind.Count;
            else if (f == typeof(Count)) { q.Aggregates.Add(new KeyValuePair<BqlAggKind, Type>(BqlAggKind.Count, null)); return; }
            else throw new NotSupportedException("BQL aggregate not supported by the stand-in: " + f);
            q.Aggregates.Add(new KeyValuePair<BqlAggKind, Type>(kind, a[0]));
            if (a.Length == 2) AddAggregate(a[1], q);
        }

        // ---- conditions ----

        public BqlCondNode ParseCondition(Type t)
        {
            if (t == null) return new BqlTrueNode();
            var def = Def(t);
            var a = t.IsGenericType ? t.GetGenericArguments() : Type.EmptyTypes;

            // classic Where / On
            if (def == typeof(Where<>) || def == typeof(On<>)) return ParseCondition(a[0]);
            if (def == typeof(Where<,>) || def == typeof(On<,>) || def == typeof(Where<,,>) || def == typeof(On<,,>))
            {
                var chain = new BqlChainNode();
                chain.Items.Add(Item(false, ParseComparison(a[0], a[1])));
                if (a.Length == 3) AddBinaryChain(a[2], chain);
                return chain;
            }
            if (def == typeof(Where2<,>) || def == typeof(On2<,>))
            {
                var chain = new BqlChainNode();
                chain.Items.Add(Item(false, ParseCondition(a[0])));
                AddBinaryChain(a[1], chain);
                return chain;
            }
            if (def == typeof(WhereNot<>) || def == typeof(Not<>)) return new BqlNotNode(ParseCondition(a[0]));
            if (def == typeof(Match<>) || def == typeof(Match<,>)) return new BqlTrueNode();
            if (def == typeof(Brackets<>)) return ParseCondition(a[0]);
            if (def == typeof(FbqlAnd<,>) || def == typeof(FbqlOr<,>))
            {
                var chain = new BqlChainNode();
                chain.Items.Add(Item(false, ParseCondition(a[0])));
                chain.Items.Add(Item(def == typeof(FbqlOr<,>), ParseCondition(a[1])));
                return chain;
            }

            // fluent chain
            if (def == typeof(BqlChainableConditionBase<>.And<>) || def == typeof(BqlChainableConditionBase<>.Or<>))
            {
                var chain = new BqlChainNode();
                FlattenChain(t, chain);
                return chain;
            }

            // fluent leaf conditions: BqlOperand<TSelf, TBqlType>.IsXxx<...>
            if (def.IsNested && def.DeclaringType == typeof(BqlOperand<,>))
            {
                var left = ParseOperand(a[0]);
                switch (def.Name)
                {
                    case "IsNull": return new BqlNullNode(left, true);
                    case "IsNotNull": return new BqlNullNode(left, false);
                    case "IsEqual`1": case "Equal`1": case "Equals`1": return new BqlCompareNode(BqlCmp.Eq, left, ParseOperand(a[2]));
                    case "IsNotEqual`1": case "NotEqual`1": return new BqlCompareNode(BqlCmp.Ne, left, ParseOperand(a[2]));
                    case "IsGreater`1": return new BqlCompareNode(BqlCmp.Gt, left, ParseOperand(a[2]));
                    case "IsGreaterEqual`1": return new BqlCompareNode(BqlCmp.Ge, left, ParseOperand(a[2]));
                    case "IsLess`1": return new BqlCompareNode(BqlCmp.Lt, left, ParseOperand(a[2]));
                    case "IsLessEqual`1": return new BqlCompareNode(BqlCmp.Le, left, ParseOperand(a[2]));
                    case "IsIn`1": return new BqlInNode(left, ParseOperand(a[2]), false);
                    case "IsNotIn`1": return new BqlInNode(left, ParseOperand(a[2]), true);
                    case "IsLike`1": return new BqlLikeNode(left, ParseOperand(a[2]), BqlLikeMode.Like, false);
                    case "IsNotLike`1": return new BqlLikeNode(left, ParseOperand(a[2]), BqlLikeMode.Like, true);
                    case "StartsWith`1": return new BqlLikeNode(left, ParseOperand(a[2]), BqlLikeMode.StartsWith, false);
                    case "EndsWith`1": return new BqlLikeNode(left, ParseOperand(a[2]), BqlLikeMode.EndsWith, false);
                    case "Contains`1": return new BqlLikeNode(left, ParseOperand(a[2]), BqlLikeMode.Contains, false);
                    case "IsBetween`2":
                        var from = ParseOperand(a[2]);
                        return new BqlBetweenNode(left, from, ParseOperand(a[3]), false);
                }
            }

            // other chainable conditions (custom classes built on the fluent base)
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(BqlChainableConditionBase<>))
                {
                    var chain = new BqlChainNode();
                    FlattenList(b.GetGenericArguments()[0], chain, t);
                    return chain;
                }
            throw new NotSupportedException("BQL condition not supported by the stand-in: " + t);
        }

        private static KeyValuePair<bool, BqlCondNode> Item(bool isOr, BqlCondNode node) => new KeyValuePair<bool, BqlCondNode>(isOr, node);

        /// <summary>BqlChainableConditionBase&lt;L&gt;.And&lt;C&gt; / .Or&lt;C&gt; → items of L, then C (grouped).</summary>
        private void FlattenChain(Type chainType, BqlChainNode chain)
        {
            var a = chainType.GetGenericArguments();
            FlattenList(a[0], chain, null);
            bool isOr = chainType.GetGenericTypeDefinition() == typeof(BqlChainableConditionBase<>.Or<>);
            chain.Items.Add(Item(isOr, ParseCondition(a[1])));
        }

        private void FlattenList(Type list, BqlChainNode chain, Type self)
        {
            var def = Def(list);
            if (def == typeof(TypeArrayOf<>.Empty)) return;
            if (!(def.IsNested && def.DeclaringType == typeof(TypeArrayOf<>)))
                throw new NotSupportedException("BQL condition list not supported by the stand-in: " + list);
            foreach (var item in list.GetGenericArguments().Skip(1))
            {
                var idef = Def(item);
                bool isOr;
                if (idef == typeof(And<>)) isOr = false;
                else if (idef == typeof(Or<>)) isOr = true;
                else throw new NotSupportedException("BQL condition list item not supported by the stand-in: " + item);
                var x = item.GetGenericArguments()[0];
                if (x == self) throw new NotSupportedException("BQL condition not supported by the stand-in: " + x);
                var xdef = Def(x);
                if (xdef == typeof(BqlChainableConditionBase<>.And<>) || xdef == typeof(BqlChainableConditionBase<>.Or<>))
                {
                    int start = chain.Items.Count;
                    FlattenChain(x, chain);
                    if (start > 0) chain.Items[start] = Item(isOr, chain.Items[start].Value);
                }
                else chain.Items.Add(Item(isOr, ParseCondition(x)));
            }
        }

        /// <summary>Classic tail: And&lt;..&gt; / Or&lt;..&gt; / And2 / Or2, each possibly followed by the next operator.</summary>
        private void AddBinaryChain(Type t, BqlChainNode chain)
        {
            while (t != null)
            {
                var def = Def(t);
                var a = t.GetGenericArguments();
                bool isOr = def == typeof(Or<>) || def == typeof(Or<,>) || def == typeof(Or<,,>) || def == typeof(Or2<,>);
                Type next = null;
                if (def == typeof(And<>) || def == typeof(Or<>))
                    chain.Items.Add(Item(isOr, ParseCondition(a[0])));
                else if (def == typeof(And<,>) || def == typeof(Or<,>) || def == typeof(And<,,>) || def == typeof(Or<,,>))
                {
                    chain.Items.Add(Item(isOr, ParseComparison(a[0], a[1])));
                    if (a.Length == 3) next = a[2];
                }
                else if (def == typeof(And2<,>) || def == typeof(Or2<,>))
                {
                    chain.Items.Add(Item(isOr, ParseCondition(a[0])));
                    next = a[1];
                }
                else throw new NotSupportedException("BQL operator not supported by the stand-in: " + t);
                t = next;
            }
        }

        private BqlCondNode ParseComparison(Type operand, Type comparison)
        {
            var left = ParseOperand(operand);
            var def = Def(comparison);
            var a = comparison.IsGenericType ? comparison.GetGenericArguments() : Type.EmptyTypes;
            if (comparison == typeof(IsNull)) return new BqlNullNode(left, true);
            if (comparison == typeof(IsNotNull)) return new BqlNullNode(left, false);
            if (def == typeof(Equal<>)) return new BqlCompareNode(BqlCmp.Eq, left, ParseOperand(a[0]));
            if (def == typeof(NotEqual<>)) return new BqlCompareNode(BqlCmp.Ne, left, ParseOperand(a[0]));
            if (def == typeof(Greater<>)) return new BqlCompareNode(BqlCmp.Gt, left, ParseOperand(a[0]));
            if (def == typeof(GreaterEqual<>)) return new BqlCompareNode(BqlCmp.Ge, left, ParseOperand(a[0]));
            if (def == typeof(Less<>)) return new BqlCompareNode(BqlCmp.Lt, left, ParseOperand(a[0]));
            if (def == typeof(LessEqual<>)) return new BqlCompareNode(BqlCmp.Le, left, ParseOperand(a[0]));
            if (def == typeof(Like<>)) return new BqlLikeNode(left, ParseOperand(a[0]), BqlLikeMode.Like, false);
            if (def == typeof(NotLike<>)) return new BqlLikeNode(left, ParseOperand(a[0]), BqlLikeMode.Like, true);
            if (def == typeof(In<>)) return new BqlInNode(left, ParseOperand(a[0]), false);
            if (def == typeof(NotIn<>)) return new BqlInNode(left, ParseOperand(a[0]), true);
            if (def == typeof(Between<,>) || def == typeof(NotBetween<,>))
            {
                var from = ParseOperand(a[0]);
                return new BqlBetweenNode(left, from, ParseOperand(a[1]), def == typeof(NotBetween<,>));
            }
            throw new NotSupportedException("BQL comparison not supported by the stand-in: " + comparison);
        }

        // ---- operands ----

        public BqlOperandNode ParseOperand(Type t)
        {
            var def = Def(t);
            var a = t.IsGenericType ? t.GetGenericArguments() : Type.EmptyTypes;
            if (def == typeof(Current<>) || def == typeof(Current2<>)) return new BqlCurrentNode(a[0]);
            if (def == typeof(BqlField<,>.FromCurrent) || def == typeof(BqlField<,>.FromCurrent.NoDefault)) return new BqlCurrentNode(a[0]);
            if (def == typeof(Required<>) || def == typeof(Argument<>)) return new BqlParamNode(ParamCount++, null);
            if (def == typeof(Optional<>) || def == typeof(Optional2<>)) return new BqlParamNode(ParamCount++, a[0]);
            if (def == typeof(BqlField<,>.AsOptional)) return new BqlParamNode(ParamCount++, a[0]);
            if (t.DeclaringType == typeof(P)) return new BqlParamNode(ParamCount++, null);
            if (typeof(IBqlField).IsAssignableFrom(t)) return new BqlFieldNode(t);
            if (typeof(IBqlConstantValue).IsAssignableFrom(t))
                return new BqlConstNode(((IBqlConstantValue)Activator.CreateInstance(t, true)).ConstantValue);
            throw new NotSupportedException("BQL operand not supported by the stand-in: " + t);
        }
    }

    // ======================= value semantics =======================

    internal static class BqlEval
    {
        public static List<object> RowsOf(PXGraph graph, Type dac)
            => graph.Caches[dac].RowsForSelect().Where(r => r != null).ToList();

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
