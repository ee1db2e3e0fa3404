// Stand-in for the ERP host: approval maps, their steps, approval records and the approval actions of a document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.SM;

namespace PX.Objects.EP
{
    public enum ApprovalResult
    {
        Approved,
        Rejected,
        PendingApproval,
        Submitted,
    }

    public static class EPMapType
    {
        public const string Legacy = "L";
        public const string Assignment = "A";
        public const string Approval = "P";

        public class legacy : PX.Data.BQL.BqlString.Constant<legacy> { public legacy() : base(Legacy) { } }
        public class assignment : PX.Data.BQL.BqlString.Constant<assignment> { public assignment() : base(Assignment) { } }
        public class approval : PX.Data.BQL.BqlString.Constant<approval> { public approval() : base(Approval) { } }
    }

    public static class EPApprovalStatus
    {
        public const string Pending = "P";
        public const string Approved = "A";
        public const string Rejected = "R";
    }

    /// <summary>A document setup that names its approval map and notification.</summary>
    public interface IAssignedMap
    {
        int? AssignmentMapID { get; set; }
        int? AssignmentNotificationID { get; set; }
        bool? IsActive { get; }
    }

    /// <summary>An approval (or assignment) map for one kind of document (EntityType = the DAC's full name).</summary>
    [Serializable]
    [PXCacheName("Approval Map")]
    public class EPAssignmentMap : IBqlTable
    {
        public abstract class assignmentMapID : PX.Data.BQL.BqlInt.Field<assignmentMapID> { }
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Map ID")]
        public virtual int? AssignmentMapID { get; set; }

        public abstract class name : PX.Data.BQL.BqlString.Field<name> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Map Name")]
        public virtual string Name { get; set; }

        public abstract class entityType : PX.Data.BQL.BqlString.Field<entityType> { }
        [PXDBString(255)]
        [PXUIField(DisplayName = "Entity")]
        public virtual string EntityType { get; set; }

        public abstract class graphType : PX.Data.BQL.BqlString.Field<graphType> { }
        [PXDBString(255)]
        public virtual string GraphType { get; set; }

        public abstract class mapType : PX.Data.BQL.BqlString.Field<mapType> { }
        [PXDBString(1, IsFixed = true)]
        [PXDefault(EPMapType.Approval)]
        public virtual string MapType { get; set; }
    }

    /// <summary>A step of an approval map: who must approve, in sequence order.</summary>
    [Serializable]
    [PXCacheName("Approval Map Step")]
    public class EPRule : IBqlTable
    {
        public abstract class ruleID : PX.Data.BQL.BqlInt.Field<ruleID> { }
        [PXDBIdentity(IsKey = true)]
        public virtual int? RuleID { get; set; }

        public abstract class assignmentMapID : PX.Data.BQL.BqlInt.Field<assignmentMapID> { }
        [PXDBInt]
        [PXDefault(typeof(EPAssignmentMap.assignmentMapID))]
        public virtual int? AssignmentMapID { get; set; }

        public abstract class sequence : PX.Data.BQL.BqlInt.Field<sequence> { }
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? Sequence { get; set; }

        public abstract class name : PX.Data.BQL.BqlString.Field<name> { }
        [PXDBString(60, IsUnicode = true)]
        public virtual string Name { get; set; }

        /// <summary>The approving employee (EPEmployee.BAccountID); empty = anyone of the workgroup.</summary>
        public abstract class ownerID : PX.Data.BQL.BqlInt.Field<ownerID> { }
        [PXDBInt]
        public virtual int? OwnerID { get; set; }

        public abstract class workgroupID : PX.Data.BQL.BqlInt.Field<workgroupID> { }
        [PXDBInt]
        public virtual int? WorkgroupID { get; set; }
    }

    /// <summary>One approval step of one document (RefNoteID = the document's NoteID).</summary>
    [Serializable]
    [PXCacheName("Approval")]
    public class EPApproval : IBqlTable
    {
        public abstract class approvalID : PX.Data.BQL.BqlInt.Field<approvalID> { }
        [PXDBIdentity(IsKey = true)]
        public virtual int? ApprovalID { get; set; }

        public abstract class refNoteID : PX.Data.BQL.BqlGuid.Field<refNoteID> { }
        [PXDBGuid]
        [PXDefault]
        public virtual Guid? RefNoteID { get; set; }

        public abstract class assignmentMapID : PX.Data.BQL.BqlInt.Field<assignmentMapID> { }
        [PXDBInt]
        public virtual int? AssignmentMapID { get; set; }

        public abstract class ruleID : PX.Data.BQL.BqlInt.Field<ruleID> { }
        [PXDBInt]
        public virtual int? RuleID { get; set; }

        public abstract class stepNbr : PX.Data.BQL.BqlInt.Field<stepNbr> { }
        [PXDBInt]
        public virtual int? StepNbr { get; set; }

        public abstract class ownerID : PX.Data.BQL.BqlInt.Field<ownerID> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Assigned To")]
        public virtual int? OwnerID { get; set; }

        public abstract class workgroupID : PX.Data.BQL.BqlInt.Field<workgroupID> { }
        [PXDBInt]
        public virtual int? WorkgroupID { get; set; }

        public abstract class approvedByID : PX.Data.BQL.BqlInt.Field<approvedByID> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Approved By")]
        public virtual int? ApprovedByID { get; set; }

        public abstract class approveDate : PX.Data.BQL.BqlDateTime.Field<approveDate> { }
        [PXDBDate]
        [PXUIField(DisplayName = "Approval Date")]
        public virtual DateTime? ApproveDate { get; set; }

        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }
        [PXDBString(1, IsFixed = true)]
        [PXDefault(EPApprovalStatus.Pending)]
        [PXUIField(DisplayName = "Status")]
        public virtual string Status { get; set; }
    }

    /// <summary>
    /// The approval view of a document graph. At construction it adds the actions "Submit", "Approve"
    /// and "Reject" to the graph. Submit creates one pending EPApproval per step of the setup's approval
    /// map (no steps: the document needs no approval); Approve/Reject settle the current user's pending
    /// step; when no step is pending any more the document's Approved flag is set. After each action
    /// StatusHandler is called with the document.
    /// </summary>
    public class EPApprovalActionExtension<SourceAssign, Approved, Rejected, ApprovalMapID, ApprovalNotificationID>
        : PXSelectBase<EPApproval>
        where SourceAssign : class, IBqlTable, new()
        where Approved : IBqlField
        where Rejected : IBqlField
        where ApprovalMapID : IBqlField
        where ApprovalNotificationID : IBqlField
    {
        private readonly PXGraph _graph;

        public Action<SourceAssign> StatusHandler { get; set; }

        public EPApprovalActionExtension(PXGraph graph) : this(graph, null) { }

        /// <summary>
        /// This stub ignores the handler argument, and the view always runs its own command. The
        /// real extension passes a given delegate to its view as the view's select delegate.
        /// </summary>
        public EPApprovalActionExtension(PXGraph graph, Delegate handler)
        {
            _graph = graph;
            View = new PXView(graph, false, BqlCommand.CreateInstance(ApprovalsCommand()));
            new PXNamedAction<SourceAssign>(graph, "Submit", submit);
            new PXNamedAction<SourceAssign>(graph, "Approve", approve);
            new PXNamedAction<SourceAssign>(graph, "Reject", reject);
        }

        /// <summary>Select&lt;EPApproval, Where&lt;refNoteID, Equal&lt;Current&lt;SourceAssign.noteID&gt;&gt;&gt;&gt;.</summary>
        private static Type ApprovalsCommand()
        {
            Type noteField = FindField(typeof(SourceAssign), "noteID");
            if (noteField == null) return typeof(Select<EPApproval>);
            return typeof(Select<,>).MakeGenericType(typeof(EPApproval),
                typeof(Where<,>).MakeGenericType(typeof(EPApproval.refNoteID),
                    typeof(Equal<>).MakeGenericType(typeof(Current<>).MakeGenericType(noteField))));
        }

        private static Type FindField(Type dac, string name)
        {
            for (Type t = dac; t != null && t != typeof(object); t = t.BaseType)
            {
                Type nested = t.GetNestedType(name);
                if (nested != null) return nested;
            }
            return null;
        }

        private static string FieldName(Type field) => char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1);

        private PXCache DocCache => _graph.Caches[typeof(SourceAssign)];

        private SourceAssign CurrentDocument => DocCache.Current as SourceAssign;

        private Guid? NoteIDOf(SourceAssign doc) => DocCache.GetValue(doc, "NoteID") as Guid?;

        /// <summary>The approval records of the document: stored ones plus those of this graph's cache.</summary>
        public IEnumerable<EPApproval> GetApprovals(SourceAssign doc)
        {
            Guid? noteID = NoteIDOf(doc);
            if (noteID == null) return Enumerable.Empty<EPApproval>();
            return Cache.RowsForSelect().OfType<EPApproval>()
                .Where(a => a.RefNoteID == noteID)
                .OrderBy(a => a.StepNbr ?? 0).ThenBy(a => a.ApprovalID ?? 0)
                .ToList();
        }

        public virtual ApprovalResult GetResult(SourceAssign item)
        {
            var approvals = GetApprovals(item).ToList();
            if (true.Equals(DocCache.GetValue(item, FieldName(typeof(Rejected))))
                || approvals.Any(a => a.Status == EPApprovalStatus.Rejected))
                return ApprovalResult.Rejected;
            if (approvals.Any(a => a.Status == EPApprovalStatus.Pending))
                return ApprovalResult.PendingApproval;
            if (true.Equals(DocCache.GetValue(item, FieldName(typeof(Approved)))) || approvals.Any())
                return ApprovalResult.Approved;
            return ApprovalResult.Submitted;
        }

        protected virtual IEnumerable submit(PXAdapter adapter)
        {
            SourceAssign doc = CurrentDocument;
            if (doc != null)
            {
                Submit(doc);
            }
            return adapter.Get();
        }

        protected virtual IEnumerable approve(PXAdapter adapter)
        {
            SourceAssign doc = CurrentDocument;
            if (doc != null)
            {
                Settle(doc, EPApprovalStatus.Approved);
            }
            return adapter.Get();
        }

        protected virtual IEnumerable reject(PXAdapter adapter)
        {
            SourceAssign doc = CurrentDocument;
            if (doc != null)
            {
                Settle(doc, EPApprovalStatus.Rejected);
            }
            return adapter.Get();
        }

        /// <summary>Creates the pending steps of the setup's approval map for the document.</summary>
        public virtual void Submit(SourceAssign doc)
        {
            Guid? noteID = NoteIDOf(doc);
            foreach (EPApproval old in GetApprovals(doc).ToList())
            {
                Cache.Delete(old);
            }

            int? mapID = ReadSetupValue(typeof(ApprovalMapID)) as int?;
            // Here every step of the map becomes a pending approval, with no rule conditions
            // checked against the document. In the real framework, a step of an approval map adds
            // approvers only when its conditions match the document.
            List<EPRule> steps = mapID == null
                ? new List<EPRule>()
                : PXSelect<EPRule, Where<EPRule.assignmentMapID, Equal<Required<EPRule.assignmentMapID>>>>
                    .Select(_graph, mapID).FirstTableItems
                    .OrderBy(r => r.Sequence ?? 0).ThenBy(r => r.RuleID ?? 0).ToList();

            int stepNbr = 0;
            foreach (EPRule step in steps)
            {
                Cache.Insert(new EPApproval
                {
                    RefNoteID = noteID,
                    AssignmentMapID = mapID,
                    RuleID = step.RuleID,
                    StepNbr = ++stepNbr,
                    OwnerID = step.OwnerID,
                    WorkgroupID = step.WorkgroupID,
                    Status = EPApprovalStatus.Pending,
                });
            }

            DocCache.SetValue(doc, FieldName(typeof(Approved)), false);
            DocCache.SetValue(doc, FieldName(typeof(Rejected)), false);
            if (doc is PX.Data.EP.IAssign assign && steps.Count > 0)
            {
                assign.OwnerID = steps[0].OwnerID;
                assign.WorkgroupID = steps[0].WorkgroupID;
            }
            DocCache.Update(doc);
            StatusHandler?.Invoke(doc);
        }

        /// <summary>Approves or rejects the first pending step the current user may settle.</summary>
        protected virtual void Settle(SourceAssign doc, string status)
        {
            List<EPApproval> pending = GetApprovals(doc).Where(a => a.Status == EPApprovalStatus.Pending).ToList();
            if (pending.Count == 0)
            {
                throw new PXException("The document has no pending approval.");
            }

            int? approverID = CurrentEmployeeID();
            // Here any user may settle a step that has no owner, because WorkgroupID is never
            // checked. In the real framework, such a step is limited to members of its workgroup.
            EPApproval step = pending.FirstOrDefault(a => a.OwnerID != null && a.OwnerID == approverID)
                              ?? pending.FirstOrDefault(a => a.OwnerID == null);
            if (step == null)
            {
                throw new PXException("You are not an approver for this document.");
            }

            step.Status = status;
            step.ApprovedByID = approverID;
            step.ApproveDate = _graph.Accessinfo.BusinessDate ?? DateTime.Today;
            Cache.Update(step);

            if (status == EPApprovalStatus.Rejected)
            {
                DocCache.SetValue(doc, FieldName(typeof(Rejected)), true);
                DocCache.SetValue(doc, FieldName(typeof(Approved)), false);
            }
            else if (pending.Count == 1)
            {
                DocCache.SetValue(doc, FieldName(typeof(Approved)), true);
            }
            DocCache.Update(doc);
            StatusHandler?.Invoke(doc);
        }

        /// <summary>The employee linked to the graph's user (Users.Username → EPEmployee.UserID).</summary>
        private int? CurrentEmployeeID()
        {
            string userName = _graph.Accessinfo.UserName;
            Users user = PXSelect<Users, Where<Users.username, Equal<Required<Users.username>>>>.Select(_graph, userName);
            if (user?.PKID == null) return null;
            EPEmployee employee = PXSelect<EPEmployee, Where<EPEmployee.userID, Equal<Required<EPEmployee.userID>>>>.Select(_graph, user.PKID);
            return employee?.BAccountID;
        }

        /// <summary>The value of a setup field: from the Current row of its DAC, else its first stored row.</summary>
        private object ReadSetupValue(Type field)
        {
            Type dac = BqlCommand.GetItemType(field);
            PXCache cache = _graph.Caches[dac];
            object row = cache.Current
                         ?? new PXView(_graph, true, BqlCommand.CreateInstance(typeof(Select<>).MakeGenericType(dac))).SelectSingle();
            return row == null ? null : cache.GetValue(row, FieldName(field));
        }
    }
}
