// Stand-in for the ERP host: BqlCommand and the in-memory query evaluator (classic and fluent BQL): command, query model, execution.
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
            // This stub wraps every BQL type in one in-memory command object, unlike the real
            // framework, where CreateInstance returns an instance of the command type itself and
            // queries are translated to SQL that runs on the database.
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

        /// <summary>True when <paramref name="item"/> (a row of the first table) satisfies the command's Where
        /// (Current&lt;&gt; of the item's DAC reads the item itself).</summary>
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
            // The update here rewrites rows held in memory by PXDatabase one by one, whereas the
            // real PXUpdate sends a single UPDATE statement to the database without loading the
            // rows.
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
            var ctx = new BqlContext(cache?.Graph, new[] { item }, parameters, q.ParamCount, tables) { Tuple = new object[tables.Length] };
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

        /// <summary>
        /// In this stub, joins, the Where condition, grouping and ordering are all evaluated over
        /// rows in memory; the real framework builds one SQL statement and lets the database do
        /// this work.
        /// </summary>
        public List<object> Execute(PXGraph graph, object[] currents, object[] parameters)
        {
            var tables = new[] { Table }.Concat(Joins.Select(j => j.Table)).ToArray();
            var ctx = new BqlContext(graph, currents, parameters, ParamCount, tables);

            var tuples = new List<object[]>();
            foreach (var row in BqlEval.RowsInKeyOrder(graph, Table))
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
                        // An unmatched left join yields a fresh instance of the joined DAC here,
                        // so callers see a non-null row whose fields hold the type's defaults.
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
            if (s < 0 && Tables.Length == 1 && !IsBound(dac)) s = 0;
            _slots[dac] = s;
            return s;
        }

        private bool IsBound(Type dac) => Currents != null && Currents.Any(c => dac.IsInstanceOfType(c));

        public object FieldValue(Type field)
        {
            var dac = BqlCommand.GetItemType(field);
            int slot = SlotOf(dac);
            // a field of a table outside the query reads the row it is computed for, as a scalar sub-query's outer row
            if (slot < 0 && IsBound(dac)) return CurrentValue(field);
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
}
