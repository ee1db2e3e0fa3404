/*
 * Adjusts how variable subledger budget detail rows are shown, edited, deleted and saved, for both
 * the BGM detail rows and the projection (P) rows. FieldSelecting handlers replace each period or
 * amount column's field state and displayed value with ones built from the row's VarAssumptionType
 * and DecimalPlaces. Row handlers link the edits. Selection toggles period editing and amount
 * warnings, and a change to the periods recomputes Amount. A delete can be refused or followed by
 * removal of referenced variables, and each saved change marks the header's CalculationStatus
 * while projection rows exist.
 */
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Helpers;
using CommonServiceLocator;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CS;

namespace AdvancedBudget.CW.Graphs
{
    public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        #region FieldSelecting
        /// <summary>
        /// Replaces the period4 field state with what CreatePeriodFieldState returns for the row's
        /// assumption type, decimal places and field name. It then replaces the displayed value
        /// with VariableAssumptionHelper.GetFieldValue of the stored Period4. The handlers for the
        /// other periods repeat this, changing only the field name and the stored property.
        /// </summary>
        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period4> args)
        {
            // FieldSelecting exposes the row as object. The cast gives null when there is no row
            // or the row is of another type, and the handler then leaves the default state and
            // value as they are.
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            // The incoming ReturnState is handed over and overwritten by the result, so anything
            // already in it survives only if CreatePeriodFieldState carries it into what it
            // returns.
            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period4));

            // Only the value returned for display changes here. The stored Period4 on the row is
            // not modified.
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period4,
                                                                row?.DecimalPlaces);
        }

        /// <summary>
        /// Same pattern as period4, applied to period5. When you edit or add one of these handlers,
        /// keep the nameof field and the PeriodN property in step. A mismatch would build one
        /// column's state with another column's name or value.
        /// </summary>
        protected virtual void _(
                   Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period5> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period5));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period5,
                                                                row?.DecimalPlaces);
        }

        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period6> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period6));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                               row?.VarAssumptionType,
                                                               row?.Period6,
                                                               row?.DecimalPlaces);
        }

        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period7> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period7));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period7,
                                                                row?.DecimalPlaces);
        }

        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period8> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period8));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period8,
                                                                row?.DecimalPlaces);
        }

        protected virtual void _(
                   Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period9> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period9));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period9,
                                                                row?.DecimalPlaces);
        }

        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period10> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period10));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period10,
                                                                row?.DecimalPlaces);
        }

        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period11> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period11));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period11,
                                                                row?.DecimalPlaces);
        }

        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.period12> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.period12));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                               row?.VarAssumptionType,
                                                               row?.Period12,
                                                               row?.DecimalPlaces);
        }

        /// <summary>
        /// Unlike the period handlers, amount has no early return. With a null row, the helpers
        /// receive null for type, value and decimal places, and their results are still assigned to
        /// ReturnState and ReturnValue.
        /// </summary>
        protected virtual void _(
                    Events.FieldSelecting<CWABVariableSubledgerBudgetDetailBGM.amount> args)
        {
            CWABVariableSubledgerBudgetDetailBGM row = args.Row as CWABVariableSubledgerBudgetDetailBGM;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailBGM.amount));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                               row?.VarAssumptionType,
                                                               row?.Amount,
                                                               row?.DecimalPlaces);
        }

        #endregion

        #region RowSelected

        /// <summary>
        /// RowSelected runs each time the row is presented. Enablement and warnings are therefore
        /// recomputed from the row's current values on every pass rather than kept anywhere.
        /// </summary>
        protected virtual void _(
                  Events.RowSelected<CWABVariableSubledgerBudgetDetailBGM> args)
        {
            if (args.Row == null) return;

            // Whether the period fields are editable depends only on VariableAssumptionId having a
            // value. A null id passes false.
            ToggleVariblePeriodsEnable(args.Cache, args.Row.VariableAssumptionId.HasValue);

            // The unpaired-variable check runs only when the empty-amount check returns false. The
            // empty-amount result therefore decides first, and both checks never both report for
            // the same pass.
            bool hasEmptyAmount = ToogleEmptyAmountVariableWarning(args.Cache, args.Row, nameof(CWABVariableSubledgerBudgetDetailBGM.amount));

            if (!hasEmptyAmount)
                ToogleMarkUnpairedVariableWarning(args.Cache, args.Row, nameof(CWABVariableSubledgerBudgetDetailBGM.amount));
        }

        #endregion

        #region RowUpdated

        /// <summary>
        /// Amount is recomputed only when HaveThePeriodsChanged reports a difference between OldRow
        /// and Row. Edits that leave the periods alone keep the current Amount.
        /// </summary>
        protected virtual void _(
                  Events.RowUpdated<CWABVariableSubledgerBudgetDetailBGM> args)
        {
            if (args.Row == null)
                return;

            if (HaveThePeriodsChanged(args.OldRow, args.Row))
            {
                // Assigning the property directly in RowUpdated changes the cached row without
                // raising FieldUpdating, FieldVerifying or FieldUpdated for amount.
                args.Row.Amount = CalculateAmount(args.Row, args.Cache);
            }
        }

        #endregion

        #region RoeDeleting
        /// <summary>
        /// Setting Cancel stops the cache from deleting the row. The decision rests only on the
        /// row's VariableBudgetDetailId, as judged by MustCancelDeleteOfReferencedVariable.
        /// </summary>
        protected virtual void _(
                  Events.RowDeleting<CWABVariableSubledgerBudgetDetailBGM> args)
        {
            if (args.Row == null)
                return;

            if (MustCancelDeleteOfReferencedVariable(args.Row.VariableBudgetDetailId))
                args.Cancel = true;

        }
        #endregion


        #region RowPersisting

        protected virtual void _(
                  Events.RowPersisting<CWABVariableSubledgerBudgetDetailBGM> args)
        {
            if (args.Row == null)
                return;

            // Only inserts, updates and deletes of a detail row reach the status change. Any other
            // operation value leaves the header untouched.
            if (args.Operation == PXDBOperation.Update ||
               args.Operation == PXDBOperation.Insert ||
               args.Operation == PXDBOperation.Delete)
            {
                // BudgetProjection is queried again on every call, and Count > 0 means at least
                // one projection record was returned. The header's CalculationStatus is then set
                // to "O" and written at once with PersistUpdated from inside this detail row's
                // persisting step. Because this runs once per persisted detail row, a save that
                // touches three detail rows writes the header three times.
                if (BudgetProjection.Select().Count > 0)
                {
                    VariableBudgets.Current.CalculationStatus = "O";
                    VariableBudgets.Cache.PersistUpdated(VariableBudgets.Current);
                }
            }
        }

        #endregion

        #region RowPersisted
        protected virtual void _(
                Events.RowPersisted<CWABVariableSubledgerBudgetDetailBGM> args)
        {
            if (args.Row == null) return;

            // TranStatus Open is the pass made after the delete is sent but before the transaction
            // commits. The Completed and Aborted passes of this event are ignored, as are inserts
            // and updates.
            if (args.TranStatus == PXTranStatus.Open && args.Operation == PXDBOperation.Delete)
            {
                // Cleanup goes through the graph returned by GetNewGraph(false), not through this
                // graph, and is keyed by the deleted row's VariableBudgetDetailId.
                RemoveReferencedVariablesIfPossible(GetNewGraph(false), args.Row.VariableBudgetDetailId);
            }
        }
        #endregion

        #region FieldDefaulting
        /// <summary>
        /// Decimal places on a projection row default to the current assumption setup's
        /// DecimalPlaces. When AssumptionSetup has no current record, the default is null.
        /// </summary>
        protected virtual void _(
                   Events.FieldDefaulting<CWABVariableSubledgerBudgetDetailP.decimalPlaces> args)
        {
            if (args.Row == null) return;

            args.NewValue = AssumptionSetup.Current?.DecimalPlaces;
        }
        #endregion

        #region BudgetProjection - FieldSelecting
        /// <summary>
        /// Projection rows get the same state and value treatment as BGM rows for period1 and
        /// period2. Each uses the P row's own VarAssumptionType and DecimalPlaces, not those of any
        /// BGM row.
        /// </summary>
        protected virtual void _(
                Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period1> args)
        {
            CWABVariableSubledgerBudgetDetailP row = args.Row as CWABVariableSubledgerBudgetDetailP;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailP.period1));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period1,
                                                                row?.DecimalPlaces);
        }
        /// <summary>
        /// Mirrors the period1 handler for period2. The stored Period2 is passed to GetFieldValue,
        /// and the state is built under the period2 field name.
        /// </summary>
        protected virtual void _(
                 Events.FieldSelecting<CWABVariableSubledgerBudgetDetailP.period2> args)
        {
            CWABVariableSubledgerBudgetDetailP row = args.Row as CWABVariableSubledgerBudgetDetailP;
            if (row == null) return;

            args.ReturnState = CreatePeriodFieldState(
                                        args.ReturnState,
                                        row?.VarAssumptionType,
                                        row?.DecimalPlaces,
                                        nameof(CWABVariableSubledgerBudgetDetailP.period2));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                                                                row?.VarAssumptionType,
                                                                row?.Period2,
                                                                row?.DecimalPlaces);
        }
        #endregion

    }
}
