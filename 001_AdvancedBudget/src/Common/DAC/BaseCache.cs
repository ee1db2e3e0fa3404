using System;
using PX.Data;

namespace AdvancedBudget.Common.DAC
{
    /// <summary>
    /// Base of the add-on's DACs: the note id that links detail and mapping rows to their source
    /// row, and the creation audit fields set on save. Abstract, so it is no table of its own.
    /// </summary>
    [Serializable]
    public abstract class BaseCache : IBqlTable
    {
        #region NoteId
        [PXNote]
        public virtual Guid? NoteId { get; set; }
        public abstract class noteId : PX.Data.BQL.BqlGuid.Field<noteId> { }
        #endregion

        #region CreatedById
        [PXDBGuid]
        public virtual Guid? CreatedById { get; set; }
        public abstract class createdById : PX.Data.BQL.BqlGuid.Field<createdById> { }
        #endregion

        #region CreatedByScreenId
        [PXDBString(8, IsFixed = true)]
        public virtual string CreatedByScreenId { get; set; }
        public abstract class createdByScreenId : PX.Data.BQL.BqlString.Field<createdByScreenId> { }
        #endregion
    }
}
