/*
 * Builds employee budget distribution records and answers the lookups they need: which split rows
 * feed a deduction, which account a split type posts to, what share of its base a deduction amount
 * is, and which financial periods to spread amounts across. GetDeductionType turns a deduction's
 * Value text into a split type name. That same name string then selects the branch taken in
 * GetSubaccountEntities, GetEntityAccountId and CalculateDeductionUnit. Every query runs through
 * the injected PXGraph. Period lookups are limited to the parent organization of the graph's
 * current branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Processors.Interfaces;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace AdvancedBudget.CW.Processors
{
    public class DistributionService
    {
        private readonly PXGraph graph;
        private readonly IEmployeeBudgetService employeeBudgetService;

        public DistributionService(PXGraph graph, IEmployeeBudgetService employeeBudgetService)
        {
            this.graph = graph;
            this.employeeBudgetService = employeeBudgetService;
        }

        public CWABEmployeeBudgetDistribution CreateEmployeeBudgetDistribution(int? subaccountId, int? branchId, int? accountId, int? employeeBudgetId)
        {
            return new CWABEmployeeBudgetDistribution
            {
                EmployeeBudgetId = employeeBudgetId,
                AccountId = accountId,
                SubaccountId = subaccountId,
                BranchId = branchId
            };
        }

        /// <summary>
        /// The evenly split type reads the salary split rows. An unknown type yields an empty
        /// sequence. Grouping keeps only the first row for each subaccount and branch pair, so rows
        /// (Sub 5, Branch 1), (Sub 5, Branch 1), (Sub 6, Branch 1) produce two entities.
        /// </summary>
        public IEnumerable<IEmployeeBudgetSubEntity> GetSubaccountEntities(string type, int? employeeBudgetId)
        {
            IEnumerable<IEmployeeBudgetSubEntity> entities;

            switch (type)
            {
                case nameof(CWABEmployeeBudgetSalarySplit):
                case nameof(CWABEmployeeBudgetEvenlySplit):
                    entities = GetSalarySplits(employeeBudgetId);
                    break;
                case nameof(CWABEmployeeBudgetOvertimeSplit):
                    entities = GetOvertimeSplits(employeeBudgetId);
                    break;
                case nameof(CWABEmployeeBudgetBonusSplit):
                    entities = GetBonusSplits(employeeBudgetId);
                    break;
                default:
                    entities = Enumerable.Empty<IEmployeeBudgetSubEntity>();
                    break;
            }
            
            return entities.GroupBy(item => new { item.SubaccountId, item.BranchId }).Select(group => group.First());
        }

        /// <summary>
        /// The evenly split type has no case here, so it returns null just like an unrecognised
        /// type.
        /// </summary>
        public int? GetEntityAccountId(string type, CWABEmployeeBudget employeeBudget)
        {
            switch (type)
            {
                case nameof(CWABEmployeeBudgetSalarySplit):
                    return employeeBudget.PayRateAccountId;
                case nameof(CWABEmployeeBudgetOvertimeSplit):
                    return employeeBudget.OvertimeAccountId;
                case nameof(CWABEmployeeBudgetBonusSplit):
                    return employeeBudget.BonusAccountId;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The order of checks matters. Text with none of the keywords is classed as evenly first.
        /// Text with a salary keyword, or with both Overtime and Bonus, is classed as salary. Only
        /// text naming exactly one of Overtime or Bonus reaches the later checks. Matching is
        /// case-sensitive, and Value must be non-null because Contains is called on it.
        /// </summary>
        public string GetDeductionType(CWABEmployeeBudgetDeduction deduction)
        {
            if (IsDeductionTypeEvenly(deduction.Value))
            {
                return nameof(CWABEmployeeBudgetEvenlySplit);
            }

            if (IsDeductionTypeSalary(deduction.Value))
            {
                return nameof(CWABEmployeeBudgetSalarySplit);
            }

            if (deduction.Value.Contains("Overtime"))
            {
                return nameof(CWABEmployeeBudgetOvertimeSplit);
            }

            if (deduction.Value.Contains("Bonus"))
            {
                return nameof(CWABEmployeeBudgetBonusSplit);
            }

            return nameof(CWABEmployeeBudgetSalarySplit);
        }

        /// <summary>
        /// Returns the deduction amount as a fraction of the base for its type. For example, a
        /// result of 5000 against a TotalSalary of 100000 gives 0.05. A zero base returns 0 so that
        /// no division by zero happens. A null base does not match the zero guard, so the lifted
        /// division returns null.
        /// </summary>
        public decimal? CalculateDeductionUnit(string type, CWABEmployeeBudget employeeBudget, decimal? deductionResult)
        {
            switch (type)
            {
                case nameof(CWABEmployeeBudgetOvertimeSplit)
                    when employeeBudget.OvertimeAnnualAmount == decimal.Zero:
                    return decimal.Zero;
                case nameof(CWABEmployeeBudgetOvertimeSplit):
                    return deductionResult / employeeBudget.OvertimeAnnualAmount;
                case nameof(CWABEmployeeBudgetBonusSplit) when employeeBudget.TotalBonus == decimal.Zero:
                    return decimal.Zero;
                case nameof(CWABEmployeeBudgetBonusSplit):
                    return deductionResult / employeeBudget.TotalBonus;
                case nameof(CWABEmployeeBudgetEvenlySplit)
                    when employeeBudget.TotalSalary == decimal.Zero:
                case nameof(CWABEmployeeBudgetSalarySplit)
                    when employeeBudget.TotalSalary == decimal.Zero:
                    return decimal.Zero;
                case nameof(CWABEmployeeBudgetEvenlySplit):
                case nameof(CWABEmployeeBudgetSalarySplit):
                    return deductionResult / employeeBudget.TotalSalary;
                default:
                    return decimal.Zero;
            }
        }

        /// <summary>
        /// Uses the parent organization of the branch the graph is currently working in.
        /// </summary>
        public FinPeriod GetFinPeriod(int fieldNbr, string fiscalYear)
        {
            var organizationId = PXAccess.GetParentOrganizationID(graph.Accessinfo.BranchID);
            return GetFinPeriod(fieldNbr, fiscalYear, organizationId);
        }

        /// <summary>
        /// The year comes from the master financial year with the highest period count, while the
        /// periods themselves are counted for the current branch's organization.
        /// </summary>
        public int NumberOfPeriods()
        {
            var masterFinYear = GetMasterFinYear();

            return GetNumberOfPeriods(masterFinYear.Year);
        }

        /// <summary>
        /// The amount is stored unchanged. Only the period ID is taken from finPeriod.
        /// </summary>
        public CWABEmployeeBudgetDistributionDetail CreateEmployeeBudgetDistributionDetail(PX.Objects.GL.IPeriod finPeriod, Guid? refNoteId, decimal? amount, string fiscalYear)
        {
            return new CWABEmployeeBudgetDistributionDetail
            {
                RefNoteId = refNoteId,
                FiscalYear = fiscalYear,
                FinPeriodId = finPeriod.FinPeriodID,
                Value = amount
            };
        }

        public IEnumerable<CWABEmployeeBudgetDeduction> GetDeductions(int? employeeBudgetId)
        {
            return SelectFrom<CWABEmployeeBudgetDeduction>.Where<CWABEmployeeBudgetDeduction.employeeBudgetId.IsEqual<@P.AsInt>>.View.Select(graph, employeeBudgetId).FirstTableItems;
        }

        public IEnumerable<CWABEmployeeBudgetDistribution> GetDistributions(int? employeeBudgetId)
        {
            return SelectFrom<CWABEmployeeBudgetDistribution>.Where<CWABEmployeeBudgetDistribution.employeeBudgetId.IsEqual<P.AsInt>>.View.Select(graph, employeeBudgetId).FirstTableItems;
        }

        private bool IsDeductionTypeSalary(string deductionValue)
        {
            var salaryDeductions = new[] { "PayRate", "TotalSalary", "TotalSalary" };
            // The second "TotalSalary" duplicates the first and does not change the result of Any.
            var contains = salaryDeductions.Any(deductionValue.Contains);
            var isOvertime = deductionValue.Contains("Overtime");
            var isBonus = deductionValue.Contains("Bonus");

            // Salary applies when a salary keyword is present, when both Overtime and Bonus
            // appear, or when neither appears. "OvertimeBonus" gives true, while "Overtime" alone
            // gives false.
            return contains || (isOvertime && isBonus) || !(isOvertime || isBonus);
        }

        private bool IsDeductionTypeEvenly(string deductionValue)
        {
            var salaryDeductions = new[] { "PayRate", "TotalSalary", "TotalSalary", "Overtime", "Bonus" };

            // True only when the text contains none of the five keywords, so "Misc" is evenly but
            // "PayRate" is not.
            return !salaryDeductions.Any(deductionValue.Contains);
        }

        private int GetNumberOfPeriods(string year)
        {
            var finPeriods = GetFinPeriods(year);

            // IsAdjustment is nullable, and a null value does not equal false, so periods with an
            // unset flag are not counted either.
            return finPeriods.Count(fp => fp.IsAdjustment == false);
        }

        private IEnumerable<CWABEmployeeBudgetSalarySplit> GetSalarySplits(int? employeeBudgetId)
        {
            return SelectFrom<CWABEmployeeBudgetSalarySplit>.Where<CWABEmployeeBudgetSalarySplit.employeeBudgetId.IsEqual<@P.AsInt>>.View.Select(graph, employeeBudgetId).FirstTableItems;
        }

        private IEnumerable<CWABEmployeeBudgetOvertimeSplit> GetOvertimeSplits(int? employeeBudgetId)
        {
            return SelectFrom<CWABEmployeeBudgetOvertimeSplit>.Where<CWABEmployeeBudgetOvertimeSplit.employeeBudgetId.IsEqual<@P.AsInt>>.View.Select(graph, employeeBudgetId).FirstTableItems;
        }

        private IEnumerable<CWABEmployeeBudgetBonusSplit> GetBonusSplits(int? employeeBudgetId)
        {
            return SelectFrom<CWABEmployeeBudgetBonusSplit>.Where<CWABEmployeeBudgetBonusSplit.employeeBudgetId.IsEqual<@P.AsInt>>.View.Select(graph, employeeBudgetId).FirstTableItems;
        }

        private FinPeriod GetFinPeriod(int fieldNbr, string year, int? organizationId)
        {
            // Period numbers are stored as two-digit text, so fieldNbr 3 is formatted as "03". The
            // result set converts implicitly to its first FinPeriod in ascending FinPeriodID
            // order.
            var usdPeriod = SelectFrom<FinPeriod>
                .Where<FinPeriod.finYear.Equal<@P.AsString>
                           .And<FinPeriod.periodNbr.IsEqual<@P.AsString>>
                           .And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
                .OrderBy<FinPeriod.finPeriodID.Asc>.View.Select(graph, year, fieldNbr.ToString("00"), organizationId);

            return usdPeriod;
        }

        private MasterFinYear GetMasterFinYear()
        {
            // Ordering by the period count descending makes the implicit conversion return the
            // year that has the most periods.
            var finYear = SelectFrom<MasterFinYear>.OrderBy<MasterFinYear.finPeriods.Desc>.View.Select(graph);

            return finYear;
        }

        private IEnumerable<FinPeriod> GetFinPeriods(string year)
        {
            var organizationId = PXAccess.GetParentOrganizationID(graph.Accessinfo.BranchID);
            // Returns every period of the year for the current branch's organization, adjustment
            // periods included, in ascending FinPeriodID order.
            return SelectFrom<FinPeriod>.Where<FinPeriod.finYear.Equal<@P.AsString>.And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>.OrderBy<FinPeriod.finPeriodID.Asc>.View.Select(graph, year, organizationId).FirstTableItems;
        }
    }
}
