// Stand-in for the ERP host: employees, approvers, the Employees screen and the Approval Maps screen.
using System;
using System.Collections.Generic;
using PX.Data;

namespace PX.Objects.EP
{
    /// <summary>
    /// Unlike the library class, which derives from the vendor business account, this stub is a
    /// standalone table that keeps only these few fields.
    /// </summary>
    [Serializable]
    [PXCacheName("Employee")]
    public class EPEmployee : IBqlTable
    {
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }
        [PXDBIdentity]
        [PXUIField(DisplayName = "Employee ID", Visible = false)]
        public virtual int? BAccountID { get; set; }

        public abstract class acctCD : PX.Data.BQL.BqlString.Field<acctCD> { }
        [PXDBString(30, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Employee ID")]
        public virtual string AcctCD { get; set; }

        public abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Employee Name")]
        public virtual string AcctName { get; set; }

        /// <summary>The branch's business account the employee works for.</summary>
        public abstract class parentBAccountID : PX.Data.BQL.BqlInt.Field<parentBAccountID> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Branch")]
        public virtual int? ParentBAccountID { get; set; }

        public abstract class defContactID : PX.Data.BQL.BqlInt.Field<defContactID> { }
        [PXDBInt]
        public virtual int? DefContactID { get; set; }

        /// <summary>The user account of the employee (PX.SM.Users.PKID).</summary>
        public abstract class userID : PX.Data.BQL.BqlGuid.Field<userID> { }
        [PXDBGuid]
        public virtual Guid? UserID { get; set; }

        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }
        [PXDBString(1, IsFixed = true)]
        [PXDefault("A")]
        public virtual string Status { get; set; }

        public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
        [PXNote]
        public virtual Guid? NoteID { get; set; }
    }

    /// <summary>Employees seen as approvers (the same records as EPEmployee).</summary>
    [Serializable]
    [PXHidden]
    public class ApproverEmployee : EPEmployee
    {
        public new abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }
        public new abstract class acctCD : PX.Data.BQL.BqlString.Field<acctCD> { }
        public new abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }
    }

    /// <summary>Employees seen as the ones who approved (the same records as EPEmployee).</summary>
    [Serializable]
    [PXHidden]
    public class ApprovedByEmployee : EPEmployee
    {
        public new abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }
        public new abstract class acctCD : PX.Data.BQL.BqlString.Field<acctCD> { }
        public new abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }
    }

    /// <summary>Selector over employees (data only).</summary>
    public class PXEPEmployeeSelectorAttribute : PXSelectorAttribute
    {
        public PXEPEmployeeSelectorAttribute()
            : base(typeof(Search<EPEmployee.bAccountID>), typeof(EPEmployee.acctCD), typeof(EPEmployee.acctName))
        {
            SubstituteKey = typeof(EPEmployee.acctCD);
            DescriptionField = typeof(EPEmployee.acctName);
        }
    }

    /// <summary>The Employees screen.</summary>
    public class EmployeeMaint : PXGraph<EmployeeMaint, EPEmployee>
    {
        public PXSelect<EPEmployee> Employee;

        public PXSelect<EPEmployee, Where<EPEmployee.bAccountID, Equal<Current<EPEmployee.bAccountID>>>> CurrentEmployee;
    }

    /// <summary>The Approval Maps screen.</summary>
    public class EPApprovalMapMaint : PXGraph<EPApprovalMapMaint, EPAssignmentMap>
    {
        public PXSelect<EPAssignmentMap, Where<EPAssignmentMap.mapType, NotEqual<EPMapType.assignment>>> AssigmentMap;

        public PXSelect<EPRule, Where<EPRule.assignmentMapID, Equal<Current<EPAssignmentMap.assignmentMapID>>>,
            OrderBy<Asc<EPRule.sequence>>> Rules;

        /// <summary>Screens whose documents can be routed through an approval map (extensions may [PXOverride] it).</summary>
        public virtual IEnumerable<string> GetEntityTypeScreens()
            => CallOverridable<IEnumerable<string>>(nameof(GetEntityTypeScreens), new Func<IEnumerable<string>>(GetEntityTypeScreensBase));

        protected virtual IEnumerable<string> GetEntityTypeScreensBase()
        {
            return new List<string> { "AP301000", "AR301000", "GL301000", "PO301000", "EP301000" };
        }
    }
}
