namespace AdvancedBudget.CW.DAC
{
    using AdvancedBudget.Common.DAC;
    using AdvancedBudget.CW.Descriptor.Attributes;
    using PX.Data;
    using PX.Data.BQL;
    using PX.Objects.GL.FinPeriods;

    /// <summary>
    /// DAC for storing Number of Hours per year.
    /// </summary>
    [System.Serializable]
    [PXCacheName("Hours per Year")]
    public class CWABHoursPerYear : BaseCache, IBqlTable
    {
        #region HoursPerYearId
        /// <summary>
        /// The primary key for the Hours per year.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? HoursPerYearId { get; set; }
        /// <summary>
        /// Identity key, one row per year.
        /// </summary>
        public abstract class hoursPerYearId : BqlInt.Field<hoursPerYearId> { }
        #endregion

        #region Year
        /// <summary>
        /// The value for Year.
        /// </summary>
        [CWABHoursPerYearUnique]
        [PXDBString(4, IsFixed = true)]
        [PXUIField(DisplayName = "Year", Visibility = PXUIVisibility.SelectorVisible)]
        [PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
        [PXDefault]
        public virtual string Year { get; set; }
        /// <summary>
        /// CWABHoursPerYearUnique is placed on the year to keep one row per year.
        /// </summary>
        public abstract class year : BqlString.Field<year> { }
        #endregion

        #region Hours
        /// <summary>
        /// The column for hours.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Working Hours per Year", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault]
        public virtual int? Hours { get; set; }
        /// <summary>
        /// Working hours for the year, required on save.
        /// </summary>
        public abstract class hours : BqlInt.Field<hours> { }
        #endregion

        #region Days
        /// <summary>
        /// The column for Days.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Total Number of Days in Year", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault]
        public virtual int? Days { get; set; }
        /// <summary>
        /// Number of days in the year, required on save.
        /// </summary>
        public abstract class days : BqlInt.Field<days> { }
        #endregion
    }
}
