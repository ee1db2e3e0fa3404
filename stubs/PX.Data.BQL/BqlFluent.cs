// Stand-in for the ERP host: fluent BQL (SelectFrom<T>... chains, P parameters, type lists).
using System;
using PX.Data;

namespace PX.Data.BQL.Fluent
{
    public interface IFbqlJoin { }
    public interface IFbqlSelect { }

    /// <summary>A compile-time list of types (joins, chained conditions).</summary>
    public static class TypeArrayOf<TElement>
    {
        public sealed class Empty { }
        public sealed class FilledWith<T1> { }
        public sealed class FilledWith<T1, T2> { }
        public sealed class FilledWith<T1, T2, T3> { }
        public sealed class FilledWith<T1, T2, T3, T4> { }
        public sealed class FilledWith<T1, T2, T3, T4, T5> { }
        public sealed class FilledWith<T1, T2, T3, T4, T5, T6> { }
        public sealed class FilledWith<T1, T2, T3, T4, T5, T6, T7> { }
        public sealed class FilledWith<T1, T2, T3, T4, T5, T6, T7, T8> { }
    }

    /// <summary>Every fluent select; the nested View is a graph view over <typeparamref name="TCommand"/>.</summary>
    public abstract class FbqlSelect<TCommand, TTable> : IFbqlSelect where TTable : class
    {
        public class View : PXViewOf<TTable>.BasedOn<TCommand>
        {
            public View(PXGraph graph) : base(graph) { }
            public View(PXGraph graph, Delegate handler) : base(graph, handler) { }

            public class ReadOnly : PXViewOf<TTable>.BasedOn<TCommand>
            {
                public ReadOnly(PXGraph graph) : base(graph, true) { }
                public ReadOnly(PXGraph graph, Delegate handler) : base(graph, handler, true) { }
            }
        }

        public class Config : PXViewOf<TTable>.BasedOn<TCommand>.Config
        {
            public static PXResultset<TTable> Select(PXGraph graph, params object[] pars)
                => PXSelectBase<TTable, Config>.Select(graph, pars);
            public static PXResultset<TTable> SelectSingleBound(PXGraph graph, object[] currents, params object[] pars)
                => PXSelectBase<TTable, Config>.SelectSingleBound(graph, currents, pars);
            public static PXResultset<TTable> SelectWindowed(PXGraph graph, int startRow, int totalRows, params object[] pars)
                => PXSelectBase<TTable, Config>.SelectWindowed(graph, startRow, totalRows, pars);
        }

        public sealed class SearchFor<TField> : IBqlSearch { }

        public class OrderBy<TSort1> : FbqlSelect<OrderBy<TSort1>, TTable> { }
        public class OrderBy<TSort1, TSort2> : FbqlSelect<OrderBy<TSort1, TSort2>, TTable> { }
        public class OrderBy<TSort1, TSort2, TSort3> : FbqlSelect<OrderBy<TSort1, TSort2, TSort3>, TTable> { }
        public class OrderBy<TSort1, TSort2, TSort3, TSort4> : FbqlSelect<OrderBy<TSort1, TSort2, TSort3, TSort4>, TTable> { }
        public class Order<TBy> : FbqlSelect<Order<TBy>, TTable> { }
        public class Aggregate<TTo> : FbqlSelect<Aggregate<TTo>, TTable> { }
        public class AggregateTo<T1> : FbqlSelect<AggregateTo<T1>, TTable> { }
        public class AggregateTo<T1, T2> : FbqlSelect<AggregateTo<T1, T2>, TTable> { }
        public class AggregateTo<T1, T2, T3> : FbqlSelect<AggregateTo<T1, T2, T3>, TTable> { }
        public class AggregateTo<T1, T2, T3, T4> : FbqlSelect<AggregateTo<T1, T2, T3, T4>, TTable> { }
        public class AggregateTo<T1, T2, T3, T4, T5> : FbqlSelect<AggregateTo<T1, T2, T3, T4, T5>, TTable> { }
        public class AggregateTo<T1, T2, T3, T4, T5, T6> : FbqlSelect<AggregateTo<T1, T2, T3, T4, T5, T6>, TTable> { }
        public class AggregateTo<T1, T2, T3, T4, T5, T6, T7> : FbqlSelect<AggregateTo<T1, T2, T3, T4, T5, T6, T7>, TTable> { }
        public class AggregateTo<T1, T2, T3, T4, T5, T6, T7, T8> : FbqlSelect<AggregateTo<T1, T2, T3, T4, T5, T6, T7, T8>, TTable> { }
    }

    /// <summary>FROM TTable with the joins listed in <typeparamref name="TJoins"/>.</summary>
    public class SelectFromBase<TTable, TJoins> : FbqlSelect<SelectFromBase<TTable, TJoins>, TTable> where TTable : class
    {
        public class InnerJoin<TJoined>
        {
            public class On<TCondition> : SelectFromBase<TTable, TypeArrayOf<IFbqlJoin>.FilledWith<TJoins, On<TCondition>>>, IFbqlJoin { }
        }
        public class LeftJoin<TJoined>
        {
            public class On<TCondition> : SelectFromBase<TTable, TypeArrayOf<IFbqlJoin>.FilledWith<TJoins, On<TCondition>>>, IFbqlJoin { }
        }
        public class RightJoin<TJoined>
        {
            public class On<TCondition> : SelectFromBase<TTable, TypeArrayOf<IFbqlJoin>.FilledWith<TJoins, On<TCondition>>>, IFbqlJoin { }
        }
        public class CrossJoin<TJoined> : SelectFromBase<TTable, TypeArrayOf<IFbqlJoin>.FilledWith<TJoins, CrossJoin<TJoined>>>, IFbqlJoin { }

        public class Where<TCondition> : FbqlSelect<Where<TCondition>, TTable>
        {
            public class And<TCondition2> : SelectFromBase<TTable, TJoins>.Where<FbqlAnd<TCondition, TCondition2>> { }
            public class Or<TCondition2> : SelectFromBase<TTable, TJoins>.Where<FbqlOr<TCondition, TCondition2>> { }
        }
    }

    public class SelectFrom<TTable> : SelectFromBase<TTable, TypeArrayOf<IFbqlJoin>.Empty> where TTable : class { }

    /// <summary>Grouped conditions produced by Where&lt;A&gt;.And&lt;B&gt; / .Or&lt;B&gt; on a select.</summary>
    public sealed class FbqlAnd<TCondition1, TCondition2> : IBqlUnary { }
    public sealed class FbqlOr<TCondition1, TCondition2> : IBqlUnary { }

    public class SearchFor<TField>
    {
        public sealed class In<TSelect> : IBqlSearch { }
        public sealed class Where<TCondition> : IBqlSearch { }
    }

    public sealed class To<T1> { }
    public sealed class To<T1, T2> { }
    public sealed class To<T1, T2, T3> { }
    public sealed class To<T1, T2, T3, T4> { }
    public sealed class To<T1, T2, T3, T4, T5> { }
    public sealed class To<T1, T2, T3, T4, T5, T6> { }
    public sealed class To<T1, T2, T3, T4, T5, T6, T7> { }
    public sealed class To<T1, T2, T3, T4, T5, T6, T7, T8> { }

    public sealed class By<T1> { }
    public sealed class By<T1, T2> { }
    public sealed class By<T1, T2, T3> { }
    public sealed class By<T1, T2, T3, T4> { }

    /// <summary>Positional parameters (<c>@P.AsInt</c>): consume the Select arguments in order.</summary>
    public static class P
    {
        public sealed class AsInt : BqlOperand<AsInt, IBqlInt>, IBqlParameter { }
        public sealed class AsString : BqlOperand<AsString, IBqlString>, IBqlParameter { }
        public sealed class AsGuid : BqlOperand<AsGuid, IBqlGuid>, IBqlParameter { }
        public sealed class AsBool : BqlOperand<AsBool, IBqlBool>, IBqlParameter { }
        public sealed class AsDateTime : BqlOperand<AsDateTime, IBqlDateTime>, IBqlParameter { }
        public sealed class AsDecimal : BqlOperand<AsDecimal, IBqlDecimal>, IBqlParameter { }
        public sealed class AsShort : BqlOperand<AsShort, IBqlShort>, IBqlParameter { }
        public sealed class AsLong : BqlOperand<AsLong, IBqlLong>, IBqlParameter { }
        public sealed class AsByte : BqlOperand<AsByte, IBqlByte>, IBqlParameter { }
        public sealed class AsDouble : BqlOperand<AsDouble, IBqlDouble>, IBqlParameter { }
    }
}
