/*
 * Supplies the Acumatica event handlers for the X and Y variable detail rows of this budget graph.
 * The FieldSelecting handlers for X periods 6–12, X amount and Y periods 1–4 all follow one
 * pattern. Each passes the row's VarAssumptionType and DecimalPlaces to CreatePeriodFieldState and
 * VariableAssumptionHelper.GetFieldValue, so the state and the shown value depend on those two row
 * values. The X row handlers manage enablement and warnings on selection, recalculation and a
 * same-type rule per group on update and persist, header status on save, and guarded deletion with
 * cleanup of referenced variables.
 */
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Helpers;
using PX.Data;

namespace AdvancedBudget.CW.Graphs
{
    public partial class CWABVariableSubledgerBudgetEntry
        : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        #region X Variables EventSubscribers

        /// <summary>
        /// The row guard returns before touching ReturnState or ReturnValue, so a null row keeps
        /// whatever state and value the framework already set for period6; the same guard and steps
        /// repeat in the period7 to period12 handlers below.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period6> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            // ReturnState is built first and the field's own name is passed in, so the state is
            // tied to period6 rather than to a shared period field; the value is then produced
            // separately from the raw Period6 with the same type and decimal places.
            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.period6));

            // The displayed value comes from VariableAssumptionHelper.GetFieldValue, not straight
            // from Period6, so it depends on the row's VarAssumptionType and DecimalPlaces as well
            // as the stored number.
            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period6,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period7> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.period7));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period7,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period8> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.period8));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period8,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period9> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.period9));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period9,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period10> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.period10));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period10,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period11> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.period11));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period11,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.period12> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;
            
            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType, 
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.period12));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period12,
                row?.DecimalPlaces);
        }

        /// <summary>
        /// Unlike the period handlers, this one has no early return, so a null row still reaches
        /// both calls and passes null type, decimal places and Amount through the ?. operators.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailX.amount> args)
        {
            CWABVariableSubledgerBudgetDetailX row = (CWABVariableSubledgerBudgetDetailX)args.Row;
            
            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailX.amount));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Amount,
                row?.DecimalPlaces);
        }

        protected virtual void _(Events.RowSelected<CWABVariableSubledgerBudgetDetailX> args)
        {
            if (args.Row == null) { return; }

            // nameof gives the plain member name, so this is the string "amount", the same text
            // nameof on the X row's amount field would give; it names the field the warnings below
            // attach to.
            string amountField = nameof(CWABVariableSubledgerBudgetDetailBase.amount);

            // Period fields are toggled on whether VariableAssumptionId has a value, so a row
            // without an assumption id gets the opposite toggle from one that has it.
            ToggleVariblePeriodsEnable(args.Cache, args.Row.VariableAssumptionId.HasValue);

            // The return value reports whether the empty-amount warning was toggled and decides
            // whether the next check runs.
            bool warningToggled = ToogleEmptyAmountVariableWarning(
                args.Cache,
                args.Row,
                amountField);

            // The unpaired-variable warning is only considered when the empty-amount check did not
            // toggle, so a row gets at most one of these two checks acting on the amount field per
            // selection.
            if (!warningToggled)
            {
                ToogleMarkUnpairedVariableWarning(
                    args.Cache,
                    args.Row,
                    amountField);
            }
        }

        protected virtual void _(Events.RowUpdated<CWABVariableSubledgerBudgetDetailX> args)
        {
            if (args.Row == null) { return; }

            // Amount is recalculated only when HaveThePeriodsChanged finds a difference between
            // OldRow and Row, so an edit to any other field leaves the stored Amount as it was.
            if (HaveThePeriodsChanged(args.OldRow, args.Row))
            {
                args.Row.Amount = CalculateAmount(args.Row, args.Cache);
            }

            // The group type check runs after the recalculation and over every row the XVariables
            // view returns, with the updated row passed alongside; a mismatch throws, which stops
            // the update with the given message.
            if (AreThereVariableGroupsWithDifferenceVarType(GetList(XVariables.Select()), args.Row))
            {
                throw new PXException("Same group key (Budget Group, Budget Subgroup) variables must be of the same type");
            }
        }

        protected virtual void _(Events.RowPersisting<CWABVariableSubledgerBudgetDetailX> args)
        {
            if (args.Row == null) { return; }

            // The count is taken from the XVariables view at persist time and, together with the
            // operation, decides through ShouldCalculationStatusChange whether the header status
            // is reset.
            int variablesCount = XVariables.Select().Count;

            if (ShouldCalculationStatusChange(args.Operation, variablesCount))
            {
                // The header's CalculationStatus is set to the code "O", and PersistUpdated writes
                // the current header right away, inside this row's persist, instead of waiting for
                // the header's own turn in the save.
                VariableBudgets.Current.CalculationStatus = "O";
                VariableBudgets.Cache.PersistUpdated(VariableBudgets.Current);
            }

            // Deletes skip the group type check, so removing a row is never blocked by a type
            // mismatch in its group; inserts and updates are checked again here because persisting
            // can happen without a preceding RowUpdated.
            if (args.Operation != PXDBOperation.Delete
                && AreThereVariableGroupsWithDifferenceVarType(GetList(XVariables.Select()), args.Row))
            {
                throw new PXException("Same group key (Budget Group, Budget Subgroup) variables must be of the same type");
            }
        }

        protected virtual void _(Events.RowPersisted<CWABVariableSubledgerBudgetDetailX> args)
        {
            if (args.Row == null) { return; }

            // RowPersisted is raised more than once per save with different TranStatus values;
            // limiting this to Open and Delete makes the cleanup run once, while the transaction
            // is still open, and only for deleted rows.
            if (args.TranStatus == PXTranStatus.Open && args.Operation == PXDBOperation.Delete)
            {
                // The cleanup works through a new graph from GetNewGraph(false) and is keyed by
                // the deleted row's VariableBudgetDetailId.
                RemoveReferencedVariablesIfPossible(
                    GetNewGraph(false),
                    args.Row.VariableBudgetDetailId);
            }
        }

        protected virtual void _(Events.RowDeleting<CWABVariableSubledgerBudgetDetailX> args)
        {
            if (args.Row == null) { return; }

            // Setting Cancel stops the cache from deleting the row, so a row for which
            // MustCancelDeleteOfReferencedVariable returns true stays in place and never reaches
            // the delete persist above.
            if (MustCancelDeleteOfReferencedVariable(args.Row.VariableBudgetDetailId))
            {
                args.Cancel = true;
            }
        }
        #endregion

        #region X Variables' Y Variables Events Subscribers

        /// <summary>
        /// Y rows use the same guard, field-state and value pattern as the X period handlers, here
        /// for period1 to period4, each keyed to its own field name and stored period value.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period1> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailY row = (CWABVariableSubledgerBudgetDetailY)args.Row;

            // Each Y row's own VarAssumptionType and DecimalPlaces drive its state, independent of
            // the X row it relates to.
            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailY.period1));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period1,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period2> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailY row = (CWABVariableSubledgerBudgetDetailY)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailY.period2));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period2,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period3> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailY row = (CWABVariableSubledgerBudgetDetailY)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailY.period3));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period3,
                row?.DecimalPlaces);
        }
        
        protected virtual void _(Events.FieldSelecting<CWABVariableSubledgerBudgetDetailY.period4> args)
        {
            if(args.Row == null){ return; }

            CWABVariableSubledgerBudgetDetailY row = (CWABVariableSubledgerBudgetDetailY)args.Row;

            args.ReturnState = CreatePeriodFieldState(
                args.ReturnState,
                row?.VarAssumptionType,
                row?.DecimalPlaces,
                nameof(CWABVariableSubledgerBudgetDetailY.period4));

            args.ReturnValue = VariableAssumptionHelper.GetFieldValue(
                row?.VarAssumptionType,
                row?.Period4,
                row?.DecimalPlaces);
        }
        #endregion
    }
}
