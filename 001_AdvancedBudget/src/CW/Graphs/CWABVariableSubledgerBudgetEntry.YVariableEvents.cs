/*
 * Formats and validates the period and amount cells of the Y variable detail rows in the variable
 * subledger budget graph, and applies the same cell formatting to periods 1–3 of the BGM detail
 * rows. Each FieldSelecting handler passes the row's VarAssumptionType and DecimalPlaces to
 * CreatePeriodFieldState to build the cell's state. It then replaces the displayed value with
 * VariableAssumptionHelper.GetFieldValue, and the stored value is not modified. The row handlers
 * form a lifecycle. Selecting a row toggles period editing and sets warnings, and updating it
 * recalculates Amount when the periods changed. Persisting marks the header's calculation status.
 * Deleting is cancelled for referenced variables, and after a delete is persisted the references
 * are removed through a separate graph instance.
 */
using PX.Data;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Helpers;

namespace AdvancedBudget.CW.Graphs
{
    public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        // Period Fields - Y
        #region CacheAttached
        #region Y
        #region Period5 - Y
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period5> args)
        {
            // With no row there is nothing to format, so the state and value the framework already
            // prepared are left as they are.
            if (args.Row == null)
                return;

            // The `as` cast yields null if Row is of another type, which is why the arguments
            // below use `?.` and may pass nulls to the helpers.
            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            // The field name ties the built state to the period5 column; the assumption type and
            // decimal places come from this same row, so two rows can display the column
            // differently.
            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period5)
                );

            // Only the displayed value is converted; Period5 on the row keeps its stored value, so
            // calculations that read the property see the unconverted number.
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period5,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period6 - Y
        /// <summary>
        /// Same steps as the period5 handler; only the DAC field and the Period6 property differ.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period6> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period6)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period6,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period7 - Y
        /// <summary>
        /// Same pattern for period7. A change to the formatting of one period should be repeated in
        /// every handler in this file.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period7> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period7)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period7,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period8 - Y
        /// <summary>
        /// Same pattern for period8.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period8> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period8)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period8,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period9 - Y
        /// <summary>
        /// Same pattern for period9.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period9> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period9)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period9,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period10 - Y
        /// <summary>
        /// Same pattern for period10.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period10> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period10)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period10,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period11 - Y
        /// <summary>
        /// Same pattern for period11.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period11> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period11)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period11,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period12 - Y
        /// <summary>
        /// Same pattern for period12.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period12> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.period12)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period12,
                row?.DecimalPlaces
            );
        }
        #endregion
        #endregion

        #region Amount - Y
        /// <summary>
        /// Unlike the period handlers, this one has no null-row guard. When the framework requests
        /// the field without a row, CreatePeriodFieldState and GetFieldValue still run, with null
        /// for every row-derived argument.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.amount> args)
        {
            CWABVariableSubledgerBudgetDetailY row = args.Row as CWABVariableSubledgerBudgetDetailY;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailY.amount)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Amount,
                row?.DecimalPlaces
            );
        }
        #endregion
        #endregion

        #region RowSelected
        #region YVariables
        /// <summary>
        /// Runs each time a Y row is selected for display, so the enabled state and warnings are
        /// recomputed from the row's current values rather than stored.
        /// </summary>
        protected virtual void _(Events.RowSelected<CWABVariableSubledgerBudgetDetailY> args)
        {
            if (args.Row == null)
                return;

            // Toggle the periods' enabled state depending on whether the variable has an assumption
            ToggleVariblePeriodsEnable(
                args.Cache,
                args.Row.VariableAssumptionId.HasValue
            );

            // Set warning for amount of imported variables without amount
            bool hasAmountWarning = ToogleEmptyAmountVariableWarning(
                args.Cache, 
                args.Row, 
                nameof(CWABVariableSubledgerBudgetDetailBase.amount)
            );
            // The unpaired-driver check runs only when no empty-amount warning was set, so the
            // empty-amount warning takes precedence on the amount field.
            if (!hasAmountWarning)
            {
                // Set warning for variable not paired to a driver
                ToogleMarkUnpairedVariableWarning(
                    args.Cache, 
                    args.Row, 
                    nameof(CWABVariableSubledgerBudgetDetailBase.amount)
                );
            }
        }
        #endregion
        #endregion

        #region RowUpdated
        #region YVariables
        /// <summary>
        /// Runs after a Y row's values are accepted into the cache. An exception thrown here
        /// reaches the caller that made the update.
        /// </summary>
        protected virtual void _(Events.RowUpdated<CWABVariableSubledgerBudgetDetailY> args)
        {
            if (args.Row == null)
                return;

            // Amount is recalculated only when the old and new rows differ in their periods. The
            // group-type check below runs on every update, against the full YVariables selection
            // together with this row.
            if (HaveThePeriodsChanged(args.OldRow, args.Row))
            {
                // Calculate the row amount
                args.Row.Amount = CalculateAmount(args.Row, args.Cache);
            }

            // Cannot assing two different variable types in the same group key
            if (AreThereVariableGroupsWithDifferenceVarType(GetList(YVariables.Select()), args.Row)) 
                throw new PXException(
                    "Same group key (Budget Group, Budget Subgroup) variables must be of the same type"
                );
        }
        #endregion
        #endregion

        #region RowPersisting
        #region YVariables
        /// <summary>
        /// Runs for each Y row during save. The variable count from YVariables and the operation
        /// decide, through ShouldCalculationStatusChange, whether the header status changes. The
        /// group-type check is skipped for deletes because the row being removed does not need to
        /// match its group's type.
        /// </summary>
        protected virtual void _(Events.RowPersisting<CWABVariableSubledgerBudgetDetailY> args)
        {
            if (args.Row == null)
                return;

            // Get the amount of variables
            int variablesAmount = YVariables.Select().Count;

            // Check if the calculation status should change
            if (ShouldCalculationStatusChange(args.Operation, variablesAmount))
            {
                // The status is written to the current header record of VariableBudgets, so that
                // record must be the header these detail rows belong to.
                VariableBudgets.Current.CalculationStatus = "O";
                // PersistUpdated writes the header update immediately, from inside this detail
                // row's persist, instead of waiting for the graph's normal persist order.
                VariableBudgets.Cache.PersistUpdated(VariableBudgets.Current);
            }

            // Cannot assing two different variable types in the same group key
            if (
                    args.Operation != PXDBOperation.Delete
                    && AreThereVariableGroupsWithDifferenceVarType(
                        GetList(YVariables.Select()), 
                        args.Row
                    )
                ) throw new PXException(
                    "Same group key (Budget Group, Budget Subgroup) variables must be of the same type"
                );
        }
        #endregion
        #endregion

        #region RowDeleting
        #region YVariables
        protected virtual void _(Events.RowDeleting<CWABVariableSubledgerBudgetDetailY> args)
        {
            if (args.Row == null)
                return;

            // The check is keyed by VariableBudgetDetailId, so it applies to the stored detail
            // record this row represents.
            if (MustCancelDeleteOfReferencedVariable(args.Row.VariableBudgetDetailId))
            {
                // Setting Cancel stops the deletion, so the row stays in the cache instead of
                // being marked deleted.
                args.Cancel = true;
            }
        }
        #endregion
        #endregion

        #region RowPersisted
        #region YVariables
        protected virtual void _(Events.RowPersisted<CWABVariableSubledgerBudgetDetailY> args)
        {
            // Acts only after a delete, and only while the transaction status is still Open, that
            // is, before it has been committed or aborted. Inserts, updates and later transaction
            // stages return immediately.
            if (args.Row == null || args.TranStatus != PXTranStatus.Open || args.Operation != PXDBOperation.Delete)
            {
                return;
            }

            // Create a new graph to avoid infinite loop
            PXGraph newGraph = GetNewGraph(false);

            // Remove the variables reference
            RemoveReferencedVariablesIfPossible(newGraph, args.Row.VariableBudgetDetailId);
        }
        #endregion
        #endregion

        #region Unused (Eventhandlers)
        #region CacheAttached
        #region BGM
        #region Period1 - BGM
        /// <summary>
        /// The BGM detail rows get the same cell formatting as the Y periods, here for period1
        /// through period3.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period1> args)
        {
            if (args.Row == null)
                return;

            // The row is cast to the BGM detail type, so VarAssumptionType and DecimalPlaces are
            // read from that row, not from a Y row.
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailBGM.period1)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period1,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period2 - BGM
        /// <summary>
        /// Same pattern as the BGM period1 handler, for period2.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period2> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailBGM.period2)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period2,
                row?.DecimalPlaces
            );
        }
        #endregion
        #region Period3 - BGM
        /// <summary>
        /// Same pattern for BGM period3.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period3> args)
        {
            if (args.Row == null)
                return;

            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;

            args.ReturnState = CreatePeriodFieldState(
                    args.ReturnState,
                    row?.VarAssumptionType,
                    row?.DecimalPlaces,
                    nameof(CWABVariableSubledgerBudgetDetailBGM.period3)
                );

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period3,
                row?.DecimalPlaces
            );
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
