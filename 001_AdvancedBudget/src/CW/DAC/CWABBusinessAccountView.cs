/*
 * Database record that defines a business-account view for one fiscal year. The key is FiscalYear
 * plus ViewId, so the same view ID can exist once per year. CWABSubledgerBusinessAccountMaint is
 * registered as the graph that opens these records. The business-account filter reads these rows
 * to list the years available for a chosen view.
 */
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL.FinPeriods;
using System;

namespace AdvancedBudget.CW.DAC
{

	/// <summary>
	/// Business account entity views
	/// </summary>
	[Serializable]
	[PXCacheName("Bus. Acct. Subledger Configuration")]
	[PXPrimaryGraph(typeof(CWABSubledgerBusinessAccountMaint))]
	public class CWABBusinessAccountView : BaseCache, IBqlTable
	{

		#region FiscalYear
		/// <summary>
		/// First key part, picked from master financial years newest first; PXDefault blocks saving
		/// a null value.
		/// </summary>
		[PXDefault]
		[PXDBString(4, IsFixed = true, IsKey = true)]
		[PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
		[PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		public virtual string FiscalYear { get; set; }

		public abstract class fiscalYear : BqlType<IBqlString, string>.Field<fiscalYear> { }
		#endregion

		#region ViewId
		/// <summary>
		/// NullOrBlank blocks saving an empty or whitespace ID. ValidateValue = false lets the user
		/// type an ID not yet in the list, which is how a new view is created, while existing IDs
		/// are still offered.
		/// </summary>
		[PXDefault(PersistingCheck = PXPersistingCheck.NullOrBlank)]
		[PXDBString(20, IsKey = true, IsUnicode = true)]
		[PXUIField(DisplayName = "View", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		[PXSelector(typeof(Search<viewId>), ValidateValue = false)]
		public virtual string ViewId { get; set; }

		public abstract class viewId : BqlType<IBqlString, string>.Field<viewId> { }
		#endregion

		#region Descr
		/// <summary>
		/// Required text of up to 30 characters; NullOrBlank rejects a whitespace-only value on
		/// save.
		/// </summary>
		[PXDefault(PersistingCheck = PXPersistingCheck.NullOrBlank)]
		[PXDBString(30, IsUnicode = true)]
		[PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
		public virtual string Description { get; set; }
		public abstract class description : BqlType<IBqlString, string>.Field<description> { }
		#endregion

		#region PK class
		/// <summary>
		/// Primary key of <see cref="CWABBusinessAccountView"/>
		/// </summary>
		public class PK : PrimaryKeyOf<CWABBusinessAccountView>.By<viewId>
		{
			/// <summary>
			/// Finds the specified DAC in the database using its primary key fields. Returns null if nothing is found.
			/// </summary>
			/// <param name="graph">The graph.</param>
			public static CWABBusinessAccountView Find(PXGraph graph, int? viewId) => FindBy(graph, viewId?.ToString());
		}
		#endregion
	}

}
