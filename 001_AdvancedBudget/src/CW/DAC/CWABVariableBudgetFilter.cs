/*
 * Holds one unbound, optional filter field for choosing a variable subledger budget. The selector
 * lists every budget with no conditions. The stored value is the GUID key, while SubstituteKey
 * lets the user see and type the budget code instead.
 */
using System;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.CM;
using PX.Objects.CS;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.DAC;

using AdvancedBudget.CW.Descriptor.Attributes;


namespace AdvancedBudget.CW.DAC
{
	[PXCacheName("CWABVariableBudgetFilter")]
	public class CWABVariableBudgetFilter : IBqlTable
	{
		#region VariableSubledgerBudgetId
		[PXGuid()]
		[PXUIField(DisplayName = "Variable Subledger Buget ID", Visibility = PXUIVisibility.SelectorVisible)]
		[PXSelector(typeof(Search<CWABVariableSubledgerBudget.variableSubledgerBudgetID>), SubstituteKey = typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetCD))]
		public virtual Guid? VariableSubledgerBudgetID { get; set; }
		public abstract class variableSubledgerBudgetID : PX.Data.BQL.BqlGuid.Field<variableSubledgerBudgetID> { }
		#endregion
	}
}
