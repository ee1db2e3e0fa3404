/*
 * Copies selected variable rows from another budget into this budget's X, Y and multiplier (M)
 * views, and holds the period arithmetic used when a projection is computed from them. A copy
 * flows from CopyVariables through InsertToTargetVariableView into CopyPeriodAmounts, which moves
 * the twelve period values as strings. The calculation helpers parse those strings to decimals,
 * apply a plain or percentage multiplier to a projection group's twelve periods, or combine X and
 * Y period groups into one. The warning helpers query the graph's X and Y views to flag rows that
 * have an empty amount or no counterpart in the same group, and return whether the row is left
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PX.Data;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;

namespace AdvancedBudget.CW.Graphs
{
    public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        /// <summary>
        /// Reads the ticked rows from the four external-budget copy views and inserts each one into
        /// the view picked by variableType. Every copied row becomes that same type, whichever view
        /// it came from.
        /// </summary>
        private void CopyVariables(string variableType)
        {
            // Select() loads every row of the view. Only rows with Selected equal to true are
            // kept, so a null Selected counts as not ticked.
            var xVariables = XVarialesFromExternalBudget.Select().RowCast<CWABVariableSubledgerBudgetDetailXCopy>().Where(x => x.Selected == true);

            var yVariables = YVarialesFromExternalBudget.Select().RowCast<CWABVariableSubledgerBudgetDetailYCopy>().Where(y => y.Selected == true);

            var bgmVariables = BgmVarialesFromExternalBudget.Select().RowCast<CWABVariableSubledgerBudgetDetailBGMCopy>().Where(m => m.Selected == true);

            var projectionVariables = ProjectionVarialesFromExternalBudget.Select().RowCast<CWABVariableSubledgerBudgetDetailPCopy>().Where(p => p.Selected == true);

            // Rows are inserted in a fixed order: X copies first, then Y, then BGM, then
            // projection copies.
            foreach (var selectedX in xVariables)
            {
                InsertToTargetVariableView(variableType, selectedX);
            }

            foreach (var selectedY in yVariables)
            {
                InsertToTargetVariableView(variableType, selectedY);
            }

            foreach (var selectedM in bgmVariables)
            {
                InsertToTargetVariableView(variableType, selectedM);
            }

            // Projection copies go through the same insert path, so they also land as rows of
            // variableType.
            foreach (var selectedM in projectionVariables)
            {
                InsertToTargetVariableView(variableType, selectedM);
            }
        }

        /// <summary>
        /// Creates one new detail row of the requested type from a source row. Only "X", "Y" and
        /// "M" are handled. Any other variableType returns without inserting anything.
        /// </summary>
        private void InsertToTargetVariableView(string variableType, CWABVariableSubledgerBudgetDetailBase selectVariable)
        {
            // When the source row has no assumption, the row falls back to the setup's default
            // currency variable. This reads AssumptionSetup.Current, so the setup record must
            // already be loaded.
            int? variableAssumptionId = selectVariable.VariableAssumptionId == null ? AssumptionSetup.Current.DefaultCurrencyVariableID : selectVariable.VariableAssumptionId;
            switch (variableType)
            {
                case "X":
                    CWABVariableSubledgerBudgetDetailX xVariable = new CWABVariableSubledgerBudgetDetailX();
                    xVariable.VariableAssumptionId = variableAssumptionId;
                    // Insert runs first so the cache creates the row and hands back the instance
                    // it tracks. The period copy and the origin link are then applied to that
                    // instance and committed through Update, so the cache records them as a change
                    // to the inserted row.
                    xVariable = XVariables.Insert(xVariable);
                    // The cast holds because CopyPeriodAmounts returns the very object passed in
                    // as copyTo.
                    xVariable = (CWABVariableSubledgerBudgetDetailX)CopyPeriodAmounts(xVariable, selectVariable);
                    // Stores the source row's id as the origin, which links the new row back to
                    // the row it was copied from.
                    xVariable.OriginVariableBudgetDetailId = selectVariable.VariableBudgetDetailId;
                    XVariables.Update(xVariable);
                    break;
                case "Y":
                    CWABVariableSubledgerBudgetDetailY yVariable = new CWABVariableSubledgerBudgetDetailY();
                    yVariable.VariableAssumptionId = variableAssumptionId;
                    yVariable = YVariables.Insert(yVariable);
                    yVariable = (CWABVariableSubledgerBudgetDetailY)CopyPeriodAmounts(yVariable, selectVariable);
                    yVariable.OriginVariableBudgetDetailId = selectVariable.VariableBudgetDetailId;
                    YVariables.Update(yVariable);

                    break;
                case "M":
                    CWABVariableSubledgerBudgetDetailBGM bgmVariable = new CWABVariableSubledgerBudgetDetailBGM();
                    bgmVariable.VariableAssumptionId = variableAssumptionId;
                    bgmVariable = BudgetGroupMultiplierVariables.Insert(bgmVariable);
                    // Here the origin id is set before the period copy. Both steps only change the
                    // same object before Update, so their order has no effect.
                    bgmVariable.OriginVariableBudgetDetailId = selectVariable.VariableBudgetDetailId;
                    bgmVariable = (CWABVariableSubledgerBudgetDetailBGM)CopyPeriodAmounts(bgmVariable, selectVariable);
                    BudgetGroupMultiplierVariables.Update(bgmVariable);
                    break;
            }
        }

        /// <summary>
        /// Copies the twelve period strings from one detail row to another as they are, without
        /// parsing them, and returns copyTo itself.
        /// </summary>
        private CWABVariableSubledgerBudgetDetailBase CopyPeriodAmounts(CWABVariableSubledgerBudgetDetailBase copyTo, CWABVariableSubledgerBudgetDetailBase copyFrom)
        {
            copyTo.Period1 = copyFrom.Period1;
            copyTo.Period2 = copyFrom.Period2;
            copyTo.Period3 = copyFrom.Period3;
            copyTo.Period4 = copyFrom.Period4;
            copyTo.Period5 = copyFrom.Period5;
            copyTo.Period6 = copyFrom.Period6;
            copyTo.Period7 = copyFrom.Period7;
            copyTo.Period8 = copyFrom.Period8;
            copyTo.Period9 = copyFrom.Period9;
            copyTo.Period10 = copyFrom.Period10;
            copyTo.Period11 = copyFrom.Period11;
            copyTo.Period12 = copyFrom.Period12;
            return copyTo;
        }

        /// <summary>
        /// Fills copyTo's twelve string periods from a projection group's nullable numeric periods.
        /// Nullable ToString gives an empty string when there is no value, so a missing projection
        /// period becomes an empty period string. Present values are formatted in the current
        /// culture.
        /// </summary>
        private CWABVariableSubledgerBudgetDetailBase CopyPeriodAmounts(CWABVariableSubledgerBudgetDetailBase copyTo, BudgetProjectionGroup copyFrom)
        {
            copyTo.Period1 = copyFrom.PeriodGroup.P1.ToString();
            copyTo.Period2 = copyFrom.PeriodGroup.P2.ToString();
            copyTo.Period3 = copyFrom.PeriodGroup.P3.ToString();
            copyTo.Period4 = copyFrom.PeriodGroup.P4.ToString();
            copyTo.Period5 = copyFrom.PeriodGroup.P5.ToString();
            copyTo.Period6 = copyFrom.PeriodGroup.P6.ToString();
            copyTo.Period7 = copyFrom.PeriodGroup.P7.ToString();
            copyTo.Period8 = copyFrom.PeriodGroup.P8.ToString();
            copyTo.Period9 = copyFrom.PeriodGroup.P9.ToString();
            copyTo.Period10 = copyFrom.PeriodGroup.P10.ToString();
            copyTo.Period11 = copyFrom.PeriodGroup.P11.ToString();
            copyTo.Period12 = copyFrom.PeriodGroup.P12.ToString();
            return copyTo;
        }

        /// <summary>
        /// Decides whether a change should affect the calculation status. A delete counts only when
        /// variableTotal is above zero. An insert or update counts only when the BudgetProjection
        /// view returns at least one row. Example: a Delete with variableTotal 0 gives false, and
        /// an Update with two projection rows gives true.
        /// </summary>
        private bool ShouldCalculationStatusChange(PXDBOperation operation, int variableTotal)
        {
            if (operation == PXDBOperation.Delete && variableTotal > 0)
            {
                return true;
            }
            else if ((operation == PXDBOperation.Insert || operation == PXDBOperation.Update) && BudgetProjection.Select().Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts a warning on fieldName when Amount is null or empty and clears it otherwise,
        /// because passing a null exception removes any earlier message. Returns true when the row
        /// is excluded for this reason.
        /// </summary>
        private bool ToogleEmptyAmountVariableWarning(PXCache cache, CWABVariableSubledgerBudgetDetailBase variableRow, string fieldName)
        {
            bool isAmountEmpty = string.IsNullOrEmpty(variableRow.Amount);
            cache.RaiseExceptionHandling(fieldName, variableRow, variableRow.Amount, isAmountEmpty ? new PXSetPropertyException("This variable will be excluded from calculation because it has an empty amount", PXErrorLevel.Warning) : null);
            return isAmountEmpty;
        }

        /// <summary>
        /// Flags an X or Y row that has no row of the other type in the same group and subgroup, or
        /// an M row whose group has no X or Y row. The warning is attached to fieldName but carries
        /// BudgetGroupId as its value. Returns true when the row is flagged.
        /// </summary>
        private bool ToogleMarkUnpairedVariableWarning(PXCache cache, CWABVariableSubledgerBudgetDetailBase variableRow, string fieldName)
        {
            // X and Y rows are checked only after group, subgroup, account and subaccount are all
            // set. The pairing check itself then compares group and subgroup only.
            if (variableRow.VariableBudgetType == "X" && DoAllGroupingFieldsHaveValue(variableRow))
            {
                var yVariables = YVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailY>().ToList();
                // When there are no Y rows at all, nothing is flagged. The warning appears only
                // when Y rows exist but none share this row's group and subgroup.
                if (yVariables.Count > 0)
                {
                    yVariables = yVariables.Where(y => y.BudgetGroupId == variableRow.BudgetGroupId && y.BudgetSubGroupId == variableRow.BudgetSubGroupId).ToList();
                    if (yVariables.Count == 0)
                    {
                        cache.RaiseExceptionHandling(fieldName, variableRow, variableRow.BudgetGroupId, new PXSetPropertyException(PXMessages.LocalizeFormat("This variable will be excluded from calculation because it does not have a {0} variable to be paired with", "Y"), PXErrorLevel.RowWarning));
                        return true;
                    }
                }
            }
            else if (variableRow.VariableBudgetType == "Y" && DoAllGroupingFieldsHaveValue(variableRow))
            {
                var xVariables = XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().ToList();
                // This is the mirror of the X case: the row is flagged only when X rows exist and
                // none of them match the group and subgroup.
                if (xVariables.Count > 0)
                {
                    xVariables = xVariables.Where(x => x.BudgetGroupId == variableRow.BudgetGroupId && x.BudgetSubGroupId == variableRow.BudgetSubGroupId).ToList();
                    if (xVariables.Count == 0)
                    {
                        cache.RaiseExceptionHandling(fieldName, variableRow, variableRow.BudgetGroupId, new PXSetPropertyException(PXMessages.LocalizeFormat("This variable will be excluded from calculation because it does not have a {0} variable to be paired with", "X"), PXErrorLevel.RowWarning));
                        return true;
                    }
                }
            }
            else if (variableRow.VariableBudgetType == "M" && variableRow.BudgetGroupId != null)
            {
                var xVariables = XVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailX>().ToList();
                var yVariables = YVariables.Select().RowCast<CWABVariableSubledgerBudgetDetailY>().ToList();
                // A multiplier is checked only when both X and Y rows exist. It is flagged only
                // when neither list has a row in its group, so a match among X alone or Y alone is
                // enough to pass.
                if (xVariables.Count > 0 && yVariables.Count > 0)
                {
                    xVariables = xVariables.Where(x => x.BudgetGroupId == variableRow.BudgetGroupId).ToList();
                    yVariables = yVariables.Where(y => y.BudgetGroupId == variableRow.BudgetGroupId).ToList();
                    if (xVariables.Count == 0 && yVariables.Count == 0)
                    {
                        cache.RaiseExceptionHandling(fieldName, variableRow, variableRow.BudgetGroupId, new PXSetPropertyException("There are no X or Y variables that belongs to the same group of this multiplier", PXErrorLevel.RowWarning));
                        return true;
                    }
                }
            }
            // Every unflagged path ends here, including rows of other types and rows with missing
            // grouping fields, so a stale warning from an earlier check is removed.
            cache.RaiseExceptionHandling(fieldName, variableRow, variableRow.BudgetGroupId, null);
            return false;
        }

        private bool DoAllGroupingFieldsHaveValue(CWABVariableSubledgerBudgetDetailBase variableRow)
        {
            // Returns true only when all four grouping keys are non-null.
            return variableRow.BudgetGroupId != null && variableRow.BudgetSubGroupId != null && variableRow.AccountId != null && variableRow.SubaccountId != null;
        }

        /// <summary>
        /// Scales a projection group's twelve periods in place by the matching periods of a
        /// multiplier row. A VarAssumptionType of "PER" treats each multiplier as a percent. A
        /// multiplier period that is empty or not a number leaves that period unchanged.
        /// </summary>
        private void MultiplyBudgetPeriods(BudgetProjectionGroup budgetProjectionGroup, CWABVariableSubledgerBudgetDetailBase budgetMultiplier)
        {
            bool isPercentage = (budgetMultiplier.VarAssumptionType == "PER");
            budgetProjectionGroup.PeriodGroup.P1 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P1, TryParseToDecimal(budgetMultiplier.Period1), isPercentage);
            budgetProjectionGroup.PeriodGroup.P2 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P2, TryParseToDecimal(budgetMultiplier.Period2), isPercentage);
            budgetProjectionGroup.PeriodGroup.P3 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P3, TryParseToDecimal(budgetMultiplier.Period3), isPercentage);
            budgetProjectionGroup.PeriodGroup.P4 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P4, TryParseToDecimal(budgetMultiplier.Period4), isPercentage);
            budgetProjectionGroup.PeriodGroup.P5 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P5, TryParseToDecimal(budgetMultiplier.Period5), isPercentage);
            budgetProjectionGroup.PeriodGroup.P6 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P6, TryParseToDecimal(budgetMultiplier.Period6), isPercentage);
            budgetProjectionGroup.PeriodGroup.P7 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P7, TryParseToDecimal(budgetMultiplier.Period7), isPercentage);
            budgetProjectionGroup.PeriodGroup.P8 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P8, TryParseToDecimal(budgetMultiplier.Period8), isPercentage);
            budgetProjectionGroup.PeriodGroup.P9 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P9, TryParseToDecimal(budgetMultiplier.Period9), isPercentage);
            budgetProjectionGroup.PeriodGroup.P10 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P10, TryParseToDecimal(budgetMultiplier.Period10), isPercentage);
            budgetProjectionGroup.PeriodGroup.P11 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P11, TryParseToDecimal(budgetMultiplier.Period11), isPercentage);
            budgetProjectionGroup.PeriodGroup.P12 = MultiplyPeriod(budgetProjectionGroup.PeriodGroup.P12, TryParseToDecimal(budgetMultiplier.Period12), isPercentage);
        }

        /// <summary>
        /// Uses decimal.TryParse with the current culture. Null, empty or non-numeric text gives
        /// null rather than zero, and MultiplyPeriod treats null as no multiplier.
        /// </summary>
        private decimal? TryParseToDecimal(string period)
        {
            if (decimal.TryParse(period, out decimal parsePeriod))
            {
                return parsePeriod;
            }
            return null;
        }

        /// <summary>
        /// Queries the detail rows of the given budget whose type equals the bGM constant of
        /// CWABVariableBudgetTypeAttribute.
        /// </summary>
        private PXResultset<CWABVariableSubledgerBudgetDetailBase> GetBudgetMultiplierVariables(Guid? variableSubledgerBudgetID)
        {
            return PXSelect<CWABVariableSubledgerBudgetDetailBase, Where<CWABVariableSubledgerBudgetDetailBase.variableBudgetId, Equal<Required<CWABVariableSubledgerBudgetDetailBase.variableBudgetId>>,
                And<CWABVariableSubledgerBudgetDetailBase.variableBudgetType, Equal<CWABVariableBudgetTypeAttribute.bGM>>>>.Select(this, variableSubledgerBudgetID);
        }

        /// <summary>
        /// Simulate variable BGM, which has a default period value as 1 if it is empty.
        /// </summary>
        public decimal? MultiplyPeriod(decimal? period, decimal? multiplier, bool isPercentage)
        {
            // Example: a period of 200 with a multiplier of 15 gives 30 when isPercentage is set
            // and 3000 when it is not. A null multiplier returns the period unchanged, and a null
            // period stays null whatever the multiplier.
            if (period != null && multiplier != null)
            {
                return CalculatePeriodWithMultiplier(period.Value, multiplier.Value, isPercentage);
            }
            else if (period != null)
            {
                return period;
            }
            return null;
        }

        /// <summary>
        /// Percentage mode divides the multiplier by 100 first, so 80 with 12.5 becomes 80 * 0.125
        /// = 10. Decimal arithmetic is checked, so a result out of range throws OverflowException
        /// instead of wrapping.
        /// </summary>
        private decimal CalculatePeriodWithMultiplier(decimal period, decimal multplier, bool isPercentage)
        {
            return isPercentage ? (period * (multplier / 100)) : (period * multplier);
        }

        private bool ToggleCalculateBudgetButtonEnable(PXCache cache, CWABVariableSubledgerBudget row)
        {
            // Enables the calculate action only for a budget that is already saved, meaning its
            // cache status is not Inserted, and whose current record counts at least one X line
            // and one Y line. The counts come from VariableBudgets.Current, not from row. If
            // Current is null, the lifted comparisons are false and the action stays disabled.
            return cache.GetStatus(row) != PXEntryStatus.Inserted && VariableBudgets.Current?.XLineDetailCount > 0 && VariableBudgets.Current?.YLineDetailCount > 0;
        }

        /// <summary>
        /// Replaces each of the projection group's twelve periods with the CalculatePeriodTotal
        /// result. Each call gets the X and Y values for the same period and the group's current
        /// value for that period, so periods are never mixed across indexes.
        /// </summary>
        private void CalculateBudgetProjectionAmounts(BudgetProjectionGroup budgetProjectionGroup, PeriodGroup xPeriodGroup, PeriodGroup yPeriodGroup)
        {
            budgetProjectionGroup.PeriodGroup.P1 = CalculatePeriodTotal(xPeriodGroup.P1, yPeriodGroup.P1, budgetProjectionGroup.PeriodGroup.P1);
            budgetProjectionGroup.PeriodGroup.P2 = CalculatePeriodTotal(xPeriodGroup.P2, yPeriodGroup.P2, budgetProjectionGroup.PeriodGroup.P2);
            budgetProjectionGroup.PeriodGroup.P3 = CalculatePeriodTotal(xPeriodGroup.P3, yPeriodGroup.P3, budgetProjectionGroup.PeriodGroup.P3);
            budgetProjectionGroup.PeriodGroup.P4 = CalculatePeriodTotal(xPeriodGroup.P4, yPeriodGroup.P4, budgetProjectionGroup.PeriodGroup.P4);
            budgetProjectionGroup.PeriodGroup.P5 = CalculatePeriodTotal(xPeriodGroup.P5, yPeriodGroup.P5, budgetProjectionGroup.PeriodGroup.P5);
            budgetProjectionGroup.PeriodGroup.P6 = CalculatePeriodTotal(xPeriodGroup.P6, yPeriodGroup.P6, budgetProjectionGroup.PeriodGroup.P6);
            budgetProjectionGroup.PeriodGroup.P7 = CalculatePeriodTotal(xPeriodGroup.P7, yPeriodGroup.P7, budgetProjectionGroup.PeriodGroup.P7);
            budgetProjectionGroup.PeriodGroup.P8 = CalculatePeriodTotal(xPeriodGroup.P8, yPeriodGroup.P8, budgetProjectionGroup.PeriodGroup.P8);
            budgetProjectionGroup.PeriodGroup.P9 = CalculatePeriodTotal(xPeriodGroup.P9, yPeriodGroup.P9, budgetProjectionGroup.PeriodGroup.P9);
            budgetProjectionGroup.PeriodGroup.P10 = CalculatePeriodTotal(xPeriodGroup.P10, yPeriodGroup.P10, budgetProjectionGroup.PeriodGroup.P10);
            budgetProjectionGroup.PeriodGroup.P11 = CalculatePeriodTotal(xPeriodGroup.P11, yPeriodGroup.P11, budgetProjectionGroup.PeriodGroup.P11);
            budgetProjectionGroup.PeriodGroup.P12 = CalculatePeriodTotal(xPeriodGroup.P12, yPeriodGroup.P12, budgetProjectionGroup.PeriodGroup.P12);
        }

        /// <summary>
        /// Folds the period strings of every variable in the list into one new PeriodGroup through
        /// CalculateVariablePeriod, one period at a time. An empty list returns the new group
        /// untouched.
        /// </summary>
        private PeriodGroup CalculateVariablePeriodAmounts(List<CWABVariableSubledgerBudgetDetailBase> variableList, string variableGroupType)
        {
            var result = new PeriodGroup();
            foreach (var variable in variableList)
            {
                result.P1 = CalculateVariablePeriod(result.P1, variable.Period1);
                result.P2 = CalculateVariablePeriod(result.P2, variable.Period2);
                result.P3 = CalculateVariablePeriod(result.P3, variable.Period3);
                result.P4 = CalculateVariablePeriod(result.P4, variable.Period4);
                result.P5 = CalculateVariablePeriod(result.P5, variable.Period5);
                result.P6 = CalculateVariablePeriod(result.P6, variable.Period6);
                result.P7 = CalculateVariablePeriod(result.P7, variable.Period7);
                result.P8 = CalculateVariablePeriod(result.P8, variable.Period8);
                result.P9 = CalculateVariablePeriod(result.P9, variable.Period9);
                result.P10 = CalculateVariablePeriod(result.P10, variable.Period10);
                result.P11 = CalculateVariablePeriod(result.P11, variable.Period11);
                result.P12 = CalculateVariablePeriod(result.P12, variable.Period12);
            }

            // DevideAllPeriodsBy100 runs once, after all rows have been folded, rather than once
            // per row.
            if (variableGroupType == "PER")
            {
                result.DevideAllPeriodsBy100();
            }
            return result;
        }
    }
}
