/*
 * Maintains distribution assumptions for one fiscal year, shown as a grid where each assumption
 * row gets one decimal "PeriodN" column per non-adjustment financial period. The column values are
 * not stored on the assumption itself but in detail records keyed by the assumption's NoteId and a
 * FinPeriodID. The constructor adds those columns with FieldSelecting and FieldUpdating handlers
 * that read and write the details, mapping a column number to a FinPeriod of the filter year and
 * the branch's parent organization. Saving a new assumption fills its missing details with zero,
 * and deleting an assumption deletes its details. Editing is gated by a license check and by a
 * fiscal year being chosen.
 */
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Helpers;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.Common;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;

namespace AdvancedBudget.CW.Graphs
{
    /// <summary>
    /// The filter is the primary record, and the import interface lets period columns come in from
    /// a spreadsheet.
    /// </summary>
    public class CWABDistributionAssumptionsMaint : PXGraph<CWABDistributionAssumptionsMaint, CWABAssumptionFilter>, PXImportAttribute.IPXPrepareItems
    {
        /// <summary>
        /// Holds the fiscal year that scopes the assumptions, the detail lookups and the period
        /// columns.
        /// </summary>
        public PXFilter<CWABAssumptionFilter> Filter;
        public PXFilter<CWABLicense> CWABLicense;

        [PXImport(typeof(CWABAssumptionFilter))]
        public PXSelect<CWABDistributionAssumption,
                   Where<CWABDistributionAssumption.fiscalYear, Equal<Current<CWABAssumptionFilter.fiscalYear>>>> Assumptions;

        /// <summary>
        /// Copy-paste action for assumption rows.
        /// </summary>
        public Actions.CWABDistributionAssumptionCopyPaste<CWABDistributionAssumption> CopyPaste;

        /// <summary>
        /// Unfiltered view; callers narrow it in memory by RefNoteId and FiscalYear.
        /// </summary>
        public PXSelect<CWABDistributionAssumptionDetail> AssumptionsDetails;

        public CWABDistributionAssumptionsMaint()
        {
            // The column count is fixed here, from the filter year if it is already set, otherwise
            // from the master year with the most periods.
            RecreateColumns();
        }

        [PXUIField(DisplayName = "Cancel", MapEnableRights = PXCacheRights.Select)]
        [PXCancelButton]
        public virtual void cancel()
        {
            // Clearing resets the filter too, so the year is saved and restored to reload the grid
            // for the same year.
            var previousFiscalYear = Filter.Current.FiscalYear;
            Clear(PXClearOption.ClearAll);
            Filter.Current.FiscalYear = previousFiscalYear;
        }

        public MasterFinYear GetMasterFinYear()
        {
            // Sorting by FinPeriods descending returns the year with the most periods first, e.g.
            // 13 ahead of 12.
            MasterFinYear year = SelectFrom<MasterFinYear>
                                .OrderBy<By<MasterFinYear.finPeriods.Desc>>
                                .View.Select(this);

            return year;
        }

        /// <summary>
        /// Counts only non-adjustment periods, e.g. 13 periods with one adjustment period give 12;
        /// a null or empty year falls back to the master year.
        /// </summary>
        public int GetNumberOfPeriods(string year = null)
        {
            if (string.IsNullOrEmpty(year))
            {
                year = GetMasterFinYear()?.Year;
            }

            IEnumerable<FinPeriod> finPeriods = GetFinPeriods(year);

            return finPeriods.Count(fp => fp.IsAdjustment == false);
        }

        public bool PrepareImportRow(string viewName, IDictionary keys, IDictionary values)
        {
            // Only imported fields whose names contain "Period" are converted as amounts, with 2
            // passed to the parser to match the two-decimal column state.
            var keysToConvert = Tools.ToArray<string>(values.Keys).Where(key => key.Contains("Period"));
            foreach (var key in keysToConvert)
            {
                values[key] = DecimalHelper.ParseAmountValue(values[key], 2);
            }
            return true;
        }

        public bool RowImporting(string viewName, object row)
        {
            // Returns true only when the row is null.
            return row == null;
        }

        public bool RowImported(string viewName, object row, object oldRow)
        {
            // Returns true only when there is no previous row.
            return oldRow == null;
        }

        public virtual void PrepareItems(string viewName, IEnumerable items) { }

        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            var row = args.Row;
            if (row == null) return;
            // The license is evaluated only when the inserted row has no value yet.
            if (row.IsLicensed == null)
            {
                var licenseHelper = new CWABLicenseHelper(null, null);
                row.IsLicensed = licenseHelper.IsTheLicenseValid();
            }

        }

        protected virtual void _(Events.RowPersisting<CWABDistributionAssumptionDetail> args)
        {
            if (args.Row != null)
            {
                // A detail saved without a value is stored as zero.
                args.Row.Value = args.Row.Value ?? 0;
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABAssumptionFilter.fiscalYear> args)
        {
            // Only refreshes the grid; the period columns created in the constructor are not
            // rebuilt for the new year.
            Assumptions.View.RequestRefresh();
        }

        protected virtual void _(Events.FieldDefaulting<CWABDistributionAssumption.fiscalYear> args)
        {
            if (args.Row != null && Filter.Current != null)
            {
                args.NewValue = Filter.Current.FiscalYear;
            }
        }

        /// <summary>
        /// Deleting the filter deletes the year's assumptions from the cache, which in turn
        /// triggers the detail cascade in RowDeleted.
        /// </summary>
        protected virtual void _(Events.RowDeleting<CWABAssumptionFilter> args)
        {
            var assumptions = GetDistributionAssumptions();
            Assumptions.Cache.DeleteAll(assumptions);
        }

        protected virtual void _(Events.RowDeleted<CWABDistributionAssumption> args)
        {
            var assumption = args.Row;
            if (assumption != null)
            {
                var assumptionDetails = AssumptionsDetails.SelectMain();
                // Only details of the current filter year that point to the deleted assumption's
                // NoteId are removed.
                var details = assumptionDetails.Where(assumptionDetail => 
                                                    assumptionDetail.RefNoteId == assumption.NoteId 
                                                    && assumptionDetail.FiscalYear == Filter.Current.FiscalYear);
                AssumptionsDetails.Cache.DeleteAll(details);
            }
        }

        protected virtual void _(Events.RowSelected<CWABAssumptionFilter> args)
        {
            // Without a license, inserting, updating and deleting are disabled on both the filter
            // and the assumptions.
            var isLicensed = CWABLicense.Current.IsLicensed.Value;
            CWABViewHelper.SetViewListAllowInsertUpdateDelete(new List<PXView> { Filter.View, Assumptions.View }, isLicensed);
            if (!isLicensed)
                return;
            // When licensed, new assumptions can be added only after a fiscal year is chosen.
            Assumptions.Cache.AllowInsert = args.Row?.FiscalYear != null;
        }

        protected virtual void _(Events.RowPersisting<CWABDistributionAssumption> args)
        {
            var assumption = args.Row;
            // Details are created only when a new assumption is saved, not when an existing one is
            // updated.
            if (args.Operation == PXDBOperation.Insert && assumption != null)
            {
                InsertDetails(assumption);
            }
        }

        private void RecreateColumns()
        {
            int finPeriods = GetFinPeriods();
            GenerateColumns(finPeriods);
        }

        /// <summary>
        /// Returns a period count, not periods, and picks the year as the constructor comment
        /// describes.
        /// </summary>
        private int GetFinPeriods()
        {
            int finPeriods;
            if (Filter.Current?.FiscalYear != null)
            {
                finPeriods = GetNumberOfPeriods(Filter.Current.FiscalYear);
            }
            else
            {
                var year = GetMasterFinYear();
                finPeriods = GetNumberOfPeriods(year?.Year);
            }

            return finPeriods;
        }

        /// <summary>
        /// For each period number from 1 to the period count, inserts a zero detail unless one with
        /// a value already exists. For example, with 12 periods where only periods 3 and 5 were
        /// edited, 10 zero details are added.
        /// </summary>
        private void InsertDetails(CWABDistributionAssumption assumption)
        {
            var year = Filter.Current.FiscalYear;
            var finPeriods = GetNumberOfPeriods(year);

            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

            for (var fieldNbr = 1; fieldNbr <= finPeriods; fieldNbr++)
            {
                var fiscalPeriod = GetFinPeriod(fieldNbr, year, organizationId);
                var detail = AssumptionsDetails.SelectMain()
                    .FirstOrDefault(assumptionDetail => assumptionDetail.RefNoteId == assumption.NoteId && assumptionDetail.FiscalYear == year && assumptionDetail.FinPeriodId == fiscalPeriod.FinPeriodID);
                if (detail?.Value == null)
                {
                    InsertDetail(assumption.NoteId, 0m, fieldNbr);
                }
            }
        }

        private void GenerateColumns(int periods)
        {
            for (var fieldNbr = 1; fieldNbr <= periods; fieldNbr++)
            {
                // A C# for loop shares one variable across iterations, so this copy gives each
                // lambda its own column number; without it every handler would see the final
                // value.
                var fieldNBrLocal = fieldNbr;
                var fieldName = "Period" + fieldNBrLocal;

                // Prevents adding the same field name twice.
                if (!Assumptions.Cache.Fields.Contains(fieldName))
                {
                    Assumptions.Cache.Fields.Add(fieldName);
                }

                FieldSelecting.AddHandler(
                    typeof(CWABDistributionAssumption),
                    fieldName,
                    (_, args) => AssumptionFieldSelecting(args, fieldName, fieldNBrLocal));

                FieldUpdating.AddHandler(
                    typeof(CWABDistributionAssumption),
                    fieldName,
                    (_, args) => AssumptionFieldUpdating(args, fieldNBrLocal));
            }
        }

        private void AssumptionFieldUpdating(PXFieldUpdatingEventArgs args, int fieldNbr)
        {
            // Writes the cell straight into the detail; if none exists for this assumption and
            // period, a new one is inserted, with null stored as 0.
            if (args.Row is CWABDistributionAssumption assumption)
            {
                var detail = GetDetail(assumption.NoteId, fieldNbr);

                if (detail != null)
                {
                    UpdateDetail(args.NewValue, detail);
                }
                else
                {
                    var newValue = (decimal?)args.NewValue ?? 0m;
                    InsertDetail(assumption.NoteId, newValue, fieldNbr);
                }
            }
        }

        private void AssumptionFieldSelecting(PXFieldSelectingEventArgs args, string fieldName, int fieldNbr)
        {
            var assumption = (CWABDistributionAssumption)args.Row;
            var fieldState = CreatePeriodFieldState(args, fieldName);
            // The header shows a two-digit number, e.g. column 3 reads "Period 03".
            fieldState.DisplayName = $"Period {fieldNbr:00}";
            fieldState.Enabled = true;
            fieldState.Visible = true;
            fieldState.Visibility = PXUIVisibility.Visible;

            args.ReturnState = fieldState;
            // With no row the value is zero; for a row without a matching detail the value is
            // null.
            args.ReturnValue = assumption == null ? decimal.Zero : GetDetail(assumption.NoteId, fieldNbr)?.Value;
        }

        private static PXDecimalState CreatePeriodFieldState(PXFieldSelectingEventArgs args, string fieldName)
        {
            // Two decimal places, not required, default 0, range covering the full decimal type.
            return (PXDecimalState)PXDecimalState.CreateInstance(args.ReturnState, 2, fieldName, false, 0, decimal.MinValue, decimal.MaxValue);
        }

        private void InsertDetail(Guid? refNoteId, decimal? newValue, int fieldNbr)
        {
            var year = Filter.Current.FiscalYear;
            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);
            var finPeriod = GetFinPeriod(fieldNbr, year, organizationId);
            var detail = CreateAssumptionDetail(finPeriod, refNoteId, newValue);
            AssumptionsDetails.Insert(detail);
        }

        private void UpdateDetail(object argsNewValue, CWABDistributionAssumptionDetail detail)
        {
            // A null value is allowed here and becomes 0 when the detail is saved.
            detail.Value = (decimal?)argsNewValue;
            AssumptionsDetails.Cache.Update(detail);
        }

        /// <summary>
        /// Looks up the detail through the graph, so details inserted in the cache but not yet
        /// saved are also found. The year is not filtered separately because it is already part of
        /// the FinPeriodID.
        /// </summary>
        private CWABDistributionAssumptionDetail GetDetail(Guid? refNoteId, int fieldNbr)
        {
            var year = Filter.Current.FiscalYear;
            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);
            var finPeriod = GetFinPeriod(fieldNbr, year, organizationId);
            // When no financial period matches the column number, the lookup runs with a null
            // period ID.
            var finPeriodId = finPeriod?.FinPeriodID;

            CWABDistributionAssumptionDetail detail = SelectFrom<CWABDistributionAssumptionDetail>
                            .Where<CWABDistributionAssumptionDetail.refNoteId.IsEqual<@P.AsGuid>
                            .And<CWABDistributionAssumptionDetail.finPeriodId.IsEqual<@P.AsString>>>
                            .View.Select(this, refNoteId, finPeriodId);

            return detail;
        }

        private FinPeriod GetFinPeriod(int fieldNbr, string year, int? organizationId)
        {
            var parameters = new object[]
            {
                year,
                fieldNbr.ToString("00"),
                organizationId
            };
            FinPeriod finPeriod = SelectFrom<FinPeriod>
                            .Where<FinPeriod.finYear.IsEqual<@P.AsString>
                            .And<FinPeriod.periodNbr.IsEqual<@P.AsString>>
                            .And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
                            .OrderBy<Asc<FinPeriod.finPeriodID>>
                            .View.Select(this, parameters);

            return finPeriod;
        }

        private IEnumerable<FinPeriod> GetFinPeriods(string year)
        {
            // Returns all periods of the year for the branch's parent organization, including
            // adjustment periods.
            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

            var result = SelectFrom<FinPeriod>
                            .Where<FinPeriod.finYear.IsEqual<@P.AsString>
                            .And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
                            .OrderBy<Asc<FinPeriod.finPeriodID>>
                            .View.Select(this, year, organizationId);

            return result.FirstTableItems;
        }

        private CWABDistributionAssumptionDetail CreateAssumptionDetail(IPeriod finPeriod, Guid? refNoteId, decimal? value)
        {
            // Takes the fiscal year from the filter, not from the period.
            return new CWABDistributionAssumptionDetail
            {
                RefNoteId = refNoteId,
                FiscalYear = Filter.Current.FiscalYear,
                FinPeriodId = finPeriod.FinPeriodID,
                Value = value
            };
        }

        private PXResultset<CWABDistributionAssumption> GetDistributionAssumptions()
        {
            // Queries by the filter year rather than reading the Assumptions view, so the delete
            // does not depend on what the grid has loaded.
            return SelectFrom<CWABDistributionAssumption>
                                .Where<CWABDistributionAssumption.fiscalYear.IsEqual<@P.AsString>>
                                .View.Select(this, Filter.Current.FiscalYear);
        }
    }
}
