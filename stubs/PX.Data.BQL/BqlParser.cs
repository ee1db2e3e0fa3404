// Stand-in for the ERP host: the in-memory query evaluator: BQL type (classic and fluent) to query model.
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
            if (def == typeof(FbqlSelect<,>)) { CollectCommand(a[0], q); return; }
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
                // RightJoin is treated as an inner join in this stub, so rows of the joined table
                // that have no match are dropped, unlike a SQL right join, which keeps them.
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
            // The fluent RightJoin is treated as an inner join here too, so unmatched rows of the
            // joined table are dropped rather than kept as in SQL.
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
            // Match<> lets every row through in this stub, unlike the platform, where it filters
            // rows by the current user's access restrictions.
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
}
