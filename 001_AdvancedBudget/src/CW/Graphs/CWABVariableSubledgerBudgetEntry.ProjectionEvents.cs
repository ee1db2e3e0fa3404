/*
 * Drives the projection detail grid of the variable subledger budget screen by shaping how its
 * period and amount cells are shown and by handling what happens when a projection line is
 * deleted. Each FieldSelecting handler reads the row's VarAssumptionType and DecimalPlaces and
 * passes them to CreatePeriodFieldState for the field state and to
 * VariableAssumptionHelper.GetFieldValue for the shown value. Deleting a line runs in order:
 * RowDeleting asks for confirmation when other rows point to it through
 * OriginVariableBudgetDetailId, RowDeleted and RowPersisting reset the header CalculationStatus to
 * "N" once no projection lines remain, and RowPersisted clears the other rows' references inside
 * the save transaction.
 */
using System;
using System.Linq;
using PX.Data;
using PX.Objects.GL;
using AdvancedBudget.CW.DAC;
using PX.Objects.CS;
using PX.SM;
using PX.Data.BQL.Fluent;
using PX.Data.BQL;
using AdvancedBudget.CW.Helpers;
using PX.Objects.AP;
using static AdvancedBudget.CW.DAC.CWABVariableSubledgerBudgetDetailBase;
using PX.Common;

namespace AdvancedBudget.CW.Graphs
{
    public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        /// <summary>
        /// Builds the period3 cell from the row's own assumption type and decimal places, so rows
        /// in the same column can show different field states and precision.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period3> args)
        {
            // A null row, or a row of another type, returns at once and leaves the framework's
            // ReturnState and ReturnValue unchanged.
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            // The existing ReturnState is passed in along with the field name, so the new state is
            // tied to period3 and not to another column.
            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period3));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period3, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern as period3; the nameof argument and the Period4 property must both name
        /// period4, or the state and value would end up on different columns.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period4> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period4));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period4, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period5.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period5> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period5));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period5, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period6.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period6> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period6));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period6, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period7.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period7> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period7));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period7, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period8.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period8> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period8));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period8, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period9.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period9> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period9));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period9, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period10.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period10> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period10));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period10, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period11.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period11> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period11));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period11, variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern for period12, the last period column handled here.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period12> args)
        {
            if (args.Row is not CWABVariableSubledgerBudgetDetailP variableBudgetDetailP)
                return;

            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.period12));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Period12,variableBudgetDetailP?.DecimalPlaces);
        }

        /// <summary>
        /// Unlike the period handlers, this one has no early return, so when Row is null the ?.
        /// operators pass null type, places and amount to both helpers.
        /// </summary>
        protected virtual void _(PX.Data.Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.amount> args)
        {
            CWABVariableSubledgerBudgetDetailP variableBudgetDetailP = (CWABVariableSubledgerBudgetDetailP)args.Row;
            args.ReturnState = CreatePeriodFieldState(args.ReturnState, variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.DecimalPlaces, nameof(CWABVariableSubledgerBudgetDetailP.amount));
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableBudgetDetailP?.VarAssumptionType, variableBudgetDetailP?.Amount, variableBudgetDetailP?.DecimalPlaces);
        }

        #region Event Handlers
        /// <summary>
        /// Shows a warning on the amount cell while Amount is null; passing null as the exception
        /// clears the warning once the amount has a value again.
        /// </summary>
        protected virtual void _(PX.Data.Events.RowSelected<CWABVariableSubledgerBudgetDetailP> args)
        {
            if (args.Row == null)
            {
                return;
            }

            args.Cache.RaiseExceptionHandling<CWABVariableSubledgerBudgetDetailP.amount>(args.Row, args.Row.Amount,
                args.Row.Amount == null
                    ? new PXSetPropertyException("Variables used for this line calculation doesn't have non empty matching period amounts.Please review the variables of this group", PXErrorLevel.Warning)
                    : null);
        }

        /// <summary>
        /// At save time, a deleted line that leaves BudgetProjection empty sets the header status
        /// directly on the Current object, without calling Update.
        /// </summary>
        protected virtual void _(PX.Data.Events.RowPersisting<CWABVariableSubledgerBudgetDetailP> args)
        {
            if (args.Row == null)
            {
                return;
            }

            if (args.Operation == PXDBOperation.Delete
                && BudgetProjection.Select().Count == 0
                && VariableBudgets.Current != null)
            {
                VariableBudgets.Current.CalculationStatus = "N";
            }
        }

        /// <summary>
        /// A delete the user declines is cancelled here, before the row leaves the cache, so
        /// RowDeleted and the later persist steps never run for it.
        /// </summary>
        protected virtual void _(PX.Data.Events.RowDeleting<CWABVariableSubledgerBudgetDetailP> args)
        {
            if (args.Row == null)
            {
                return;
            }

            if (MustCancelDeleteOfReferencedVariable(args.Row.VariableBudgetDetailId))
            {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after the row is removed from the cache, so BudgetProjection.Select no longer
        /// returns it and a count of 0 means this was the last line.
        /// </summary>
        protected virtual void _(PX.Data.Events.RowDeleted<CWABVariableSubledgerBudgetDetailP> args)
        {
            if (args.Row == null)
            {
                return;
            }

            // When the last projection line is removed, the header status is reset in the cache
            // so that it is saved together with the header.
            if (BudgetProjection.Select().Count == 0
                && VariableBudgets.Current != null)
            {
                PXEntryStatus headerStatus = VariableBudgets.Cache.GetStatus(VariableBudgets.Current);
                // Skips the reset when the header is itself deleted, or was inserted and deleted
                // in this session, so a header being removed is not updated again.
                if (headerStatus != PXEntryStatus.Deleted && headerStatus != PXEntryStatus.InsertedDeleted)
                {
                    VariableBudgets.Current.CalculationStatus = "N";
                    VariableBudgets.Update(VariableBudgets.Current);
                }
            }
        }

        /// <summary>
        /// TranStatus Open means the row's delete has been sent inside the save transaction but not
        /// yet committed, so the reference clearing below is rolled back with it if the save fails.
        /// </summary>
        protected virtual void _(PX.Data.Events.RowPersisted<CWABVariableSubledgerBudgetDetailP> args)
        {
            if (args.Row == null)
            {
                return;
            }

            if (args.TranStatus == PXTranStatus.Open 
                && args.Operation == PXDBOperation.Delete)
            {
                RemoveReferencedVariablesIfPossible(this.GetNewGraph(false), args.Row.VariableBudgetDetailId);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Finds every row whose OriginVariableBudgetDetailId equals the deleted id and sets that
        /// origin to null with one PXUpdate per row, keyed by the referencing row's own id. For
        /// example, deleting row A that rows B and C point to issues two updates, and afterwards B
        /// and C have no origin. PXUpdate writes straight to the database through the given graph,
        /// so no cache or row events of this graph see the change.
        /// </summary>
        private void RemoveReferencedVariablesIfPossible(PXGraph graph, Guid? variableBudgetDetailId)
        {
            PXResultset<CWABVariableSubledgerBudgetDetailBase> referencedVariables = GetReferencedVariables(graph, variableBudgetDetailId);

            foreach (PXResult<CWABVariableSubledgerBudgetDetailBase> variable in referencedVariables)
            {
                CWABVariableSubledgerBudgetDetailBase projectionDetail = (CWABVariableSubledgerBudgetDetailBase)variable;
                PXUpdate<Set<CWABVariableSubledgerBudgetDetailBase.originVariableBudgetDetailId, Null>,
                    CWABVariableSubledgerBudgetDetailBase,
                    Where<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId, Equal<Required<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>>>>
                    .Update(graph, projectionDetail.VariableBudgetDetailId);
            }
        }

        /// <summary>
        /// Starts from Yes, so with no referencing rows the delete goes ahead without a prompt, and
        /// returns true only when the user answers No.
        /// </summary>
        private bool MustCancelDeleteOfReferencedVariable(Guid? variableBudgetDetailId)
        {
            WebDialogResult answer = WebDialogResult.Yes;
            // The check uses this graph, so it sees the referencing rows as they are before the
            // delete is saved.
            if (GetReferencedVariables(this, variableBudgetDetailId).Count > 0)
            {
                // View.Ask breaks off the request to show the dialog and the handler runs again
                // with the stored answer, so the reference lookup above runs on both passes.
                answer = VariableBudgets.View.Ask("This variable is referenced by other budget. If you wish to proceed the reference will be removed", MessageButtons.YesNo);
            }

            return answer == WebDialogResult.No;
        }

        /// <summary>
        /// Returns the rows that name the given id as their origin. It is called with this graph
        /// when the delete is confirmed and with the graph passed to
        /// RemoveReferencedVariablesIfPossible after the delete is written.
        /// </summary>
        private PXResultset<CWABVariableSubledgerBudgetDetailBase> GetReferencedVariables(PXGraph graph, Guid? variableBudgetDetailId)
        {
            return PXSelect<CWABVariableSubledgerBudgetDetailBase, Where<CWABVariableSubledgerBudgetDetailBase.originVariableBudgetDetailId, Equal<Required<CWABVariableSubledgerBudgetDetailBase.originVariableBudgetDetailId>>>>
                    .Select(graph, variableBudgetDetailId);
        }

        /// <summary>
        /// Drops the rows and values held in the caches of the filter view and both external-budget
        /// variable views, so the panel that uses them does not keep entries from an earlier use.
        /// </summary>
        private void ClearSmartPanelViewsCache() 
        {
            VariableBudgetFilter.Cache.Clear();
            XVarialesFromExternalBudget.Cache.Clear();
            YVarialesFromExternalBudget.Cache.Clear();
        }
        #endregion
    }
}
