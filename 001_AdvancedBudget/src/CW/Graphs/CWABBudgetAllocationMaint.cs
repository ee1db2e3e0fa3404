/*
 * Maintains budget allocation records, each with a header, source account lines and destination
 * account lines. The source() and destination() delegates show only lines whose account the
 * current user may access and whose subaccount the visibility service allows. Every header refresh
 * sets whether the views can be edited, based on the license flag, and reruns line validation.
 * Editing a source limit keeps percent and amount from both being set. Destination weights are
 * summed into the header's weight total. Saving requires at least one source and one destination
 * line. Deleting a header also removes the approval rows that share its code.
 */
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Validators.Interfaces;
using AdvancedBudget.Common;
using PX.Data;
using PX.Objects.GL;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.Services;
using static AdvancedBudget.Common.Extensions.CacheExtensions;
using static AdvancedBudget.Common.CWABGraphExtension;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;

namespace AdvancedBudget.CW.Graphs
{
    /// <summary>
    /// PXGraph&lt;TGraph, TPrimary&gt; makes CWABBudgetAllocation the primary record and provides
    /// the standard save, cancel and navigation actions for it.
    /// </summary>
    public class CWABBudgetAllocationMaint : PXGraph<CWABBudgetAllocationMaint, CWABBudgetAllocation>
    {
        /// <summary>
        /// The PXCheckCurrent attribute checks that the assumption setup record exists when the
        /// graph is used.
        /// </summary>
        [PXHidden]
        [PX.Objects.CR.PXCheckCurrent]
        public PXSetup<CWABAssumptionSetup>
            Setup;

        public PXSelect<CWABBudgetAllocation> BudgetAllocations;
        public PXSelect<CWABBudgetAllocationApprove> BudgetAllocationApprove;

        /// <summary>
        /// Re-selects the header by its current id; handlers read SourceLedgerId, FiscalYear and
        /// DistributionMethod from it and write weightTotal through its cache.
        /// </summary>
        public SelectFrom<CWABBudgetAllocation>.Where<CWABBudgetAllocation.budgetAllocationId
                            .IsEqual<CWABBudgetAllocation.budgetAllocationId.FromCurrent>>.View CurrentBudgetAllocation;
        /// <summary>
        /// PXImport allows rows to be imported into this grid, with the allocation header as the
        /// primary type.
        /// </summary>
        [PXImport(typeof(CWABBudgetAllocation))]
        public PXSelect<CWABBudgetAllocationSource, Where<CWABBudgetAllocationSource.budgetAllocationId, Equal<Current<CWABBudgetAllocation.budgetAllocationId>>>> Source;
        [PXImport(typeof(CWABBudgetAllocation))]
        public PXSelect<CWABBudgetAllocationDestination, Where<CWABBudgetAllocationDestination.budgetAllocationId, Equal<Current<CWABBudgetAllocation.budgetAllocationId>>>> Destination;

        /// <summary>
        /// Holds a single unbound row whose IsLicensed flag is filled by the RowInserting handler;
        /// the header RowSelected handler reads the flag with a null-forgiving operator.
        /// </summary>
        public PXFilter<CWABLicense> CWABLicense;
        [InjectDependency]
        public IBudgetAllocationValidator BudgetAllocationValidator { get; set; }
        [InjectDependency]
        public SubaccountVisibilityService SubaccountVisibilityService { get; set; }
        /// <summary>
        /// Delegate for the Source view, with two filters: the account must be among those the
        /// user's access rights allow, and the service must report the subaccount as visible.
        /// </summary>
        public IEnumerable source()
        {
            var filteredAccountIds = GetAccessedAccounts().Select(account => account.AccountID);
            return PXSelect<CWABBudgetAllocationSource, Where<CWABBudgetAllocationSource.budgetAllocationId,
                            Equal<Current<CWABBudgetAllocation.budgetAllocationId>>,
                            And<CWABBudgetAllocationSource.accountId,
                                In<Required<CWABBudgetAllocationSource.accountId>>>>>
                            .Select(this, filteredAccountIds.ToArray()).FirstTableItems.Where(allocationSource => SubaccountVisibilityService.IsSubVisible(allocationSource.SubaccountId,this));
        }
        /// <summary>
        /// Same two-stage filtering as source(), applied to destination lines.
        /// </summary>
        public IEnumerable destination()
        {
            var filteredAccountIds = GetAccessedAccounts().Select(account => account.AccountID);
            return PXSelect<CWABBudgetAllocationDestination, Where<CWABBudgetAllocationDestination.budgetAllocationId,
                        Equal<Current<CWABBudgetAllocation.budgetAllocationId>>,
                        And<CWABBudgetAllocationDestination.accountId,
                            In<Required<CWABBudgetAllocationDestination.accountId>>>>>
                            .Select(this, filteredAccountIds.ToArray()).FirstTableItems.Where(allocationDestination => SubaccountVisibilityService.IsSubVisible(allocationDestination.SubaccountId, this));
        }


        /// <summary>
        /// The license check runs only when the filter row arrives with no IsLicensed value, so a
        /// value that is already set is kept.
        /// </summary>
        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            var row = args.Row;
            if (row is not null)
            {
                if (!row.IsLicensed.HasValue)
                {
                    CWABLicenseHelper licenseHelper = new(null, null);
                    row.IsLicensed = licenseHelper.IsTheLicenseValid();
                }
            }
        }


        /// <summary>
        /// Skipped for deletes. The selects go through the filtering delegates, so only lines
        /// visible to the current user count toward the one-line minimum. A thrown PXException
        /// aborts the save.
        /// </summary>
        protected virtual void _(Events.RowPersisting<CWABBudgetAllocation> args)
        {
            if (args.Row is not null && args.Operation != PXDBOperation.Delete)
            {
                var sourceAllocations = Source.SelectMain();
                var destinationAllocations = Destination.SelectMain();
                if (!sourceAllocations.Any())
                {
                    RaiseException("You have to specify one or more source Budget Accounts.");
                }
                if (!destinationAllocations.Any())
                {
                    RaiseException("You have to specify one or more destination Budget Accounts.");
                }
                BudgetAllocationValidator.VerifyGraphErrors(this);
            }
        }

        protected virtual void _(Events.RowSelected<CWABBudgetAllocation> args)
        {
            // An unlicensed installation makes the header, its re-select and both line grids
            // read-only.
            CWABViewHelper.SetViewListAllowInsertUpdateDelete(
                    new System.Collections.Generic.List<PXView> { BudgetAllocations.View, CurrentBudgetAllocation.View, Source.View, Destination.View }
                    , CWABLicense.Current.IsLicensed!.Value);

            // Runs on every header refresh so that line errors are shown again each time the form
            // is drawn.
            ValidateBudgetAllocationSource();
            ValidateBudgetAllocationDestination();
        }

        protected virtual void _(Events.RowDeleted<CWABBudgetAllocation> args)
        {
            // Approval rows are matched to the header by budgetAllocationCd, not by id. They are
            // marked deleted in their cache and go out with the same save.
            IEnumerable<CWABBudgetAllocationApprove> @allocationApproves = GetBudgetAllocationApprove();
            BudgetAllocationApprove.Cache.DeleteAll(@allocationApproves);
        }


        protected virtual void _(Events.RowSelected<CWABBudgetAllocationSource> args)
        {
            if (args.Row is not null)
            {
                // Checks each displayed source line against GL budget lines for the header's
                // source ledger and fiscal year.
                CheckAllocationForDuplication(args.Row, CurrentBudgetAllocation.Current.SourceLedgerId,
                    CurrentBudgetAllocation.Current.FiscalYear, args.Cache);
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABBudgetAllocationSource, CWABBudgetAllocationSource.limitPercent> args)
        {
            CWABBudgetAllocationSource budgetSource = args.Row;
            // A nonzero percent clears the amount, while a zero percent keeps it; for example,
            // setting 50 sets LimitAmount to 0.
            budgetSource.LimitAmount = budgetSource.LimitPercent == decimal.Zero ? budgetSource.LimitAmount : decimal.Zero;
        }

        protected virtual void _(Events.FieldUpdated<CWABBudgetAllocationSource, CWABBudgetAllocationSource.limitAmount> args)
        {
            CWABBudgetAllocationSource budgetSource = args.Row;
            // Assigning the property directly raises no FieldUpdated event, so this does not
            // trigger the percent handler. For example, an amount of 0 resets the percent to 100,
            // and an amount of 1500 sets the percent to 0.
            budgetSource.LimitPercent = budgetSource.LimitAmount == decimal.Zero ? 100.00m : decimal.Zero;
            var budgetLine = GetBudgetLine(budgetSource);
            // Caps the amount at the matching budget line. For example, 1500 against a line of
            // 1000 becomes 1000. With no matching line the amount is left uncapped.
            if (budgetSource.LimitAmount != decimal.Zero && budgetLine is not null)
            {
                budgetSource.LimitAmount = budgetSource.LimitAmount > budgetLine.Amount ? budgetLine.Amount : budgetSource.LimitAmount;
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABBudgetAllocationDestination, CWABBudgetAllocationDestination.weight> args)
        {
            RecalculateWeightTotal();
        }

        protected virtual void _(Events.RowSelected<CWABBudgetAllocationDestination> args)
        {
            var allocation = args.Row;
            if (allocation is not null)
            {
                CheckAllocationForDuplication(args.Row, CurrentBudgetAllocation.Current.SourceLedgerId,
                    CurrentBudgetAllocation.Current.FiscalYear, args.Cache);
                // The total is recomputed only for rows already linked to an allocation header.
                if (allocation.BudgetAllocationId is not null)
                {
                    RecalculateWeightTotal();
                }
            }
        }

        protected virtual void _(Events.FieldVerifying<CWABBudgetAllocationDestination, CWABBudgetAllocationDestination.weight> args)
        {
            // Weight limits apply only to distribution method "C"; the validator decides which
            // values are allowed.
            if (IsWeightValidationRequired())
            {
                BudgetAllocationValidator.ValidateWeightValueForPercentageAmount((decimal)args.NewValue);
            }
        }

        protected virtual void _(Events.FieldUpdated<CWABBudgetAllocation.branchId> args)
        {
            var row = args.Row as CWABBudgetAllocation;
            if(row is not null)
                row.OrganizationId = PXAccess.GetParentOrganizationID(row.BranchId);
        }

        #region Private methods

        private void ValidateBudgetAllocationSource()
        {
            // Lines still missing an account, branch or subaccount are left out, so rows that are
            // only partly entered are not validated yet.
            List<CWABBudgetAllocationSource> sources = Source.SelectMain()
                .Where(source => source.AccountId.HasValue && source.BranchId.HasValue && source.SubaccountId.HasValue).ToList();
            BudgetAllocationValidator.ValidateBudgetAllocationSource(this, sources, CurrentBudgetAllocation.Current, Source.Cache);
        }

        private void ValidateBudgetAllocationDestination()
        {
            List<CWABBudgetAllocationDestination> destinations = Destination.SelectMain()
                .Where(source => source.AccountId.HasValue && source.BranchId.HasValue && source.SubaccountId.HasValue).ToList();
            BudgetAllocationValidator.ValidateBudgetAllocationDestination(this, destinations, CurrentBudgetAllocation.Current, Destination.Cache);
            // The percentage check across all destinations also applies only to distribution
            // method "C".
            if (IsWeightValidationRequired())
            {
                BudgetAllocationValidator.ValidatePercentageOnAllocationDestination(destinations, Destination.Cache);
            }
        }

        private bool IsWeightValidationRequired()
        {
            // With no current header the null-conditional gives null, so the result is false.
            return CurrentBudgetAllocation.Current?.DistributionMethod == "C";
        }

        private void RecalculateWeightTotal()
        {
            // Sum over nullable decimals skips null weights and gives 0 for no lines. This select
            // bypasses the destination() delegate, so lines hidden from the user still count
            // toward the total.
            var total = GetBudgetAllocationDestination().Sum(d => d.Weight);
            CurrentBudgetAllocation.Cache.SetValue<CWABBudgetAllocation.weightTotal>(CurrentBudgetAllocation.Current, total);
        }

        private void CheckAllocationForDuplication(CWABBudgetAllocationAccountBase allocation, int? ledgerId, string finYear, PXCache cache)
        {
            var budgetLines = GetBudgetLines(allocation.AccountId, allocation.SubaccountId, allocation.BranchId, ledgerId, finYear);

            foreach (GLBudgetLine budgetLine in budgetLines)
            {
                CWABGroupGlBudgetLine budgetLineExt = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
                // Budget lines with an empty source type or "Manually" are allowed. Any other
                // source type puts a row-level error on the line's account field, and the loop
                // raises it for every such match.
                if (!string.IsNullOrEmpty(budgetLineExt.UsrCWABSourceType) && budgetLineExt.UsrCWABSourceType != "Manually")
                {
                    RaiseException<CWABBudgetAllocationAccountBase.accountId>(
                                cache, allocation, "Account-Subaccount pair has an underlying data on Budgets. Allocation is not possible.", null, PXErrorLevel.RowError);
                }
            }
        }

        private IEnumerable<CWABBudgetAllocationDestination> GetBudgetAllocationDestination()
        {
            return SelectFrom<CWABBudgetAllocationDestination>
                .Where<CWABBudgetAllocationDestination.budgetAllocationId.IsEqual<
                   CWABBudgetAllocation.budgetAllocationId.FromCurrent>>
                .View.Select(this).FirstTableItems;
        }

        private IEnumerable<CWABBudgetAllocationApprove> GetBudgetAllocationApprove()
        {
            return SelectFrom<CWABBudgetAllocationApprove>
                .Where<CWABBudgetAllocationApprove.budgetAllocationCd.IsEqual<
                   CWABBudgetAllocation.budgetAllocationCd.FromCurrent>>
                .View.Select(this).FirstTableItems;
        }

        /// <summary>
        /// Matches all five keys exactly and can return several lines.
        /// </summary>
        private IEnumerable<GLBudgetLine> GetBudgetLines(int? accountId, int? subId, int? branchId, int? ledgerId, string finYear)
        {
            return SelectFrom<GLBudgetLine>
            .Where<GLBudgetLine.accountID.Equal<P.AsInt>>
            .And<GLBudgetLine.subID.IsEqual<P.AsInt>>
            .And<GLBudgetLine.branchID.IsEqual<P.AsInt>>
            .And<GLBudgetLine.ledgerID.IsEqual<P.AsInt>>
            .And<GLBudgetLine.finYear.IsEqual<P.AsString>>
            .View.Select(this, accountId
            , subId
            , branchId
            , ledgerId
            , finYear).FirstTableItems;
        }
        /// <summary>
        /// The resultset converts to its first GLBudgetLine, or to null when nothing matches. The
        /// header's fiscal year and source ledger are combined with the line's branch, account and
        /// subaccount.
        /// </summary>
        private GLBudgetLine GetBudgetLine(CWABBudgetAllocationAccountBase accountBase)
        {
            return SelectFrom<GLBudgetLine>
            .Where<GLBudgetLine.finYear.Equal<P.AsString>>
            .And<GLBudgetLine.ledgerID.Equal<P.AsInt>>
            .And<GLBudgetLine.branchID.Equal<P.AsInt>>
            .And<GLBudgetLine.accountID.Equal<P.AsInt>>
            .And<GLBudgetLine.subID.IsEqual<P.AsInt>>
            .View.Select(this, CurrentBudgetAllocation.Current.FiscalYear
            , CurrentBudgetAllocation.Current.SourceLedgerId
            , accountBase.BranchId
            , accountBase.AccountId
            , accountBase.SubaccountId);
        }
        private IEnumerable<Account> GetAccessedAccounts()
        {
            // Match against the current user name limits the accounts to those the user's
            // restriction groups allow; ToList runs the query once.
            return SelectFrom<Account>.Where<Match<Current<AccessInfo.userName>>>.View.Select(this)
                                                                                .FirstTableItems.ToList();
        }

        /// <summary>
        /// The thrown PXException ends the persisting handler, and the save fails with this
        /// message.
        /// </summary>
        private static void RaiseException(string message)
        {
            throw new PXException(message);
        }

        #endregion
    }
}
