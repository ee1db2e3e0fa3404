/*
 * Holds the start and end financial periods the user enters when rescheduling an event. Both
 * fields are unbound, are required in the UI, and use the same selector and formatting attributes.
 */
using PX.Data;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.Common.Abstractions;
using PX.Objects.Common;
using PX.Objects.GL.FinPeriods;
using PX.Common;
using AdvancedBudget.CW.Descriptor.Attributes;


namespace AdvancedBudget.CW.DAC
{
	[PXCacheName("CWABRescheduleEventFilter")]
	public class CWABRescheduleEventFilter : IBqlTable
	{
		#region StartFinPeriodId
		/// <summary>
		/// FinPeriodIDFormatting converts between the internal period ID string and its display
		/// form, so code that reads this property gets the internal form.
		/// </summary>
		[PXString]
		[PXUnboundDefault]
		[CWABEventFinPeriodSelector]
		[FinPeriodIDFormatting]
		[PXUIField(DisplayName = "Start Period", Required = true, Visibility = PXUIVisibility.SelectorVisible)]
		public virtual string StartFinPeriodId { get; set; }
		public abstract class startFinPeriodId : PX.Data.BQL.BqlString.Field<startFinPeriodId> { }
		#endregion
		#region EndFinPeriodId
		[PXString]
		[PXUnboundDefault]
		[CWABEventFinPeriodSelector]
		[FinPeriodIDFormatting]
		[PXUIField(DisplayName = "End Period", Required = true, Visibility = PXUIVisibility.SelectorVisible)]
		public virtual string EndFinPeriodId { get; set; }
		public abstract class endFinPeriodId : PX.Data.BQL.BqlString.Field<endFinPeriodId> { }
		#endregion
	}
}
