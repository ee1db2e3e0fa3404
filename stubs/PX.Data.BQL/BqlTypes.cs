// Stand-in for the ERP host: BQL data types, DAC field/constant bases and the fluent operand members.
using System;
using PX.Data.BQL.Fluent;

namespace PX.Data.BQL
{
    public interface IBqlDataType { }
    public interface IBqlInt : IBqlDataType { }
    public interface IBqlString : IBqlDataType { }
    public interface IBqlDecimal : IBqlDataType { }
    public interface IBqlGuid : IBqlDataType { }
    public interface IBqlDateTime : IBqlDataType { }
    public interface IBqlBool : IBqlDataType { }
    public interface IBqlByte : IBqlDataType { }
    public interface IBqlShort : IBqlDataType { }
    public interface IBqlLong : IBqlDataType { }
    public interface IBqlDouble : IBqlDataType { }
    public interface IBqlFloat : IBqlDataType { }
    public interface IBqlByteArray : IBqlDataType { }

    /// <summary>A BQL constant: its value comes from an instance (ctor argument).</summary>
    public interface IBqlConstantValue
    {
        object ConstantValue { get; }
    }

    public abstract class BqlType<TBqlType, TSystemType> where TBqlType : IBqlDataType
    {
        public abstract class Field<TSelf> : BqlField<TSelf, TBqlType> where TSelf : Field<TSelf> { }

        public abstract class Constant<TSelf> : BqlOperand<TSelf, TBqlType>, IBqlConstantValue, IBqlOperand
            where TSelf : Constant<TSelf>
        {
            public TSystemType Value { get; }
            object IBqlConstantValue.ConstantValue => Value;
            protected Constant(TSystemType value) { Value = value; }
        }
    }

    public abstract class BqlInt : BqlType<IBqlInt, int> { }
    public abstract class BqlString : BqlType<IBqlString, string> { }
    public abstract class BqlDecimal : BqlType<IBqlDecimal, decimal> { }
    public abstract class BqlGuid : BqlType<IBqlGuid, Guid> { }
    public abstract class BqlDateTime : BqlType<IBqlDateTime, DateTime> { }
    public abstract class BqlBool : BqlType<IBqlBool, bool> { }
    public abstract class BqlByte : BqlType<IBqlByte, byte> { }
    public abstract class BqlShort : BqlType<IBqlShort, short> { }
    public abstract class BqlLong : BqlType<IBqlLong, long> { }
    public abstract class BqlDouble : BqlType<IBqlDouble, double> { }
    public abstract class BqlFloat : BqlType<IBqlFloat, float> { }
    public abstract class BqlByteArray : BqlType<IBqlByteArray, byte[]> { }

    /// <summary>Anything that can stand on the left of a fluent comparison (field, parameter, constant).</summary>
    public abstract class BqlOperand<TSelf, TBqlType> : IBqlOperand
    {
        /// <summary>
        /// These comparison classes have empty bodies in this stub and only record the chain in
        /// their type arguments, whereas in Acumatica they carry the comparison logic used to build
        /// and evaluate the query condition.
        /// </summary>
        public class IsEqual<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsEqual<TOperand>>>> { }
        public class Equal<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<Equal<TOperand>>>> { }
        public class Equals<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<Equals<TOperand>>>> { }
        public class IsNotEqual<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsNotEqual<TOperand>>>> { }
        public class NotEqual<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<NotEqual<TOperand>>>> { }
        public class IsGreater<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsGreater<TOperand>>>> { }
        public class IsGreaterEqual<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsGreaterEqual<TOperand>>>> { }
        public class IsLess<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsLess<TOperand>>>> { }
        public class IsLessEqual<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsLessEqual<TOperand>>>> { }
        public class IsNull : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsNull>>> { }
        public class IsNotNull : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsNotNull>>> { }
        public class IsIn<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsIn<TOperand>>>> { }
        public class IsNotIn<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsNotIn<TOperand>>>> { }
        public class IsLike<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsLike<TOperand>>>> { }
        public class IsNotLike<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsNotLike<TOperand>>>> { }
        public class StartsWith<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<StartsWith<TOperand>>>> { }
        public class EndsWith<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<EndsWith<TOperand>>>> { }
        public class Contains<TOperand> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<Contains<TOperand>>>> { }
        public class IsBetween<TOperand1, TOperand2> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<IsBetween<TOperand1, TOperand2>>>> { }
    }

    /// <summary>Base of every DAC field class (<c>class accountID : BqlInt.Field&lt;accountID&gt;</c>).</summary>
    public abstract class BqlField<TSelf, TBqlType> : BqlOperand<TSelf, TBqlType>, IBqlField
    {
        public sealed class FromCurrent : BqlOperand<FromCurrent, TBqlType>, IBqlParameter
        {
            public sealed class NoDefault : BqlOperand<NoDefault, TBqlType>, IBqlParameter { }
        }
        public sealed class AsOptional : BqlOperand<AsOptional, TBqlType>, IBqlParameter { }
        public sealed class Asc : IBqlSortColumn { }
        public sealed class Desc : IBqlSortColumn { }
        /// <summary>
        /// ForeignKeyOf and By have empty bodies here, so they define no key, whereas in Acumatica
        /// they declare a foreign key on the child's fields.
        /// </summary>
        public class ForeignKeyOf<TChild>
        {
            public class By<TF1> { }
        }
    }

    /// <summary>
    /// A fluent condition chain. <typeparamref name="TConditions"/> is the flat list (classic And/Or items)
    /// of what is already chained; And/Or append one more (evaluated with AND before OR, as in SQL).
    /// </summary>
    public abstract class BqlChainableConditionBase<TConditions> : IBqlUnary
    {
        public class And<TCondition> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<And<TCondition>>>> { }
        public class Or<TCondition> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<Or<TCondition>>>> { }
    }

    /// <summary>Parentheses around a fluent condition.</summary>
    public class Brackets<TCondition> : BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<PX.Data.And<Brackets<TCondition>>>> { }
}

// Reachable both from files that import only PX.Data and from files that import PX.Data.BQL (host-surface §1.2).
public abstract class BqlString : PX.Data.BQL.BqlString { }
