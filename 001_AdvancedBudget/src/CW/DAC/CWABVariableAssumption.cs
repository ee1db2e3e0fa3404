/*
 * Defines the stored table of variable assumptions. Each assumption is a per-fiscal-year code with
 * a description, a type and a default value. The default value is kept as text so a value of any
 * type fits. Records open in CWABVariableAssumptionMaint, and other code can fetch one by its
 * identity key through PK.Find. When Type changes, the cache sets the default value again.
 */
using PX.Data;
using PX.Data.EP;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.SM;
using PX.TM;
using System;
using PX.Objects.CM;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.GL.DAC;

using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;


namespace AdvancedBudget.CW.DAC
{
	[Serializable]
	[PXPrimaryGraph(typeof(CWABVariableAssumptionMaint))]
	[PXCacheName("Variable Assumptions")]
	public class CWABVariableAssumption : BaseCache, IBqlTable
	{
		#region Keys
		/// <summary>
		/// Find looks the record up by its identity key through the platform primary-key helper.
		/// </summary>
		public class PK : PrimaryKeyOf<CWABVariableAssumption>.By<assumptionId>
		{
			public static CWABVariableAssumption Find(PXGraph graph, int? assumptionId) => FindBy(graph, assumptionId);
		}
		#endregion
		#region AssumptionId
		/// <summary>
		/// The database assigns the identity on insert, so a new record does not carry its final
		/// key until it is saved.
		/// </summary>
		[PXDBIdentity(IsKey = true)]
		public virtual int? AssumptionId
		{
			get;
			set;
		}
		public abstract class assumptionId : PX.Data.BQL.BqlInt.Field<assumptionId> { }
		#endregion
		#region FiscalYear
		[PXDBString(4, IsFixed = true)]
		[PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible)]
		[PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
		[PXDefault()]
		public virtual string FiscalYear
		{
			get;
			set;
		}
		public abstract class fiscalYear : PX.Data.BQL.BqlString.Field<fiscalYear> { }
		#endregion
		#region Code
		[PXDBString(255, IsUnicode = true)]
		[PXUIField(DisplayName = "Code", Visibility = PXUIVisibility.SelectorVisible)]
		[PXDefault()]
		public virtual string Code
		{
			get;
			set;
		}
		public abstract class code : PX.Data.BQL.BqlString.Field<code> { }
		#endregion
		#region Description
		[PXDBString(60, IsUnicode = true)]
		[PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
		[PXDefault()]
		public virtual string Description
		{
			get;
			set;
		}
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		#endregion
		#region Value
		[PXDBBaseCury()]
		[PXUIField(DisplayName = "Old Value", Visible = false)]
		public virtual decimal? Value
		{
			get;
			set;
		}
		public abstract class value : PX.Data.BQL.BqlDecimal.Field<value> { }
		#endregion
		#region NValue
		[PXDBString(255)]
		[PXFormula(typeof(Default<type>))]
		[PXUIField(DisplayName = "Default Value", Visibility = PXUIVisibility.Visible)]
		public virtual string NValue
		{
			get;
			set;
		}
		public abstract class nValue : PX.Data.BQL.BqlString.Field<nValue> { }
		#endregion
		#region Type
		/// <summary>
		/// A new assumption starts with the type attribute's decimalV value.
		/// </summary>
		[PXDBString(3, IsFixed = true)]
		[PXDefault(typeof(CWABVaribleAssumptionTypeAttribute.decimalV))]
		[PXUIField(DisplayName = "Type", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		[CWABVaribleAssumptionType]
		public virtual string Type
		{
			get;
			set;
		}
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
		#endregion
		#region DecimalPlaces
		[PXDBInt]
		[PXUIField(DisplayName = "Decimal Places", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual int? DecimalPlaces
		{
			get;
			set;
		}
		public abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }
		#endregion	
	}
}
