// Stand-in for the ERP host: branches (each belongs to one company).
using System;
using PX.Data;

namespace PX.Objects.GL
{
    [Serializable]
    [PXCacheName("Branch")]
    public class Branch : IBqlTable
    {
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [PXDBIdentity]
        public virtual int? BranchID { get; set; }

        public abstract class branchCD : PX.Data.BQL.BqlString.Field<branchCD> { }
        [PXDBString(30, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Branch")]
        public virtual string BranchCD { get; set; }

        public abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Branch Name")]
        public virtual string AcctName { get; set; }

        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }
        [PXDBInt]
        public virtual int? BAccountID { get; set; }

        public abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Company")]
        public virtual int? OrganizationID { get; set; }

        public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
        [PXDBInt]
        public virtual int? LedgerID { get; set; }

        public abstract class baseCuryID : PX.Data.BQL.BqlString.Field<baseCuryID> { }
        [PXDBString(5, IsUnicode = true)]
        public virtual string BaseCuryID { get; set; }

        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
        [PXDBBool]
        [PXDefault(true)]
        public virtual bool? Active { get; set; }
    }
}
