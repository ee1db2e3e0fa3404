// Stand-in for the ERP host: classic BQL building blocks (Select/Search/Where/joins/order/aggregate/constants).
using System;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;

namespace PX.Data
{
    public interface IBqlField { }
    public interface IBqlOperand { }
    public interface IBqlParameter { }
    public interface IBqlUnary { }
    public interface IBqlBinary { }
    public interface IBqlComparison { }
    public interface IBqlWhere : IBqlUnary { }
    public interface IBqlJoin { }
    public interface IBqlOn { }
    public interface IBqlSortColumn { }
    public interface IBqlOrderBy { }
    public interface IBqlFunction { }
    public interface IBqlAggregate { }
    public interface IBqlSelect { }
    public interface IBqlSearch { }
    public interface IBqlAssignment { }

    // ---- commands ----
    public sealed class Select<Table> : IBqlSelect { }
    /// <summary>
    /// Like every command here, this class has an empty body and only carries its type arguments
    /// for generic constraints. In the framework, the Select commands build and run the database
    /// query.
    /// </summary>
    public sealed class Select<Table, Where> : IBqlSelect where Where : IBqlWhere { }
    public sealed class Select<Table, Where, OrderBy> : IBqlSelect where Where : IBqlWhere where OrderBy : IBqlOrderBy { }
    public sealed class Select2<Table, Join> : IBqlSelect where Join : IBqlJoin { }
    public sealed class Select2<Table, Join, Where> : IBqlSelect where Join : IBqlJoin where Where : IBqlWhere { }
    public sealed class Select2<Table, Join, Where, OrderBy> : IBqlSelect where Join : IBqlJoin where Where : IBqlWhere where OrderBy : IBqlOrderBy { }
    public sealed class Select3<Table, OrderBy> : IBqlSelect where OrderBy : IBqlOrderBy { }
    public sealed class Select3<Table, Join, OrderBy> : IBqlSelect where Join : IBqlJoin where OrderBy : IBqlOrderBy { }
    public sealed class Select4<Table, Aggregate> : IBqlSelect where Aggregate : IBqlAggregate { }
    public sealed class Select4<Table, Where, Aggregate> : IBqlSelect where Where : IBqlWhere where Aggregate : IBqlAggregate { }
    public sealed class Select4<Table, Where, Aggregate, OrderBy> : IBqlSelect where Where : IBqlWhere where Aggregate : IBqlAggregate where OrderBy : IBqlOrderBy { }
    public sealed class Select5<Table, Join, Aggregate> : IBqlSelect where Join : IBqlJoin where Aggregate : IBqlAggregate { }
    public sealed class Select5<Table, Join, Where, Aggregate> : IBqlSelect where Join : IBqlJoin where Where : IBqlWhere where Aggregate : IBqlAggregate { }
    public sealed class Select5<Table, Join, Where, Aggregate, OrderBy> : IBqlSelect where Join : IBqlJoin where Where : IBqlWhere where Aggregate : IBqlAggregate where OrderBy : IBqlOrderBy { }
    public sealed class Select6<Table, Aggregate, OrderBy> : IBqlSelect where Aggregate : IBqlAggregate where OrderBy : IBqlOrderBy { }

    public sealed class Search<Field> : IBqlSearch { }
    public sealed class Search<Field, Where> : IBqlSearch where Where : IBqlWhere { }
    public sealed class Search<Field, Where, OrderBy> : IBqlSearch where Where : IBqlWhere where OrderBy : IBqlOrderBy { }
    public sealed class Search2<Field, Join> : IBqlSearch where Join : IBqlJoin { }
    public sealed class Search2<Field, Join, Where> : IBqlSearch where Join : IBqlJoin where Where : IBqlWhere { }
    public sealed class Search2<Field, Join, Where, OrderBy> : IBqlSearch where Join : IBqlJoin where Where : IBqlWhere where OrderBy : IBqlOrderBy { }
    public sealed class Search3<Field, OrderBy> : IBqlSearch where OrderBy : IBqlOrderBy { }
    public sealed class Search3<Field, Join, OrderBy> : IBqlSearch where Join : IBqlJoin where OrderBy : IBqlOrderBy { }
    public sealed class Search4<Field, Aggregate> : IBqlSearch where Aggregate : IBqlAggregate { }
    public sealed class Search4<Field, Where, Aggregate> : IBqlSearch where Where : IBqlWhere where Aggregate : IBqlAggregate { }
    public sealed class Search4<Field, Where, Aggregate, OrderBy> : IBqlSearch where Where : IBqlWhere where Aggregate : IBqlAggregate where OrderBy : IBqlOrderBy { }
    public sealed class Search5<Field, Join, Aggregate> : IBqlSearch where Join : IBqlJoin where Aggregate : IBqlAggregate { }
    public sealed class Search5<Field, Join, Where, Aggregate> : IBqlSearch where Join : IBqlJoin where Where : IBqlWhere where Aggregate : IBqlAggregate { }
    public sealed class Search5<Field, Join, Where, Aggregate, OrderBy> : IBqlSearch where Join : IBqlJoin where Where : IBqlWhere where Aggregate : IBqlAggregate where OrderBy : IBqlOrderBy { }
    public sealed class Search6<Field, Aggregate, OrderBy> : IBqlSearch where Aggregate : IBqlAggregate where OrderBy : IBqlOrderBy { }
    public sealed class Search6<Field, Join, Aggregate, OrderBy> : IBqlSearch where Join : IBqlJoin where Aggregate : IBqlAggregate where OrderBy : IBqlOrderBy { }

    // ---- conditions (classic chains follow SQL precedence: AND before OR; Where2/And2/Or2/Where<Unary> group) ----
    public class Where<Unary> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<Where<Unary>>>>, IBqlWhere { }
    /// <summary>
    /// The conditions here have empty bodies and inherit only the chaining base. In the framework,
    /// conditions like this one produce the SQL WHERE clause and check records in memory.
    /// </summary>
    public class Where<Operand, Comparison> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<Where<Operand, Comparison>>>>, IBqlWhere { }
    public class Where<Operand, Comparison, NextOperator> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<Where<Operand, Comparison, NextOperator>>>>, IBqlWhere { }
    public class Where2<Condition, NextOperator> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<Where2<Condition, NextOperator>>>>, IBqlWhere { }
    public class WhereNot<Unary> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<WhereNot<Unary>>>>, IBqlWhere { }
    public sealed class Not<Unary> : IBqlUnary { }
    public sealed class And<Unary> : IBqlBinary { }
    public sealed class And<Operand, Comparison> : IBqlBinary { }
    public sealed class And<Operand, Comparison, NextOperator> : IBqlBinary { }
    public sealed class And2<Condition, NextOperator> : IBqlBinary { }
    public sealed class Or<Unary> : IBqlBinary { }
    public sealed class Or<Operand, Comparison> : IBqlBinary { }
    public sealed class Or<Operand, Comparison, NextOperator> : IBqlBinary { }
    public sealed class Or2<Condition, NextOperator> : IBqlBinary { }

    /// <summary>
    /// These comparisons are empty markers that compare nothing. In the framework, they supply the
    /// operator when a query is built or a record is checked.
    /// </summary>
    public sealed class Equal<Operand> : IBqlComparison { }
    public sealed class NotEqual<Operand> : IBqlComparison { }
    public sealed class Greater<Operand> : IBqlComparison { }
    public sealed class GreaterEqual<Operand> : IBqlComparison { }
    public sealed class Less<Operand> : IBqlComparison { }
    public sealed class LessEqual<Operand> : IBqlComparison { }
    public sealed class Like<Operand> : IBqlComparison { }
    public sealed class NotLike<Operand> : IBqlComparison { }
    public sealed class In<Operand> : IBqlComparison { }
    public sealed class NotIn<Operand> : IBqlComparison { }
    public sealed class Between<Operand1, Operand2> : IBqlComparison { }
    public sealed class NotBetween<Operand1, Operand2> : IBqlComparison { }
    public sealed class IsNull : IBqlComparison { }
    public sealed class IsNotNull : IBqlComparison { }

    /// <summary>Row-level restriction by user: the stand-in has none, so it is always true.</summary>
    public class Match<Parameter> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<Match<Parameter>>>>, IBqlWhere { }
    public class Match<Table, Parameter> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<Match<Table, Parameter>>>>, IBqlWhere { }

    // ---- parameters ----
    public sealed class Required<Field> : BqlOperand<Required<Field>, IBqlDataType>, IBqlParameter { }
    public sealed class Optional<Field> : BqlOperand<Optional<Field>, IBqlDataType>, IBqlParameter { }
    public sealed class Optional2<Field> : BqlOperand<Optional2<Field>, IBqlDataType>, IBqlParameter { }
    /// <summary>
    /// This parameter resolves no value here. In the framework, Current supplies the field's value
    /// from the current record of that field's cache.
    /// </summary>
    public sealed class Current<Field> : BqlOperand<Current<Field>, IBqlDataType>, IBqlParameter { }
    public sealed class Current2<Field> : BqlOperand<Current2<Field>, IBqlDataType>, IBqlParameter { }
    public sealed class Argument<ArgumentType> : BqlOperand<Argument<ArgumentType>, IBqlDataType>, IBqlParameter { }

    // ---- constants ----
    public sealed class True : BqlBool.Constant<True> { public True() : base(true) { } }
    public sealed class False : BqlBool.Constant<False> { public False() : base(false) { } }
    public sealed class Zero : BqlInt.Constant<Zero> { public Zero() : base(0) { } }
    public sealed class Null : BqlOperand<Null, IBqlDataType>, IBqlConstantValue { public object ConstantValue => null; }
    public sealed class EmptyString : BqlString.Constant<EmptyString> { public EmptyString() : base(string.Empty) { } }

    // ---- joins ----
    public sealed class InnerJoin<Table, On> : IBqlJoin { }
    public sealed class InnerJoin<Table, On, NextJoin> : IBqlJoin { }
    public sealed class LeftJoin<Table, On> : IBqlJoin { }
    public sealed class LeftJoin<Table, On, NextJoin> : IBqlJoin { }
    public sealed class RightJoin<Table, On> : IBqlJoin { }
    public sealed class RightJoin<Table, On, NextJoin> : IBqlJoin { }
    public sealed class CrossJoin<Table> : IBqlJoin { }
    public sealed class CrossJoin<Table, NextJoin> : IBqlJoin { }
    public sealed class On<Unary> : IBqlOn { }
    public sealed class On<Operand, Comparison> : IBqlOn { }
    public sealed class On<Operand, Comparison, NextOperator> : IBqlOn { }
    public sealed class On2<Condition, NextOperator> : IBqlOn { }

    // ---- ordering ----
    public sealed class OrderBy<Sort> : IBqlOrderBy { }
    public sealed class Asc<Field> : IBqlSortColumn { }
    public sealed class Asc<Field, NextField> : IBqlSortColumn { }
    public sealed class Desc<Field> : IBqlSortColumn { }
    public sealed class Desc<Field, NextField> : IBqlSortColumn { }

    // ---- aggregation ----
    public sealed class Aggregate<Function> : IBqlAggregate { }
    public sealed class GroupBy<Field> : IBqlFunction { }
    public sealed class GroupBy<Field, NextAggregate> : IBqlFunction { }
    public sealed class Sum<Field> : IBqlFunction { }
    public sealed class Sum<Field, NextAggregate> : IBqlFunction { }
    public sealed class Max<Field> : IBqlFunction { }
    public sealed class Max<Field, NextAggregate> : IBqlFunction { }
    public sealed class Min<Field> : IBqlFunction { }
    public sealed class Min<Field, NextAggregate> : IBqlFunction { }
    public sealed class Avg<Field> : IBqlFunction { }
    public sealed class Avg<Field, NextAggregate> : IBqlFunction { }
    public sealed class Count : IBqlFunction { }
    public sealed class Count<Field> : IBqlFunction { }

    // ---- set-based update ----
    public sealed class Set<Field, Value> : IBqlAssignment { }
    public sealed class Set<Field, Value, NextSet> : IBqlAssignment { }
}
