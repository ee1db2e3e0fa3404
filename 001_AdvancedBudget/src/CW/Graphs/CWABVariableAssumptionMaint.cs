/*
 * Maintains variable assumptions for the fiscal year chosen in a filter record. The Assumptions
 * view shows only rows for that year, and new rows take the year from the filter. Each row's Type
 * decides its default decimal places, which come from common setup precision, and how nValue is
 * displayed. A license row turns editing in both views on or off. Deleting the filter record also
 * deletes every assumption of its year.
 */
using System;
using System.Collections.Generic;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CS;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Actions;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.Common;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using PX.Objects.GL;

namespace AdvancedBudget.CW.Graphs
{
    [Serializable]
    public class CWABVariableAssumptionMaint : PXGraph<CWABVariableAssumptionMaint, CWABAssumptionFilter>
    {
        /// <summary>
        /// Type codes compared with the row's Type; nValue display is shaped only for these four,
        /// and other values leave its state unchanged.
        /// </summary>
        private const string DecimalType = "DEC";
        private const string IntegerType = "NUM";
        private const string CurrencyType = "CUR";
        private const string PercentageType = "PER";
        /// <summary>
        /// Display length of the string state used for currency and percentage values.
        /// </summary>
        private const int StringTypeColumnSize = 20;

        public PXSetup<CommonSetup> CommonSetup;
        public PXFilter<CWABAssumptionFilter> Filter;
        public PXFilter<CWABLicense> CWABLicense;
        public CWABVariableAssumptionCopyPaste<CWABAssumptionFilter> CopyPaste;

        /// <summary>
        /// PXImport lets rows be imported into this view; it shows only rows whose fiscal year
        /// equals the filter's current fiscal year.
        /// </summary>
        [PXImport(typeof(CWABVariableAssumption))]
        public PXSelect<CWABVariableAssumption,
               Where<
                   CWABVariableAssumption.fiscalYear,
                   Equal<Current<CWABAssumptionFilter.fiscalYear>>>>
               Assumptions;

        /// <summary>
        /// The license check runs only when the row is inserted with IsLicensed unset; RowSelected
        /// of the filter later reads IsLicensed.Value.
        /// </summary>
        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            var row = args.Row;

            if (row == null) return;

            if (!row.IsLicensed.HasValue)
            {
                var licenser = new CWABLicenseHelper(null, null);
                row.IsLicensed = licenser.IsTheLicenseValid();
            }
        }

        /// <summary>
        /// Deleting the filter record deletes, through the Assumptions cache, every assumption
        /// selected for the filter's fiscal year.
        /// </summary>
        protected virtual void _(Events.RowDeleting<CWABAssumptionFilter> args)
        {
            var variableAssuptions = GetVariableAssumptions();
            Assumptions.Cache.DeleteAll(variableAssuptions);
        }

        /// <summary>
        /// New assumptions take the filter's fiscal year so they fall inside the Assumptions view;
        /// with no current filter the value is left as is.
        /// </summary>
        protected virtual void _(Events.FieldDefaulting<CWABVariableAssumption.fiscalYear> args)
        {
            if (args.Row is CWABVariableAssumption row && 
                Filter.Current != null)
            {
                args.NewValue = Filter.Current.FiscalYear;
            }
        }

        /// <summary>
        /// For example, type CUR defaults to the setup's DecPlPrcCst, NUM to null, and any other
        /// type, null included, to DecPlQty.
        /// </summary>
        protected virtual void _(Events.FieldDefaulting<CWABVariableAssumption.decimalPlaces> args)
        {
            if (args.Row == null) return;

            CWABVariableAssumption row = (CWABVariableAssumption)args.Row;
            
            args.NewValue = _GetDecimalPlacesValueByType(row.Type);
        }

        /// <summary>
        /// A cleared decimal places value is replaced by the type's default instead of being stored
        /// as null.
        /// </summary>
        protected virtual void _(Events.FieldUpdating<CWABVariableAssumption.decimalPlaces> args)
        {
            if (args.Row == null) return;

            if(args.NewValue == null)
            {
                CWABVariableAssumption row = (CWABVariableAssumption)args.Row;
                args.NewValue = _GetDecimalPlacesValueByType(row.Type);
            }
        }

        /// <summary>
        /// Changing the type overwrites any decimal places entered earlier with the new type's
        /// default.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABVariableAssumption.type> args)
        {
            if (args.Row == null) return;

            CWABVariableAssumption row = (CWABVariableAssumption)args.Row;

            row.DecimalPlaces = _GetDecimalPlacesValueByType(row.Type);
        }

        /// <summary>
        /// Replaces the editor state of nValue according to the row's type and returns the value
        /// formatted by VariableAssumptionHelper with the matching precision.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<CWABVariableAssumption.nValue> args)
        {
            if (args.Row == null) return;

            CWABVariableAssumption variableAssumption = (CWABVariableAssumption)args.Row;

            if(variableAssumption.Type == DecimalType)
            {
                // Uses the row's own decimal places when set, otherwise the setup's quantity
                // precision.
                int? decimalPlaces = variableAssumption.DecimalPlaces ?? CommonSetup.Current.DecPlQty;

                args.ReturnState = PXDecimalState.CreateInstance(
                    args.ReturnState,
                    decimalPlaces,
                    typeof(CWABVariableAssumption.nValue).Name,
                    false, null, null, null
                );

                args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableAssumption.Type, variableAssumption.NValue, decimalPlaces);

            }
            else if(variableAssumption.Type == IntegerType)
            {
                // Integer assumptions get an integer editor spanning the full int range and are
                // formatted without decimal places.
                args.ReturnState = PX.Data.PXIntState.CreateInstance(
                    args.ReturnState,
                    typeof(CWABVariableAssumption.nValue).Name,
                    false, null, int.MinValue, int.MaxValue, null, null, null, null, null
                );

                args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableAssumption.Type, variableAssumption.NValue, null);
            }
            else if(variableAssumption.Type == CurrencyType)
            {
                // Currency values are shown as text of up to StringTypeColumnSize characters.
                args.ReturnState = PXStringState.CreateInstance(
                    args.ReturnState, 
                    StringTypeColumnSize,
                    false, 
                    typeof(CWABVariableAssumption.nValue).Name, 
                    false, null, null, null, null, null, null, null
                );

                // Currency falls back to the setup's price and cost precision, not the quantity
                // precision used by DEC and PER.
                int? decimalPlaces = variableAssumption.DecimalPlaces ?? CommonSetup.Current.DecPlPrcCst;
                args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableAssumption.Type, variableAssumption.NValue, decimalPlaces);
            }
            else if(variableAssumption.Type == PercentageType)
            {
                args.ReturnState = PXStringState.CreateInstance(
                    args.ReturnState,
                    StringTypeColumnSize,
                    false,
                    typeof(CWABVariableAssumption.nValue).Name,
                    false, null, null, null, null, null, null, null
                );

                int? decimalPlaces = variableAssumption.DecimalPlaces ?? CommonSetup.Current.DecPlQty;
                args.ReturnValue = VariableAssumptionHelper.GetFieldValue(variableAssumption.Type, variableAssumption.NValue, decimalPlaces);
            }

        }

        protected virtual void _(Events.RowSelected<CWABAssumptionFilter> args)
        {
            if (args.Row == null) return;

            // The license flag drives insert, update and delete permissions on both the filter and
            // assumptions views.
            var canLicenseToBeUsed = CWABLicense.Current.IsLicensed.Value;

            CWABViewHelper.SetViewListAllowInsertUpdateDelete(
                new List<PXView>(){ Filter.View, Assumptions.View},
                canLicenseToBeUsed
            );

            // When unlicensed, the permissions set by the helper stand and the check below is
            // skipped.
            if (!canLicenseToBeUsed) return;
            
            // Rows can be added only after a fiscal year is chosen, because the view and the
            // fiscalYear default both depend on it.
            Assumptions.Cache.AllowInsert = args.Row?.FiscalYear != null;
        }

        protected virtual void _(Events.RowSelected<CWABVariableAssumption> args)
        {
            if (args.Row == null) return;

            // Decimal places are editable for every type except NUM, whose default decimal places
            // are null.
            PXUIFieldAttribute.SetEnabled<CWABVariableAssumption.decimalPlaces>(args.Cache, args.Row, args.Row.Type != IntegerType);
        }

        /// <summary>
        /// Shared by FieldDefaulting, FieldUpdating and FieldUpdated on decimal places and type, so
        /// their defaults always agree.
        /// </summary>
        private int? _GetDecimalPlacesValueByType(string variableType)
        {
            switch (variableType)
            {
                case IntegerType:
                    return null;
                case CurrencyType:
                    return Convert.ToInt32(CommonSetup.Current.DecPlPrcCst);
                default:
                    return Convert.ToInt32(CommonSetup.Current.DecPlQty);
            }
        }

        /// <summary>
        /// Passes the filter's fiscal year as a query parameter, so a current filter record is
        /// required.
        /// </summary>
        private PXResultset<CWABVariableAssumption> GetVariableAssumptions()
        {
            return PXSelect<
                CWABVariableAssumption,
                Where<CWABVariableAssumption.fiscalYear, Equal<@P.AsString>>
                >.Select(this, Filter.Current.FiscalYear);
        }
    }
}
