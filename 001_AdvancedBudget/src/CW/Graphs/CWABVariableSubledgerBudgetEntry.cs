/*
 * Edits a variable subledger budget header together with its X, Y, budget group multiplier and
 * projection detail lines, and reads typed copy lines chosen by a separate filter record. The
 * Calculate action saves and then, inside one transaction, loads the X and Y lines and groups them
 * by budget group and subgroup. It turns each group's period amounts into projection groups keyed
 * by budget group and applies the matching multiplier lines. It then inserts or updates one
 * projection line per budget group and marks the header as calculated. The duplicate actions save
 * first, then add a copy of the selected X or Y line.
 */
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace AdvancedBudget.CW.Graphs
{
	public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
	{
		/// <summary>
		/// Scratch graph shared by every call to GetNewGraph, so state left in it carries from one
		/// caller to the next.
		/// </summary>
		private PXGraph _BudgetVariableGraph;

		/// <summary>
		/// The first call creates a fresh graph whatever clearGraph says; later calls return the
		/// same instance and clear it only when clearGraph is true.
		/// </summary>
		protected PXGraph GetNewGraph(bool clearGraph)
		{
			if (_BudgetVariableGraph == null)
			{
				_BudgetVariableGraph = new PXGraph();
			}
			else if (clearGraph)
			{
				_BudgetVariableGraph.Clear();
			}
			return _BudgetVariableGraph;
		}



		/// <summary>
		/// Supplies DefaultCurrencyVariableID, which calculateBudget assigns to projection lines it
		/// inserts.
		/// </summary>
		public PXSetup<CWABAssumptionSetup> AssumptionSetup;

		public SelectFrom<CWABVariableSubledgerBudget>.View VariableBudgets;
		public SelectFrom<CWABVariableSubledgerBudget>.Where<
			CWABVariableSubledgerBudget.variableSubledgerBudgetID.IsEqual<
				CWABVariableSubledgerBudget.variableSubledgerBudgetID.FromCurrent>>.View CurrentVariableBudget;

		/// <summary>
		/// The filter's variableSubledgerBudgetID, not the current header, selects the rows of the
		/// four copy views below.
		/// </summary>
		public PXFilter<CWABVariableBudgetFilter> VariableBudgetFilter;

		/// <summary>
		/// Each copy view keeps only one variable type constant, so the same budget ID yields
		/// separate X, Y, multiplier and projection lists.
		/// </summary>
		public SelectFrom<CWABVariableSubledgerBudgetDetailXCopy>.Where<
			CWABVariableSubledgerBudgetDetailXCopy.variableBudgetId.IsEqual<
				CWABVariableBudgetFilter.variableSubledgerBudgetID.FromCurrent>.And<
					CWABVariableSubledgerBudgetDetailXCopy.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.varX>>>.View XVarialesFromExternalBudget;
		public SelectFrom<CWABVariableSubledgerBudgetDetailYCopy>.Where<
			CWABVariableSubledgerBudgetDetailYCopy.variableBudgetId.IsEqual<
				CWABVariableBudgetFilter.variableSubledgerBudgetID.FromCurrent>.And<
					CWABVariableSubledgerBudgetDetailYCopy.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.varY>>>.View YVarialesFromExternalBudget;
		public SelectFrom<CWABVariableSubledgerBudgetDetailBGMCopy>.Where<
			CWABVariableSubledgerBudgetDetailBGMCopy.variableBudgetId.IsEqual<
				CWABVariableBudgetFilter.variableSubledgerBudgetID.FromCurrent>.And<
					CWABVariableSubledgerBudgetDetailBGMCopy.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.bGM>>>.View BgmVarialesFromExternalBudget;

		public SelectFrom<CWABVariableSubledgerBudgetDetailPCopy>.Where<
			CWABVariableSubledgerBudgetDetailPCopy.variableBudgetId.IsEqual<
				CWABVariableBudgetFilter.variableSubledgerBudgetID.FromCurrent>.And<
					CWABVariableSubledgerBudgetDetailPCopy.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.projection>>>.View ProjectionVarialesFromExternalBudget;

		[PXImport(typeof(CWABVariableSubledgerBudget))]
		public SelectFrom<CWABVariableSubledgerBudgetDetailX>.Where<
			  CWABVariableSubledgerBudgetDetailX.variableBudgetId.IsEqual<
				CWABVariableSubledgerBudget.variableSubledgerBudgetID.FromCurrent>.And<
					  CWABVariableSubledgerBudgetDetailX.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.varX>>>.View
			XVariables;
		[PXImport(typeof(CWABVariableSubledgerBudget))]
		public SelectFrom<CWABVariableSubledgerBudgetDetailY>.Where<
			  CWABVariableSubledgerBudgetDetailY.variableBudgetId.IsEqual<
				  CWABVariableSubledgerBudget.variableSubledgerBudgetID.FromCurrent>.And<
					  CWABVariableSubledgerBudgetDetailY.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.varY>>>.View YVariables;

		[PXImport(typeof(CWABVariableSubledgerBudget))]
		public SelectFrom<CWABVariableSubledgerBudgetDetailBGM>.Where<
			  CWABVariableSubledgerBudgetDetailBGM.variableBudgetId.IsEqual<
				  CWABVariableSubledgerBudget.variableSubledgerBudgetID.FromCurrent>.And<
					  CWABVariableSubledgerBudgetDetailBGM.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.bGM>>>.View BudgetGroupMultiplierVariables;
		[PXImport(typeof(CWABVariableSubledgerBudget))]
		public SelectFrom<CWABVariableSubledgerBudgetDetailP>.Where<
			  CWABVariableSubledgerBudgetDetailP.variableBudgetId.IsEqual<
				  CWABVariableSubledgerBudget.variableSubledgerBudgetID.FromCurrent>.And<
					  CWABVariableSubledgerBudgetDetailP.variableBudgetType.IsEqual<
						CWABVariableBudgetTypeAttribute.projection>>>.View
			BudgetProjection;

		/// <summary>
		/// Lines of the current budget that have an originVariableBudgetDetailId set, that is,
		/// lines recorded as coming from another line.
		/// </summary>
		public SelectFrom<CWABVariableSubledgerBudgetDetailBase>.Where<
			CWABVariableSubledgerBudgetDetailBase.variableBudgetId.IsEqual<
				CWABVariableSubledgerBudget.variableSubledgerBudgetID.FromCurrent>.And<
					CWABVariableSubledgerBudgetDetailBase.originVariableBudgetDetailId.IsNotNull>>.View CopiedVariables;

		/// <summary>
		/// No filter, so this view reads detail lines across all budgets.
		/// </summary>
		public SelectFrom<CWABVariableSubledgerBudgetDetailBase>.View AllBudgetVariables;



		public PXAction<CWABVariableSubledgerBudget> CalculateBudget;

		[PXLookupButton]
		[PXUIField(DisplayName = "Calculate", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
		public virtual IEnumerable calculateBudget(PXAdapter adapter)
		{
			// Becomes true only after at least one projection line is written; it decides both the
			// status change and the final exception.
			bool updated = false;

			using (PXTransactionScope pXTransactionScope = new PXTransactionScope())
			{
				// Saving first lets the queries below see pending edits, and the save belongs to
				// the transaction opened above.
				Actions.PressSave();

				var selectedVariables = GetBudgetXYVariables(VariableBudgets.Current.VariableSubledgerBudgetID);

				if (selectedVariables != null && selectedVariables.Count > 0)
				{
					List<CWABVariableSubledgerBudgetDetailBase> variables = GetListFromRecordset(selectedVariables);

					// The key pairs BudgetGroupId with BudgetSubGroupId; for example, subgroups A
					// and B of group 10 form two separate groups.
					var groupedVariables = variables
						.GroupBy(var => new { var.BudgetGroupId, var.BudgetSubGroupId })
						.ToList();

					if (groupedVariables != null && groupedVariables.Count > 0)
					{
						List<BudgetProjectionGroup> allProjectionGroups = new List<BudgetProjectionGroup>();

						foreach (var group in groupedVariables)
						{
							// Only lines of type "X" with a non-empty Amount string count; blank
							// lines are ignored, not treated as zero.
							var xVariables = group.Where(x => x.VariableBudgetType == "X" && !string.IsNullOrEmpty(x.Amount))
								.ToList();

							var yVariables = group.Where(y => y.VariableBudgetType == "Y" && !string.IsNullOrEmpty(y.Amount))
								.ToList();

							// A group with no usable X line or no usable Y line is skipped
							// silently; if every group is skipped, updated stays false.
							if (xVariables != null && xVariables.Count > 0 && yVariables != null && yVariables.Count > 0)
							{
								ValidateVariablesForBudgetCalculation(xVariables, yVariables);

								// Each side's assumption type comes from its first line only.
								string xAssumptionType = xVariables.First().VarAssumptionType;
								string yAssumptionType = yVariables.First().VarAssumptionType;

								// The lookup uses BudgetGroupId alone, so at this call several
								// subgroups of one budget group can feed one projection group;
								// Item2 tells whether that group still has to be added to the
								// list.
								var projectionGroup = GetBudgetProjectionGroup(allProjectionGroups, group.Key.BudgetGroupId);

								var xPeriodGroup = CalculateVariablePeriodAmounts(xVariables, xAssumptionType);
								var yPeriodGroup = CalculateVariablePeriodAmounts(yVariables, yAssumptionType);

								CalculateBudgetProjectionAmounts(projectionGroup.Item1, xPeriodGroup, yPeriodGroup);

								if (projectionGroup.Item2)
								{
									allProjectionGroups.Add(projectionGroup.Item1);
								}
							}
						}

						// Multiplier lines are loaded once, after all X/Y groups are processed,
						// and reused for every projection group.
						var resultSetBGM = GetBudgetMultiplierVariables(VariableBudgets.Current.VariableSubledgerBudgetID);
						var allBGMVariables = GetListFromRecordset(resultSetBGM);



						foreach (var budgetProjectionGroup in allProjectionGroups)
						{
							// Each multiplier line whose BudgetGroupId matches is applied in turn,
							// so two matching lines both scale the same projection group.
							foreach (var bgmVariable in allBGMVariables)
							{
								if (bgmVariable.BudgetGroupId == budgetProjectionGroup.BudgetGroupId)
								{
									MultiplyBudgetPeriods(budgetProjectionGroup, bgmVariable);
								}
							}


							// Finds any existing projection line for this budget group; when
							// several exist, only the first is updated.
							CWABVariableSubledgerBudgetDetailP projectionLine = BudgetProjection.Select()
								.RowCast<CWABVariableSubledgerBudgetDetailP>()
								.FirstOrDefault(p => p.BudgetGroupId == budgetProjectionGroup.BudgetGroupId);

							if (projectionLine == null)
							{
								projectionLine = InsertBudgetProjectionLine(budgetProjectionGroup);
								// Needs a current setup record; a new line's assumption comes from
								// the setup default, not from the X or Y lines.
								projectionLine.VariableAssumptionId = AssumptionSetup.Current.DefaultCurrencyVariableID;

								projectionLine.Amount = CalculateAmount(projectionLine, BudgetProjection.Cache);
							}
							else
							{
								// Existing lines keep their assumption; the period amounts are
								// replaced and Amount is derived from them again.
								projectionLine = (CWABVariableSubledgerBudgetDetailP)CopyPeriodAmounts(projectionLine, budgetProjectionGroup);
								projectionLine.Amount = CalculateAmount(projectionLine, BudgetProjection.Cache);
							}

							// Both branches end here, so new and existing lines pass through the
							// cache update.
							BudgetProjection.Cache.Update(projectionLine);

							updated = true;
						}
					}
					else
					{
						// Thrown inside the scope before Complete, so the transaction, including
						// the first save, is not committed.
						throw new PXException("Nothing to calculate.");
					}
				}

				if (updated)
				{
					// Status "C" is set only when at least one projection line was written.
					VariableBudgets.Current.CalculationStatus = "C";
					VariableBudgets.Update(VariableBudgets.Current);
				}

				// The second save persists the projection lines and the status before the
				// transaction is committed.
				Actions.PressSave();
				pXTransactionScope.Complete();
			}

			// Thrown after Complete, so the saves made above stay committed even though the user
			// gets an error.
			if (!updated)
			{
				throw new PXException("There are no enough X and Y variables belonging to the same group key (Account, Subaccount, Budget Group, Budget Subgroup) or with not empty amounts to make any calculations. Please review the variables");
			}

			return adapter.Get();
		}


		public PXAction<CWABVariableSubledgerBudget> XDuplicateSelectedVar;

		[PXLookupButton]
		[PXUIField(DisplayName = "Duplicate Variable", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
		public virtual IEnumerable xDuplicateSelectedVar(PXAdapter adapter)
		{
			// Saves pending edits before the copy is inserted.
			Actions.PressSave();

			var record = XVariables.Current;

			if (record != null)
			{
				// Only the assumption is set before Insert, so cache defaults fill the other
				// fields; the period amounts are copied onto the inserted row and then written
				// back with Update.
				CWABVariableSubledgerBudgetDetailX newRecord = new CWABVariableSubledgerBudgetDetailX()
				{
					VariableAssumptionId = record.VariableAssumptionId
				};
				newRecord = XVariables.Insert(newRecord);
				newRecord = (CWABVariableSubledgerBudgetDetailX)CopyPeriodAmounts(newRecord, record);
				XVariables.Update(newRecord);
			}
			else
			{

				throw new PXException("You must select a variable with an existing code to procced.");
			}

			return adapter.Get();
		}

		public PXAction<CWABVariableSubledgerBudget> YDuplicateSelectedVar;

		[PXLookupButton]
		[PXUIField(DisplayName = "Duplicate Variable", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
		public virtual IEnumerable yDuplicateSelectedVar(PXAdapter adapter)
		{
			Actions.PressSave();

			// Same steps as the X duplicate action, applied to the Y view and Y line type.
			var record = YVariables.Current;

			if (record != null)
			{
				CWABVariableSubledgerBudgetDetailY newRecord = new CWABVariableSubledgerBudgetDetailY()
				{
					VariableAssumptionId = record.VariableAssumptionId
				};
				newRecord = YVariables.Insert(newRecord);
				newRecord = (CWABVariableSubledgerBudgetDetailY)CopyPeriodAmounts(newRecord, record);
				YVariables.Update(newRecord);
			}
			else
			{
				throw new PXException("You must select a variable with an existing code to procced.");
			}

			return adapter.Get();
		}



		public PXAction<CWABVariableSubledgerBudget> BgmDuplicateSelectedVar;
		public PXAction<CWABVariableSubledgerBudget> CopyVarFromBudgetToXVariables;
		public PXAction<CWABVariableSubledgerBudget> CopyVarFromBudgetToYVariables;
		public PXAction<CWABVariableSubledgerBudget> CopyVarFromBudgetToBgmVariables;
		public PXAction<CWABVariableSubledgerBudget> MultiplyByOne;
		public PXAction<CWABVariableSubledgerBudget> UpdateRelatedVariables;
	}
}
