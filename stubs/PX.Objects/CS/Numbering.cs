// Stand-in for the ERP host: numberings, their sequences, the Numbering screen, common setup and segments.
using System;
using PX.Data;

namespace PX.Objects.CS
{
    [Serializable]
    [PXCacheName("Numbering")]
    public class Numbering : IBqlTable
    {
        public abstract class numberingID : PX.Data.BQL.BqlString.Field<numberingID> { }
        [PXDBString(10, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Numbering ID")]
        public virtual string NumberingID { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }

        public abstract class userNumbering : PX.Data.BQL.BqlBool.Field<userNumbering> { }
        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Manual Numbering")]
        public virtual bool? UserNumbering { get; set; }

        public abstract class newSymbol : PX.Data.BQL.BqlString.Field<newSymbol> { }
        [PXDBString(15, IsUnicode = true)]
        [PXDefault("<NEW>")]
        [PXUIField(DisplayName = "New Number Symbol")]
        public virtual string NewSymbol { get; set; }
    }

    [Serializable]
    [PXCacheName("Numbering Sequence")]
    public class NumberingSequence : IBqlTable
    {
        public abstract class numberingSequenceID : PX.Data.BQL.BqlInt.Field<numberingSequenceID> { }
        [PXDBIdentity(IsKey = true)]
        public virtual int? NumberingSequenceID { get; set; }

        public abstract class numberingID : PX.Data.BQL.BqlString.Field<numberingID> { }
        [PXDBString(10, IsUnicode = true)]
        [PXDefault(typeof(Numbering.numberingID))]
        [PXParent(typeof(Select<Numbering, Where<Numbering.numberingID, Equal<Current<NumberingSequence.numberingID>>>>))]
        public virtual string NumberingID { get; set; }

        public abstract class nBranchID : PX.Data.BQL.BqlInt.Field<nBranchID> { }
        [PXDBInt]
        public virtual int? NBranchID { get; set; }

        public abstract class startDate : PX.Data.BQL.BqlDateTime.Field<startDate> { }
        [PXDBDate]
        [PXDefault]
        public virtual DateTime? StartDate { get; set; }

        public abstract class startNbr : PX.Data.BQL.BqlString.Field<startNbr> { }
        [PXDBString(15, IsUnicode = true)]
        [PXDefault]
        public virtual string StartNbr { get; set; }

        public abstract class endNbr : PX.Data.BQL.BqlString.Field<endNbr> { }
        [PXDBString(15, IsUnicode = true)]
        [PXDefault]
        public virtual string EndNbr { get; set; }

        public abstract class lastNbr : PX.Data.BQL.BqlString.Field<lastNbr> { }
        [PXDBString(15, IsUnicode = true)]
        [PXDefault]
        public virtual string LastNbr { get; set; }

        public abstract class warnNbr : PX.Data.BQL.BqlString.Field<warnNbr> { }
        [PXDBString(15, IsUnicode = true)]
        public virtual string WarnNbr { get; set; }

        public abstract class nbrStep : PX.Data.BQL.BqlInt.Field<nbrStep> { }
        [PXDBInt]
        [PXDefault(1)]
        public virtual int? NbrStep { get; set; }
    }

    /// <summary>The Numbering Sequences screen.</summary>
    public class NumberingMaint : PXGraph<NumberingMaint, Numbering>
    {
        public PXSelect<Numbering> Header;

        public PXSelect<NumberingSequence,
            Where<NumberingSequence.numberingID, Equal<Current<Numbering.numberingID>>>> Sequence;
    }

    [Serializable]
    [PXCacheName("Common Setup")]
    public class CommonSetup : IBqlTable
    {
        public abstract class decPlQty : PX.Data.BQL.BqlShort.Field<decPlQty> { }
        [PXDBShort]
        [PXDefault((short)2)]
        public virtual short? DecPlQty { get; set; }

        public abstract class decPlPrcCst : PX.Data.BQL.BqlShort.Field<decPlPrcCst> { }
        [PXDBShort]
        [PXDefault((short)2)]
        public virtual short? DecPlPrcCst { get; set; }
    }

    [Serializable]
    [PXCacheName("Segment")]
    public class Segment : IBqlTable
    {
        public abstract class dimensionID : PX.Data.BQL.BqlString.Field<dimensionID> { }
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string DimensionID { get; set; }

        public abstract class segmentID : PX.Data.BQL.BqlShort.Field<segmentID> { }
        [PXDBShort(IsKey = true)]
        [PXDefault]
        public virtual short? SegmentID { get; set; }

        public abstract class length : PX.Data.BQL.BqlShort.Field<length> { }
        [PXDBShort]
        public virtual short? Length { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(60, IsUnicode = true)]
        public virtual string Descr { get; set; }
    }

    [Serializable]
    [PXCacheName("Segment Value")]
    public class SegmentValue : IBqlTable
    {
        public abstract class dimensionID : PX.Data.BQL.BqlString.Field<dimensionID> { }
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string DimensionID { get; set; }

        public abstract class segmentID : PX.Data.BQL.BqlShort.Field<segmentID> { }
        [PXDBShort(IsKey = true)]
        [PXDefault]
        public virtual short? SegmentID { get; set; }

        public abstract class value : PX.Data.BQL.BqlString.Field<value> { }
        [PXDBString(30, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string Value { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(60, IsUnicode = true)]
        public virtual string Descr { get; set; }

        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
        [PXDBBool]
        [PXDefault(true)]
        public virtual bool? Active { get; set; }
    }
}
