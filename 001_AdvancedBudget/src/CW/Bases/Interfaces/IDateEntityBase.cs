namespace AdvancedBudget.CW.Bases.Interfaces {
    using System;

    /// <summary>
    /// Provides effective dates for arbitrary business entity DACs
    /// </summary>
    public interface IDateEntityBase {
        /// <summary>
        /// Both dates are nullable, so code using them has to deal with a missing start or end.
        /// </summary>
        DateTime? StartDate { get; set; }
        DateTime? EndDate { get; set; }
    }
}
