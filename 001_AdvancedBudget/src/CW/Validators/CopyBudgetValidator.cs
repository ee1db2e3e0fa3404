/*
 * Checks the inputs of a budget-copy process before and while lines are copied: the filter's
 * target ledger and year, the selected set, and each line's target. Targets default to the source
 * line's own ledger and year when the filter leaves them empty. Each check throws a PXException
 * with a message instead of returning a result, so the caller stops at the first failure. The year
 * check writes the line's year into the filter when no target year was chosen, which changes what
 * later calls read from the same filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Validators.Interfaces;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.Common.Extensions;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using PX.Objects.GL.FinPeriods.TableDefinition;
using AdvancedBudget.CW.Graphs;

namespace AdvancedBudget.CW.Validators
{
    public class CopyBudgetValidator : ICopyBudgetValidator
    {
        /// <summary>
        /// Clears the cache before each throw. With balance type "A" a ledger is required even when
        /// a year is set. For any other type either field alone is enough, and only both being
        /// empty fails.
        /// </summary>
        public void ValidateMandatoryFields(PXCache cache, int? copyLedgerId, string copyFiscalYear, string ledgerBalanceType)
        {
            if (ledgerBalanceType == "A" && copyLedgerId == null)
            {
                cache.Clear();
                throw new PXException("At least Copy to Ledger should be selected.");
            }

            if (copyLedgerId == null && copyFiscalYear == null)
            {
                cache.Clear();
                throw new PXException(
                    "At least one of the Copy to Ledger Or Year should be selected.");
            }
        }

        /// <summary>
        /// An empty selection is rejected before any line is processed.
        /// </summary>
        public void ValidateCopyBudget(IEnumerable<GLBudgetLine> budgetAllocations)
        {
            if (budgetAllocations.IsEmpty())
            {
                throw new PXException("No records were selected.");
            }
        }

        /// <summary>
        /// Rejects a line whose target already exists. It then requires the target ledger to be
        /// linked to the filter's organization; with no target ledger chosen, the line's own ledger
        /// is checked instead.
        /// </summary>
        public void ValidateBudgetLine(CWABCopyBudgetProcess graph, GLBudgetLine budgetLine)
        {
            if (DoesBudgetLineExist(graph, budgetLine))
            {
                throw new PXException("The record already exists. The line couldn't be copied.");
            }

            var links = GetLedgerLink(graph, graph.Filter.Current.CopyLedgerId ?? budgetLine.LedgerID).Select(x => x.OrganizationID).ToList();

            if (!links.Contains(graph.Filter.Current.OrganizationId))
            {
                throw new PXException("Copy to Ledger is not related to selected Company or Branch.");
            }
        }

        public void ValidateCopyToYear(CWABCopyBudgetProcess graph, GLBudgetLine budgetLine)
        {
            // The target year needs a row on the Preferences screen before lines can be copied.
            var copyYear = graph.Filter.Current.CopyFiscalYear ?? budgetLine.FinYear;
            // A null result means no row exists for that year.
            if (GetHoursPerYear(graph, copyYear) == null)
            {
                var error = $"Year {copyYear} firstly must be specified on Preferences screen.";
                throw new PXException(error);
            }

            // The helper returns true when the two period counts differ, and the error is raised
            // in that case.
            if (DoYearsHaveTheSamePeriods(graph, budgetLine.FinYear))
            {
                var error = $"{budgetLine.FinYear} and {graph.Filter.Current.CopyFiscalYear} years have different count of periods. Copy to {graph.Filter.Current.CopyFiscalYear} year is not possible.";
                throw new PXException(error);
            }
        }

        /// <summary>
        /// Compares the non-adjustment period counts of the source year and the filter's target
        /// year, and returns true when they differ. With no target year it stores the source year
        /// in the filter and returns false, so later lines compare against that year.
        /// </summary>
        private bool DoYearsHaveTheSamePeriods(CWABCopyBudgetProcess graph, string year)
        {
            if (graph.Filter.Current.CopyFiscalYear != null)
            {
                var periods = GetNumberOfPeriods(graph, year);
                var copyToPeriods = GetNumberOfPeriods(graph, graph.Filter.Current.CopyFiscalYear);

                return periods != copyToPeriods;
            }

            graph.Filter.Current.CopyFiscalYear = year;
            return false;
        }

        private int GetNumberOfPeriods(PXGraph graph, string year)
        {
            var finPeriods = GetFinPeriods(graph, year);
            // Adjustment periods are left out, so a year of 12 regular periods plus one adjustment
            // period counts as 12.
            return finPeriods.Count(fp => fp.IsAdjustment == false);
        }

        private IEnumerable<OrganizationLedgerLink> GetLedgerLink(CWABCopyBudgetProcess graph, int? ledgerId)
        {
            return SelectFrom<OrganizationLedgerLink>
                    .Where<OrganizationLedgerLink.ledgerID.IsEqual<@P.AsInt>>
                    .View.Select(graph, ledgerId).FirstTableItems;
        }

        private IEnumerable<FinPeriod> GetFinPeriods(PXGraph graph, string year)
        {
            // Periods are read for the organization of the current user's branch, not for the
            // filter's organization.
            var currentOrganizationId = PXAccess.GetParentOrganizationID(graph.Accessinfo.BranchID);
            var selectFinPeriods = SelectFrom<FinPeriod>
                    .Where<FinPeriod.finYear.IsEqual<@P.AsString>
                        .And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
                    .OrderBy<Asc<FinPeriod.finPeriodID>>
                    .View.Select(graph, year, currentOrganizationId);

            return selectFinPeriods.FirstTableItems;
        }

        private CWABHoursPerYear GetHoursPerYear(PXGraph graph, string year)
        {
            // Casting the result set gives its first row, or null when no row matches.
            return (CWABHoursPerYear) SelectFrom<CWABHoursPerYear>
                    .Where<CWABHoursPerYear.year.IsEqual<@P.AsString>>
                    .View.Select(graph, year);
        }

        /// <summary>
        /// Looks for a line at the copy target. It must have the same branch, account and
        /// subaccount as the source, with the filter's year and ledger or, where those are empty,
        /// the source's own.
        /// </summary>
        private bool DoesBudgetLineExist(CWABCopyBudgetProcess graph, GLBudgetLine existingBudgetLine)
        {
            var copyYear = graph.Filter.Current.CopyFiscalYear ?? existingBudgetLine.FinYear;
            var copyLedgerId = graph.Filter.Current.CopyLedgerId ?? existingBudgetLine.LedgerID;

            var barQuery = SelectFrom<GLBudgetLine>
                    .Where<GLBudgetLine.branchID.IsEqual<@P.AsInt>
                        .And<GLBudgetLine.finYear.IsEqual<@P.AsString>
                            .And<GLBudgetLine.ledgerID.IsEqual<@P.AsInt>
                                .And<GLBudgetLine.accountID.IsEqual<@P.AsInt>
                                    .And<GLBudgetLine.subID.IsEqual<@P.AsInt>>>>>>
                    .View
                .Select(
                    graph,
                    existingBudgetLine.BranchID,
                    copyYear,
                    copyLedgerId,
                    existingBudgetLine.AccountID,
                    existingBudgetLine.SubID).AsQueryable();

            return barQuery.Any();
        }
    }
}
