// Stand-in for the ERP host: GL budget records (lines, period details, tree, filters of the GL Budget screen).
using System;
using PX.Data;
using PX.Objects.CM;

namespace PX.Objects.GL
{
    /// <summary>A budget line of a ledger and year: one account/subaccount/branch, or a group node.</summary>
    [Serializable]
    [PXCacheName("Budget Article")]
    public class GLBudgetLine : IBqlTable
    {
        public abstract class selected : PX.Data.BQL.BqlBool.Field<selected> { }
        [PXBool]
        [PXUIField(DisplayName = "Selected")]
        public virtual bool? Selected { get; set; }

        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [Branch(typeof(BudgetFilter.branchID), IsKey = true)]
        public virtual int? BranchID { get; set; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault(typeof(BudgetFilter.ledgerID))]
        [PXUIField(DisplayName = "Ledger", Visible = false)]
        public virtual int? LedgerID { get; set; }

        public abstract class finYear : PX.Data.BQL.BqlString.Field<finYear> { }
        [PXDBString(4, IsKey = true, IsFixed = true)]
        [PXDefault(typeof(BudgetFilter.finYear))]
        [PXUIField(DisplayName = "Financial Year", Visible = false)]
        public virtual string FinYear { get; set; }

        public abstract class groupID : PX.Data.BQL.BqlGuid.Field<groupID> { }
        [PXDBGuid(true, IsKey = true)]
        public virtual Guid? GroupID { get; set; }

        public abstract class parentGroupID : PX.Data.BQL.BqlGuid.Field<parentGroupID> { }
        [PXDBGuid]
        public virtual Guid? ParentGroupID { get; set; }

        public abstract class isGroup : PX.Data.BQL.BqlBool.Field<isGroup> { }
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? IsGroup { get; set; }

        public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }
        [Account(typeof(GLBudgetLine.branchID), null)]
        public virtual int? AccountID { get; set; }

        public abstract class subID : PX.Data.BQL.BqlInt.Field<subID> { }
        [SubAccount(typeof(GLBudgetLine.accountID), typeof(GLBudgetLine.branchID))]
        public virtual int? SubID { get; set; }

        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        [PXDBString(150, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Description { get; set; }

        public abstract class amount : PX.Data.BQL.BqlDecimal.Field<amount> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Amount")]
        public virtual decimal? Amount { get; set; }

        public abstract class allocatedAmount : PX.Data.BQL.BqlDecimal.Field<allocatedAmount> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Distributed Amount", Enabled = false)]
        public virtual decimal? AllocatedAmount { get; set; }

        public abstract class releasedAmount : PX.Data.BQL.BqlDecimal.Field<releasedAmount> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Released Amount", Enabled = false)]
        public virtual decimal? ReleasedAmount { get; set; }

        public abstract class released : PX.Data.BQL.BqlBool.Field<released> { }
        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Released", Enabled = false)]
        public virtual bool? Released { get; set; }

        public abstract class comparison : PX.Data.BQL.BqlBool.Field<comparison> { }
        [PXBool]
        public virtual bool? Comparison { get; set; }

        public abstract class sortOrder : PX.Data.BQL.BqlInt.Field<sortOrder> { }
        [PXDBInt]
        public virtual int? SortOrder { get; set; }

        public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
        [PXNote]
        public virtual Guid? NoteID { get; set; }

        public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }
        [PXDBCreatedDateTime]
        public virtual DateTime? CreatedDateTime { get; set; }

        [PXDBTimestamp]
        public virtual byte[] tstamp { get; set; }
    }

    /// <summary>The amount of a budget line in one financial period.</summary>
    [Serializable]
    [PXCacheName("Budget Article Detail")]
    public class GLBudgetLineDetail : IBqlTable
    {
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault(typeof(GLBudgetLine.branchID))]
        public virtual int? BranchID { get; set; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault(typeof(GLBudgetLine.ledgerID))]
        public virtual int? LedgerID { get; set; }

        public abstract class finYear : PX.Data.BQL.BqlString.Field<finYear> { }
        [PXDBString(4, IsKey = true, IsFixed = true)]
        [PXDefault(typeof(GLBudgetLine.finYear))]
        public virtual string FinYear { get; set; }

        public abstract class groupID : PX.Data.BQL.BqlGuid.Field<groupID> { }
        [PXDBGuid(IsKey = true)]
        [PXDefault(typeof(GLBudgetLine.groupID))]
        [PXParent(typeof(Select<GLBudgetLine, Where<GLBudgetLine.groupID, Equal<Current<GLBudgetLineDetail.groupID>>>>))]
        public virtual Guid? GroupID { get; set; }

        public abstract class finPeriodID : PX.Data.BQL.BqlString.Field<finPeriodID> { }
        [PXDBString(6, IsKey = true, IsFixed = true)]
        [PXDefault]
        public virtual string FinPeriodID { get; set; }

        public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }
        [PXDBInt]
        [PXDefault(typeof(GLBudgetLine.accountID), PersistingCheck = PXPersistingCheck.Nothing)]
        public virtual int? AccountID { get; set; }

        public abstract class subID : PX.Data.BQL.BqlInt.Field<subID> { }
        [PXDBInt]
        [PXDefault(typeof(GLBudgetLine.subID), PersistingCheck = PXPersistingCheck.Nothing)]
        public virtual int? SubID { get; set; }

        public abstract class amount : PX.Data.BQL.BqlDecimal.Field<amount> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? Amount { get; set; }

        public abstract class releasedAmount : PX.Data.BQL.BqlDecimal.Field<releasedAmount> { }
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? ReleasedAmount { get; set; }
    }

    /// <summary>The budget tree (structure of groups and account/subaccount masks).</summary>
    [Serializable]
    [PXCacheName("Budget Tree")]
    public class GLBudgetTree : IBqlTable
    {
        public abstract class groupID : PX.Data.BQL.BqlGuid.Field<groupID> { }
        [PXDBGuid(true, IsKey = true)]
        public virtual Guid? GroupID { get; set; }

        public abstract class parentGroupID : PX.Data.BQL.BqlGuid.Field<parentGroupID> { }
        [PXDBGuid]
        public virtual Guid? ParentGroupID { get; set; }

        public abstract class isGroup : PX.Data.BQL.BqlBool.Field<isGroup> { }
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? IsGroup { get; set; }

        public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }
        [PXDBInt]
        public virtual int? AccountID { get; set; }

        public abstract class subID : PX.Data.BQL.BqlInt.Field<subID> { }
        [PXDBInt]
        public virtual int? SubID { get; set; }

        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        [PXDBString(150, IsUnicode = true)]
        public virtual string Description { get; set; }

        public abstract class accountMask : PX.Data.BQL.BqlString.Field<accountMask> { }
        [PXDBString(10, IsUnicode = true)]
        public virtual string AccountMask { get; set; }

        public abstract class subMask : PX.Data.BQL.BqlString.Field<subMask> { }
        [PXDBString(30, IsUnicode = true)]
        public virtual string SubMask { get; set; }

        public abstract class sortOrder : PX.Data.BQL.BqlInt.Field<sortOrder> { }
        [PXDBInt]
        public virtual int? SortOrder { get; set; }
    }

    /// <summary>Header filter of the GL Budget screen.</summary>
    [Serializable]
    [PXHidden]
    public class BudgetFilter : IBqlTable
    {
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [Branch(Required = false)]
        public virtual int? BranchID { get; set; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Ledger")]
        public virtual int? LedgerID { get; set; }

        public abstract class finYear : PX.Data.BQL.BqlString.Field<finYear> { }
        [PXDBString(4, IsFixed = true)]
        [PXUIField(DisplayName = "Financial Year")]
        public virtual string FinYear { get; set; }

        public abstract class showTree : PX.Data.BQL.BqlBool.Field<showTree> { }
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Tree View")]
        public virtual bool? ShowTree { get; set; }

        public abstract class compareToBranchID : PX.Data.BQL.BqlInt.Field<compareToBranchID> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Compare to Branch")]
        public virtual int? CompareToBranchID { get; set; }

        public abstract class compareToLedgerId : PX.Data.BQL.BqlInt.Field<compareToLedgerId> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Compare to Ledger")]
        public virtual int? CompareToLedgerId { get; set; }

        public abstract class compareToFinYear : PX.Data.BQL.BqlString.Field<compareToFinYear> { }
        [PXDBString(4, IsFixed = true)]
        [PXUIField(DisplayName = "Compare to Year")]
        public virtual string CompareToFinYear { get; set; }

        public abstract class subIDFilter : PX.Data.BQL.BqlString.Field<subIDFilter> { }
        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Subaccount Filter")]
        public virtual string SubIDFilter { get; set; }
    }

    /// <summary>The Distribute dialog of the GL Budget screen.</summary>
    [Serializable]
    [PXHidden]
    public class BudgetDistributeFilter : IBqlTable
    {
        public abstract class method : PX.Data.BQL.BqlString.Field<method>
        {
            public const string Evenly = "E";
            public const string PreviousYear = "P";
            public const string ProportionallyToThePreviousYear = "A";

            public class List : PXStringListAttribute
            {
                public List() : base(
                    new[] { Evenly, PreviousYear, ProportionallyToThePreviousYear },
                    new[] { "Evenly", "Same as Previous Year", "Proportionally to the Previous Year" }) { }
            }
        }
        [PXString(1, IsFixed = true)]
        [PXDefault(method.Evenly)]
        [method.List]
        [PXUIField(DisplayName = "Distribution Method")]
        public virtual string Method { get; set; }

        public abstract class applyToAll : PX.Data.BQL.BqlBool.Field<applyToAll> { }
        [PXBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Apply to All Articles in This Node")]
        public virtual bool? ApplyToAll { get; set; }

        public abstract class applyToSubGroups : PX.Data.BQL.BqlBool.Field<applyToSubGroups> { }
        [PXBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Apply to Subarticles")]
        public virtual bool? ApplyToSubGroups { get; set; }
    }

    /// <summary>The tree node selected on the GL Budget screen.</summary>
    [Serializable]
    [PXHidden]
    public class SelectedGroup : IBqlTable
    {
        public abstract class group : PX.Data.BQL.BqlGuid.Field<group> { }
        [PXGuid]
        public virtual Guid? Group { get; set; }

        public abstract class accountMask : PX.Data.BQL.BqlString.Field<accountMask> { }
        [PXString(10, IsUnicode = true)]
        public virtual string AccountMask { get; set; }

        public abstract class accountMaskWildcard : PX.Data.BQL.BqlString.Field<accountMaskWildcard> { }
        [PXString(10, IsUnicode = true)]
        public virtual string AccountMaskWildcard { get; set; }

        public abstract class subMask : PX.Data.BQL.BqlString.Field<subMask> { }
        [PXString(30, IsUnicode = true)]
        public virtual string SubMask { get; set; }
    }
}
