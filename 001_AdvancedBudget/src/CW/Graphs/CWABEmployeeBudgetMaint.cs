/*
 * Maintains an employee budget: a header with pay rates, bonuses, deductions and salary, overtime
 * and bonus subaccount splits, plus per-period distribution values stored as separate detail rows.
 * When the graph is created, the constructor adds one decimal column per fiscal period to the
 * distribution, salary split and overtime split caches. Each column reads and writes a
 * distribution detail row keyed by the split's NoteId and the matching financial period. Field and
 * row events recompute dependent totals through EmployeeBudgetService and write them back into the
 * caches. Saving runs the header validations, and the import callbacks normalize period values
 * before rows are imported and refresh FTE and remaining totals afterwards.
 */
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Processors;
using AdvancedBudget.CW.Processors.Interfaces;
using AdvancedBudget.CW.Services;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.GraphExtensions;
using AdvancedBudget.CW.Validators.Interfaces;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.Expressions;
using AdvancedBudget.Expressions.Interfaces;
using PX.Common;
using AdvancedBudget.Common;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.CW.UI;
using PX.Objects.CA;
using PX.Objects.CS;
using PX.Objects.Common.Extensions;
using FinPeriod = PX.Objects.GL.FinPeriods.TableDefinition.FinPeriod;

namespace AdvancedBudget.CW.Graphs
{
    /// <summary>
    /// The graph also implements the spreadsheet import callbacks, so the period columns of the
    /// imported split grids go through PrepareImportRow and ImportDone.
    /// </summary>
    public class CWABEmployeeBudgetMaint : PXGraph<CWABEmployeeBudgetMaint, CWABEmployeeBudget>, PXImportAttribute.IPXPrepareItems, PXImportAttribute.IPXProcess
    {
        /// <summary>
        /// Breaks a deduction formula into parts; caclulateDeduction evaluates each part separately
        /// and adds the results.
        /// </summary>
        [InjectDependency]
        public IMultiReferencedFormulaSplitter Splitter { get; set; }

        /// <summary>
        /// Holds the cross-row checks for pay rates, bonuses and splits; it raises errors on the
        /// caches it is given, and VerifyGraphErrors reads them back at save time.
        /// </summary>
        [InjectDependency]
        public IEmployeeBudgetValidator EmployeeBudgetValidator { get; set; }

        /// <summary>
        /// Decides per subaccount whether the current user may see a split row; the three split
        /// select delegates filter through it.
        /// </summary>
        [InjectDependency]
        public SubaccountVisibilityService SubaccountVisibilityService { get; set; }

        /// <summary>
        /// Created in the constructor with this graph; its Update* methods return the recomputed
        /// record, and the callers copy the changed fields back into the cache.
        /// </summary>
        public readonly IEmployeeBudgetService EmployeeBudgetService;
        
        #region Selects
        
        /// <summary>
        /// PXCheckCurrent makes the graph require an existing assumption setup record before the
        /// screen can be used.
        /// </summary>
        [PXHidden]
        [PXCheckCurrent]
        public PXSetup<CWABAssumptionSetup> Setup;

        /// <summary>
        /// Action field for the Calculate button; RowSelected enables it only for licensed, already
        /// saved budgets.
        /// </summary>
        public PXAction<CWABEmployeeBudget> CaclulateDeduction;
      
        public PXSelect<CWABEmployeeBudget> EmployeeBudgets;

        /// <summary>
        /// Re-reads the header that is current in EmployeeBudgets; the select delegates and the
        /// employee lookups read their account and employee ids from this view's Current.
        /// </summary>
        public FbqlSelect<SelectFromBase<CWABEmployeeBudget, TypeArrayOf<IFbqlJoin>.Empty>
            .Where<BqlOperand<CWABEmployeeBudget.employeeBudgetId, IBqlInt>.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>, CWABEmployeeBudget>.View CurrentEmployeeBudget;

        /// <summary>
        /// Each detail view is bound to the current budget's id, and the PXImport attribute allows
        /// spreadsheet import into that grid.
        /// </summary>
        [PXImport(typeof(CWABEmployeeBudget))]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetDeduction, TypeArrayOf<IFbqlJoin>.Empty>
            .Where<CWABEmployeeBudgetDeduction.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>, 
            CWABEmployeeBudgetDeduction>.View Deductions;

        [PXImport(typeof(CWABEmployeeBudget))]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetPayRate, TypeArrayOf<IFbqlJoin>.Empty>
            .Where<BqlOperand<CWABEmployeeBudgetPayRate.employeeBudgetId, IBqlInt>.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>,
            CWABEmployeeBudgetPayRate>.View PayRateDetail;

        [PXImport(typeof(CWABEmployeeBudget))]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetBonus, TypeArrayOf<IFbqlJoin>.Empty>
                .Where<BqlOperand<CWABEmployeeBudgetBonus.employeeBudgetId, IBqlInt>.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>,
            CWABEmployeeBudgetBonus>.View BonusDetail;

        [PXImport(typeof(CWABEmployeeBudget))]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetSalarySplit, TypeArrayOf<IFbqlJoin>.Empty>
                .Where<BqlOperand<CWABEmployeeBudgetSalarySplit.employeeBudgetId, IBqlInt>.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>,
            CWABEmployeeBudgetSalarySplit>.View SalarySplits;

        [PXImport(typeof(CWABEmployeeBudget))]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetOvertimeSplit, TypeArrayOf<IFbqlJoin>.Empty>
            .Where<BqlOperand<CWABEmployeeBudgetOvertimeSplit.employeeBudgetId, IBqlInt>.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>,
            CWABEmployeeBudgetOvertimeSplit>.View OvertimeSplits;

        [PXImport(typeof(CWABEmployeeBudget))]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetBonusSplit, TypeArrayOf<IFbqlJoin>.Empty>
                .Where<BqlOperand<CWABEmployeeBudgetBonusSplit.employeeBudgetId, IBqlInt>.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>,
            CWABEmployeeBudgetBonusSplit>.View BonusSplits;

        /// <summary>
        /// Has no filter, because it is only used to insert and update distribution detail rows;
        /// reads go through the keyed PXSelect queries further down.
        /// </summary>
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetDistributionDetail, TypeArrayOf<IFbqlJoin>.Empty>,
            CWABEmployeeBudgetDistributionDetail>.View DistributionsDetails;

        /// <summary>
        /// Single-row filter that carries the license flag; RowInserting fills it in and
        /// RowSelected of the header reads it.
        /// </summary>
        public PXFilter<CWABLicense> CWABLicense;
        #endregion
        
        /// <summary>
        /// Runs on every graph creation, so the period columns exist before any row is selected or
        /// imported.
        /// </summary>
        public CWABEmployeeBudgetMaint()
        {
            EmployeeBudgetService = new EmployeeBudgetService(this);

            // The column count comes from the master fiscal year that has the most periods, not
            // from the budget's own year, so one set of columns covers any budget year.
            var maxFinYear = GetMasterFinYear();
            // Only non-adjustment periods are counted, and only those of the current branch's
            // parent organization; a null year yields whatever the period query returns for a null
            // year.
            var periods = GetNumberOfPeriods(maxFinYear?.Year);

            GenerateColumns(periods, maxFinYear);
        }

        #region Actions
        [PXUIField(DisplayName = "Calculate", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
        [PXLookupButton]
        public virtual IEnumerable caclulateDeduction(PXAdapter adapter)
        {
            // Select goes through the deductions() delegate, so rows on accounts the user cannot
            // access are left out and are not recalculated.
            var deductions = Deductions.Select().FirstTableItems;       

            foreach (var deduction in deductions)
            {
                // The splitter receives the deduction row and this graph as context, and it may
                // return several sub-formulas for one value.
                var formulaList = Splitter.SplitFormula(deduction.Value, deduction, this).ToList();

                // Each part is parsed against the deduction row and converted to decimal; for
                // example, parts that evaluate to 100 and 25.5 store 125.5. A part that does not
                // parse throws and stops the loop, but rows earlier in the loop keep their new
                // results in the cache.
                var deductionResult = formulaList.Sum(formula => GetTargetValue(BudgetExpressionParser.Parse(formula, deduction)));

                // SetValue writes without raising field events, and MarkUpdated ensures the row is
                // saved even though no event marked it changed.
                Deductions.Cache.SetValue<CWABEmployeeBudgetDeduction.result>(deduction, deductionResult);
                Deductions.Cache.MarkUpdated(deduction);
            }

            // The calculated results are saved with the next save, and the cache is flagged
            // dirty, so the screen treats the budget as changed.
            Deductions.Cache.IsDirty = true;
            
            return adapter.Get();
        }
        #endregion
        #region Select Delegates
        /// <summary>
        /// Returns only the current budget's deductions whose deduction account is among the
        /// accounts the current user can access.
        /// </summary>
        public virtual IEnumerable deductions()
        {
            var accessedAccounts = GetAccessedAccounts().Select(account => account.AccountID);
            var accountDeductions = GetDeductions(accessedAccounts);

            return accountDeductions;
        }

        /// <summary>
        /// Hides the whole pay rate grid, by returning an empty list, when the user cannot access
        /// the budget's pay rate account; otherwise it returns all of the budget's pay rates. Any
        /// Select on PayRateDetail, including the save validation, sees the same filtered result.
        /// </summary>
        public virtual IEnumerable payRateDetail()
        {
            var accessedAccounts = GetAccessedAccounts();

            return !accessedAccounts.Any(account => account.AccountID == CurrentEmployeeBudget.Current.PayRateAccountId)
                ? (IEnumerable)new List<CWABEmployeeBudgetPayRate>()
                : SelectFrom<CWABEmployeeBudgetPayRate>
                    .Where<CWABEmployeeBudgetPayRate.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                    .View.Select(this);
        }

        /// <summary>
        /// Same rule as the pay rate grid, applied to the bonus account: if that account is not
        /// accessible, the bonus grid is empty.
        /// </summary>
        public virtual IEnumerable bonusDetail()
        {
            var accessedAccounts = GetAccessedAccounts();

            return !accessedAccounts.Any(account => account.AccountID == CurrentEmployeeBudget.Current.BonusAccountId)
                ? (IEnumerable)new List<CWABEmployeeBudgetBonus>()
                : SelectFrom<CWABEmployeeBudgetBonus>
                    .Where<CWABEmployeeBudgetBonus.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                    .View.Select(this);
        }

        /// <summary>
        /// Loads every split of the budget from the database, then drops in memory each row whose
        /// subaccount the visibility service hides; the overtime and bonus split delegates below
        /// follow the same pattern.
        /// </summary>
        public virtual IEnumerable salarySplits()
        {
            return SelectFrom<CWABEmployeeBudgetSalarySplit>
                .Where<CWABEmployeeBudgetSalarySplit.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View.Select(this).FirstTableItems
                .Where(salarySplit => SubaccountVisibilityService.IsSubVisible(salarySplit.SubaccountId, this));
        }

        public virtual IEnumerable overtimeSplits()
        {
            return SelectFrom<CWABEmployeeBudgetOvertimeSplit>
                .Where<CWABEmployeeBudgetOvertimeSplit.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View.Select(this).FirstTableItems
                .Where(overtimeSplit => SubaccountVisibilityService.IsSubVisible(overtimeSplit.SubaccountId, this));
        }

        public virtual IEnumerable bonusSplits()
        {
            return SelectFrom<CWABEmployeeBudgetBonusSplit>
                .Where<CWABEmployeeBudgetBonusSplit.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View.Select(this).FirstTableItems
                .Where(bonusSplit => SubaccountVisibilityService.IsSubVisible(bonusSplit.SubaccountId, this));
        }
        #endregion
        #region Generate columns

        /// Dynamic generation of columns for each distribution corresponding to a fiscal period in the fiscal year of employee assumption and salary splits
        private void GenerateColumns(int periods, MasterFinYear maxFinYear)
        {
            // The distribution columns belong to a cache owned by the distributions graph
            // extension, so that extension must be loaded when the constructor runs.
            var graph = this.GetExtension<CWABEmployeeBudgetMaintDistributionsExt>();

            // Period numbers are 1-based, so period i maps to the fiscal period numbered i in
            // GetFinPeriod.
            for (int i = 1; i <= periods; i++)
            {
                GenerateColumnsForEntity(typeof(CWABEmployeeBudgetDistribution), graph.CWABDistributions.Cache, "Period", maxFinYear, i);
                GenerateColumnsForEntity(typeof(CWABEmployeeBudgetSalarySplit), SalarySplits.Cache, "Split%", maxFinYear, i);
                GenerateColumnsForEntity(typeof(CWABEmployeeBudgetOvertimeSplit), OvertimeSplits.Cache, "Hours", maxFinYear, i);
            }
        }
        /// <summary>
        /// The field name is the prefix without "%" followed by the number: "Split%" and period 3
        /// give "Split3", while the display name keeps the prefix as "Split% 03".
        /// </summary>
        private void GenerateColumnsForEntity(Type entityType, PXCache entityCache, string prefix, IYear maxFinYear, int fieldNbr)
        {
            var name = string.Format("{0}{1}", prefix.Replace("%", string.Empty), fieldNbr);

            // The name is added only if missing, while the selecting handler is attached on every
            // call.
            if (!entityCache.Fields.Contains(name))
            {
                entityCache.Fields.Add(name);
            }

            FieldSelecting.AddHandler(entityType, name, (PXCache cache, PXFieldSelectingEventArgs args) => PeriodFieldSelecting(args, prefix, maxFinYear, fieldNbr));

            // Distribution "Period" columns get only the selecting handler, so this graph does not
            // write edits made in those columns to distribution details.
            if (prefix != "Period")
            {
                FieldUpdating.AddHandler(entityType, name, (PXCache cache, PXFieldUpdatingEventArgs args) => PeriodFieldUpdating(args, prefix, fieldNbr));
            }
        }
        /// <summary>
        /// Builds the column's UI state and supplies its value from the stored distribution detail;
        /// no field on the row itself holds the value.
        /// </summary>
        private void PeriodFieldSelecting(PXFieldSelectingEventArgs args, string prefix, IYear finYear, int fieldNbr)
        {
            var state = CreatePeriodFieldState(args, finYear);

            state.DisplayName = $"{prefix} {fieldNbr:00}";
            state.Enabled = true;
            state.Visible = true;
            state.Visibility = PXUIVisibility.Visible;

            args.ReturnState = state;
            // Rows that are not BaseCache get 0; a row with no detail for that period gets null,
            // which shows as an empty cell.
            args.ReturnValue = args.Row is BaseCache row ? GetDistributionDetail(row.NoteId, fieldNbr)?.Value : 0m;
        }
        /// <summary>
        /// Writes the edited period value into a distribution detail row, inserting one on first
        /// edit, then recalculates what depends on it. The prefix here is the original one, so the
        /// switch tests for "Split%" with the percent sign.
        /// </summary>
        private void PeriodFieldUpdating(PXFieldUpdatingEventArgs args, string prefix, int fieldNbr)
        {
            if (args.Row is not BaseCache detail) return;

            var distributionDetail = GetDistributionDetail(detail.NoteId, fieldNbr);
            // Negative input is clamped and anything that is not a decimal becomes zero: -5 is
            // stored as 0.
            var newValue = args.NewValue is decimal value ? Math.Max(0, value) : 0;

            if (distributionDetail != null)
            {
                UpdateDistributionDetail(newValue, distributionDetail);
            }
            else
            {
                distributionDetail = InsertDistributionDetail(detail.NoteId, newValue, fieldNbr);
            }

            switch (prefix)
            {
                // A salary split percentage changes the split's FTE and must be checked against
                // the other splits for the same period.
                case "Split%":
                    ValidateSalarySplitPercentage(distributionDetail?.RefNoteId, fieldNbr);

                    break;
                // Overtime hours recompute the split's FTE and hours first, then the budget's
                // overtime totals; the overtime amounts are recalculated after that, once the
                // totals are current.
                case "Hours" when args.Row is CWABEmployeeBudgetOvertimeSplit overtimeSplit:
                    UpdateOvertimeSplitFteHours(overtimeSplit);
                    UpdateOvertimeAmountDetails(EmployeeBudgets.Current);

                    break;
            }
        }
        /// <summary>
        /// Rechecks one period of one split: the split is found again by NoteId among the current
        /// budget's splits, its FTE is recomputed, and the validator sees only that split's details
        /// for the period. Nothing happens if no split has that NoteId.
        /// </summary>
        private void ValidateSalarySplitPercentage(Guid? refNoteId, int fieldNbr)
        {
            var salarySplit = GetSalarySplit(refNoteId); // CWABEmployeeBudgetSalarySplit

            if (salarySplit != null)
            {
                UpdateSalarySplitFte(salarySplit);

                var salaryDistributions = GetDistributionDetails(salarySplit.NoteId, fieldNbr);

                var splits = new List<CWABEmployeeBudgetSalarySplit> { salarySplit };

                EmployeeBudgetValidator.ValidateSalarySplitPeriodPercentage(salaryDistributions, splits, fieldNbr, SalarySplits.Cache);
            }
        }
        /// <summary>
        /// Uses the current budget's fiscal year and the organization of the user's current branch
        /// to find the period, so it relies on a budget being current and on that period existing.
        /// </summary>
        private CWABEmployeeBudgetDistributionDetail InsertDistributionDetail(Guid? refNoteId, decimal? newValue, int fieldNbr)
        {
            var year = EmployeeBudgets.Current.FiscalYear;

            // The organization comes from the logged-in branch, not from the budget's own
            // OrganizationId.
            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);
            var finPeriod = GetFinPeriod(fieldNbr, year, organizationId);

            var distributionDetail = CreateEmployeeBudgetDistributionDetail(finPeriod, refNoteId, newValue);

            var result = DistributionsDetails.Insert(distributionDetail);
            return result;
        }
        /// <summary>
        /// The value arrives as object and is cast to decimal?, so callers must pass a decimal or
        /// null.
        /// </summary>
        private void UpdateDistributionDetail(object argsNewValue, CWABDistributionDetailEntityBase detail)
        {
            detail.Value = (decimal?)argsNewValue;

            DistributionsDetails.Cache.Update(detail);
        }
        /// <summary>
        /// Builds a detail linked to the split by RefNoteId, stamped with the budget's fiscal year
        /// and the period id; the caller inserts it.
        /// </summary>
        private CWABEmployeeBudgetDistributionDetail CreateEmployeeBudgetDistributionDetail(FinPeriod finPeriod, Guid? refNoteId, decimal? amount)
        {
            return new CWABEmployeeBudgetDistributionDetail
            {
                RefNoteId = refNoteId,
                FiscalYear = EmployeeBudgets.Current.FiscalYear,
                FinPeriodId = finPeriod.FinPeriodID,
                Value = amount
            };
        }
        #endregion
        #region Validations
        // Prompt Salary splits with invalid Branch
        private void ValidateSplitBranch(ISubEntityBase subaccountEntity, PXCache cache)
        {
            // The employee's parent business account is compared with the branch's own business
            // account; any mismatch, including an employee that is not found, raises the warning.
            var employee = GetEmployeeBAccount(CurrentEmployeeBudget.Current.InternalEmployee);

            var branch = GetBranch(subaccountEntity.BranchId);

            if (employee?.ParentBAccountID != branch.BAccountID)
            {
                RaiseSplitBranchWarning(subaccountEntity, cache);
            }
        }
        /// <summary>
        /// Runs at save time: PayRateDetail.Select goes through the access-filtered delegate, so a
        /// pay rate account the user cannot access makes the grid look empty and this throws.
        /// </summary>
        private void ValidatePayRates()
        {
            if (!PayRateDetail.Select().HasAtLeast(1))
            {
                throw new PXException("At least one Pay Rate has to be added.");
            }

            // Date checks use GetPayRates, which reads every pay rate of the budget without the
            // access filter.
            var payRates = GetPayRates().ToList();
            var cache = PayRateDetail.Cache;

            // The overlap check across all rates runs first, then each row's start and end order
            // is checked.
            EmployeeBudgetValidator.ValidatePayRateDates(payRates, cache);
            payRates.ForEach(payRate => EmployeeBudgetValidator.ValidateDateOrder(payRate, cache));
        }
        private void ValidateBonus(CWABEmployeeBudget budget)
        {
            ValidateAccountBonus(budget);
            ValidateGridBonus(budget);
        }
        /// <summary>
        /// A bonus account requires at least one bonus row visible through the access-filtered
        /// bonusDetail delegate.
        /// </summary>
        private void ValidateAccountBonus(CWABEmployeeBudget budget)
        {
            if (budget.BonusAccountId.HasValue && !BonusDetail.Select().HasAtLeast(1))
            {
                throw new PXException("At least one Bonus has to be added.");
            }
        }
        /// <summary>
        /// The reverse rule: bonus rows without a bonus account fail with the "cannot be empty"
        /// persisting error on the account field; then bonus dates are checked across rows and
        /// within each row.
        /// </summary>
        private void ValidateGridBonus(CWABEmployeeBudget budget)
        {
            if (!budget.BonusAccountId.HasValue && BonusDetail.Select().HasAtLeast(1))
            {
                throw new PXRowPersistingException(typeof(CWABEmployeeBudget.bonusAccountId).Name, null, 
                    "'{0}' cannot be empty.", typeof(CWABEmployeeBudget.bonusAccountId).Name);
            }

            var bonuses = GetBonus().ToList();
            var cache = BonusDetail.Cache;
            
            EmployeeBudgetValidator.ValidateBonusDates(bonuses, cache);

            bonuses.ForEach(bonus => EmployeeBudgetValidator.ValidateDateOrder(bonus, cache));
        }
        /// <summary>
        /// Salary splits are validated before bonus splits; overtime splits are not validated here.
        /// </summary>
        private void ValidateSubaccounts()
        {
            ValidateSalarySplits();
            ValidateBonusSplits();
        }
        private void ValidateSalarySplits()
        {
            // Reads every salary split directly, without the subaccount visibility filter, so
            // hidden splits still count toward the totals.
            var salarySplits = GetSalarySplits().ToList();

            // Remaining amounts are recomputed first, because the expected split amount check
            // compares the splits against the refreshed header.
            EmployeeBudgets.Current = EmployeeBudgetService.UpdateRemainingAmounts(EmployeeBudgets.Current);

            EmployeeBudgetValidator.VerifyExpectedSalarySplitAmount(salarySplits, EmployeeBudgets.Current, EmployeeBudgets.Cache);
            salarySplits.ForEach(VerifySalarySplitFte);
            
            ValidateSalarySplitPercentage(salarySplits);

            // Update pushes the recalculated header back through the cache, which raises its
            // update events.
            EmployeeBudgets.Update(EmployeeBudgets.Current);     
        }
        /// <summary>
        /// Checks each period of the budget's fiscal year in turn; for each period the list holds
        /// one detail per split, or null where a split has no value for that period.
        /// </summary>
        private void ValidateSalarySplitPercentage(List<CWABEmployeeBudgetSalarySplit> salarySplits)
        {
            var periods = GetNumberOfPeriods(EmployeeBudgets.Current?.FiscalYear);
            var cache = SalarySplits.Cache;

            // Example: a 12-period year calls the validator 12 times, each time with every split's
            // detail for that period number.
            for (int fieldNbr = 1; fieldNbr <= periods; fieldNbr++)
            {
                var salaryDistributions = salarySplits.Select(split => GetDistributionDetail(split.NoteId, fieldNbr));

                EmployeeBudgetValidator.ValidateSalarySplitPeriodPercentage(salaryDistributions, salarySplits, fieldNbr, cache);
            }
        }
        /// <summary>
        /// Bonus split dates are checked across the rows, then the bonus split percentages.
        /// </summary>
        private void ValidateBonusSplits()
        {
            var bonusSplits = GetBonusSplits().ToList();

            EmployeeBudgetValidator.ValidateSubaccountSplitDates(bonusSplits.Cast<ISubDateEntityBase>().ToList(), BonusSplits.Cache);
            EmployeeBudgetValidator.ValidateBonusSplitPercentage(bonusSplits, BonusSplits.Cache);
                   
        }
        #endregion
        #region Update Values
        // Whenever a user Imports data for BAC spreadsheet Salary Splits, we will update their corresponding FTE amount
        private void UpdateSalarySplitsFte()
        {
            // Recomputes FTE for every salary split of the budget, including rows the visibility
            // filter hides.
            var salarySplits = GetSalarySplits().ToList();

            salarySplits.ForEach(UpdateSalarySplitFte);
        }
        /// <summary>
        /// The service returns the recalculated header, which replaces Current; the remaining
        /// fields are then written with SetValue so no further field events fire.
        /// </summary>
        private void UpdateRemainingAmounts()
        {
            EmployeeBudgets.Current = EmployeeBudgetService.UpdateRemainingAmounts(EmployeeBudgets.Current);

            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.remainingHours>(EmployeeBudgets.Current, EmployeeBudgets.Current.RemainingHours);
            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.remainingFte>(EmployeeBudgets.Current, EmployeeBudgets.Current.RemainingFte);
        }
        /// <summary>
        /// Converts an FTE share into hours for the year and rounds to whole hours: 0.5 FTE with
        /// 2080 hours per year gives 1040.
        /// </summary>
        private int CalculateSalarySplitHours(decimal? splitHours, int hoursPerYear)
        {
            return DecimalHelper.Round(splitHours * hoursPerYear);
        }
        /// <summary>
        /// The status is read before the change because SetValue neither raises events nor changes
        /// the status. A row that was unchanged is marked Updated so it is saved, while inserted
        /// rows keep the Inserted status.
        /// </summary>
        private void UpdateSalarySplitFte(CWABEmployeeBudgetSalarySplit salarySplit)
        {
            var status = SalarySplits.Cache.GetStatus(salarySplit);

            salarySplit = EmployeeBudgetService.UpdateSalarySplitFte(salarySplit, EmployeeBudgets.Current);

            SalarySplits.Cache.SetValue<CWABEmployeeBudgetSalarySplit.fteAmount>(salarySplit, salarySplit.FteAmount);
            SalarySplits.Cache.SetValue<CWABEmployeeBudgetSalarySplit.hours>(salarySplit, salarySplit.Hours);

            if (status == PXEntryStatus.Notchanged)
            {
                SalarySplits.Cache.SetStatus(salarySplit, PXEntryStatus.Updated);
            }

            // After recalculation the split is checked against the expected FTE, which attaches a
            // row error if it is exceeded.
            VerifySalarySplitFte(salarySplit);
        }
        /// <summary>
        /// Same pattern as the salary split: recompute hours and FTE, flag an unchanged row as
        /// Updated, then refresh the header's overtime totals.
        /// </summary>
        private void UpdateOvertimeSplitFteHours(CWABEmployeeBudgetOvertimeSplit overtimeSplit)
        {
            var status = OvertimeSplits.Cache.GetStatus(overtimeSplit);

            overtimeSplit = EmployeeBudgetService.UpdateOvertimeSplitFteHours(overtimeSplit, EmployeeBudgets.Current);

            OvertimeSplits.Cache.SetValue<CWABEmployeeBudgetOvertimeSplit.hours>(overtimeSplit, overtimeSplit.Hours);
            OvertimeSplits.Cache.SetValue<CWABEmployeeBudgetOvertimeSplit.fteAmount>(overtimeSplit, overtimeSplit.FteAmount);

            if (status == PXEntryStatus.Notchanged)
            {
                OvertimeSplits.Cache.SetStatus(overtimeSplit, PXEntryStatus.Updated);
            }

            UpdateEmployeeBudgetOvertimeTotals(this.EmployeeBudgets.Current);
        }
        /// <summary>
        /// Writes the recomputed overtime FTE and hours totals onto the header without raising
        /// events.
        /// </summary>
        private void UpdateEmployeeBudgetOvertimeTotals(CWABEmployeeBudget employeeBudget)
        {
            employeeBudget = EmployeeBudgetService.UpdateOvertimeTotalAmounts(employeeBudget);

            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.totalOvertimeFte>(employeeBudget, employeeBudget.TotalOvertimeFte);
            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.totalOvertimeHours>(employeeBudget, employeeBudget.TotalOvertimeHours);
        }
        /// <summary>
        /// Both values pass through DecimalHelper.Round with two places before being compared, and
        /// the row error is attached to the FTE field.
        /// </summary>
        private void VerifySalarySplitFte(CWABEmployeeBudgetSalarySplit salarySplit)
        {
            if (DecimalHelper.Round(salarySplit.FteAmount, 2) > DecimalHelper.Round(EmployeeBudgets.Current.ExpectedFte, 2))
            {
                SalarySplits.Cache.RaiseException<CWABEmployeeBudgetSalarySplit.fteAmount>(salarySplit, "FTE cannot exceed the Expected FTE.", salarySplit.FteAmount, PXErrorLevel.RowError);
            }
        }
        /// <summary>
        /// The service recalculates the total salary and only that field is copied back into the
        /// cache.
        /// </summary>
        private void UpdateTotalSalary(CWABEmployeeBudget budget)
        {
            budget = EmployeeBudgetService.UpdateTotalSalary(budget);

            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.totalSalary>(budget, budget.TotalSalary);
        }
        private void UpdateTotalBonus(CWABEmployeeBudget budget)
        {
            budget = EmployeeBudgetService.UpdateTotalBonus(budget);

            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.totalBonus>(budget, budget.TotalBonus);
        }
        /// <summary>
        /// The expected hours and FTE are recomputed for the budget's fiscal year, taken from the
        /// current header.
        /// </summary>
        private void UpdateExpectedAmounts(CWABEmployeeBudget budget)
        {
            budget = EmployeeBudgetService.UpdateExpectedAmounts(budget, EmployeeBudgets.Current?.FiscalYear);

            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.expectedHours>(budget, budget.ExpectedHours);
            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.expectedFte>(budget, budget.ExpectedFte);
        }
        /// <summary>
        /// Recalculates a pay rate's FTE and per-tier salary from the budget and marks an unchanged
        /// row as Updated so the new values are saved.
        /// </summary>
        private void UpdateAmountDetails(CWABEmployeeBudgetPayRate payRate, CWABEmployeeBudget budget)
        {
            var status = PayRateDetail.Cache.GetStatus(payRate);

            payRate = EmployeeBudgetService.UpdateAmountDetails(payRate, budget);

            PayRateDetail.Cache.SetValue<CWABEmployeeBudgetPayRate.fteAmount>(payRate, payRate.FteAmount);
            PayRateDetail.Cache.SetValue<CWABEmployeeBudgetPayRate.salaryPerTier>(payRate, payRate.SalaryPerTier);

            if (status == PXEntryStatus.Notchanged)
            {
                PayRateDetail.Cache.SetStatus(payRate, PXEntryStatus.Updated);
            }
        }
        private void UpdateOvertimeAmountDetails(CWABEmployeeBudget budget)
        {
            budget = EmployeeBudgetService.UpdateOvertimeAmountDetails(budget);

            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.overtimeAnnualAmount>(budget, budget.OvertimeAnnualAmount);
            EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.totalIncomeAmount>(budget, budget.TotalIncomeAmount);
        }
        /// <summary>
        /// Raising FieldUpdated on the hourly amount reruns the handler that recalculates each
        /// row's annual amount from the current year's hours; SelectMain goes through the
        /// access-filtered delegate.
        /// </summary>
        private void UpdatePayRateDetails()
        {
            var detailRows = PayRateDetail.SelectMain();

            detailRows.ForEach(detail =>
                PayRateDetail.Cache.RaiseFieldUpdated<CWABEmployeeBudgetPayRate.hourlyAmount>(detail, null));
        }
        /// <summary>
        /// Only an explicit zero fails: a null FTE or a null budget passes, and 0 raises the
        /// persisting error on the contracted FTE field.
        /// </summary>
        private void ValidateContractedFte(CWABEmployeeBudget budget)
        {
            if (budget?.ContractedFte == 0m)
            {
                throw new PXRowPersistingException(typeof(CWABEmployeeBudget.contractedFte).Name, null, 
                    "'{0}' cannot be empty.", typeof(CWABEmployeeBudget.contractedFte).Name);
            }
        }
        #endregion
        #region Field Availability
        /// <summary>
        /// The argument is true for hourly budgets: the hourly amount is editable and the annual
        /// amount locked, and for salaried budgets it is the other way round. The overtime grid and
        /// the overtime header fields follow the same flag.
        /// </summary>
        private void SetFieldsAvailability(bool isAvailable)
        {
            OvertimeSplits.AllowSelect = isAvailable;

            PXUIFieldAttribute.SetEnabled<CWABEmployeeBudgetPayRate.hourlyAmount>(PayRateDetail.Cache, null, isAvailable);
            PXUIFieldAttribute.SetEnabled<CWABEmployeeBudgetPayRate.annualAmount>(PayRateDetail.Cache, null, !isAvailable);

            PXUIFieldAttribute.SetVisible<CWABEmployeeBudget.overtimeAccountId>(EmployeeBudgets.Cache, null, isAvailable);
            PXUIFieldAttribute.SetVisible<CWABEmployeeBudget.totalOvertimeFte>(EmployeeBudgets.Cache, null, isAvailable);
            PXUIFieldAttribute.SetVisible<CWABEmployeeBudget.totalOvertimeHours>(EmployeeBudgets.Cache, null, isAvailable);

            SetOvertimeFieldsVisibility(isAvailable);
        }
        /// <summary>
        /// The overtime amount fields are shown only for hourly budgets and only when no overtime
        /// account is set or that account is accessible to the user.
        /// </summary>
        private void SetOvertimeFieldsVisibility(bool isAvailableByDefault)
        {
            var accessedAccounts = GetAccessedAccounts().Select(account => account.AccountID);

            var isVisible = isAvailableByDefault
                            && (!EmployeeBudgets.Current.OvertimeAccountId.HasValue
                                || EmployeeBudgets.Current.OvertimeAccountId.IsIn(accessedAccounts));

            PXUIFieldAttribute.SetVisible<CWABEmployeeBudget.overtimeHourlyAmount>(EmployeeBudgets.Cache, null, isVisible);
            PXUIFieldAttribute.SetVisible<CWABEmployeeBudget.overtimeAnnualAmount>(EmployeeBudgets.Cache, null, isVisible);
        }
        #endregion
        #region Update Descriptions
        /// <summary>
        /// Copies the description of the deduction's account onto the row, or null if the account
        /// is not found, without raising events.
        /// </summary>
        private void UpdateAccountDescription(CWABEmployeeBudgetDeduction deduction)
        {
            var description = GetAccount(deduction.DeductionAccount)?.Description;

            Deductions.Cache.SetValue<CWABEmployeeBudgetDeduction.description>(deduction, description);
        }
        #endregion

        #region Calculators

        /// <summary>
        /// Annual amount is the hourly rate times the hours set for the fiscal year: 25 an hour
        /// with 2080 hours gives 52000. A year without a hours setup row counts as 0 hours, so the
        /// result is 0.
        /// </summary>
        private decimal? CalculateNewAnnualAmount(CWABEmployeeBudgetPayRate payRate, string fiscalYear)
        {
            var hoursPerYear = GetHoursPerYear(fiscalYear)?.Hours ?? 0;

            return payRate?.HourlyAmount * hoursPerYear;
        }
        #endregion
        #region Utility Methods

        /// <summary>
        /// Import uses this to spot period columns: "Split" matches the "Split1".."SplitN" names
        /// because "%" was removed when the columns were built. Views other than the two split
        /// grids get an empty prefix and are not converted.
        /// </summary>
        private string GetPeriodPrefix(string viewName)
        {
            switch (viewName)
            {
                case nameof(SalarySplits):
                    return "Split";
                case nameof(OvertimeSplits):
                    return "Hours";
                default:
                    return string.Empty;
            }
        }
        #endregion
        #region Get Selects
        /// <summary>
        /// Reads the hours setup row for the year, or null if there is none.
        /// </summary>
        private CWABHoursPerYear GetHoursPerYear(string year)
        {
            return PXSelect<CWABHoursPerYear,
                    Where<CWABHoursPerYear.year, Equal<Required<CWABHoursPerYear.year>>>>
                .Select(this, year);
        }
        private Account GetAccount(int? accountId)
        {
            return SelectFrom<Account>
                    .Where<Account.accountID.IsEqual<P.AsInt>>
                    .View.Select(this, accountId);
        }
        /// <summary>
        /// The field name is taken from the salary split type, and the same name is used for the
        /// overtime and bonus split caches as well; it is raised at warning level.
        /// </summary>
        private void RaiseSplitBranchWarning(ISubEntityBase subaccountEntity, PXCache cache)
        {
            var fieldName = typeof(CWABEmployeeBudgetSalarySplit.branchId).Name;

            cache.RaiseException(fieldName, subaccountEntity, "Selected branch doesn't correspondent to Branch applied for this Employee.", subaccountEntity?.BranchId, PXErrorLevel.Warning);
        }
        private IEnumerable<CWABEmployeeBudgetPayRate> GetPayRates()
        {
            return SelectFrom<CWABEmployeeBudgetPayRate>
                .Where<CWABEmployeeBudgetPayRate.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View.Select(this).FirstTableItems;
        }
        private CWABEmployeeBudgetSalarySplit GetSalarySplit(Guid? noteId)
        {
            return GetSalarySplits().FirstOrDefault(split => split.NoteId == noteId);
        }
        private IEnumerable<CWABEmployeeBudgetSalarySplit> GetSalarySplits()
        {
            return SelectFrom<CWABEmployeeBudgetSalarySplit>
                .Where<CWABEmployeeBudgetSalarySplit.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View.Select(this).FirstTableItems;
        }
        private IEnumerable<CWABEmployeeBudgetBonusSplit> GetBonusSplits()
        {
            return SelectFrom<CWABEmployeeBudgetBonusSplit>
                .Where<CWABEmployeeBudgetBonusSplit.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View.Select(this).FirstTableItems;
        }
        private IEnumerable<CWABEmployeeBudgetBonus> GetBonus()
        {
            return SelectFrom<CWABEmployeeBudgetBonus>
                .Where<CWABEmployeeBudgetBonus.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View.Select(this).FirstTableItems;
        }
        /// <summary>
        /// Returns every period of the year for the current branch's organization, adjustment
        /// periods included, ordered by period id.
        /// </summary>
        private IEnumerable<FinPeriod> GetFinPeriods(string year)
        {
            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

            return PXSelect<FinPeriod,
                    Where<FinPeriod.finYear, Equal<Required<FinPeriod.finYear>>,
                        And<FinPeriod.organizationID, Equal<Required<FinPeriod.organizationID>>>>,
                    OrderBy<Asc<FinPeriod.finPeriodID>>>
                .Select(this, year, organizationId)
                .FirstTableItems;
        }
        /// <summary>
        /// Finds the detail for one split and one period column: the column number is mapped to a
        /// period of the current budget's fiscal year, and the detail is looked up by RefNoteId and
        /// period id.
        /// </summary>
        private CWABEmployeeBudgetDistributionDetail GetDistributionDetail(Guid? refNoteId, int fieldNbr)
        {
            var finPeriod = GetFinPeriod(fieldNbr);
            var finPeriodId = finPeriod?.FinPeriodID;

            return PXSelect<CWABEmployeeBudgetDistributionDetail,
                    Where<CWABDistributionDetailEntityBase.refNoteId, Equal<Required<CWABDistributionDetailEntityBase.refNoteId>>,
                        And<CWABDistributionDetailEntityBase.finPeriodId, Equal<Required<CWABDistributionDetailEntityBase.finPeriodId>>>>>
                .Select(this, refNoteId, finPeriodId);
        }
        /// <summary>
        /// Same lookup as GetDistributionDetail, but it returns the matching rows as a sequence for
        /// the validator.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetDistributionDetail> GetDistributionDetails(Guid? refNoteId, int fieldNbr)
        {
            var finPeriodId = GetFinPeriod(fieldNbr)?.FinPeriodID;

            return PXSelect<CWABEmployeeBudgetDistributionDetail,
                    Where<CWABDistributionDetailEntityBase.refNoteId, Equal<Required<CWABDistributionDetailEntityBase.refNoteId>>,
                        And<CWABDistributionDetailEntityBase.finPeriodId, Equal<Required<CWABDistributionDetailEntityBase.finPeriodId>>>>>
                .Select(this, refNoteId, finPeriodId).FirstTableItems;
        }
        /// <summary>
        /// Resolves the period from the current budget's year and the user's branch organization,
        /// so it needs EmployeeBudgets.Current to be set.
        /// </summary>
        private FinPeriod GetFinPeriod(int fieldNbr)
        {
            var year = EmployeeBudgets.Current.FiscalYear;

            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

            var fiscalPeriod = GetFinPeriod(fieldNbr, year, organizationId);

            return fiscalPeriod;
        }
        /// <summary>
        /// Matches the period number as a two-digit string, so column 3 looks for period "03"; the
        /// first match by period id is returned.
        /// </summary>
        private FinPeriod GetFinPeriod(int fieldNbr, string year, int? organizationId)
        {
            return SelectFrom<FinPeriod>
                .Where<FinPeriod.finYear.IsEqual<P.AsString>
                    .And<FinPeriod.periodNbr.IsEqual<P.AsString>>
                    .And<FinPeriod.organizationID.IsEqual<P.AsInt>>>
                .OrderBy<FinPeriod.finPeriodID.Asc>
                .View.Select(this, year, fieldNbr.ToString("00"), organizationId);
        }
        private BAccount GetEmployeeBAccount(int? bAccountId)
        {
            return SelectFrom<BAccount>
                    .Where<BAccount.bAccountID.IsEqual<P.AsInt>>
                    .View.Select(this, bAccountId);
        }
        private Branch GetBranch(int? branchId)
        {
            return SelectFrom<Branch>
                    .Where<Branch.branchID.IsEqual<P.AsInt>>
                    .View.Select(this, branchId);
        }
        private Branch GetEmployeeBranchByAccountId(int? bAccountId)
        {
            return SelectFrom<Branch>
                    .Where<Branch.bAccountID.IsEqual<P.AsInt>>
                    .View.Select(this, bAccountId);
        }
        /// <summary>
        /// The account ids are passed as an array to the IsIn parameter, so only deductions on
        /// those accounts are returned.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetDeduction> GetDeductions(IEnumerable<int?> accessedAccounts)
        {
            return SelectFrom<CWABEmployeeBudgetDeduction>
                    .Where<CWABEmployeeBudgetDeduction.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>
                        .And<CWABEmployeeBudgetDeduction.deductionAccount.IsIn<P.AsInt>>>
                .View.Select(this, accessedAccounts.ToArray())
                .FirstTableItems;
        }
        /// <summary>
        /// Always throws, which stops the save of a duplicate budget.
        /// </summary>
        private static void RaiseUniqueException()
        {
            throw new PXException("Employee Subledger Budget already exists.");
        }
        // Get Fiscal Year with bigger periods
        public MasterFinYear GetMasterFinYear()
        {
            // Because of the descending sort, the first row returned is the year with the most
            // periods.
            return SelectFrom<MasterFinYear>
                .OrderBy<MasterFinYear.finPeriods.Desc>
                .View.Select(this);
        }
        /// <summary>
        /// The Match clause limits accounts to those the current user's restriction groups allow;
        /// all the grid and field visibility rules in this graph use this list.
        /// </summary>
        public IEnumerable<Account> GetAccessedAccounts()
        {
            return SelectFrom<Account>
                .Where<Match<Current<AccessInfo.userName>>>
                .View.Select(this)
                .FirstTableItems;
        }
        /// <summary>
        /// Counts only regular periods: a year with 12 regular periods and one adjustment period
        /// gives 12 columns.
        /// </summary>
        public int GetNumberOfPeriods(string year)
        {
            var finPeriods = GetFinPeriods(year);

            return finPeriods.Count(finPeriod => finPeriod.IsAdjustment == false);
        }
        #endregion
        #region Helper Methods

        /// <summary>
        /// Converts the parser result through its text form: "12.5" gives 12.5, while null or
        /// non-numeric text throws an Exception.
        /// </summary>
        private static decimal GetTargetValue(object valueResult)
        {
            bool valid = decimal.TryParse(valueResult?.ToString(), out var result);
            if (!valid)
            {
                throw new Exception("Cannot parse Deduction value");
            }

            return result;
        }

        /// <summary>
        /// Creates a decimal state with two decimals and no bounds beyond the decimal range; the
        /// state name is "Period" followed by the year's period count.
        /// </summary>
        private static PXDecimalState CreatePeriodFieldState(PXFieldSelectingEventArgs args, IYear finYear)
        {
            return (PXDecimalState)PXDecimalState.CreateInstance(args.ReturnState, 
                2, 
                "Period" + finYear.FinPeriods, 
                false, 
                0, 
                decimal.MinValue, 
                decimal.MaxValue);
        }
        #endregion
        #region Integrated Card

        /// <summary>
        /// The license is checked only when the filter row is inserted without a value, so the
        /// result is reused for the rest of the graph's life.
        /// </summary>
        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            var row = args.Row;
            if (row == null) return;

            if(row.IsLicensed == null)
            {
                CWABLicenseHelper cwabLicenseHelper = new CWABLicenseHelper(null, null);
                row.IsLicensed = cwabLicenseHelper.IsTheLicenseValid();
            }
        }
        #endregion

        /// <summary>
        /// Deletes skip validation. The checks run in a fixed order and the first one that throws
        /// stops the save; VerifyGraphErrors runs last so that errors raised on caches by the
        /// earlier checks also block the save.
        /// </summary>
        protected virtual void _(Events.RowPersisting<CWABEmployeeBudget> args)
        {
            var row = args.Row;
            if(row == null || args.Operation == PXDBOperation.Delete) return;

            ValidateContractedFte(row);
            ValidateBudgetExists(row);
            ValidatePayRates();           
            ValidateBonus(row);
            ValidateSubaccounts();
            EmployeeBudgetValidator.VerifyGraphErrors(this);           
        }

        /// <summary>
        /// Salaried budgets save pay rates without the required check on the hourly amount, since
        /// that field is not entered for them.
        /// </summary>
        protected virtual void _(Events.RowPersisting<CWABEmployeeBudgetPayRate> args)
        {
            var row = args.Row;
            if(row == null || args.Operation == PXDBOperation.Delete) return;

            if(EmployeeBudgets.Current.EmploymentType == nameof(EmploymentType.Salary))
                PXDefaultAttribute.SetPersistingCheck<CWABEmployeeBudgetPayRate.hourlyAmount>(args.Cache, args.Row, PXPersistingCheck.Nothing);
        }

        /// <summary>
        /// A detail that was never given a value is saved as 0 rather than null.
        /// </summary>
        protected virtual void _(Events.RowPersisting<CWABEmployeeBudgetDistributionDetail> args)
        {
            var row = args.Row;
            if (row != null && row.Value == null)
            {
                row.Value = 0m;
            }
        }

        /// <summary>
        /// Runs on every refresh of the header and locks or unlocks all of the budget's views
        /// according to the license flag.
        /// </summary>
        protected virtual void _(Events.RowSelected<CWABEmployeeBudget> args)
        {
            var row = args.Row;
            if(row == null) return;

            // Relies on the license filter having a current row with IsLicensed set, which the
            // RowInserting handler provides.
            var isLicensed = CWABLicense.Current.IsLicensed.Value;

            CWABViewHelper.SetViewListAllowInsertUpdateDelete(new List<PXView>
            {
                EmployeeBudgets.View, 
                PayRateDetail.View, 
                BonusDetail.View,
                Deductions.View, 
                CurrentEmployeeBudget.View, 
                SalarySplits.View, 
                OvertimeSplits.View, 
                BonusSplits.View,
            }, isLicensed);

            CaclulateDeduction.SetEnabled(isLicensed);

            // Without a license the header totals and field states are not refreshed.
            if (!isLicensed) return;

            if (row != null)
            {
                // The bonus and overtime totals are recomputed on every refresh, so they stay
                // current even when no event changed them.
                UpdateTotalBonus(row);
            
                var isHourly = row.EmploymentType == nameof(EmploymentType.Hourly);

                SetFieldsAvailability(isHourly);
                UpdateEmployeeBudgetOvertimeTotals(row);

                var status = args.Cache.GetStatus(row);
                // Calculate needs a saved budget, so it is disabled while the header is still in
                // Inserted status.
                var isNotNew = status != PXEntryStatus.Inserted;

                CaclulateDeduction.SetEnabled(isNotNew);
            }
        }
        
        /// <summary>
        /// The branch warning is shown only when both the split's branch and the budget's employee
        /// are set; the overtime and bonus split handlers below do the same.
        /// </summary>
        protected virtual void _(Events.RowSelected<CWABEmployeeBudgetSalarySplit> args)
        {
            if (args.Row?.BranchId != null && EmployeeBudgets.Current.InternalEmployee != null)
            {
                ValidateSplitBranch(args.Row, args.Cache);
            }
        }

        protected virtual void _(Events.RowSelected<CWABEmployeeBudgetOvertimeSplit> args)
        {
            var row = args.Row;
            if (row is {BranchId: not null} && EmployeeBudgets.Current.InternalEmployee != null)
            {
                ValidateSplitBranch(row, args.Cache);
            }
        }

        protected virtual void _(Events.RowSelected<CWABEmployeeBudgetBonusSplit> args)
        {
            var row = args.Row;
            if (row is {BranchId: not null} && EmployeeBudgets.Current.InternalEmployee != null)
            {
                ValidateSplitBranch(row, args.Cache);
            }
        }
        
        /// <summary>
        /// Refreshes the description from the account on every display of a row with an account.
        /// </summary>
        protected virtual void _(Events.RowSelected<CWABEmployeeBudgetDeduction> args)
        {
            if (args.Row?.DeductionAccount != null)
            {
                UpdateAccountDescription(args.Row);
            }
        }

        /// <summary>
        /// The overtime grid is shown only for hourly employment; this handler does not null-check
        /// the row.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudget, CWABEmployeeBudget.employmentType> args)
        {
            var row = args.Row;

            var allowSelect = row.EmploymentType == nameof(EmploymentType.Hourly);
            OvertimeSplits.AllowSelect = allowSelect;
        }

        /// <summary>
        /// Derives the budget's organization and branch from the branch whose business account is
        /// the employee's parent account; if none is found both become null.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudget, CWABEmployeeBudget.internalEmployee> args)
        {
            var row = args.Row;
            if (row != null)
            {
                var employee = GetEmployeeBAccount(CurrentEmployeeBudget.Current.InternalEmployee);
                var branch = GetEmployeeBranchByAccountId(employee?.ParentBAccountID);

                row.OrganizationId = branch?.OrganizationID;
                row.BranchId = branch?.BranchID;
            }
        }
        
        /// <summary>
        /// A new fiscal year changes the hours per year, so every salary split's hours are
        /// recomputed from its FTE. Each Update raises the salary split events, which refresh the
        /// remaining amounts.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudget.fiscalYear> args)
        {
            if (args.Row is CWABEmployeeBudget row && EmployeeBudgets.Current != null)
            {
                var hoursPerYear = GetHoursPerYear(EmployeeBudgets.Current.FiscalYear)?.Hours ?? 0;

                foreach (var salarySplit in SalarySplits.Select().FirstTableItems)
                {
                    salarySplit.Hours = CalculateSalarySplitHours(salarySplit.FteAmount, hoursPerYear);

                    SalarySplits.Update(salarySplit);
                }

                // Raising contractedFte FieldUpdated reruns the whole FTE-based recalculation for
                // the new year.
                EmployeeBudgets.Cache.RaiseFieldUpdated<CWABEmployeeBudget.contractedFte>(row, null);

                // Hourly budgets also need their annual amounts recomputed with the new year's
                // hours.
                if (row.EmploymentType == nameof(EmploymentType.Hourly))
                {
                    UpdatePayRateDetails();
                }
            }
        }

        /// <summary>
        /// Changing the subaccount resets the description to its default so it follows the new
        /// subaccount.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetSalarySplit, CWABEmployeeBudgetSalarySplit.subaccountId> args)
        {
            var row = args.Row;
            args.Cache.SetDefaultExt<CWABEmployeeBudgetSalarySplit.description>(row);
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetOvertimeSplit, CWABEmployeeBudgetOvertimeSplit.subaccountId> args)
        {
            args.Cache.SetDefaultExt<CWABEmployeeBudgetOvertimeSplit.description>(args.Row);
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonusSplit, CWABEmployeeBudgetBonusSplit.subaccountId> args)
        {
            args.Cache.SetDefaultExt<CWABEmployeeBudgetBonusSplit.description>(args.Row);
        }

        /// <summary>
        /// A pay rate date change can change the expected hours and FTE, so those are recomputed
        /// first and then every salary split's FTE.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetPayRate, CWABEmployeeBudgetPayRate.startDate> args)
        {
            var row = args.Row;
            if (row != null)
            {
                EmployeeBudgetValidator.ValidateDateOrder(row, args.Cache);
                UpdateExpectedAmounts(EmployeeBudgets.Current);

                UpdateSalarySplitsFte();
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetPayRate, CWABEmployeeBudgetPayRate.endDate> args)
        {
            var row = args.Row;
            if (row != null)
            {
                EmployeeBudgetValidator.ValidateDateOrder(row, args.Cache);
                UpdateExpectedAmounts(EmployeeBudgets.Current);

                UpdateSalarySplitsFte();
            }
        }

        /// <summary>
        /// Bonus split dates are checked only for start-before-end order here; the cross-row checks
        /// run at save time.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonusSplit, CWABEmployeeBudgetBonusSplit.startDate> args)
        {
            var row = args.Row;
            if (row != null)
                EmployeeBudgetValidator.ValidateDateOrder(row, args.Cache);
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonusSplit, CWABEmployeeBudgetBonusSplit.endDate> args)
        {
            var row = args.Row;
            if (row != null)
                EmployeeBudgetValidator.ValidateDateOrder(row, args.Cache);
        }

        /// <summary>
        /// SetValue writes the annual amount without raising events, so this does not trigger a
        /// further recalculation.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetPayRate, CWABEmployeeBudgetPayRate.hourlyAmount> args)
        {
            var row = args.Row;
            if (row != null)
            {
                var annualAmount = CalculateNewAnnualAmount(row, EmployeeBudgets.Current?.FiscalYear);
                PayRateDetail.Cache.SetValue<CWABEmployeeBudgetPayRate.annualAmount>(row, annualAmount);
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonus, CWABEmployeeBudgetBonus.startDate> args)
        {
            var row = args.Row;
            if (row != null)
                EmployeeBudgetValidator.ValidateDateOrder(row, args.Cache);
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonus, CWABEmployeeBudgetBonus.endDate> args)
        {
            var row = args.Row;
            if (row != null)
                EmployeeBudgetValidator.ValidateDateOrder(row, args.Cache);
        }

        /// <summary>
        /// Recalculates in sequence: expected amounts, each pay rate's amounts, total salary,
        /// overtime amounts, then salary split FTE. Later steps read values written by earlier
        /// ones.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudget, CWABEmployeeBudget.contractedFte> args)
        {
            var budget = args.Row;
            if (budget != null)
            {
                UpdateExpectedAmounts(budget);

                var payRates = GetPayRates().ToList();
                payRates.ForEach(payRate => UpdateAmountDetails(payRate, budget));
                
                UpdateTotalSalary(budget);
                UpdateOvertimeAmountDetails(budget);

                UpdateSalarySplitsFte();
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudget, CWABEmployeeBudget.overtimeHourlyAmount> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateOvertimeAmountDetails(row);
            }
        }

        /// <summary>
        /// Removing a bonus changes the total income figure, so the overtime and income amounts on
        /// the header are recomputed.
        /// </summary>
        protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetBonus> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateOvertimeAmountDetails(EmployeeBudgets.Current);
            }
        }

        protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetOvertimeSplit> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateOvertimeAmountDetails(EmployeeBudgets.Current);
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetDeduction, CWABEmployeeBudgetDeduction.deductionAccount> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateAccountDescription(row);
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonus, CWABEmployeeBudgetBonus.annualAmount> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateTotalBonus(EmployeeBudgets.Current);
            }
        }

        /// <summary>
        /// Any pay rate change recomputes that rate's amounts and then the header's expected
        /// amounts, total salary and overtime amounts.
        /// </summary>
        protected virtual void _(Events.RowUpdated<CWABEmployeeBudgetPayRate> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateAmountDetails(row, EmployeeBudgets.Current);
                UpdateExpectedAmounts(EmployeeBudgets.Current);

                UpdateTotalSalary(EmployeeBudgets.Current);
                UpdateOvertimeAmountDetails(EmployeeBudgets.Current);
            }
        }

        protected virtual void _(Events.RowUpdated<CWABEmployeeBudgetBonus> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateOvertimeAmountDetails(EmployeeBudgets.Current);
            }
        }

        protected virtual void _(Events.RowUpdated<CWABEmployeeBudgetOvertimeSplit> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateOvertimeAmountDetails(EmployeeBudgets.Current);
            }
        }

        /// <summary>
        /// Changing or deleting a salary split changes how much of the expected hours and FTE is
        /// left unassigned.
        /// </summary>
        protected virtual void _(Events.RowUpdated<CWABEmployeeBudgetSalarySplit> args)
        {
            var row = args.Row;
            if (row != null)
                UpdateRemainingAmounts();
        }

        /// <summary>
        /// On delete the removed rate is still recalculated, then the expected amounts; the total
        /// salary is not recomputed here.
        /// </summary>
        protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetPayRate> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateAmountDetails(row, EmployeeBudgets.Current);
                UpdateExpectedAmounts(EmployeeBudgets.Current);
            }
        }

        protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetSalarySplit> args)
        {
            var row = args.Row;
            if (row != null)
                UpdateRemainingAmounts();
        }

        /// <summary>
        /// A new pay rate gets its FTE and per-tier salary filled in, then the expected amounts are
        /// refreshed.
        /// </summary>
        protected virtual void _(Events.RowInserted<CWABEmployeeBudgetPayRate> args)
        {
            var row = args.Row;
            if (row != null)
            {
                UpdateAmountDetails(row, EmployeeBudgets.Current);
                UpdateExpectedAmounts(EmployeeBudgets.Current);
            }
        }

        /// <summary>
        /// A branch from another organization is cleared when the split's organization changes.
        /// SetValue raises no event, so the branch handler does not reset the organization
        /// afterwards.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetSalarySplit, CWABEmployeeBudgetSalarySplit.organizationId> args)
        {
            var row = args.Row;
            if (row?.BranchId != null)
            {
                var branch = GetBranch(row.BranchId);

                if (branch.OrganizationID != row.OrganizationId)
                {
                    args.Cache.SetValue<CWABEmployeeBudgetSalarySplit.branchId>(args.Row, null);
                }
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonusSplit, CWABEmployeeBudgetBonusSplit.organizationId> args)
        {
            var row = args.Row;
            if (row?.BranchId != null)
            {
                var branch = GetBranch(row.BranchId);

                if (branch.OrganizationID != row.OrganizationId)
                {
                    args.Cache.SetValue<CWABEmployeeBudgetBonusSplit.branchId>(args.Row, null);
                }
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetOvertimeSplit, CWABEmployeeBudgetOvertimeSplit.organizationId> args)
        {
            var row = args.Row;
            if (row?.BranchId != null)
            {
                var branch = GetBranch(row.BranchId);

                if (branch.OrganizationID != row.OrganizationId)
                {
                    args.Cache.SetValue<CWABEmployeeBudgetOvertimeSplit.branchId>(args.Row, null);
                }
            }
        }

        /// <summary>
        /// The organization is set by direct assignment, so the organizationId handler is not
        /// raised and the branch is not cleared again.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetSalarySplit.branchId> args)
        {
            if (args.Row is CWABEmployeeBudgetSalarySplit row)
            {
                row.OrganizationId = PXAccess.GetParentOrganizationID(row.BranchId);
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetOvertimeSplit.branchId> args)
        {
            if (args.Row is CWABEmployeeBudgetOvertimeSplit row)
            {
                row.OrganizationId = PXAccess.GetParentOrganizationID(row.BranchId);
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABEmployeeBudgetBonusSplit.branchId> args)
        {
            if (args.Row is CWABEmployeeBudgetBonusSplit row)
            {
                row.OrganizationId = PXAccess.GetParentOrganizationID(row.BranchId);
            }
        }

        /// <summary>
        /// For the two split grids, every incoming value whose column name contains the prefix is
        /// converted to an amount with two decimals. Rows are always accepted.
        /// </summary>
        public bool PrepareImportRow(string viewName, IDictionary keys, IDictionary values)
        {
            var prefix = GetPeriodPrefix(viewName);

            if (!string.IsNullOrEmpty(prefix))
            {
                var periodFields = Tools.ToArray<string>(values.Keys).Where(key => key.Contains(prefix));

                foreach (var field in periodFields)
                {
                    values[field] = DecimalHelper.ParseAmountValue(values[field], 2);
                }
            }

            return true;
        }
        /// <summary>
        /// Returns true only when no row is passed in; RowImported likewise returns true only when
        /// there was no previous row.
        /// </summary>
        public bool RowImporting(string viewName, object row) => row == null;
        public bool RowImported(string viewName, object row, object oldRow) => oldRow == null;
        public virtual void PrepareItems(string viewName, IEnumerable items)
        {
        }
        /// <summary>
        /// After an import, split FTE is recomputed first and the remaining amounts after it, since
        /// imported period values do not go through the usual field events.
        /// </summary>
        public void ImportDone(PXImportAttribute.ImportMode.Value mode)
        {
            UpdateSalarySplitsFte();
            UpdateRemainingAmounts();
        }

        /// <summary>
        /// Collects all budgets with the same fiscal year, organization and ledger, then checks
        /// duplicates for future and internal employees separately.
        /// </summary>
        private void ValidateBudgetExists(CWABEmployeeBudget employeeBudget)
        {
            // The budget being saved is itself among the selected rows, so one match is expected
            // and two or more mean a duplicate.
            var employeeBudgets = EmployeeBudgets.SelectMain()
                .Where(budget => budget.FiscalYear == employeeBudget.FiscalYear 
                                 && budget.OrganizationId == employeeBudget.OrganizationId 
                                 && budget.LedgerId == employeeBudget.LedgerId).ToList();

            ValidateFutureEmployee(employeeBudgets, employeeBudget.FutureEmployee);
            ValidateInternalEmployee(employeeBudgets, employeeBudget.InternalEmployee);
        }

        /// <summary>
        /// A null future employee is not checked; otherwise two budgets with the same name in the
        /// same scope raise the duplicate error.
        /// </summary>
        private void ValidateFutureEmployee(IEnumerable<CWABEmployeeBudget> employeeBudgets, string futureEmployee)
        {
            if (futureEmployee != null)
            {
                var matchingBudgets = employeeBudgets.Where(budget => budget.FutureEmployee == futureEmployee);

                if (matchingBudgets.HasAtLeastTwoItems())
                {
                    RaiseUniqueException();
                }
            }
        }

        /// <summary>
        /// The same rule for internal employees: a null id is skipped, and two or more matching
        /// budgets raise the duplicate error.
        /// </summary>
        private void ValidateInternalEmployee(IEnumerable<CWABEmployeeBudget> employeeBudgets, int? internalEmployee)
        {
            if (internalEmployee != null)
            {
                var matchingBudgets = employeeBudgets.Where(budget => budget.InternalEmployee == internalEmployee);

                if (matchingBudgets.HasAtLeastTwoItems())
                {
                    RaiseUniqueException();
                }
            }
        }
    }
}
