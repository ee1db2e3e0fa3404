// Stand-in for the ERP host: GL accounts, subaccounts, account classes and the Chart of Accounts screen.
using System;
using PX.Data;

namespace PX.Objects.GL
{
    /// <summary>
    /// The library account has more fields than this stub, such as currency, posting option and
    /// control-account settings.
    /// </summary>
    [Serializable]
    [PXCacheName("Account")]
    public class Account : IBqlTable
    {
        public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }
        [PXDBIdentity]
        [PXUIField(DisplayName = "Account ID", Visible = false)]
        public virtual int? AccountID { get; set; }

        public abstract class accountCD : PX.Data.BQL.BqlString.Field<accountCD> { }
        [PXDBString(10, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Account")]
        public virtual string AccountCD { get; set; }

        public abstract class accountClassID : PX.Data.BQL.BqlString.Field<accountClassID> { }
        [PXDBString(20, IsUnicode = true)]
        [PXUIField(DisplayName = "Account Class")]
        public virtual string AccountClassID { get; set; }

        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
        [PXDBString(1, IsFixed = true)]
        [PXDefault(AccountType.Asset)]
        [PXUIField(DisplayName = "Type")]
        public virtual string Type { get; set; }

        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Description { get; set; }

        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual bool? Active { get; set; }

        public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
        [PXNote]
        public virtual Guid? NoteID { get; set; }
    }

    public static class AccountType
    {
        public const string Asset = "A";
        public const string Liability = "L";
        public const string Income = "I";
        public const string Expense = "E";

        public class asset : PX.Data.BQL.BqlString.Constant<asset> { public asset() : base(Asset) { } }
        public class liability : PX.Data.BQL.BqlString.Constant<liability> { public liability() : base(Liability) { } }
        public class income : PX.Data.BQL.BqlString.Constant<income> { public income() : base(Income) { } }
        public class expense : PX.Data.BQL.BqlString.Constant<expense> { public expense() : base(Expense) { } }
    }

    [Serializable]
    [PXCacheName("Account Class")]
    public class AccountClass : IBqlTable
    {
        public abstract class accountClassID : PX.Data.BQL.BqlString.Field<accountClassID> { }
        [PXDBString(20, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Account Class")]
        public virtual string AccountClassID { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }

        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
        [PXDBString(1, IsFixed = true)]
        public virtual string Type { get; set; }
    }

    [Serializable]
    [PXCacheName("Subaccount")]
    public class Sub : IBqlTable
    {
        public abstract class subID : PX.Data.BQL.BqlInt.Field<subID> { }
        [PXDBIdentity]
        public virtual int? SubID { get; set; }

        public abstract class subCD : PX.Data.BQL.BqlString.Field<subCD> { }
        [PXDBString(30, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Subaccount")]
        public virtual string SubCD { get; set; }

        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Description { get; set; }

        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual bool? Active { get; set; }
    }

    /// <summary>The Chart of Accounts screen: one account at a time.</summary>
    public class AccountMaint : PXGraph<AccountMaint, Account>
    {
        public PXSelect<Account> AccountRecords;
    }

    public static class Messages
    {
        public const string SubaccInactive = "The subaccount is inactive.";
    }
}
