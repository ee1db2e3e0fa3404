// Stand-in for the ERP host: ledgers and their balance types.
using System;
using PX.Data;

namespace PX.Objects.GL
{
    [Serializable]
    [PXCacheName("Ledger")]
    public class Ledger : IBqlTable
    {
        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBIdentity]
        public virtual int? LedgerID { get; set; }

        public abstract class ledgerCD : PX.Data.BQL.BqlString.Field<ledgerCD> { }
        [PXDBString(10, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Ledger")]
        public virtual string LedgerCD { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }

        public abstract class balanceType : PX.Data.BQL.BqlString.Field<balanceType> { }
        [PXDBString(1, IsFixed = true)]
        [PXDefault(LedgerBalanceType.Actual)]
        [PXUIField(DisplayName = "Balance Type")]
        public virtual string BalanceType { get; set; }

        public abstract class baseCuryID : PX.Data.BQL.BqlString.Field<baseCuryID> { }
        [PXDBString(5, IsUnicode = true)]
        public virtual string BaseCuryID { get; set; }
    }

    public static class LedgerBalanceType
    {
        public const string Actual = "A";
        public const string Report = "R";
        public const string Statistical = "S";
        public const string Budget = "B";

        public class actual : PX.Data.BQL.BqlString.Constant<actual> { public actual() : base(Actual) { } }
        public class report : PX.Data.BQL.BqlString.Constant<report> { public report() : base(Report) { } }
        public class statistical : PX.Data.BQL.BqlString.Constant<statistical> { public statistical() : base(Statistical) { } }
        public class budget : PX.Data.BQL.BqlString.Constant<budget> { public budget() : base(Budget) { } }
    }
}
