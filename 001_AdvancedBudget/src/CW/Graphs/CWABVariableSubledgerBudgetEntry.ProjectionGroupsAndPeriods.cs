/*
 * Supports the variable subledger budget graph with its budget projection, variable and financial
 * period logic. X/Y variable rows are read, converted to base-typed lists and validated, so that
 * each side has one assumption type and at least one side is currency. Projection totals build up
 * per budget group in BudgetProjectionGroup/PeriodGroup objects, using CalculatePeriodTotal,
 * before InsertBudgetProjectionLine turns a group into a projection row. The twelve variable
 * period values are strings in fields named Period1 to Period12, and summing, change checks,
 * captions, enablement and field states all reach them through that naming. The end period and the
 * column captions both come from the start period plus the next non-adjustment periods returned by
 * GetNextPeriods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Graphs
{

    public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        /// <summary>
        /// Finds the group for a budget group id, or builds a new one without adding it to the
        /// list; wasCreated tells the caller it still has to add it. Example: with groups for ids 5
        /// and 7 in the list, id 9 gives a new empty group and true, while id 7 gives the existing
        /// group and false.
        /// </summary>
        private (BudgetProjectionGroup, bool wasCreated) GetBudgetProjectionGroup(List<BudgetProjectionGroup> budgetProjectionGroups, int? budgetGroupId)
        {
            bool wasCreated = false;
            var budgetProjectionGroup = budgetProjectionGroups.Find(budget => budget.BudgetGroupId == budgetGroupId);
            if (budgetProjectionGroup == null)
            {
                budgetProjectionGroup = new BudgetProjectionGroup { BudgetGroupId = budgetGroupId };
                wasCreated = true;
            }
            return (budgetProjectionGroup, wasCreated);
        }

        /// <summary>
        /// Copies each result's detail row into a plain list, using the implicit PXResult-to-DAC
        /// conversion.
        /// </summary>
        private List<CWABVariableSubledgerBudgetDetailBase> GetListFromRecordset(PXResultset<CWABVariableSubledgerBudgetDetailBase> resultset)
        {
            List<CWABVariableSubledgerBudgetDetailBase> variables = new List<CWABVariableSubledgerBudgetDetailBase>();
            foreach (PXResult<CWABVariableSubledgerBudgetDetailBase> result in resultset)
            {
                variables.Add(result);
            }
            return variables;
        }

        /// <summary>
        /// Returns the detail rows of one budget whose type is neither projection nor bGM.
        /// </summary>
        private PXResultset<CWABVariableSubledgerBudgetDetailBase> GetBudgetXYVariables(Guid? variableSubledgerBudgetID)
        {
            return PXSelect<CWABVariableSubledgerBudgetDetailBase,
                    Where<CWABVariableSubledgerBudgetDetailBase.variableBudgetId, Equal<Required<CWABVariableSubledgerBudgetDetailBase.variableBudgetId>>,
                        And<CWABVariableSubledgerBudgetDetailBase.variableBudgetType, NotEqual<CWABVariableBudgetTypeAttribute.projection>,
                        And<CWABVariableSubledgerBudgetDetailBase.variableBudgetType, NotEqual<CWABVariableBudgetTypeAttribute.bGM>>>>>
                    .Select(this, variableSubledgerBudgetID);
        }


        /// <summary>
        /// A null total means nothing has been added yet, and a pair with a null x or y adds
        /// nothing. Trace: (2, 3, null) gives 6, then (4, null, 6) stays 6, then (1, 5, 6) gives
        /// 11. When both the total and a factor are null, the result stays null.
        /// </summary>
        private decimal? CalculatePeriodTotal(decimal? x, decimal? y, decimal? currentPeriodTotal)
        {

            if(currentPeriodTotal == null)
            {
                if(x == null || y == null)
                {
                    return null;
                }
                return x * y;
            }
            if (x == null || y == null)
            {
                return currentPeriodTotal;
            }
            return (x * y) + currentPeriodTotal;
        }

        private CWABVariableSubledgerBudgetDetailP InsertBudgetProjectionLine(BudgetProjectionGroup budgetProjectionGroup)
        {
            // Insert adds a defaulted row to the cache, and CreateCopy then gives a separate
            // object. The group id and period amounts set below go onto that copy, not the cached
            // row, so they reach the cache only if the returned row is passed back to it.
            CWABVariableSubledgerBudgetDetailP budgetProjectionLine = (CWABVariableSubledgerBudgetDetailP)BudgetProjection.Cache.CreateInstance();
            budgetProjectionLine = (CWABVariableSubledgerBudgetDetailP)BudgetProjection.Cache.Insert();
            budgetProjectionLine = (CWABVariableSubledgerBudgetDetailP)BudgetProjection.Cache.CreateCopy(budgetProjectionLine);
            budgetProjectionLine.BudgetGroupId = budgetProjectionGroup.BudgetGroupId;

            budgetProjectionLine = (CWABVariableSubledgerBudgetDetailP)CopyPeriodAmounts(budgetProjectionLine, budgetProjectionGroup);
            return budgetProjectionLine;
        }

        private void ValidateVariablesForBudgetCalculation(List<CWABVariableSubledgerBudgetDetailBase> xVariables, List<CWABVariableSubledgerBudgetDetailBase> yVariables)
        {
            // Grouping by assumption type gives one group when all rows share a type and zero
            // groups for an empty list. Only a mix, for example CUR and NUM rows on the X side,
            // throws.
            List<IGrouping<string, CWABVariableSubledgerBudgetDetailBase>> xVarsGroupedby = xVariables.GroupBy(x => x.VarAssumptionType).ToList();
            if (xVarsGroupedby.Count > 1)
            {
                throw new PXException("Same group key (Budget Group, Budget Subgroup) variables must be of the same type");
            }

            List<IGrouping<string, CWABVariableSubledgerBudgetDetailBase>> yVarsGroupedBy = yVariables.GroupBy(y => y.VarAssumptionType).ToList();
            if (yVarsGroupedBy.Count > 1)
            {
                throw new PXException("Same group key (Budget Group, Budget Subgroup) variables must be of the same type");
            }
            // This check runs only after each side has passed the single-type check, so it asks
            // whether either side is CUR. Example: X all NUM and Y all DEC throws, and the message
            // lists both sides' line numbers. Two empty lists also throw, with empty line-number
            // text.
            var xCurrencyVariables = xVariables.Where(x => x.VarAssumptionType == "CUR");
            var yCurrencyVariables = yVariables.Where(y => y.VarAssumptionType == "CUR");
            if(xCurrencyVariables.Count() == 0 && yCurrencyVariables.Count() == 0)
            {
                string xVariableLineNbrs = GetLineNbrsOfVariableList(xVariables);
                string yVariableLineNbrs = GetLineNbrsOfVariableList(yVariables);
                throw new PXException(PXMessages.LocalizeFormat("At least one set of variables of this group must be currency: X Variables Line Nbr(s): {0}; Y Variables Line Nbr(s): {1}", xVariableLineNbrs, yVariableLineNbrs));
            }
        }

        private string GetLineNbrsOfVariableList(List<CWABVariableSubledgerBudgetDetailBase> variableList)
        {
            string lineNbrs = "";
            string lineNbrDelimiter = " ";
            foreach(var variable in variableList)
            {
                lineNbrs = lineNbrs + variable.LineNbr.ToString() + lineNbrDelimiter;
            }
            return lineNbrs.Trim();
        }

        /// <summary>
        /// Accumulator for one budget group's projection. PeriodGroup is created at construction,
        /// so callers can write period totals without a null check.
        /// </summary>
        private sealed class BudgetProjectionGroup
        {
            public PeriodGroup PeriodGroup = new PeriodGroup();
            public int? BudgetGroupId;
        }

        private sealed partial class PeriodGroup
        {
            /// <summary>
            /// P1 to P12 start as null, which CalculatePeriodTotal and CalculateVariablePeriod
            /// treat as no total yet.
            /// </summary>
            public decimal? P1;
            public decimal? P2;
            public decimal? P3;
            public decimal? P4;
            public decimal? P5;
            public decimal? P6;
            public decimal? P7;
            public decimal? P8;
            public decimal? P9;
            public decimal? P10;
            public decimal? P11;
            public decimal? P12;
        }

        /// <summary>
        /// Lifts X-typed rows to the base type, so the same validation and type checks serve both X
        /// and Y lists.
        /// </summary>
        private List<CWABVariableSubledgerBudgetDetailBase> GetList(PXResultset<CWABVariableSubledgerBudgetDetailX> variables)
        {
            List<CWABVariableSubledgerBudgetDetailBase> variableList = new List<CWABVariableSubledgerBudgetDetailBase>();
            foreach (PXResult<CWABVariableSubledgerBudgetDetailX> result in variables)
            {
                variableList.Add((CWABVariableSubledgerBudgetDetailX)result);
            }
            return variableList;
        }

        /// <summary>
        /// Same conversion as the X overload, for Y-typed rows.
        /// </summary>
        private List<CWABVariableSubledgerBudgetDetailBase> GetList(PXResultset<CWABVariableSubledgerBudgetDetailY> variables)
        {
            List<CWABVariableSubledgerBudgetDetailBase> variableList = new List<CWABVariableSubledgerBudgetDetailBase>();
            foreach (PXResult<CWABVariableSubledgerBudgetDetailY> result in variables)
            {
                variableList.Add((CWABVariableSubledgerBudgetDetailY)result);
            }
            return variableList;
        }

        /// <summary>
        /// True when another row, meaning a different detail id, in the same budget group and
        /// subgroup has a different assumption type. The edited row is excluded so its own stored
        /// copy cannot count as a conflict. Example: an edited CUR row in group 1, subgroup 2 and
        /// another 1/2 row of type NUM give true. A null or empty list gives false.
        /// </summary>
        private bool AreThereVariableGroupsWithDifferenceVarType(List<CWABVariableSubledgerBudgetDetailBase> variableList, CWABVariableSubledgerBudgetDetailBase updatedVariable)
        {
            if (variableList == null || variableList.Count == 0)
            {
                return false;
            }
            variableList = variableList.Where(var => var.VariableBudgetDetailId != updatedVariable.VariableBudgetDetailId
                                && var.BudgetGroupId == updatedVariable.BudgetGroupId
                                && var.BudgetSubGroupId == updatedVariable.BudgetSubGroupId
                                && var.VarAssumptionType != updatedVariable.VarAssumptionType).ToList();
            return variableList != null && variableList.Count > 0;
        }

        /// <summary>
        /// Period values are stored as strings, so each one is parsed before it is added. An empty
        /// value leaves the running total unchanged (null only while no variable had a value), and
        /// a value that does not parse as a decimal throws.
        /// </summary>
        private decimal? CalculateVariablePeriod(decimal? periodTotal, string varPeriodAmt)
        {
            if (string.IsNullOrEmpty(varPeriodAmt))
            {
                return periodTotal;
            }
            // decimal.Parse with no format provider uses the current culture. Trace: a null total
            // with "2.5" gives 2.5, then "1" gives 3.5, then "" keeps 3.5.
            decimal amount = decimal.Parse(varPeriodAmt);
            if (periodTotal == null)
            {
                return amount;
            }
            return periodTotal + amount;
        }

        /// <summary>
        /// Returns null when no period has a value, so an empty row has no amount rather than "0".
        /// Values are read by field name through the cache. NUM rows are summed with int.Parse, so
        /// a value like "1.5" throws, and every other type is summed as a decimal. Example: NUM
        /// periods "3", "" and "4" give "7". The decimal result keeps its scale, so "1.50" plus "2"
        /// gives "3.50".
        /// </summary>
        private string CalculateAmount(CWABVariableSubledgerBudgetDetailBase row, PXCache cache)
        {
            if (AreAllPeriodsEmpty(row))
            {
                return null;
            }
            decimal amount = 0m;
            int count = 0;
            string periodValue;
            string periodFieldName = "Period";
            for (int i = 1; i <= 12; i++)
            {
                periodValue = cache.GetValue(row, periodFieldName + i.ToString())?.ToString();
                if (row.VarAssumptionType == "NUM")
                {
                    count = !string.IsNullOrEmpty(periodValue) ? count + int.Parse(periodValue) : count ;
                    continue;
                }
                amount = !string.IsNullOrEmpty(periodValue) ? amount + decimal.Parse(periodValue) : amount;
            }
            if(row.VarAssumptionType == "NUM")
            {
                return count.ToString();
            }
            return amount.ToString();
        }

        /// <summary>
        /// A period that is null or empty counts as empty, and only when all twelve are empty does
        /// CalculateAmount return null.
        /// </summary>
        private bool AreAllPeriodsEmpty(CWABVariableSubledgerBudgetDetailBase row)
        {
            return string.IsNullOrEmpty(row.Period1)
                && string.IsNullOrEmpty(row.Period2)
                && string.IsNullOrEmpty(row.Period3)
                && string.IsNullOrEmpty(row.Period4)
                && string.IsNullOrEmpty(row.Period5)
                && string.IsNullOrEmpty(row.Period6)
                && string.IsNullOrEmpty(row.Period7)
                && string.IsNullOrEmpty(row.Period8)
                && string.IsNullOrEmpty(row.Period9)
                && string.IsNullOrEmpty(row.Period10)
                && string.IsNullOrEmpty(row.Period11)
                && string.IsNullOrEmpty(row.Period12);
        }

        /// <summary>
        /// Compares the stored strings ordinally, so "1" and "1.0" count as a change even though
        /// the amounts are equal.
        /// </summary>
        private bool HaveThePeriodsChanged(CWABVariableSubledgerBudgetDetailBase oldRow, CWABVariableSubledgerBudgetDetailBase row)
        {
            return oldRow.Period1 != row.Period1
                || oldRow.Period2 != row.Period2
                || oldRow.Period3 != row.Period3
                || oldRow.Period4 != row.Period4
                || oldRow.Period5 != row.Period5
                || oldRow.Period6 != row.Period6
                || oldRow.Period7 != row.Period7
                || oldRow.Period8 != row.Period8
                || oldRow.Period9 != row.Period9
                || oldRow.Period10 != row.Period10
                || oldRow.Period11 != row.Period11
                || oldRow.Period12 != row.Period12;
        }

        /// <summary>
        /// Column 1 takes the start period's caption, and columns 2 to 12 take the following
        /// non-adjustment periods. Nothing is renamed when the start period is missing or fewer
        /// than twelve periods come back. If adjustment periods fill part of those results, the
        /// later columns keep their earlier captions.
        /// </summary>
        private void SetVarPeriodsDisplayName(CWABVariableSubledgerBudget row, PXCache varDetailCache)
        {
            var startPeriod = GetFinPeriod(row.OrganizationId, row.StartPeriod);
            if(startPeriod != null)
            {
                // Selects periods that begin on or after the start period's end date, so the start
                // period itself is captioned separately as column 1.
                var selectedPeriods = GetNextPeriods(row.OrganizationId, startPeriod.EndDate);
                if(selectedPeriods != null && selectedPeriods.Count >= 12)
                {
                    SetPeriodDisplayName(varDetailCache, GetPeriodDisplayName(startPeriod), 1);
                    int count = 2;
                    foreach (FinPeriod period in selectedPeriods)
                    {
                        // Stops after column 12, because the query can return more periods than
                        // there are columns.
                        if(count > 12)
                        {
                            break;
                        }
                        if (period.IsAdjustment == false)
                        {
                            SetPeriodDisplayName(varDetailCache, GetPeriodDisplayName(period), count);
                            count += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the fixed captions "Period 01" to "Period 12".
        /// </summary>
        private void ResetVarPeriodsDisplayName(PXCache cache)
        {
            for (int i = 1; i <= 12; i++)
            {
                SetPeriodDisplayName(cache, GetPeriodDefaultDisplayName(i), i);
            }
        }

        /// <summary>
        /// Pads to two digits: 7 gives "Period 07" and 11 gives "Period 11".
        /// </summary>
        private string GetPeriodDefaultDisplayName(int periodNbr)
        {
            if(periodNbr < 10)
            {
                return "Period 0" + periodNbr.ToString();
            }
            return "Period " + periodNbr.ToString();
        }

        private void SetPeriodDisplayName(PXCache cache, string displayName, int periodNbr)
        {
            // The field name is built as "Period" plus the number, so it must match the DAC's
            // Period1 to Period12 fields.
            PXUIFieldAttribute.SetDisplayName(cache, "Period" + periodNbr.ToString(), displayName);
        }

        private string GetPeriodDisplayName(FinPeriod finPeriod)
        {
            // Caption is the period description, a space, then the financial year.
            return finPeriod.Descr + " " + finPeriod.FinYear;
        }

        /// <summary>
        /// EndPeriod is cleared first, so a missing start period or a failed lookup leaves it null.
        /// A null StartPeriod returns quietly, without an exception.
        /// </summary>
        private void SetEndPeriod(CWABVariableSubledgerBudget row)
        {
            row.EndPeriod = null;
            if (row.StartPeriod == null) return;
            FinPeriod startPeriod = GetFinPeriod(row.OrganizationId, row.StartPeriod);
            if (startPeriod != null)
            {
                bool valid = false;
                var selectedPeriods = GetNextPeriods(row.OrganizationId, startPeriod.EndDate);
                if (selectedPeriods != null && selectedPeriods.Count >= 12)
                {
                    // count starts at 1 for the start period, and each non-adjustment period after
                    // it adds one. The eleventh such period brings count to 12 and becomes the end
                    // period, so the budget spans twelve non-adjustment periods. Fewer than twelve
                    // results, or too few non-adjustment periods among them, throws
                    // NotEnoughPeriodsException.
                    int count = 1;
                    FinPeriod endPeriod = null;
                    foreach (FinPeriod period in selectedPeriods)
                    {
                        if (period.IsAdjustment == false)
                        {
                            count += 1;
                            if (count == 12)
                            {
                                endPeriod = period;
                                break;
                            }
                        }
                    }
                    if (endPeriod != null)
                    {
                        valid = true;
                        row.EndPeriod = endPeriod.FinPeriodID;
                    }
                }
                if (!valid)
                {
                    throw new NotEnoughPeriodsException();
                }
            }
            else
            {
                // Reached when the stored start period id has no matching period in the
                // organization's calendar.
                throw new PXSetPropertyException("Start Period not found in the system");
            }
        }

        private FinPeriod GetFinPeriod(int? organizationId, string finPeriodId)
        {
            // Looks up by organization and period id, and the resultset conversion yields null
            // when no row matches.
            FinPeriod period = PXSelect<FinPeriod,
                Where<FinPeriod.organizationID, Equal<Required<FinPeriod.organizationID>>,
                    And<FinPeriod.finPeriodID, Equal<Required<FinPeriod.finPeriodID>>>>>
                .Select(this, organizationId, finPeriodId);
            return period;
        }

        private PXResultset<FinPeriod> GetNextPeriods(int? organizationId, DateTime? startDate)
        {
            return PXSelect<FinPeriod,
                Where<FinPeriod.organizationID, Equal<Required<FinPeriod.organizationID>>,
                    And<FinPeriod.startDate, GreaterEqual<Required<FinPeriod.startDate>>>>>
                .Select(this, organizationId, startDate);
        }

        /// <summary>
        /// Turns editing on or off for all twelve period fields together.
        /// </summary>
        private void ToggleVariblePeriodsEnable(PXCache cache, bool enable)
        {
            string periodFieldName = "Period";
            for (int i = 1; i <= 12; i++)
            {
                PXUIFieldAttribute.SetEnabled(cache, periodFieldName + i.ToString(), enable);
            }

        }

        /// <summary>
        /// Chooses each period cell's editor by variable type. NUM uses an integer state, CUR and
        /// PER use a 20-character string, and DEC or any other value uses a decimal with the given
        /// precision. A null or empty type falls back to a 15-character string.
        /// </summary>
        private static PXFieldState CreatePeriodFieldState(object fieldValue, string varType, int? decimalPlaces, string fieldName)
        {
            if (!string.IsNullOrEmpty(varType))
            {
                switch (varType)
                {
                    case "NUM":
                        return PXIntState.CreateInstance(fieldValue, fieldName, false, null, Int32.MinValue, Int32.MaxValue);
                    case "CUR":
                    case "PER":
                        return PXStringState.CreateInstance(fieldValue, 20, false, fieldName, false);
                    case "DEC":
                    default:
                        return PXDecimalState.CreateInstance(fieldValue, decimalPlaces, fieldName, false, null, decimal.MinValue, decimal.MaxValue);
                }
            }
            return PXStringState.CreateInstance(fieldValue, 15, false, fieldName, false);
        }

        public IEnumerable<FinPeriod> GetSelectorPeriods()
        {
            // Requires a current budget record for its organization id. The organization sort key
            // is constant after the filter, so the list is effectively newest period id first.
            IEnumerable<FinPeriod> periods = PXViewOf<FinPeriod>.BasedOn<SelectFrom<FinPeriod>
                .Where<FinPeriod.organizationID.IsEqual<P.AsInt>>
                .OrderBy<FinPeriod.organizationID.Desc, FinPeriod.finPeriodID.Desc>>
                .Select(this, VariableBudgets.Current.OrganizationId).FirstTableItems;
            return periods;
        }
    }
}
