/*
 * Stores the deduction lines of an employee budget. Each line pairs an employee-subledger account
 * with a value held as text and a disabled base-currency Result that defaults to 0. Lines belong
 * to CWABEmployeeBudget through EmployeeBudgetId, which is taken from the parent on save, and they
 * open in CWABEmployeeBudgetMaint.
 */
using System;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CM;
using PX.Objects.GL;

namespace AdvancedBudget.CW.DAC
{
	[Serializable]
	[PXPrimaryGraph(typeof(CWABEmployeeBudgetMaint))]
	[PXCacheName("Deductions")]
	public class CWABEmployeeBudgetDeduction : BaseCache, IBqlTable
	{
		#region Keys

		public class PK :
			PrimaryKeyOf<CWABEmployeeBudgetDeduction>.By<deductionId>
		{
			public static CWABEmployeeBudgetDeduction Find(PXGraph graph, int? deductionId) =>
				FindBy(graph, deductionId);
		}

		public static class FK
		{
			public class EmployeeBudgetId :
				ForeignKeyOf<CWABEmployeeBudgetDeduction>.By<employeeBudgetId>.References<CWABEmployeeBudget>
			{
			}
		}

		#endregion

		#region DeductionId
		[PXDBIdentity(IsKey = true)]
		public virtual int? DeductionId { get; set; }
		public abstract class deductionId : BqlInt.Field<deductionId> { }
		#endregion
		#region EmployeeBudgetId
		/// <summary>
		/// Filled with the parent budget's key at persist time; PXForeignReference stops deletion
		/// of a budget that still has deductions.
		/// </summary>
		[PXDBInt]
		[PXDBDefault(typeof(CWABEmployeeBudget.employeeBudgetId))]
		[PXForeignReference(typeof(FK.EmployeeBudgetId))]
		public virtual int? EmployeeBudgetId { get; set; }
		public abstract class employeeBudgetId : BqlInt.Field<employeeBudgetId> { }
		#endregion
		#region DeductionAccount
		/// <summary>
		/// Only accounts the current user may access and whose extension field marks them as
		/// employee-subledger accounts can be selected. Required and a source-less PXDefault make
		/// an empty account fail on save.
		/// </summary>
		[PXDefault]
		[Account(null,
			typeof(Search<Account.accountID, 
				Where2<Match<Current<AccessInfo.userName>>,
					And<Where<CWABAccountExt.usrCWABBudgetSubledgerType,
						Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>>),
			DescriptionField = typeof(Account.description),
			DisplayName = "Account", 
			Required = true)]
		public virtual int? DeductionAccount { get; set; }
		public abstract class deductionAccount : BqlInt.Field<deductionAccount> { }
		#endregion
		#region Description
		/// <summary>
		/// Unbound and disabled, so it is never written with the row.
		/// </summary>
		[PXString(60, IsFixed = true, IsUnicode = true)]
		[PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
		public virtual string Description { get; set; }
		public abstract class description : BqlString.Field<description> { }
		#endregion
		#region Value
		/// <summary>
		/// Held as text rather than a number, and required on save because PXDefault has no
		/// persisting exception.
		/// </summary>
		[PXDBString(IsUnicode = true)]
		[PXDefault]
		[PXUIField(DisplayName = "Value")]
		public virtual string Value { get; set; }
		public abstract class value : BqlString.Field<value> { }
		#endregion
		#region Result
		/// <summary>
		/// Base-currency amount that users cannot edit; it starts at 0 and must not be empty on
		/// save.
		/// </summary>
		[PXDBBaseCury]
		[PXUIField(DisplayName = "Result", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
		[PXDefault(TypeCode.Decimal, "0.0")]
		public virtual decimal? Result { get; set; }
		public abstract class result : BqlDecimal.Field<result> { }
		#endregion
		
	}
}
