// Stand-in for the ERP host: workgroups (company tree) and the owner field attribute.
using System;
using PX.Data;

namespace PX.TM
{
    [Serializable]
    [PXCacheName("Workgroup")]
    public class EPCompanyTree : IBqlTable
    {
        public abstract class workGroupID : PX.Data.BQL.BqlInt.Field<workGroupID> { }
        [PXDBIdentity(IsKey = true)]
        public virtual int? WorkGroupID { get; set; }

        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        [PXDBString(50, IsUnicode = true)]
        [PXUIField(DisplayName = "Workgroup")]
        public virtual string Description { get; set; }

        public abstract class parentWGID : PX.Data.BQL.BqlInt.Field<parentWGID> { }
        [PXDBInt]
        public virtual int? ParentWGID { get; set; }
    }

    /// <summary>An owner field: the employee (EPEmployee.BAccountID) owning a document, narrowed by a workgroup field.</summary>
    public class OwnerAttribute : PX.Objects.GL.AcctSubAttribute
    {
        public OwnerAttribute() : this(null) { }

        public OwnerAttribute(Type workgroupType)
        {
            // This stub only stores the workgroup field and never uses it to filter the selector,
            // so every employee is offered; the real attribute limits owners to the workgroup's
            // members.
            WorkgroupField = workgroupType;
            _Attributes.Add(new PXDBIntAttribute());
            _Attributes.Add(new PXUIFieldAttribute { DisplayName = "Owner", Visibility = PXUIVisibility.Visible });
            _Attributes.Add(new PXSelectorAttribute(typeof(Search<PX.Objects.EP.EPEmployee.bAccountID>))
            {
                SubstituteKey = typeof(PX.Objects.EP.EPEmployee.acctCD),
                DescriptionField = typeof(PX.Objects.EP.EPEmployee.acctName),
            });
            Initialize();
        }

        public Type WorkgroupField { get; }
    }
}
