// Stand-in for the ERP host: companies and the ledgers linked to them.
using System;
using PX.Data;

namespace PX.Objects.GL.DAC
{
    /// <summary>A company. Deliberately not an attribute class: [Organization(...)] must bind to OrganizationAttribute.</summary>
    [Serializable]
    [PXCacheName("Company")]
    public class Organization : IBqlTable
    {
        public abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
        [PXDBIdentity]
        public virtual int? OrganizationID { get; set; }

        public abstract class organizationCD : PX.Data.BQL.BqlString.Field<organizationCD> { }
        [PXDBString(30, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Company ID")]
        public virtual string OrganizationCD { get; set; }

        public abstract class organizationName : PX.Data.BQL.BqlString.Field<organizationName> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Company Name")]
        public virtual string OrganizationName { get; set; }

        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }
        [PXDBInt]
        public virtual int? BAccountID { get; set; }

        public abstract class baseCuryID : PX.Data.BQL.BqlString.Field<baseCuryID> { }
        [PXDBString(5, IsUnicode = true)]
        public virtual string BaseCuryID { get; set; }

        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
        [PXDBBool]
        [PXDefault(true)]
        public virtual bool? Active { get; set; }
    }

    [Serializable]
    [PXCacheName("Company Ledger")]
    public class OrganizationLedgerLink : IBqlTable
    {
        public abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault]
        public virtual int? OrganizationID { get; set; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault]
        public virtual int? LedgerID { get; set; }
    }
}
