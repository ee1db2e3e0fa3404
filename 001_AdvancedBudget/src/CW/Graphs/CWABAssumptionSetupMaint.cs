/*
 * Keeps the assumption setup and the hours-per-year rows, and re-saves the employee budgets of
 * each affected fiscal year once the user confirms a change to hours per year. Save first checks
 * whether the hours cache has any pending change. If it does, the user is asked to confirm. On
 * Yes, the inserted, updated and deleted rows are collected and persisted, and then every employee
 * budget of each of their years is pushed through a second graph. Any other answer presses Cancel
 * before the final Persist. Editing on both views depends on a license flag that is filled when
 * the license row is inserted. Decimal places default from common setup.
 */
using System.Collections.Generic;
using AdvancedBudget.Common;
using AdvancedBudget.CW.DAC;
using PX.Common;
using PX.Data;
using PX.Objects.CS;

namespace AdvancedBudget.CW.Graphs
{
    public class CWABAssumptionSetupMaint : PXGraph<CWABAssumptionSetupMaint>
    {
        /// <summary>
        /// Used when common setup has no cost price decimal places.
        /// </summary>
        public const int DEFAULT_DECIMAL_PLACES = 2;

        public PXSetup<CommonSetup> CommonSetup;
        public PXSelect<CWABAssumptionSetup> Setup;
        public PXSave<CWABAssumptionSetup> Save;
        public PXCancel<CWABAssumptionSetup> Cancel;
        public PXSelect<CWABHoursPerYear> HoursPerYear;
        public PXFilter<CWABLicense> CWABLicense;

        [PXUIField]
        [PXSaveButton]
        public virtual void save()
        {
            // IsDirty is true for any pending insert, update or delete in the hours cache, not
            // only for inserts.
            bool inserted = HoursPerYear.Cache.IsDirty;
            if (inserted)
            {
                // Only a Yes answer counts as positive. No and Cancel both take the else branch.
                if (DoesUserConfirmRecalculating())
                {
                    RecalculateYearEmployeeBudgets();
                }
                else
                {
                    // Discards the pending changes, so the Persist below has nothing from the
                    // hours view to write.
                    Actions.PressCancel();
                }
            }

            Persist();
        }

        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            CWABLicense row = args.Row;
            if (row == null) return;

            // A flag that is already set is kept, so the license helper is queried only when the
            // row arrives without a value.
            if (!row.IsLicensed.HasValue)
            {
                var licenseHelper = new Common.Licensing.CWABLicenseHelper(null, null);
                row.IsLicensed = licenseHelper.IsTheLicenseValid();
            }
        }
        
        protected virtual void _(Events.FieldDefaulting<CWABAssumptionSetup.decimalPlaces> args)
        {
            if (args.Row == null) return;

            // If common setup has no value, 2 is used. Otherwise the stored value is converted;
            // for example, 4 gives 4.
            args.NewValue = CommonSetup.Current?.DecPlPrcCst == null
                ? DEFAULT_DECIMAL_PLACES
                : System.Convert.ToInt32(CommonSetup.Current?.DecPlPrcCst);
        }

        protected virtual void _(Events.RowSelected<CWABAssumptionSetup> args)
        {
            if (args.Row == null) return;

            List<PXView> views = new List<PXView>() {Setup.View, HoursPerYear.View};
            // Insert, update and delete are allowed on both views only when IsLicensed is exactly
            // true. A null flag counts as unlicensed.
            CWABViewHelper.SetViewListAllowInsertUpdateDelete(views, CWABLicense.Current.IsLicensed == true);
        }

        public virtual void RecalculateEmployeeBudgets(CWABEmployeeBudgetMaint employeeBudgetMaint, string year)
        {
            var budgets = this.GetEmployeeBudgets(year);
            budgets.ForEach(budget => RecalculateEmployeeBudget(employeeBudgetMaint, budget));
        }
        
        public void RecalculateEmployeeBudget(CWABEmployeeBudgetMaint employeeBudgetMaint , CWABEmployeeBudget employeeBudget)
        {
            // Setting Current and raising FieldUpdated with the unchanged fiscal year runs
            // whatever handlers that graph has for the year. SetStatus(Updated) makes Persist
            // write the row even though no field changed.
            employeeBudgetMaint.EmployeeBudgets.Current = employeeBudget;
            employeeBudgetMaint.EmployeeBudgets.Cache.RaiseFieldUpdated<CWABEmployeeBudget.fiscalYear>(employeeBudget, employeeBudget.FiscalYear);
            employeeBudgetMaint.EmployeeBudgets.Cache.SetStatus(employeeBudget, PXEntryStatus.Updated);
            employeeBudgetMaint.Persist();
        }

        public int GetDefaultDecimalPlaces()
        {
            return DEFAULT_DECIMAL_PLACES;
        }

        private void RecalculateYearEmployeeBudgets()
        {
            // A single employee budget graph is created and reused for every modified year.
            var employeeBudgetMaint = CreateInstance<CWABEmployeeBudgetMaint>();
            var modifiedHoursPerYears = GetModifiedHoursPerYears();
            foreach (var hoursPerYear in modifiedHoursPerYears)
            {
                RecalculateEmployeeBudgets(employeeBudgetMaint, hoursPerYear.Year);
            }
        }

        private IEnumerable<CWABHoursPerYear> GetModifiedHoursPerYears()
        {
            // The rows are read before Persist because persisting resets the cache's inserted,
            // updated and deleted collections. Deleted rows are included so that their years are
            // recalculated too.
            var inserted = GraphHelper.RowCast<CWABHoursPerYear>(HoursPerYear.Cache.Inserted);
            var updated = GraphHelper.RowCast<CWABHoursPerYear>(HoursPerYear.Cache.Updated);
            var deleted = GraphHelper.RowCast<CWABHoursPerYear>(HoursPerYear.Cache.Deleted);

            var result = new List<CWABHoursPerYear>();
            result.AddRange(inserted);
            result.AddRange(updated);
            result.AddRange(deleted);

            Persist();
            return result;
        }

        private bool DoesUserConfirmRecalculating()
        {
            return HoursPerYear.Ask("Changes can recalculate Employee Subledger Budgets",
                "Changes will lead to recalculations in Employee Budget Subledgers. Do you want to save changes?",
                MessageButtons.YesNoCancel, MessageIcon.Warning).IsPositive();
        }

        private IEnumerable<CWABEmployeeBudget> GetEmployeeBudgets(string year)
        {
            // FirstTableItems yields the matched rows as CWABEmployeeBudget records for the given
            // fiscal year.
            return PXSelect<CWABEmployeeBudget, Where<CWABEmployeeBudget.fiscalYear, Equal<Required<CWABEmployeeBudget.fiscalYear>>>>
                .Select(this, year).FirstTableItems;
        }
    }
}
