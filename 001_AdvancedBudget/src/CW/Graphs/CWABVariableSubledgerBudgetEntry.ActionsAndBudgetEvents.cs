/*
 * Provides the budget entry screen's actions and event handlers, all working on the same graph
 * views. The actions duplicate a multiplier line, copy variables from another budget into the X, Y
 * or multiplier grid through a dialog, and add a Y line of ones matching the selected X line.
 * Another action refreshes copied lines from their origin lines in a background operation. The
 * handlers do several jobs: they clear branch and periods when the organization changes, and
 * derive the end period from the start period. They set grid captions and button availability on
 * each row selection, and remove referenced variables when a budget is deleted. They also format
 * the X period cells by assumption type.
 */
using PX.Data;
using PX.Data.BQL.Fluent;
using AdvancedBudget.CW.DAC;
using PX.Data.BQL;
using System;
using System.Collections;
using System.Collections.Generic;

namespace AdvancedBudget.CW.Graphs
{
    public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        #region Actions

        [PXLookupButton]
        [PXUIField(DisplayName = "Duplicate Variable", MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Select)]
        public virtual IEnumerable bgmDuplicateSelectedVar(PXAdapter adapter)
        {
            // Pending edits are saved before the selected line is read and copied.
            Actions.PressSave();
            CWABVariableSubledgerBudgetDetailBGM currentDetail = BudgetGroupMultiplierVariables.Current;

            // Only a line that already has a VariableBudgetId can be duplicated; otherwise the
            // action stops with an error.
            if (currentDetail != null && currentDetail.VariableBudgetId != null)
            {
                CWABVariableSubledgerBudgetDetailBGM duplicateLine = new CWABVariableSubledgerBudgetDetailBGM();
                duplicateLine.VariableAssumptionId = currentDetail.VariableAssumptionId;
                // Only the assumption is set before Insert, so the cache applies its defaults and
                // returns the row instance that is then filled with the period amounts and passed
                // to Update.
                duplicateLine = BudgetGroupMultiplierVariables.Insert(duplicateLine);

                duplicateLine = (CWABVariableSubledgerBudgetDetailBGM)CopyPeriodAmounts(duplicateLine, currentDetail);

                BudgetGroupMultiplierVariables.Update(duplicateLine);
            }
            else
            {
                throw new PXException("You must select a variable with an existing code to procced.");
            }

            return adapter.Get();
        }

        [PXLookupButton]
        [PXUIField(DisplayName = "Copy Variable from Budget", MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Select)]
        public virtual IEnumerable copyVarFromBudgetToXVariables(PXAdapter adapter)
        {
            // The copy runs only when the panel is confirmed with OK; the letter passed to
            // CopyVariables picks the target grid: X, Y, or M for the multiplier grid.
            if(VariableBudgets.AskExt() == WebDialogResult.OK)
            {
                CopyVariables("X");
            }
            
            // Runs after both OK and any other answer.
            ClearSmartPanelViewsCache();

            return adapter.Get();
        }
        [PXLookupButton]
        [PXUIField(DisplayName = "Copy Variable from Budget", MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Select)]
        public virtual IEnumerable copyVarFromBudgetToYVariables(PXAdapter adapter)
        {
            if (VariableBudgets.AskExt() == WebDialogResult.OK) 
            {
                // Same flow as the X copy, targeting the Y grid.
                CopyVariables("Y");
            }

            ClearSmartPanelViewsCache();

            return adapter.Get();
        }
        [PXLookupButton]
        [PXUIField(DisplayName = "Copy Variable from Budget", MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Select)]
        public virtual IEnumerable copyVarFromBudgetToBgmVariables(PXAdapter adapter)
        {
            if (VariableBudgets.AskExt() == WebDialogResult.OK)
            {
                // Same flow again, targeting the multiplier grid with "M".
                CopyVariables("M");
            }

            ClearSmartPanelViewsCache();

            return adapter.Get();
        }

        [PXLookupButton]
        [PXUIField(DisplayName = "Multiply Selected By One", MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Select)]
        public virtual IEnumerable multiplyByOne(PXAdapter adapter)
        {
            CWABVariableSubledgerBudgetDetailX currentXVariableDetail = XVariables.Current;

            // Without a selected X line the action does nothing.
            if (currentXVariableDetail != null)
            {
                // The new Y line uses the setup's default number variable, read without a null
                // check on the setup record.
                int? defaultNumberVariableID = AssumptionSetup.Current.DefaultNumberVariableID;
                // Period values are stored as strings, so "1" in all twelve periods gives a factor
                // of one for every period.
                string value = "1";

                var newYDetail = new CWABVariableSubledgerBudgetDetailY();
                newYDetail.VariableAssumptionId = defaultNumberVariableID;
                // The line is inserted before the group and subgroup are copied from the X line,
                // and Update then raises the update events for those values.
                newYDetail = YVariables.Insert(newYDetail);

                newYDetail.BudgetGroupId = currentXVariableDetail.BudgetGroupId;
                newYDetail.BudgetSubGroupId = currentXVariableDetail.BudgetSubGroupId;
                newYDetail.Period1 = value;
                newYDetail.Period2 = value;
                newYDetail.Period3 = value;
                newYDetail.Period4 = value;
                newYDetail.Period5 = value;
                newYDetail.Period6 = value;
                newYDetail.Period7 = value;
                newYDetail.Period8 = value;
                newYDetail.Period9 = value;
                newYDetail.Period10 = value;
                newYDetail.Period11 = value;
                newYDetail.Period12 = value;

                YVariables.Update(newYDetail);
            }

            return adapter.Get();
        }

        [PXButton]
        [PXUIField(DisplayName = "Updated Related Variables", MapViewRights = PXCacheRights.Select, MapEnableRights = PXCacheRights.Select)]
        public virtual IEnumerable updateRelatedVariables(PXAdapter adapter)
        {
            // The work runs on a fresh graph instance inside a long operation; the budget is
            // located again by its CD taken from this graph's current record.
            PXLongOperation.StartOperation(this, () =>
            {
                var graph = CreateInstance<CWABVariableSubledgerBudgetEntry>();
                graph.VariableBudgets.Current = graph.VariableBudgets.Search<CWABVariableSubledgerBudget.variableSubledgerBudgetCD>(VariableBudgets.Current?.VariableSubledgerBudgetCD);

                // Each copied line carries the id of the line it was copied from; these ids are
                // collected for a single IN query.
                PXResultset<CWABVariableSubledgerBudgetDetailBase> copiedRelatedVariables = graph.CopiedVariables.Select();
                var copiedOriginIds = new List<Guid?>();
                foreach (CWABVariableSubledgerBudgetDetailBase copiedRow in copiedRelatedVariables)
                {
                    copiedOriginIds.Add(copiedRow.OriginVariableBudgetDetailId);
                }

                // Each origin line is matched against every copied line, so one origin can refresh
                // several copies, e.g. origin A copied into two lines updates both.
                foreach (CWABVariableSubledgerBudgetDetailBase row in PXSelect<CWABVariableSubledgerBudgetDetailBase, Where<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId, In<Required<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>>>>.Select(graph, copiedOriginIds))
                {
                    foreach (CWABVariableSubledgerBudgetDetailBase copiedRow in copiedRelatedVariables)
                    {
                        if (copiedRow.OriginVariableBudgetDetailId == row.VariableBudgetDetailId)
                        {
                            // Period amounts and the total Amount are taken from the origin line
                            // before the copied row is pushed back through the cache.
                            graph.CopyPeriodAmounts(copiedRow, row);
                            copiedRow.Amount = row.Amount;

                            graph.CopiedVariables.Cache.Update(copiedRow);
                        }
                    }
                }

                // One save at the end commits all refreshed lines together.
                graph.Actions.PressSave();
            });
            return adapter.Get();
        }

        #endregion Actions

        #region Event Handlers

        /// <summary>
        /// This runs while the organization is being updated, before the new value is assigned.
        /// </summary>
        protected virtual void _(Events.FieldUpdating<CWABVariableSubledgerBudget.organizationId> args)
        {
            var row = args.Row as CWABVariableSubledgerBudget;

            if (row != null)
            {
                // Branch and both periods are cleared so they must be chosen again for the new
                // organization.
                row.BranchId = default;

                row.StartPeriod = null;
                row.EndPeriod = null;
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABVariableSubledgerBudget.startPeriod> args)
        {
            var row = args.Row as CWABVariableSubledgerBudget;

            if (row != null)
            {
                try
                {
                    // When too few financial periods exist for twelve consecutive ones, the error
                    // is attached to the start period field instead of being thrown; any other
                    // exception is rethrown.
                    SetEndPeriod(row);
                }
                catch (NotEnoughPeriodsException)
                {
                    args.Cache.RaiseExceptionHandling<CWABVariableSubledgerBudget.startPeriod>(row, null, new PXSetPropertyException("There are not enough generated financial periods to calculate 12 consecutive periods from the starting period. Please select another start period or generate the required periods in the Master Calendar"));
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        protected virtual void _(Events.RowSelected<CWABVariableSubledgerBudget> args)
        {
            if(args.Row == null)
                return;

            // The caption branch is chosen by whether a start period is set.
            if (args.Row.StartPeriod != null)
            {
                // Period column headers follow the start period; without one the X, Y,
                // multiplier and projection grids fall back to their default captions.
                SetVarPeriodsDisplayName(args.Row, XVariables.Cache);
                SetVarPeriodsDisplayName(args.Row, YVariables.Cache);
                SetVarPeriodsDisplayName(args.Row, BudgetGroupMultiplierVariables.Cache);
                SetVarPeriodsDisplayName(args.Row, BudgetProjection.Cache);
            }
            else
            {
                ResetVarPeriodsDisplayName(XVariables.Cache);
                ResetVarPeriodsDisplayName(YVariables.Cache);
                ResetVarPeriodsDisplayName(BudgetGroupMultiplierVariables.Cache);
                ResetVarPeriodsDisplayName(BudgetProjection.Cache);
            }

            // True only for a budget that is inserted and not yet saved.
            bool keyChanged = args.Cache.GetStatus(args.Row) == PXEntryStatus.Inserted;
            // The calculate button's availability is decided by ToggleCalculateBudgetButtonEnable
            // from the cache and row.
            CalculateBudget.SetEnabled(ToggleCalculateBudgetButtonEnable(args.Cache, args.Row)); 
            // Each duplicate button is enabled only when its grid's line count on the current
            // budget is above zero; a null count keeps it disabled.
            XDuplicateSelectedVar.SetEnabled(VariableBudgets.Current?.XLineDetailCount > 0);
            YDuplicateSelectedVar.SetEnabled(VariableBudgets.Current?.YLineDetailCount > 0);
            BgmDuplicateSelectedVar.SetEnabled(VariableBudgets.Current?.MLineDetailCount > 0);

            // Copy and multiply actions stay disabled until the new budget is saved.
            CopyVarFromBudgetToXVariables.SetEnabled(!keyChanged);
            CopyVarFromBudgetToYVariables.SetEnabled(!keyChanged);
            CopyVarFromBudgetToBgmVariables.SetEnabled(!keyChanged);
            MultiplyByOne.SetEnabled(!keyChanged);
            // This runs a select of copied lines on every row selection; the refresh action is
            // enabled only when at least one exists.
            UpdateRelatedVariables.SetEnabled(CopiedVariables.Select().Count > 0);

            // Status "O" shows the outdated-projection warning; any other status passes null,
            // which clears it.
            PXUIFieldAttribute.SetWarning<CWABVariableSubledgerBudget.calculationStatus>(args.Cache, args.Row, args.Row.CalculationStatus == "O" ? "They were changes on the variables that might left current projection outdated. Please calculate again to get the latest projection" : null);

            // Organization and branch are editable only while the budget is unsaved.
            PXUIFieldAttribute.SetEnabled<CWABVariableSubledgerBudget.organizationId>(args.Cache, args.Row, keyChanged);
            PXUIFieldAttribute.SetEnabled<CWABVariableSubledgerBudget.branchId>(args.Cache, args.Row, keyChanged);
        }

        protected virtual void _(Events.RowPersisted<CWABVariableSubledgerBudget> args)
        {
            if (args.Row == null)
                return;

            // Acts only inside the open transaction of a delete, after the delete command has run.
            if(args.TranStatus == PXTranStatus.Open && args.Operation == PXDBOperation.Delete)
            {
                // Detail lines are read through a separate graph, and each detail id is handed to
                // RemoveReferencedVariablesIfPossible with another new graph.
                foreach (CWABVariableSubledgerBudgetDetailBase detailRow in PXSelect<CWABVariableSubledgerBudgetDetailBase, Where<CWABVariableSubledgerBudgetDetailBase.variableBudgetId, Equal<Required<CWABVariableSubledgerBudgetDetailBase.variableBudgetId>>>>.Select(GetNewGraph(false), args.Row.VariableSubledgerBudgetID))
                {
                    RemoveReferencedVariablesIfPossible(GetNewGraph(false), detailRow.VariableBudgetDetailId);
                }
            }
        }

        /// <summary>
        /// The field state is built from the row's assumption type and decimal places, and the
        /// stored string is turned into a display value the same way.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period1> args)
        {
            if (args.Row == null)
                return;

            var row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, row?.VarAssumptionType, row?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailX.period1));
            args.ReturnValue = Helpers.VariableAssumptionHelper.GetFieldValue(row?.VarAssumptionType, row?.Period1, row?.DecimalPlaces);
        }
        /// <summary>
        /// Same formatting as period1, applied to period2.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period2> args)
        {
            if (args.Row == null)
                return;

            var row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, row?.VarAssumptionType, row?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailX.period2));
            args.ReturnValue = Helpers.VariableAssumptionHelper.GetFieldValue(row?.VarAssumptionType, row?.Period2, row?.DecimalPlaces);
        }
        /// <summary>
        /// Same formatting as period1, applied to period3.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period3> args)
        {
            if (args.Row == null)
                return;

            var row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, row?.VarAssumptionType, row?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailX.period3));
            args.ReturnValue = Helpers.VariableAssumptionHelper.GetFieldValue(row?.VarAssumptionType, row?.Period3, row?.DecimalPlaces);
        }
        /// <summary>
        /// Same formatting as period1, applied to period4.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period4> args)
        {
            if (args.Row == null)
                return;

            var row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, row?.VarAssumptionType, row?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailX.period4));
            args.ReturnValue = Helpers.VariableAssumptionHelper.GetFieldValue(row?.VarAssumptionType, row?.Period4, row?.DecimalPlaces);
        }
        /// <summary>
        /// Same formatting as period1, applied to period5.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period5> args)
        {
            if (args.Row == null)
                return;

            var row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, row?.VarAssumptionType, row?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailX.period5));
            // The displayed value comes from the stored Period5 string, formatted by assumption
            // type and decimal places.
            args.ReturnValue = Helpers.VariableAssumptionHelper.GetFieldValue(row?.VarAssumptionType, row?.Period5, row?.DecimalPlaces);
        }

        #endregion Event Handlers
    }
}
