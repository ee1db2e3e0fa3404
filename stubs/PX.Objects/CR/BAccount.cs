// Stand-in for the ERP host: business accounts, contacts and their field attributes.
using System;
using PX.Data;

namespace PX.Objects.CR
{
    [Serializable]
    [PXCacheName("Business Account")]
    public class BAccount : IBqlTable
    {
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }
        [PXDBIdentity]
        public virtual int? BAccountID { get; set; }

        public abstract class acctCD : PX.Data.BQL.BqlString.Field<acctCD> { }
        [PXDBString(30, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Account ID")]
        public virtual string AcctCD { get; set; }

        public abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }
        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Account Name")]
        public virtual string AcctName { get; set; }

        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
        [PXDBString(2, IsFixed = true)]
        [PXUIField(DisplayName = "Type")]
        public virtual string Type { get; set; }

        public abstract class parentBAccountID : PX.Data.BQL.BqlInt.Field<parentBAccountID> { }
        [PXDBInt]
        public virtual int? ParentBAccountID { get; set; }

        public abstract class defContactID : PX.Data.BQL.BqlInt.Field<defContactID> { }
        [PXDBInt]
        public virtual int? DefContactID { get; set; }
    }

    public static class BAccountType
    {
        public const string VendorType = "VE";
        public const string CustomerType = "CU";
        public const string CombinedType = "VC";
        public const string EmployeeType = "EP";
        public const string EmpCombinedType = "EC";
        public const string ProspectType = "PR";
        public const string BranchType = "CP";
        public const string OrganizationType = "OR";

        public class vendorType : PX.Data.BQL.BqlString.Constant<vendorType> { public vendorType() : base(VendorType) { } }
        public class customerType : PX.Data.BQL.BqlString.Constant<customerType> { public customerType() : base(CustomerType) { } }
        public class combinedType : PX.Data.BQL.BqlString.Constant<combinedType> { public combinedType() : base(CombinedType) { } }
        public class employeeType : PX.Data.BQL.BqlString.Constant<employeeType> { public employeeType() : base(EmployeeType) { } }
        public class prospectType : PX.Data.BQL.BqlString.Constant<prospectType> { public prospectType() : base(ProspectType) { } }
        public class branchType : PX.Data.BQL.BqlString.Constant<branchType> { public branchType() : base(BranchType) { } }
    }

    [Serializable]
    [PXCacheName("Contact")]
    public class Contact : IBqlTable
    {
        public abstract class contactID : PX.Data.BQL.BqlInt.Field<contactID> { }
        [PXDBIdentity(IsKey = true)]
        public virtual int? ContactID { get; set; }

        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }
        [PXDBInt]
        public virtual int? BAccountID { get; set; }

        public abstract class displayName : PX.Data.BQL.BqlString.Field<displayName> { }
        [PXDBString(255, IsUnicode = true)]
        public virtual string DisplayName { get; set; }

        public abstract class eMail : PX.Data.BQL.BqlString.Field<eMail> { }
        [PXDBString(255, IsUnicode = true)]
        public virtual string EMail { get; set; }
    }

    /// <summary>A business-account field limited to customers, prospects and vendors.</summary>
    public class CustomerProspectVendorAttribute : PX.Objects.GL.AcctSubAttribute
    {
        public CustomerProspectVendorAttribute()
        {
            _Attributes.Add(new PXDBIntAttribute());
            _Attributes.Add(new PXUIFieldAttribute { DisplayName = "Business Account", Visibility = PXUIVisibility.Visible });
            _Attributes.Add(new PXSelectorAttribute(typeof(Search<BAccount.bAccountID,
                Where<BAccount.type, Equal<BAccountType.customerType>,
                    Or<BAccount.type, Equal<BAccountType.prospectType>,
                    Or<BAccount.type, Equal<BAccountType.vendorType>,
                    Or<BAccount.type, Equal<BAccountType.combinedType>>>>>>))
            {
                SubstituteKey = typeof(BAccount.acctCD),
                DescriptionField = typeof(BAccount.acctName),
            });
            Initialize();
        }
    }

    /// <summary>Marks a graph view whose Current row must exist (e.g. a setup record). Data only.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class PXCheckCurrentAttribute : Attribute
    {
    }
}
