// Stand-in for the ERP host: GL batches, transactions, account history and allocations (data only).
using System;
using PX.Data;
using PX.Objects.CM;

namespace PX.Objects.GL
{
    /// <summary>
    /// Unlike the real Batch table, this stub has no debit, credit or control totals and no hold or
    /// released flags, so only the key, branch, ledger, period, currency, status and posted columns
    /// exist here.
    /// </summary>
    [Serializable]
    [PXCacheName("Batch")]
    public class Batch : IBqlTable
    {
        public abstract class module : PX.Data.BQL.BqlString.Field<module> { }
        [PXDBString(2, IsKey = true, IsFixed = true)]
        [PXDefault("GL")]
        public virtual string Module { get; set; }

        public abstract class batchNbr : PX.Data.BQL.BqlString.Field<batchNbr> { }
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string BatchNbr { get; set; }

        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [PXDBInt]
        public virtual int? BranchID { get; set; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt]
        public virtual int? LedgerID { get; set; }

        public abstract class finPeriodID : PX.Data.BQL.BqlString.Field<finPeriodID> { }
        [PXDBString(6, IsFixed = true)]
        public virtual string FinPeriodID { get; set; }

        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }
        [PXDBString(5, IsUnicode = true)]
        public virtual string CuryID { get; set; }

        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }
        [PXDBString(1, IsFixed = true)]
        [PXDefault(BatchStatus.Hold)]
        public virtual string Status { get; set; }

        public abstract class posted : PX.Data.BQL.BqlBool.Field<posted> { }
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Posted { get; set; }
    }

    /// <summary>
    /// Unlike the real status list, this stub has no BQL constant class for the Scheduled status;
    /// only the string value is given.
    /// </summary>
    public static class BatchStatus
    {
        public const string Hold = "H";
        public const string Balanced = "B";
        public const string Unposted = "U";
        public const string Posted = "P";
        public const string Completed = "C";
        public const string Voided = "V";
        public const string Scheduled = "S";

        public class hold : PX.Data.BQL.BqlString.Constant<hold> { public hold() : base(Hold) { } }
        public class balanced : PX.Data.BQL.BqlString.Constant<balanced> { public balanced() : base(Balanced) { } }
        public class unposted : PX.Data.BQL.BqlString.Constant<unposted> { public unposted() : base(Unposted) { } }
        public class posted : PX.Data.BQL.BqlString.Constant<posted> { public posted() : base(Posted) { } }
        public class completed : PX.Data.BQL.BqlString.Constant<completed> { public completed() : base(Completed) { } }
        public class voided : PX.Data.BQL.BqlString.Constant<voided> { public voided() : base(Voided) { } }
    }

    /// <summary>
    /// This stub keeps only the key, account, period, amount and posted columns of a GL
    /// transaction; the real table also carries currency amounts, a description and a released
    /// flag, which are absent here.
    /// </summary>
    [Serializable]
    [PXCacheName("GL Transaction")]
    public class GLTran : IBqlTable
    {
        public abstract class module : PX.Data.BQL.BqlString.Field<module> { }
        [PXDBString(2, IsKey = true, IsFixed = true)]
        [PXDefault("GL")]
        public virtual string Module { get; set; }

        public abstract class batchNbr : PX.Data.BQL.BqlString.Field<batchNbr> { }
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string BatchNbr { get; set; }

        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }
        [PXDBInt(IsKey = true)]
        [PXDefault]
        public virtual int? LineNbr { get; set; }

        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [PXDBInt]
        public virtual int? BranchID { get; set; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt]
        public virtual int? LedgerID { get; set; }

        public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }
        [PXDBInt]
        public virtual int? AccountID { get; set; }

        public abstract class subID : PX.Data.BQL.BqlInt.Field<subID> { }
        [PXDBInt]
        public virtual int? SubID { get; set; }

        public abstract class finPeriodID : PX.Data.BQL.BqlString.Field<finPeriodID> { }
        [PXDBString(6, IsFixed = true)]
        public virtual string FinPeriodID { get; set; }

        public abstract class debitAmt : PX.Data.BQL.BqlDecimal.Field<debitAmt> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? DebitAmt { get; set; }

        public abstract class creditAmt : PX.Data.BQL.BqlDecimal.Field<creditAmt> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CreditAmt { get; set; }

        public abstract class posted : PX.Data.BQL.BqlBool.Field<posted> { }
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Posted { get; set; }
    }

    /// <summary>Balances of an account/subaccount in a ledger per period.</summary>
    [Serializable]
    [PXCacheName("GL History")]
    public class GLHistory : IBqlTable
    {
        protected int? _BranchID;
        protected int? _LedgerID;
        protected int? _AccountID;
        protected int? _SubID;
        protected string _BalanceType;
        protected string _CuryID;

        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault(0)]
        public virtual int? BranchID { get => _BranchID; set => _BranchID = value; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt(IsKey = true)]
        public virtual int? LedgerID { get => _LedgerID; set => _LedgerID = value; }

        public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }
        [PXDBInt(IsKey = true)]
        public virtual int? AccountID { get => _AccountID; set => _AccountID = value; }

        public abstract class subID : PX.Data.BQL.BqlInt.Field<subID> { }
        [PXDBInt(IsKey = true)]
        public virtual int? SubID { get => _SubID; set => _SubID = value; }

        public abstract class finPeriodID : PX.Data.BQL.BqlString.Field<finPeriodID> { }
        [PXDBString(6, IsKey = true, IsFixed = true)]
        public virtual string FinPeriodID { get; set; }

        public abstract class balanceType : PX.Data.BQL.BqlString.Field<balanceType> { }
        [PXDBString(1, IsFixed = true)]
        public virtual string BalanceType { get => _BalanceType; set => _BalanceType = value; }

        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }
        [PXDBString(5, IsUnicode = true)]
        public virtual string CuryID { get => _CuryID; set => _CuryID = value; }

        public abstract class finBegBalance : PX.Data.BQL.BqlDecimal.Field<finBegBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? FinBegBalance { get; set; }

        public abstract class finYtdBalance : PX.Data.BQL.BqlDecimal.Field<finYtdBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? FinYtdBalance { get; set; }

        public abstract class tranBegBalance : PX.Data.BQL.BqlDecimal.Field<tranBegBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? TranBegBalance { get; set; }

        public abstract class tranYtdBalance : PX.Data.BQL.BqlDecimal.Field<tranYtdBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? TranYtdBalance { get; set; }

        public abstract class curyFinBegBalance : PX.Data.BQL.BqlDecimal.Field<curyFinBegBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryFinBegBalance { get; set; }

        public abstract class curyFinYtdBalance : PX.Data.BQL.BqlDecimal.Field<curyFinYtdBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryFinYtdBalance { get; set; }

        public abstract class curyTranBegBalance : PX.Data.BQL.BqlDecimal.Field<curyTranBegBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryTranBegBalance { get; set; }

        public abstract class curyTranYtdBalance : PX.Data.BQL.BqlDecimal.Field<curyTranYtdBalance> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryTranYtdBalance { get; set; }
    }

    [Serializable]
    [PXCacheName("Allocation")]
    public class GLAllocation : IBqlTable
    {
        public abstract class gLAllocationID : PX.Data.BQL.BqlString.Field<gLAllocationID> { }
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string GLAllocationID { get; set; }

        public abstract class sourceLedgerID : PX.Data.BQL.BqlInt.Field<sourceLedgerID> { }
        [PXDBInt]
        public virtual int? SourceLedgerID { get; set; }
    }

    [Serializable]
    [PXCacheName("Allocation Source")]
    public class GLAllocationSource : IBqlTable
    {
        public abstract class gLAllocationID : PX.Data.BQL.BqlString.Field<gLAllocationID> { }
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string GLAllocationID { get; set; }

        public abstract class lineID : PX.Data.BQL.BqlInt.Field<lineID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault]
        public virtual int? LineID { get; set; }

        public abstract class contrAccountID : PX.Data.BQL.BqlInt.Field<contrAccountID> { }
        [PXDBInt]
        public virtual int? ContrAccountID { get; set; }
    }
}
