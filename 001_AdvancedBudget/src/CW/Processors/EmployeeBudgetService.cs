/*
 * Computes the salary, bonus, overtime, FTE and hours figures of an employee budget and its pay
 * rates, salary splits and overtime splits, reading every related row through the graph passed to
 * the constructor. Public Update methods change the record they receive and return it. Several of
 * them depend on values an earlier call stored: SalaryPerTier, ExpectedFte, ExpectedHours and
 * OvertimeAnnualAmount. Some queries filter by the budget id passed in, while others (salary
 * splits, overtime splits, parameterless bonuses) filter by the budget that is current in the
 * graph. Per-period amounts come from pay-rate date ranges clipped to fiscal periods and scaled by
 * the hours-per-year row's Days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Factories;
using AdvancedBudget.CW.Factories.Interfaces;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Processors.Interfaces;
using CommonServiceLocator;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors
{
    public class EmployeeBudgetService : IEmployeeBudgetService
    {
        /// <summary>
        /// Graph that runs every select below, so cached and current records of that graph decide
        /// what the service sees.
        /// </summary>
        private readonly PXGraph graph;
        /// <summary>
        /// Null when no service locator is set, in which case CalculatePeriodAmount returns null
        /// instead of a figure.
        /// </summary>
        private readonly ICalculationFactory factory;

        // Constructor
        public EmployeeBudgetService(PXGraph graph)
        {
            this.graph = graph;
            this.factory = ServiceLocator.Current?.GetInstance<ICalculationFactory>();
        }

        /// <summary>
        /// Sums SalaryPerTier over the budget's pay rates. Those values are only current after
        /// UpdateAmountDetails has run for each pay rate. A null budget is returned unchanged.
        /// </summary>
        public CWABEmployeeBudget UpdateTotalSalary(CWABEmployeeBudget employeeBudget)
        {

            if (employeeBudget != null)
            {
                int? budgetId = employeeBudget.EmployeeBudgetId;
                var payRates = this.GetPayRates(budgetId).ToList();
                employeeBudget.TotalSalary = payRates.Sum(payRate => payRate.SalaryPerTier);
            }

            return employeeBudget;
        }

        /// <summary>
        /// Sums AnnualAmount of the bonuses selected by the passed budget's id; a null budget is
        /// returned as is.
        /// </summary>
        public CWABEmployeeBudget UpdateTotalBonus(CWABEmployeeBudget employeeBudget)
        {
            if (employeeBudget != null)
            {
                int? budgetId = employeeBudget.EmployeeBudgetId;
                var bonuses = this.GetBonuses(budgetId);
                employeeBudget.TotalBonus = bonuses.Sum(payRate => payRate.AnnualAmount);
                
            }

            return employeeBudget;
        }

        /// <summary>
        /// Expects ExpectedHours and ExpectedFte to be set already, e.g. by UpdateExpectedAmounts,
        /// since both remaining values subtract from them.
        /// </summary>
        public CWABEmployeeBudget UpdateRemainingAmounts(CWABEmployeeBudget employeeBudget)
        {

            var salarySplits = this.GetSalarySplits().ToList();
            employeeBudget = this.UpdateRemainingHours(salarySplits, employeeBudget);
            employeeBudget = this.UpdateRemainingFte(salarySplits, employeeBudget);

            return employeeBudget;
        }

        /// <summary>
        /// FTE must be computed first because the hours step multiplies the freshly stored
        /// ExpectedFte by the year's hours.
        /// </summary>
        public CWABEmployeeBudget UpdateExpectedAmounts(CWABEmployeeBudget employeeBudget, string fiscalYear)
        {
            var hoursPerYear = this.GetHoursPerYear(fiscalYear);
            employeeBudget = this.UpdateExpectedFte(employeeBudget, hoursPerYear);
            employeeBudget = this.UpdateExpectedHours(employeeBudget, hoursPerYear, employeeBudget.ExpectedFte);
          
            return employeeBudget;
        }
        
        /// <summary>
        /// Adds one period FTE per distribution detail, using the detail's value as a percentage of
        /// the contracted FTE for that period. Then converts the total to rounded hours with the
        /// fiscal year's Hours. With no hours-per-year row, Hours becomes null.
        /// </summary>
        public CWABEmployeeBudgetSalarySplit UpdateSalarySplitFte(
           CWABEmployeeBudgetSalarySplit salarySplit,
           CWABEmployeeBudget employeeBudget)
        {
            var detailLines = this.GetDistributionDetails(salarySplit.NoteId);
            decimal? sum = decimal.Zero;
            foreach (var detailLine in detailLines)
            {
                var finPeriod = this.GetFinPeriod(detailLine?.FinPeriodId, salarySplit.OrganizationId);
                // A null detail or value counts as 0 percent, so it adds nothing to the sum.
                var value = detailLine?.Value ?? 0;
                sum += this.CalculateSalaryPeriodAmount(employeeBudget, finPeriod, value);
            }

            salarySplit.FteAmount = sum;
            var hoursPerYear = this.GetHoursPerYear(employeeBudget.FiscalYear);
            salarySplit.Hours = (sum * hoursPerYear?.Hours).Round();

            return salarySplit;
        }

        /// <summary>
        /// Detail values are summed as hours. FTE is hours divided by the year's hours, e.g. 208 /
        /// 2080 = 0.1, and 0 when no row or 0 hours exist for the year.
        /// </summary>
        public CWABEmployeeBudgetOvertimeSplit UpdateOvertimeSplitFteHours(
            CWABEmployeeBudgetOvertimeSplit overtimeSplit,
            CWABEmployeeBudget employeeBudget)
        {
            var anualHours = this.GetHoursPerYear(employeeBudget?.FiscalYear)?.Hours ?? 0;
            overtimeSplit.Hours = this.GetOvertimeSplitHours(overtimeSplit.NoteId);
            overtimeSplit.FteAmount = anualHours == 0 ? 0 : overtimeSplit.Hours / (decimal)anualHours;

            return overtimeSplit;
        }

        /// <summary>
        /// FTE goes first because SalaryPerTier multiplies AnnualAmount by the FteAmount just
        /// stored.
        /// </summary>
        public CWABEmployeeBudgetPayRate UpdateAmountDetails(CWABEmployeeBudgetPayRate payRate, CWABEmployeeBudget employeeBudget)
        {
            payRate = this.UpdateFteAmount(payRate, employeeBudget);
            payRate = this.UpdateSalaryPerTier(payRate);

            return payRate;
        }

        /// <summary>
        /// The overtime annual amount is stored first so that the total income sum reads the new
        /// value.
        /// </summary>
        public CWABEmployeeBudget UpdateOvertimeAmountDetails(CWABEmployeeBudget employeeBudget)
        {
            employeeBudget = this.UpdateOvertimeAnnualAmount(employeeBudget);
            employeeBudget = this.UpdateTotalIncomeAmount(employeeBudget);

            return employeeBudget;
        }

        /// <summary>
        /// Totals come from the overtime splits of the graph's current budget, not from the passed
        /// record's id.
        /// </summary>
        public CWABEmployeeBudget UpdateOvertimeTotalAmounts(CWABEmployeeBudget employeeBudget)
        {
            var overtimeSplits = this.GetOvertimeSplits().ToList();
            employeeBudget.TotalOvertimeFte = overtimeSplits.Sum(split => split.FteAmount);
            employeeBudget.TotalOvertimeHours = overtimeSplits.Sum(split => split.Hours);

            return employeeBudget;
        }

        /// <summary>
        /// The type string both picks the source rows and is handed to the factory to choose the
        /// calculation processor. Only the bonus split type uses bonuses; any other type uses pay
        /// rates.
        /// </summary>
        public decimal? CalculatePeriodAmount(
            CWABEmployeeBudget employeeBudget,
            FinPeriod finPeriod,
            string type,
            int? subaccountId,
            int? branchId)
        {
            // Starts empty rather than null so Any() is safe in the bonus branch, where bonuses is
            // set and this list stays empty.
            List<CWABEmployeeBudgetPayRate> payRates = new List<CWABEmployeeBudgetPayRate>();
            List<CWABEmployeeBudgetBonus> bonuses = null;

            if (type != "CWABEmployeeBudgetBonusSplit")
            {
                var allPayRates = this.GetPayRates(employeeBudget.EmployeeBudgetId).ToList();
                payRates = allPayRates.Where(
                    rate => DateTimeHelper.DoPeriodsIntersect(
                        finPeriod.StartDateUI,
                        finPeriod.EndDateUI,
                        rate.StartDate,
                        rate.EndDate)).ToList();
            }
            else
            {
                var allbonuses = this.GetBonuses(employeeBudget.EmployeeBudgetId).ToList();
                bonuses = allbonuses.Where(
                    bonus => DateTimeHelper.DoPeriodsIntersect(
                        finPeriod.StartDateUI,
                        finPeriod.EndDateUI,
                        bonus.StartDate,
                        bonus.EndDate)).ToList();
            }

            var daysPerYear = this.GetHoursPerYear(employeeBudget.FiscalYear)?.Days;
            // Without an intersecting row or an hours-per-year row for the fiscal year, the result
            // is zero and no processor is created.
            if ((payRates.Any() || bonuses?.Count > 0) && daysPerYear != null)
            {
                var calcProccessor = this.factory?.GetCalculationProcessor(type, this.graph);
                return calcProccessor?.Calculate(employeeBudget, finPeriod, payRates, subaccountId, branchId, bonuses, daysPerYear);
            }

            return new decimal();
        }

        /// <summary>
        /// Rounds the total of detail values through the Round helper to a whole number of hours;
        /// no details give 0.
        /// </summary>
        private int GetOvertimeSplitHours(Guid? splitNoteId)
        {
            var salarySplitDetails = this.GetDistributionDetails(splitNoteId);
            return salarySplitDetails.Sum(d => d.Value).Round();
        }

        /// <summary>
        /// Only pay rates whose dates overlap the period take part. No overlap or no hours-per-year
        /// row yields zero rather than null.
        /// </summary>
        private decimal? CalculateSalaryPeriodAmount(
            CWABEmployeeBudget employeeBudget,
            FinPeriod finPeriod,
            decimal? splitPercentage)
        {
            var payRates = this.GetPayRates(employeeBudget.EmployeeBudgetId).ToList();
            var intersects = payRates.Where(
                rate =>
                    DateTimeHelper.DoPeriodsIntersect(
                        finPeriod.StartDateUI,
                        finPeriod.EndDateUI,
                        rate.StartDate,
                        rate.EndDate)).ToList();

            var daysPerYear = this.GetHoursPerYear(employeeBudget.FiscalYear)?.Days;
            if (intersects.Any() && daysPerYear != null)
            {
                return this.GetSalaryPeriodFte(
                    intersects,
                    finPeriod,
                    employeeBudget.ContractedFte,
                    daysPerYear,
                    splitPercentage);
            }
            else
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Each overlapping pay rate contributes contracted FTE per day times its days inside the
        /// period times the split percentage, divided by 100. Example: FTE 1.0, 365 days per year,
        /// 31 days and 50 percent give 1/365 × 31 × 50 / 100 ≈ 0.0425.
        /// </summary>
        private decimal? GetSalaryPeriodFte(
            IEnumerable<CWABEmployeeBudgetPayRate> intersects,
            FinPeriod finPeriod,
            decimal? contractedFte,
            int? daysPerYear,
            decimal? splitPeriodPercentage)
        {
            decimal? sum = 0;
            int divider = 100;
            foreach (var payRate in intersects)
            {
                // Clips the pay rate to the period: the later start and the earlier end bound the
                // counted days.
                var startDate = payRate.StartDate > finPeriod.StartDateUI
                    ? payRate.StartDate
                    : finPeriod.StartDateUI;
                var endDate = payRate.EndDate > finPeriod.EndDateUI
                    ? finPeriod.EndDateUI
                    : payRate.EndDate;
                var daysNumberInPeriod = DateTimeHelper.GetNumberOfDaysInPeriod(startDate, endDate);
                var annualAmount = (contractedFte / daysPerYear) * daysNumberInPeriod * splitPeriodPercentage;
                var periodFte = annualAmount / divider;

                sum += periodFte;
            }

            return sum;
        }

        private CWABEmployeeBudget UpdateOvertimeAnnualAmount(CWABEmployeeBudget employeeBudget)
        {
            employeeBudget.OvertimeAnnualAmount = this.CalculateOvertimeAnnualAmount(employeeBudget);
            return employeeBudget;
        }

        /// <summary>
        /// Walks period numbers 1 to N, where N is the count of non-adjustment periods of the
        /// budget's fiscal year, and adds each period's overtime amount.
        /// </summary>
        private decimal? CalculateOvertimeAnnualAmount(CWABEmployeeBudget employeeBudget)
        {
            decimal? sum = 0;
            var payRates = this.GetPayRates(employeeBudget?.EmployeeBudgetId).ToList();
            var overtimeSplits = this.GetOvertimeSplits().ToList();
            // Details of all overtime splits are pooled, so each period's sum covers every split
            // together.
            var employeeBudgetOvertimeDetails = this.GetEmployeeBudgetOvertimeDistributionDetails(overtimeSplits);
            var numberOfPeiods = this.GetNumberOfPeriods(employeeBudget?.FiscalYear);

            for (int periodNbr = 1; periodNbr <= numberOfPeiods; periodNbr++)
            {
                sum += this.CalculatePeriodOvertimeAnnualAmount(
                    employeeBudgetOvertimeDetails,
                    overtimeSplits,
                    payRates,
                    periodNbr,
                    employeeBudget?.OvertimeHourlyAmount);
            }

            return sum;
        }

        private int GetNumberOfPeriods(string year)
        {
            var finPeriods = this.GetFinPeriods(year);
            // A null IsAdjustment does not equal false, so such periods are not counted.
            return finPeriods.Count(fp => fp.IsAdjustment == false);
        }

        private List<CWABEmployeeBudgetDistributionDetail> GetEmployeeBudgetOvertimeDistributionDetails(
            IEnumerable<CWABEmployeeBudgetOvertimeSplit> overtimeSplits)
        {
            var distributionDetails = new List<CWABEmployeeBudgetDistributionDetail>();
            foreach (var overtimeSplit in overtimeSplits)
            {
                distributionDetails.AddRange(this.GetDistributionDetails(overtimeSplit.NoteId));
            }

            return distributionDetails;
        }

        /// <summary>
        /// Picks the pooled details whose period id ends in the period number: "202403" parses to
        /// 202403, and 202403 % 100 = 3. Only the first pay rate overlapping that period is used.
        /// Example: detail values 10 and 5, HourlyAmount 20 and OvertimeHourlyAmount 1.5 give 15 ×
        /// 20 × 1.5 = 450.
        /// </summary>
        private decimal? CalculatePeriodOvertimeAnnualAmount(
            IEnumerable<CWABEmployeeBudgetDistributionDetail> employeeBudgetOvertimeDetails,
            IEnumerable<CWABEmployeeBudgetOvertimeSplit> overtimeSplits,
            IEnumerable<CWABEmployeeBudgetPayRate> payRates,
            int periodNbr,
            decimal? overtimeHourlyAmount)
        {
            var employeeBudgetPeriodDetails = employeeBudgetOvertimeDetails
                .Where(detail => int.Parse(detail.FinPeriodId) % 100 == periodNbr).ToList();
            var periodPercentage = employeeBudgetPeriodDetails.Sum(detail => detail.Value);
            // The period is looked up from the first matching detail and the first split's
            // organization; all splits are assumed to share it.
            var finPeriod = this.GetFinPeriod(
                employeeBudgetPeriodDetails.FirstOrDefault()?.FinPeriodId,
                overtimeSplits.FirstOrDefault()?.OrganizationId);
            var payRate = payRates.FirstOrDefault(
                rate => DateTimeHelper.DoPeriodsIntersect(
                    finPeriod?.StartDateUI,
                    finPeriod?.EndDateUI,
                    rate.StartDate,
                    rate.EndDate));
            decimal? result = 0;

            if (payRate != null)
            {
                result += periodPercentage * payRate.HourlyAmount * overtimeHourlyAmount;
            }

            // A null factor makes the product null, which is reported as 0 so the caller's sum
            // stays numeric.
            return result ?? 0;
        }

        /// <summary>
        /// Salary comes from pay rates selected by the passed id, but bonuses come from the graph's
        /// current budget. A null OvertimeAnnualAmount makes the whole total null.
        /// </summary>
        private CWABEmployeeBudget UpdateTotalIncomeAmount(CWABEmployeeBudget employeeBudget)
        {
            if (employeeBudget != null)
            {
                var totalSalary = this.GetPayRates(employeeBudget.EmployeeBudgetId)
                    .Sum(pr => pr.SalaryPerTier);
                var totalBonuses = this.GetBonuses().Sum(bonus => bonus.AnnualAmount);

                employeeBudget.TotalIncomeAmount = employeeBudget.OvertimeAnnualAmount + totalSalary + totalBonuses;
            }

            return employeeBudget;
        }

        private CWABEmployeeBudget UpdateRemainingHours(
            IEnumerable<CWABEmployeeBudgetSalarySplit> salarySplits,
            CWABEmployeeBudget employeeBudget)
        {
            var hoursPerYear = this.GetHoursPerYear(employeeBudget.FiscalYear);

            // The ?? applies to the whole product, so a missing hours-per-year row makes used
            // hours 0.
            var usedHours = salarySplits.Sum(salarySplit => salarySplit.FteAmount)
                            * hoursPerYear?.Hours ?? 0;

            employeeBudget.RemainingHours = (employeeBudget.ExpectedHours - usedHours).Round();

            return employeeBudget;
        }

        private CWABEmployeeBudget UpdateRemainingFte(
            IEnumerable<CWABEmployeeBudgetSalarySplit> salarySplits,
            CWABEmployeeBudget employeeBudget)
        {
            var usedFte = salarySplits.Sum(salarySplit => salarySplit.FteAmount);
            employeeBudget.RemainingFte = employeeBudget.ExpectedFte - usedFte;

            return employeeBudget;
        }

        private CWABEmployeeBudget UpdateExpectedHours(
            CWABEmployeeBudget employeeBudget,
            CWABHoursPerYear hoursPerYear,
            decimal? newExpectedFte)
        {
            // Without an hours-per-year row, annual hours are 0 and ExpectedHours becomes 0.
            int annualhours = hoursPerYear?.Hours ?? 0;
            decimal? hours = newExpectedFte * (decimal)annualhours;
            var expectedHours = hours.Round();
            employeeBudget.ExpectedHours = expectedHours;

            return employeeBudget;
        }

        private CWABEmployeeBudget UpdateExpectedFte(CWABEmployeeBudget employeeBudget, CWABHoursPerYear hoursPerYear)
        {
            employeeBudget.ExpectedFte = this.CalculateExpectedFte(employeeBudget, hoursPerYear);
            return employeeBudget;
        }

        /// <summary>
        /// Scales contracted FTE by the days covered by all pay rates over the days in the year.
        /// Example: FTE 0.8, 182 covered days and 364 days per year give 0.4; 0 days per year gives
        /// 0.
        /// </summary>
        private decimal? CalculateExpectedFte(CWABEmployeeBudget employeeBudget, CWABHoursPerYear hoursPerYear)
        {
            var daysPerYear = hoursPerYear?.Days ?? 0;
            var sumOfDays = this.GetSumOfDaysForAllPeriods(employeeBudget?.EmployeeBudgetId);
            return daysPerYear == 0 ? 0 :
                employeeBudget?.ContractedFte * (decimal)sumOfDays / daysPerYear;
        }

        /// <summary>
        /// Overlapping pay rates are counted once per rate, so shared days are added twice.
        /// </summary>
        private int? GetSumOfDaysForAllPeriods(int? employeeBudgetId)
        {
            var payRates = this.GetPayRates(employeeBudgetId).ToList();
            return payRates.Sum(pr => DateTimeHelper.GetNumberOfDaysInPeriod(pr.StartDate, pr.EndDate));
        }

        /// <summary>
        /// Same ratio as the expected FTE but for one pay rate's own date range, e.g. 0.8 × 91 /
        /// 364 = 0.2.
        /// </summary>
        private CWABEmployeeBudgetPayRate UpdateFteAmount(
            CWABEmployeeBudgetPayRate payRate,
            CWABEmployeeBudget employeeBudget)
        {
            var daysNumberInPeriod = DateTimeHelper.GetNumberOfDaysInPeriod(payRate.StartDate, payRate.EndDate);
            var daysPerYear = this.GetHoursPerYear(employeeBudget?.FiscalYear)?.Days ?? 0;
            payRate.FteAmount = daysPerYear == 0 ? 0 :
                employeeBudget?.ContractedFte * (decimal)daysNumberInPeriod / daysPerYear;

            return payRate;
        }

        /// <summary>
        /// Example: AnnualAmount 50000 with FteAmount 0.4 gives SalaryPerTier 20000.
        /// </summary>
        private CWABEmployeeBudgetPayRate UpdateSalaryPerTier(CWABEmployeeBudgetPayRate payRate)
        {
            payRate.SalaryPerTier = payRate.AnnualAmount * payRate.FteAmount;
            return payRate;
        }

        private IEnumerable<CWABEmployeeBudgetSalarySplit> GetSalarySplits()
        {
            return PXSelectBase<CWABEmployeeBudgetSalarySplit,
                PXViewOf<CWABEmployeeBudgetSalarySplit>.BasedOn<
                    SelectFromBase<CWABEmployeeBudgetSalarySplit, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                        CWABEmployeeBudgetSalarySplit.employeeBudgetId.IsEqual<
                            CWABEmployeeBudget.employeeBudgetId.FromCurrent>>>.Config>.Select(this.graph).FirstTableItems;
        }

        /// <summary>
        /// The result set converts to its first row, or null when no row exists for the year;
        /// callers treat null as 0 hours and days.
        /// </summary>
        private CWABHoursPerYear GetHoursPerYear(string year)
        {
            return PXSelectBase<CWABHoursPerYear,
                PXViewOf<CWABHoursPerYear>.BasedOn<
                    SelectFromBase<CWABHoursPerYear, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                        CWABHoursPerYear.year.IsEqual<P.AsString>>>.Config>.Select(this.graph, year);
        }

        private IEnumerable<CWABEmployeeBudgetPayRate> GetPayRates(int? employeeBudgetId)
        {
            return PXSelectBase<CWABEmployeeBudgetPayRate,
                PXViewOf<CWABEmployeeBudgetPayRate>.BasedOn<
                    SelectFromBase<CWABEmployeeBudgetPayRate, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                        CWABEmployeeBudgetPayRate.employeeBudgetId.IsEqual<P.AsInt>>>.Config>.Select(this.graph, employeeBudgetId).FirstTableItems;
        }

        private IEnumerable<CWABEmployeeBudgetBonus> GetBonuses()
        {
            return PXSelectBase<CWABEmployeeBudgetBonus,
                PXViewOf<CWABEmployeeBudgetBonus>.BasedOn<
                    SelectFromBase<CWABEmployeeBudgetBonus, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                        CWABEmployeeBudgetBonus.employeeBudgetId.IsEqual<
                            CWABEmployeeBudget.employeeBudgetId.FromCurrent>>>.Config>.Select(this.graph).FirstTableItems;
        }

        private IEnumerable<CWABEmployeeBudgetBonus> GetBonuses(int? employeeBudgetId)
        {
            return PXSelectBase<CWABEmployeeBudgetBonus,
                PXViewOf<CWABEmployeeBudgetBonus>.BasedOn<
                    SelectFromBase<CWABEmployeeBudgetBonus, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                        CWABEmployeeBudgetBonus.employeeBudgetId.IsEqual<P.AsInt>>>.Config>.Select(this.graph, employeeBudgetId).FirstTableItems;
        }

        private IEnumerable<CWABEmployeeBudgetOvertimeSplit> GetOvertimeSplits()
        {
            return PXSelectBase<CWABEmployeeBudgetOvertimeSplit,
                PXViewOf<CWABEmployeeBudgetOvertimeSplit>.BasedOn<
                    SelectFromBase<CWABEmployeeBudgetOvertimeSplit, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                        CWABEmployeeBudgetOvertimeSplit.employeeBudgetId.IsEqual<
                            CWABEmployeeBudget.employeeBudgetId.FromCurrent>>>.Config>.Select(this.graph).FirstTableItems;
        }

        /// <summary>
        /// Details are linked to their owning split through the split's NoteId stored as RefNoteId.
        /// </summary>
        private IEnumerable<CWABEmployeeBudgetDistributionDetail> GetDistributionDetails(Guid? refNoteId)
        {
            return PXSelectBase<CWABEmployeeBudgetDistributionDetail,
                PXViewOf<CWABEmployeeBudgetDistributionDetail>.BasedOn<
                    SelectFromBase<CWABEmployeeBudgetDistributionDetail, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                        CWABDistributionDetailEntityBase.refNoteId.IsEqual<P.AsGuid>>>.Config>.Select(this.graph, refNoteId).FirstTableItems;
        }

        /// <summary>
        /// Returns the single period matching both organization and period id, or null.
        /// </summary>
        private FinPeriod GetFinPeriod(string finPeriodId, int? organizationId)
        {
            return PXSelectBase<FinPeriod,
                PXViewOf<FinPeriod>.BasedOn<SelectFromBase<FinPeriod, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                    FinPeriod.organizationID.Equals<P.AsInt>.And<FinPeriod.finPeriodID.IsEqual<P.AsString>>>>.Config>.Select(this.graph, organizationId, finPeriodId);
        }

        /// <summary>
        /// The organization comes from the parent of the graph's current branch, not from a split,
        /// and periods are ordered by id.
        /// </summary>
        private IEnumerable<FinPeriod> GetFinPeriods(string year)
        {
            var branchID = PXAccess.GetParentOrganizationID(this.graph.Accessinfo.BranchID);

            return PXSelectBase<FinPeriod,
                PXViewOf<FinPeriod>.BasedOn<SelectFromBase<FinPeriod, TypeArrayOf<IFbqlJoin>.Empty>.Where<
                    FinPeriod.finYear.Equals<P.AsString>.And<FinPeriod.organizationID.IsEqual<P.AsInt>>>
                .Order<By<Asc<FinPeriod.finPeriodID>>>>.Config>.Select(this.graph, year, branchID).FirstTableItems;
        }
    }
}
