// Stand-in for the ERP host: financial calendars (master calendar and per-company periods and years).
using System;
using PX.Data;

namespace PX.Objects.GL.FinPeriods.TableDefinition
{
    /// <summary>A financial period of one company ("YYYYPP").</summary>
    [Serializable]
    [PXCacheName("Financial Period")]
    public class FinPeriod : IBqlTable, IPeriod
    {
        public abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault(0)]
        public virtual int? OrganizationID { get; set; }

        public abstract class finPeriodID : PX.Data.BQL.BqlString.Field<finPeriodID> { }
        [PXDBString(6, IsKey = true, IsFixed = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Financial Period")]
        public virtual string FinPeriodID { get; set; }

        public abstract class masterFinPeriodID : PX.Data.BQL.BqlString.Field<masterFinPeriodID> { }
        [PXDBString(6, IsFixed = true)]
        public virtual string MasterFinPeriodID { get; set; }

        public abstract class finYear : PX.Data.BQL.BqlString.Field<finYear> { }
        [PXDBString(4, IsFixed = true)]
        [PXDefault]
        public virtual string FinYear { get; set; }

        public abstract class periodNbr : PX.Data.BQL.BqlString.Field<periodNbr> { }
        [PXDBString(2, IsFixed = true)]
        [PXDefault]
        public virtual string PeriodNbr { get; set; }

        public abstract class startDate : PX.Data.BQL.BqlDateTime.Field<startDate> { }
        [PXDBDate]
        public virtual DateTime? StartDate { get; set; }

        /// <summary>Exclusive end (the day after the last day), as stored by the framework.</summary>
        public abstract class endDate : PX.Data.BQL.BqlDateTime.Field<endDate> { }
        [PXDBDate]
        public virtual DateTime? EndDate { get; set; }

        public abstract class startDateUI : PX.Data.BQL.BqlDateTime.Field<startDateUI> { }
        [PXUIField(DisplayName = "Start Date")]
        public virtual DateTime? StartDateUI { get => StartDate; set => StartDate = value; }

        /// <summary>Last day of the period (EndDate minus one day).</summary>
        public abstract class endDateUI : PX.Data.BQL.BqlDateTime.Field<endDateUI> { }
        [PXUIField(DisplayName = "End Date")]
        public virtual DateTime? EndDateUI
        {
            get => EndDate?.AddDays(-1);
            set => EndDate = value?.AddDays(1);
        }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }

        public abstract class status : PX.Data.BQL.BqlString.Field<status>
        {
            public const string Inactive = "I";
            public const string Open = "N";
            public const string Closed = "C";
            public const string Locked = "L";

            public class inactive : PX.Data.BQL.BqlString.Constant<inactive> { public inactive() : base(Inactive) { } }
            public class open : PX.Data.BQL.BqlString.Constant<open> { public open() : base(Open) { } }
            public class closed : PX.Data.BQL.BqlString.Constant<closed> { public closed() : base(Closed) { } }
            public class locked : PX.Data.BQL.BqlString.Constant<locked> { public locked() : base(Locked) { } }
        }
        [PXDBString(1, IsFixed = true)]
        [PXDefault(status.Inactive)]
        [PXUIField(DisplayName = "Status")]
        public virtual string Status { get; set; }

        public abstract class isAdjustment : PX.Data.BQL.BqlBool.Field<isAdjustment> { }
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? IsAdjustment { get; set; }

        public abstract class custom : PX.Data.BQL.BqlBool.Field<custom> { }
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Custom { get; set; }
    }

    /// <summary>A financial year of one company.</summary>
    [Serializable]
    [PXCacheName("Financial Year")]
    public class FinYear : IBqlTable, IYear
    {
        public abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault(0)]
        public virtual int? OrganizationID { get; set; }

        public abstract class year : PX.Data.BQL.BqlString.Field<year> { }
        [PXDBString(4, IsKey = true, IsFixed = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Financial Year")]
        public virtual string Year { get; set; }

        public abstract class finPeriods : PX.Data.BQL.BqlShort.Field<finPeriods> { }
        [PXDBShort]
        public virtual short? FinPeriods { get; set; }

        public abstract class startDate : PX.Data.BQL.BqlDateTime.Field<startDate> { }
        [PXDBDate]
        public virtual DateTime? StartDate { get; set; }

        public abstract class endDate : PX.Data.BQL.BqlDateTime.Field<endDate> { }
        [PXDBDate]
        public virtual DateTime? EndDate { get; set; }
    }
}

namespace PX.Objects.GL.FinPeriods
{
    /// <summary>A period of the master (company-independent) calendar.</summary>
    [Serializable]
    [PXCacheName("Master Financial Period")]
    public class MasterFinPeriod : IBqlTable, IPeriod
    {
        public abstract class finPeriodID : PX.Data.BQL.BqlString.Field<finPeriodID> { }
        [PXDBString(6, IsKey = true, IsFixed = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Financial Period")]
        public virtual string FinPeriodID { get; set; }

        public abstract class finYear : PX.Data.BQL.BqlString.Field<finYear> { }
        [PXDBString(4, IsFixed = true)]
        [PXDefault]
        public virtual string FinYear { get; set; }

        public abstract class periodNbr : PX.Data.BQL.BqlString.Field<periodNbr> { }
        [PXDBString(2, IsFixed = true)]
        public virtual string PeriodNbr { get; set; }

        public abstract class startDate : PX.Data.BQL.BqlDateTime.Field<startDate> { }
        [PXDBDate]
        public virtual DateTime? StartDate { get; set; }

        public abstract class endDate : PX.Data.BQL.BqlDateTime.Field<endDate> { }
        [PXDBDate]
        public virtual DateTime? EndDate { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(60, IsUnicode = true)]
        public virtual string Descr { get; set; }

        public abstract class isAdjustment : PX.Data.BQL.BqlBool.Field<isAdjustment> { }
        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? IsAdjustment { get; set; }
    }

    /// <summary>A year of the master calendar.</summary>
    [Serializable]
    [PXCacheName("Master Financial Year")]
    public class MasterFinYear : IBqlTable, IYear
    {
        public abstract class year : PX.Data.BQL.BqlString.Field<year> { }
        [PXDBString(4, IsKey = true, IsFixed = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Financial Year")]
        public virtual string Year { get; set; }

        public abstract class finPeriods : PX.Data.BQL.BqlShort.Field<finPeriods> { }
        [PXDBShort]
        [PXUIField(DisplayName = "Number of Periods")]
        public virtual short? FinPeriods { get; set; }

        public abstract class startDate : PX.Data.BQL.BqlDateTime.Field<startDate> { }
        [PXDBDate]
        public virtual DateTime? StartDate { get; set; }

        public abstract class endDate : PX.Data.BQL.BqlDateTime.Field<endDate> { }
        [PXDBDate]
        public virtual DateTime? EndDate { get; set; }
    }

    /// <summary>A period of one company's calendar, with its status (the same table as FinPeriod).</summary>
    [Serializable]
    [PXCacheName("Company Financial Period")]
    public class OrganizationFinPeriod : PX.Objects.GL.FinPeriods.TableDefinition.FinPeriod
    {
        public new abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
        public new abstract class finPeriodID : PX.Data.BQL.BqlString.Field<finPeriodID> { }
        public new abstract class finYear : PX.Data.BQL.BqlString.Field<finYear> { }
        public new abstract class status : PX.Data.BQL.BqlString.Field<status> { }
    }

    public static class FinPeriodUtils
    {
        public static string FiscalYear(string periodID) => periodID?.Length >= 4 ? periodID.Substring(0, 4) : periodID;

        public static string PeriodInYear(string periodID) => periodID?.Length >= 6 ? periodID.Substring(4, 2) : null;
    }
}
