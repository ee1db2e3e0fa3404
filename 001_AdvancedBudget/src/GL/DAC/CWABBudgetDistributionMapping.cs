/*
 * Stored table that links a source record to a reference record by their note IDs. Each link
 * carries a type string, a business account, an item, a six-character financial period, two
 * base-currency amounts and a deletion flag. The two note IDs together form the key, so there is
 * at most one row per source and reference pair.
 */
using System;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.CM;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using PX.SM;
using PX.Common;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;

namespace AdvancedBudget.GL.DAC
{
    [Serializable]
    [PXCacheName("CWABBudgetDistributionMapping")]
    public class CWABBudgetDistributionMapping : BaseCache, IBqlTable
    {
        #region SourceNoteId
        /// <summary>
        /// The first part of the composite key. Combined with RefNoteId, it identifies one mapping
        /// row.
        /// </summary>
        [PXRefNote(IsKey = true)]
        public virtual Guid? SourceNoteId { get; set; }
        public abstract class sourceNoteId : PX.Data.BQL.BqlGuid.Field<sourceNoteId> { }
        #endregion

        #region RefNoteId
        [PXRefNote(IsKey = true)]
        public virtual Guid? RefNoteId { get; set; }
        public abstract class refNoteId : PX.Data.BQL.BqlGuid.Field<refNoteId> { }
        #endregion

        #region Type
        [PXDBString(255, IsUnicode = true)]
        public virtual string Type { get; set; }
        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
        #endregion

        #region Item
        /// <summary>
        /// Plain stored integers with no selector, so nothing here checks them against other
        /// tables.
        /// </summary>
        [PXDBInt]
        public virtual int? BusinessAccountId { get; set; }
        /// <summary>
        /// Item is also a plain stored integer with no selector.
        /// </summary>
        [PXDBInt]
        public virtual int? Item { get; set; }
        public abstract class item : PX.Data.BQL.BqlInt.Field<item> { }
        public abstract class businessAccountId : PX.Data.BQL.BqlInt.Field<businessAccountId> { }
        #endregion

        #region FinPeriodId
        [PXDBString(6)]
        public virtual string FinPeriodId { get; set; }
        public abstract class finPeriodId : PX.Data.BQL.BqlString.Field<finPeriodId> { }
        #endregion

        #region Value
        /// <summary>
        /// Both amounts use base-currency precision through PXDBBaseCury.
        /// </summary>
        [PXDBBaseCury()]
        public virtual decimal? Value { get; set; }
        public abstract class value : PX.Data.BQL.BqlDecimal.Field<value> { }
        #endregion

        #region PeriodValue
        [PXDBBaseCury()]
        public virtual decimal? PeriodValue { get; set; }
        public abstract class periodValue : PX.Data.BQL.BqlDecimal.Field<periodValue> { }
        #endregion

        #region WasDeleted
        /// <summary>
        /// Defaults to false. PXDefault keeps its normal null check, so a null value blocks saving.
        /// </summary>
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? WasDeleted { get; set; }
        public abstract class wasDeleted : PX.Data.BQL.BqlBool.Field<wasDeleted> { }
        #endregion

        #region NoteId
        /// <summary>
        /// No property is declared alongside this BQL field class in this type.
        /// </summary>
        public abstract class noteId : PX.Data.BQL.BqlGuid.Field<noteId> { }
        #endregion
    }
}
