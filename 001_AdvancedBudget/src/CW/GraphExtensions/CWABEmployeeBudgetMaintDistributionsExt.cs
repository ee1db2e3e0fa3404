/*
 * Rebuilds an employee budget's distribution rows and their per-period details every time the
 * budget is saved, and shows those rows read-only. After the default save, any existing
 * distributions for the current budget are deleted along with their details for its fiscal year.
 * New rows are then generated for the salary, overtime and bonus splits and for each deduction.
 * Every row and detail is written to the database straight away with PersistInserted or
 * PersistDeleted, and the caches are cleared between rows. Finally the graph is cleared and the
 * current budget record is restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.CW.Processors;
using AdvancedBudget.CW.Services;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Common;
using Ext = AdvancedBudget.Common.Extensions;
using Helpers = AdvancedBudget.CW.Helpers;

namespace AdvancedBudget.CW.GraphExtensions
{
    public class CWABEmployeeBudgetMaintDistributionsExt : PXGraphExtension<CWABEmployeeBudgetMaint>
    {
        /// <summary>
        /// Created in Initialize and used by every regeneration method, so it is null until
        /// Initialize has run.
        /// </summary>
        private DistributionService distributionService;

        #region Data Views
        /// <summary>
        /// Shows the distributions of the current budget; the cWABDistributions delegate below
        /// decides which of them are returned.
        /// </summary>
        [PXImport(typeof(CWABEmployeeBudget))]
        public FbqlSelect<SelectFromBase<CWABEmployeeBudgetDistribution, TypeArrayOf<IFbqlJoin>.Empty>
                .Where<CWABEmployeeBudgetDistribution.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>,
                    CWABEmployeeBudgetDistribution>.View CWABDistributions;
        #endregion

        #region Initialization
        public override void Initialize()
        {
            base.Initialize();

            // The service gets the base graph and its EmployeeBudgetService, the same service that
            // later supplies the per-period amounts.
            distributionService = new DistributionService(Base, Base.EmployeeBudgetService);

            // Turns off insert, update and delete on both caches, so these rows are maintained by
            // the recalculation in Persist rather than by manual grid edits.
            DisableDistributionGrid();
        }
                
        #endregion

        #region Data View Delegates
        /// <summary>
        /// Keeps a distribution only when its AccountId matches an account from GetAccessedAccounts
        /// and its subaccount passes the visibility check. If no accounts are accessible, the grid
        /// is empty.
        /// </summary>
        public virtual IEnumerable cWABDistributions()
        {
            var foundDetails = GetDistributions();
            var accessedAccounts = Base.GetAccessedAccounts();
            return foundDetails.Where(detail => accessedAccounts
                .Any(sub => sub.AccountID == detail.AccountId)
                && Base.SubaccountVisibilityService.IsSubVisible(detail.SubaccountId, Base));
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Runs the default save first and then rebuilds distributions for the current budget. With
        /// no current budget, only the cache cleanup runs.
        /// </summary>
        [PXOverride]
        public virtual void Persist(Action defaultPersist)
        {
            defaultPersist();
            if (Base.EmployeeBudgets.Current != null)
            {
                RecalculateDistribution(Base.EmployeeBudgets.Current);
            }

            CleanCache();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Both branches end in InsertDistributions, so the result is always a full rebuild. The
        /// only difference is whether old rows must be removed first.
        /// </summary>
        private void RecalculateDistribution(CWABEmployeeBudget employeeBudget)
        {
            var distributions = distributionService.GetDistributions(employeeBudget.EmployeeBudgetId).ToList();
            if (distributions.Any())
            {
                UpdateDistributions(employeeBudget, distributions);
            }
            else
            {
                InsertDistributions(employeeBudget);
            }
        }

        /// <summary>
        /// ClearAll drops every cache and current record. The budget is captured beforehand and
        /// restored so the form stays on the same record after saving.
        /// </summary>
        private void CleanCache()
        {
            var employeeBudget = Base.EmployeeBudgets.Current;
            Base.Clear(PXClearOption.ClearAll);
            Base.EmployeeBudgets.Current = employeeBudget;
        }

        /// <summary>
        /// Distributions are generated in this order: salary, overtime, bonus, then deductions.
        /// </summary>
        private void InsertDistributions(CWABEmployeeBudget employeeBudget)
        {
            InsertSubDistributions("CWABEmployeeBudgetSalarySplit", employeeBudget);
            InsertSubDistributions("CWABEmployeeBudgetOvertimeSplit", employeeBudget);
            InsertSubDistributions("CWABEmployeeBudgetBonusSplit", employeeBudget);
            InsertDeductionDistributions(employeeBudget);
        }

        private void UpdateDistributions(CWABEmployeeBudget employeeBudget, List<CWABEmployeeBudgetDistribution> distributions)
        {
            RemoveDistributions(distributions, employeeBudget);
            InsertDistributions(employeeBudget);
        }

        /// <summary>
        /// Details are removed before their parent rows. The rows are then marked deleted in the
        /// cache, and each one is written immediately with PersistDeleted.
        /// </summary>
        private void RemoveDistributions(
            List<CWABEmployeeBudgetDistribution> distributions,
            CWABEmployeeBudget employeeBudget)
        {
            distributions.ForEach(distribution => RemoveDistributionDetails(distribution, employeeBudget));
            Ext.CacheExtensions.DeleteAll(CWABDistributions.Cache, distributions);
            distributions.ForEach(distribution => CWABDistributions.Cache.PersistDeleted(distribution));
        }

        /// <summary>
        /// Only details whose RefNoteId points to this distribution and whose fiscal year matches
        /// the budget's are removed. Details for other fiscal years remain.
        /// </summary>
        private void RemoveDistributionDetails(CWABEmployeeBudgetDistribution distribution,
            CWABEmployeeBudget employeeBudget)
        {
            var assumptions = Base.DistributionsDetails
                .SelectMain()
                .Where(assumptionDetail =>
                    assumptionDetail.RefNoteId == distribution.NoteId
                    && assumptionDetail.FiscalYear == employeeBudget.FiscalYear)
                .ToList();
            Ext.CacheExtensions.DeleteAll(Base.DistributionsDetails.Cache, assumptions);
            assumptions.ForEach(detail => Base.DistributionsDetails.Cache.PersistDeleted(detail));
        }

        private void InsertSubDistributions(string type, CWABEmployeeBudget employeeBudget)
        {
            // Groups entities by subaccount and branch and keeps the first of each group, giving
            // one distribution per pair for this type. For example, two salary splits both on
            // subaccount 10 and branch 1 produce a single row.
            var subentities = distributionService.GetSubaccountEntities(type, employeeBudget.EmployeeBudgetId)
                .GroupBy(item => new { item.SubaccountId, item.BranchId })
                .Select(group => group.First());

            subentities.ForEach(subEntity => InsertSubDistribution(subEntity, type, employeeBudget));
        }

        private void InsertSubDistribution(ISubEntityBase subEntity,
            string type, CWABEmployeeBudget employeeBudget)
        {
            // Salary and bonus are always distributed, but overtime only when EmploymentType is
            // "Hourly". Nothing is inserted when the service returns no account.
            if (employeeBudget.EmploymentType == "Hourly"
                || type.IsIn("CWABEmployeeBudgetSalarySplit", "CWABEmployeeBudgetBonusSplit"))
            {
                var accountId = distributionService.GetEntityAccountId(type, employeeBudget);

                if (accountId.HasValue)
                {
                    var distribution = distributionService.CreateEmployeeBudgetDistribution(
                        subEntity.SubaccountId, subEntity.BranchId, accountId, employeeBudget.EmployeeBudgetId);

                    // The row returned by Insert is the cached one, and its NoteId links the
                    // generated details. Amount is the sum of the rounded detail values.
                    distribution = CWABDistributions.Insert(distribution);
                    var affectedDetails = InsertDistributionDetails(distribution, employeeBudget, type, distribution.SubaccountId,
                        distribution.BranchId);
                    distribution.Amount = affectedDetails.Sum(detail => detail.Value.GetValueOrDefault());
                    distribution.DistributedAmount = distribution.Amount;

                    // Writes the row immediately and then clears both caches, so the next
                    // subentity starts from empty caches.
                    CWABDistributions.Cache.PersistInserted(distribution);
                    CWABDistributions.Cache.Clear();
                    Base.DistributionsDetails.Cache.Clear();
                }
            }
        }

        /// <summary>
        /// Loops over periods 1 through NumberOfPeriods, taking each period's amount from
        /// CalculatePeriodAmount for the type, subaccount and branch. When deductionAmount is
        /// given, it multiplies each period amount, which is how deduction units are applied.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetDistributionDetail> InsertDistributionDetails(
            CWABEmployeeBudgetDistribution budgetDistribution,
            CWABEmployeeBudget employeeBudget, string type,
            int? subaccountId, int? branchId, decimal? deductionAmount = null)
        {
            var distributions = new List<CWABEmployeeBudgetDistributionDetail>();
            for (var period = 1; period <= distributionService.NumberOfPeriods(); period++)
            {
                var finPeriod = distributionService.GetFinPeriod(period, employeeBudget.FiscalYear);
                var amount = Base.EmployeeBudgetService.CalculatePeriodAmount(employeeBudget, finPeriod, type, subaccountId, branchId);

                if (deductionAmount.HasValue)
                {
                    amount = amount * deductionAmount;
                }

                var distributionDetail = distributionService.CreateEmployeeBudgetDistributionDetail(finPeriod,
                    budgetDistribution.NoteId, amount, employeeBudget.FiscalYear);

                distributions.Add(distributionDetail);
            }

            return RoundDetails(distributions);
        }

        /// <summary>
        /// Handles evenly split deductions. The deduction total is divided across periods, for
        /// example 1200 over 12 periods gives 100 each. A period gets a value only when some pay
        /// rate's dates intersect it.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetDistributionDetail> InsertDistributionDetails(
            CWABEmployeeBudgetDistribution budgetDistribution,
            CWABEmployeeBudget employeeBudget,
            int? subaccountId, int? branchId, decimal? deductionAmount = null)
        {
            var distributions = new List<CWABEmployeeBudgetDistributionDetail>();
            var numberOfPeriods = distributionService.NumberOfPeriods();
            var payRateAmount = deductionAmount / numberOfPeriods;
            // Pay rates are read once and reused for every period.
            var rates = Base.PayRateDetail
                            .Select()
                            .FirstTableItems
                            .ToList();

            var ratesInPeriod = new List<CWABEmployeeBudgetPayRate>();
            for (var period = 1; period <= numberOfPeriods; period++)
            {
                var finPeriod = distributionService.GetFinPeriod(period, employeeBudget.FiscalYear);
                ratesInPeriod = rates.Where(rate =>
                        Helpers.DateTimeHelper.DoPeriodsIntersect(finPeriod.StartDateUI, finPeriod.EndDateUI,
                            rate.StartDate, rate.EndDate))
                    .ToList();

                decimal? amount = 0;
                if (ratesInPeriod.Any())
                {
                    var salarySplit =  GetSalarySplit(Base, subaccountId, branchId);
                    // Scales the even share by the split's FTE over the contracted FTE. For
                    // example, 100 × 0.5 / 1.0 gives 50. Periods with no intersecting rate stay at
                    // 0.
                    amount = payRateAmount * salarySplit.FteAmount / employeeBudget.ContractedFte;
                }
                var distributionDetail = distributionService.CreateEmployeeBudgetDistributionDetail(finPeriod,
                    budgetDistribution.NoteId, amount, employeeBudget.FiscalYear);

                distributions.Add(distributionDetail);
            }

            return RoundDetails(distributions);
        }

        /// <summary>
        /// For each deduction, the deduction type selects how periods are filled.
        /// "CWABEmployeeBudgetEvenlySplit" spreads deduction.Result evenly, while other types
        /// multiply the per-period amounts by the calculated deduction unit.
        /// </summary>
        private void InsertDeductionDistributions(CWABEmployeeBudget employeeBudget)
        {
            var deductions = distributionService.GetDeductions(employeeBudget.EmployeeBudgetId).ToList();
            foreach (var deduction in deductions)
            {
                var type = distributionService.GetDeductionType(deduction);
                var deductionUnit = distributionService.CalculateDeductionUnit(type, employeeBudget, deduction.Result);
                // Unlike InsertSubDistributions, these subentities are not grouped, so repeated
                // subaccount and branch pairs each get their own row.
                var subentities = distributionService.GetSubaccountEntities(type, employeeBudget.EmployeeBudgetId);
                foreach (var subEntity in subentities)
                {
                    var distribution = distributionService.CreateEmployeeBudgetDistribution(
                        subEntity.SubaccountId, subEntity.BranchId, deduction.DeductionAccount,
                        employeeBudget.EmployeeBudgetId);

                    distribution = CWABDistributions.Insert(distribution);
                    var affectedDetails = type == "CWABEmployeeBudgetEvenlySplit"
                        ? InsertDistributionDetails(distribution, employeeBudget, distribution.SubaccountId,
                            distribution.BranchId, deduction.Result)
                        : InsertDistributionDetails(distribution, employeeBudget, type, distribution.SubaccountId,
                            distribution.BranchId, deductionUnit);
                    distribution.Amount = affectedDetails.Sum(detail => detail.Value.GetValueOrDefault());
                    distribution.DistributedAmount = distribution.Amount;

                    CWABDistributions.Cache.PersistInserted(distribution);
                    CWABDistributions.Cache.Clear();
                    Base.DistributionsDetails.Cache.Clear();
                }
            }
        }

        /// <summary>
        /// Sets aside zero-valued details and rounds the rest to 2 decimals. Each rounded value and
        /// the running remainder from PeriodRounder are passed by reference so they can be adjusted
        /// together.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetDistributionDetail> RoundDetails(
            IReadOnlyCollection<CWABEmployeeBudgetDistributionDetail> details)
        {
            var result = new List<CWABEmployeeBudgetDistributionDetail>();
            var zeroDetails = details
                .Where(detail => detail.Value.GetValueOrDefault() == decimal.Zero)
                .ToList();
            details = details.Except(zeroDetails).ToList();

            var decimals = details.Select(detail => detail.Value.GetValueOrDefault()).ToList();
            var remainders = PeriodRounder.GetPeriodRemainder(decimals);
            // The sort direction depends on the remainder's sign. A negative remainder processes
            // periods from the latest FinPeriodId backwards; otherwise processing starts at the
            // earliest.
            var sortedDetails = remainders < 0
                ? details.OrderByDescending(detail => detail.FinPeriodId).ToList()
                : details.OrderBy(detail => detail.FinPeriodId).ToList();
            foreach (var distributionDetail in sortedDetails)
            {
                var value = Helpers.DecimalHelper.Round(distributionDetail.Value, 2);

                PeriodRounder.SetPeriodAmountAccordingRemainder(ref value, ref remainders);
                distributionDetail.Value = value;
                result.Add(distributionDetail);
                InsertDetail(distributionDetail);
            }
            // Zero details are inserted unchanged and are appended after the rounded ones in the
            // returned list.
            result.AddRange(zeroDetails);
            zeroDetails.ForEach(InsertDetail);

            return result;
        }

        /// <summary>
        /// Inserts the detail and writes it immediately, since these rows are never saved by a
        /// later Persist call.
        /// </summary>
        private void InsertDetail(CWABEmployeeBudgetDistributionDetail detail)
        {
            detail = Base.DistributionsDetails.Insert(detail);
            Base.DistributionsDetails.Cache.PersistInserted(detail);
        }

        private void DisableDistributionGrid()
        {
            CWABDistributions.Cache.AllowDelete = false;
            CWABDistributions.Cache.AllowInsert = false;
            CWABDistributions.Cache.AllowUpdate = false;

            Base.DistributionsDetails.Cache.AllowDelete = false;
            Base.DistributionsDetails.Cache.AllowInsert = false;
            Base.DistributionsDetails.Cache.AllowUpdate = false;
        }

        /// <summary>
        /// Queries through a new view on the base graph for the current budget's rows, unfiltered,
        /// and the delegate then applies the access filter to the result.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetDistribution> GetDistributions()
        {
            return new 
                SelectFrom<CWABEmployeeBudgetDistribution>
               .Where<CWABEmployeeBudgetDistribution.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>
                .View(Base).Select().FirstTableItems;
        }

        /// <summary>
        /// Returns the salary split matching the subaccount, branch and current budget. The result
        /// set converts to its first row, or null when nothing matches.
        /// </summary>
        private CWABEmployeeBudgetSalarySplit GetSalarySplit(PXGraph graph, int? subId, int? branchId)
        {
            return new
                SelectFrom<CWABEmployeeBudgetSalarySplit>
                .Where<CWABEmployeeBudgetSalarySplit.subaccountId.IsEqual<P.AsInt>
                    .And<CWABEmployeeBudgetSalarySplit.branchId.IsEqual<P.AsInt>>
                    .And<CWABEmployeeBudgetSalarySplit.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId.FromCurrent>>>
                .View(graph).Select(subId, branchId);
        }
        #endregion
    }
}
