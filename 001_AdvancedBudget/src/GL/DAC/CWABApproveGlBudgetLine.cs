/*
 * Presents budget lines for approval. It derives from GLBudgetLine and implements IAssign, so a
 * line can carry a workgroup and owner. PXSubstitute puts this type in place of the base line
 * inside CWABGlBudgetLineMaint, which is also its primary graph. The approval flags, workgroup,
 * owner and company are unbound fields on top of the stored line.
 */
using AdvancedBudget.GL.Graphs;
using PX.Data;
using PX.Data.EP;
using PX.Objects.GL;
using PX.TM;
using System;

#pragma warning disable IDE1006
namespace AdvancedBudget.GL.DAC
{
    [PXCacheName("Approve Budget Line")]
    [PXPrimaryGraph(typeof(CWABGlBudgetLineMaint))]
    [PXSubstitute(GraphType = typeof(CWABGlBudgetLineMaint))]
    public class CWABApproveGlBudgetLine : PX.Objects.GL.GLBudgetLine, IAssign
    {
        #region WorkgroupID
        /// <summary>
        /// Unbound workgroup. The selector shows the company tree description instead of the
        /// numeric ID.
        /// </summary>
        [PXInt]
        [PXSelector(typeof(Search<EPCompanyTree.workGroupID>), SubstituteKey = typeof(EPCompanyTree.description))]
        public int? WorkgroupID { get; set; }
        public abstract class workgroupID : PX.Data.BQL.BqlInt.Field<workgroupID> { }
        #endregion	

        #region OwnerID
        /// <summary>
        /// The Owner attribute takes workgroupID as its workgroup source.
        /// </summary>
        [Owner(typeof(workgroupID))]
        public int? OwnerID { get; set; }
        public abstract class ownerID : PX.Data.BQL.BqlInt.Field<ownerID> { }
        #endregion	

        #region Approved
        /// <summary>
        /// Unbound flag that defaults to false, so it is not saved with the line.
        /// </summary>
        [PXBool]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        public virtual bool? Approved { get; set; }
        public abstract class approved : PX.Data.BQL.BqlBool.Field<approved> { }
        #endregion	

        #region Rejected
        /// <summary>
        /// Unbound rejection flag that also defaults to false.
        /// </summary>
        [PXBool]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        public virtual bool? Rejected { get; set; }
        public abstract class rejected : PX.Data.BQL.BqlBool.Field<rejected> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// Read-only, optional company shown on the line, taken from all organizations through the
        /// attribute's default search.
        /// </summary>
        [Descriptor.Attributes.CWABUnboundOrganization(Required = false, Enabled = false)]
        public virtual int? OrganizationId { get; set; }
        public abstract class organizationId : PX.Data.BQL.BqlInt.Field<organizationId> { }
        #endregion

        #region NoteID
        /// <summary>
        /// The override adds PXNote, so each approval row gets a note ID for attached notes and
        /// files.
        /// </summary>
        [PXNote]
        public override Guid? NoteID { get; set; }
        public new abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
        #endregion
    }
}
