/*
 * Backs a screen for keying and distributing budget amounts by business account, account, branch
 * and subaccount across the fiscal periods of one view and year. At construction one dynamic
 * PeriodN column is registered per regular period, and its selecting and updating handlers read or
 * write the CWABBusinessAccountDetail row for that period, linked to its view detail by NoteId.
 * Every edit or distribution ends by recomputing the row's AllocatedAmount, which RowSelected
 * compares against Amount. Changing any filter key clears both caches so the view reloads, and the
 * license flag read in RowSelected is set when the license row is inserted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.Common;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Services;
using CommonServiceLocator;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.Common.Extensions;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;

#pragma warning disable CS1591

namespace AdvancedBudget.CW.Graphs;

public class CWABBusinessAccountSubledgerBudgetMaint : PXGraph<CWABBusinessAccountSubledgerBudgetMaint>, PXImportAttribute.IPXPrepareItems
{
	[InjectDependency]
	public SubaccountVisibilityService SubaccountVisibilityService { get; set; }

	[PXHiddenAttribute]
	[PXCheckCurrentAttribute]
	public PXSetup<CWABAssumptionSetup> Setup;

	public PXSave<CWABBusinessAccountSubledgerFilter> Save;

	public PXCancel<CWABBusinessAccountSubledgerFilter> Cancel;

	public PXFilter<CWABBusinessAccountSubledgerFilter> Filter;

	public PXFilter<CWABBusinessAccountDistributeFilter> DistributeFilter;

	public PXFilter<CWABLicense> CWABLicense;

	[PXImport(typeof(CWABBusinessAccountSubledgerFilter))]
	public FbqlSelect<SelectFromBase<CWABBusinessAccountViewDetail, TypeArrayOf<IFbqlJoin>.Empty>, CWABBusinessAccountViewDetail>.View BusinessAccountViewDetails;

	public FbqlSelect<SelectFromBase<CWABBusinessAccountDetail, TypeArrayOf<IFbqlJoin>.Empty>, CWABBusinessAccountDetail>.View BusinessAccountDetails;

	public PXAction<CWABBusinessAccountViewDetail> Distribute;


	public CWABBusinessAccountSubledgerBudgetMaint()
	{
		GenerateColumns();
	}

	/// <summary>
	/// Captures the filter before the dialog, but the Where over selected rows is deferred, so
	/// which rows are selected is read only when PerformDistribution iterates them after the user
	/// confirms.
	/// </summary>
	[PXButton]
	[PXUIFieldAttribute(DisplayName = "Distribute", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
	protected virtual void distribute()
	{
		CWABBusinessAccountDistributeFilter filter = DistributeFilter.Current;

		var viewDetailsToDistribute = BusinessAccountViewDetails
			.SelectMain()
			.Where(viewDetail => viewDetail.Selected == true);

		if (DistributeFilter.AskExt(true).IsPositive())
		{
			PerformDistribution(viewDetailsToDistribute, filter.Method);
		}
	}

	public IEnumerable businessAccountViewDetails()
	{
		IEnumerable<CWABBusinessAccountViewDetail> result = GetViewDetails();

		return GetFilteredViewDetails(result);
	}

	/// <summary>
	/// Every incoming column whose key contains "Period" is parsed with
	/// DecimalHelper.ParseAmountValue, and each row is stamped with the filter's ViewId and fiscal
	/// year and SourceType "New". values.Add requires that the row not already carry those keys,
	/// while keys uses the indexer and overwrites them.
	/// </summary>
	public bool PrepareImportRow(string viewName, IDictionary keys, IDictionary values)
	{
		IEnumerable<string> periodKeys = values.Keys.ToArray<string>().Where(key => key.Contains("Period"));

		foreach (string periodKey in periodKeys)
		{
			values[periodKey] = DecimalHelper.ParseAmountValue(values[periodKey]);
		}

		values.Add("ViewId", Filter.Current.ViewId);
		keys["ViewId"] = Filter.Current.ViewId;
		values.Add("fiscalYear", Filter.Current.FiscalYear);
		keys["fiscalYear"] = Filter.Current.FiscalYear;
		values.Add("SourceType", "New");
		keys["SourceType"] = "New";

		return true;
	}

	/// <summary>
	/// Returns true only when no existing row was matched for the import line.
	/// </summary>
	public bool RowImporting(string viewName, object row)
	{
		return row == null;
	}

	public bool RowImported(string viewName, object row, object oldRow)
	{
		return oldRow == null;
	}

	public void PrepareItems(string viewName, IEnumerable items)
	{

	}

	/// <summary>
	/// Counts only non-adjustment periods of the year, for the organization of the current branch;
	/// e.g. 12 regular periods plus one adjustment period gives 12. With no year given, the master
	/// year with the most periods is used.
	/// </summary>
	public int GetNumberOfPeriods(string year = null)
	{
		if (string.IsNullOrEmpty(year))
		{
			year = GetMasterFinYear()?.Year;
		}

		IEnumerable<FinPeriod> finPeriods = GetFinPeriods(year);

		return finPeriods
			.Count(fp => fp.IsAdjustment == false);
	}

	/// <summary>
	/// Computes the license flag only once, when the row arrives without it, so the RowSelected
	/// handler of the filter can dereference IsLicensed.
	/// </summary>
	protected virtual void _(Events.RowInserting<CWABLicense> args)
	{
		CWABLicense cwabLicense = args.Row;
		if (cwabLicense == null) return;
		if (cwabLicense.IsLicensed == null)
		{
			CWABLicenseHelper cwabLicenseHelper = new(null, null);
			cwabLicense.IsLicensed = cwabLicenseHelper.IsTheLicenseValid();
		}
	}

	/// <summary>
	/// The ledger check scans every row of the view, not just this one, so any foreign branch flags
	/// each displayed row. The amount check rounds the allocation to two places first: Amount 100
	/// with AllocatedAmount 99.999 passes, 99.99 warns.
	/// </summary>
	protected virtual void _(Events.RowSelected<CWABBusinessAccountViewDetail> args)
	{
		CWABBusinessAccountViewDetail viewDetail = args.Row;
		if (viewDetail != null)
		{
			if (Filter.Current.LedgerId != null)
			{
				VerifyLedgerBranchesForViewDetails(viewDetail);
			}
			ValidateViewDetailAmounts(viewDetail);
		}
	}

	/// <summary>
	/// Rows without a view or fiscal year are silently skipped at save. The screen ID has its dots
	/// removed, e.g. "GL.30.10.00" becomes "GL301000", with "00000000" when no screen is known.
	/// </summary>
	protected virtual void _(Events.RowPersisting<CWABBusinessAccountViewDetail> args)
	{
		CWABBusinessAccountViewDetail viewDetail = args.Row;
		if (viewDetail != null)
		{
			if (string.IsNullOrEmpty(viewDetail.ViewId) || string.IsNullOrEmpty(viewDetail.FiscalYear))
				args.Cancel = true;
			else
			{
				Guid createdById = ServiceLocator.Current.GetInstance<ICurrentUserInformationProvider>().GetUserIdAccountingForImpersonationOrDefault();
				viewDetail.CreatedById = createdById;
				viewDetail.CreatedByScreenId = this.Accessinfo?.ScreenID != null ? this.Accessinfo.ScreenID.Replace(".", string.Empty) : "00000000";
			}
		}
	}

	/// <summary>
	/// Ties manually added rows to the current filter's view and year, mirroring what
	/// PrepareImportRow does for imported rows.
	/// </summary>
	protected virtual void _(Events.RowInserting<CWABBusinessAccountViewDetail> args)
	{
		CWABBusinessAccountViewDetail viewDetail = args.Row;
		if (viewDetail != null)
		{
			viewDetail.ViewId = Filter.Current.ViewId;
			viewDetail.FiscalYear = Filter.Current.FiscalYear;
			viewDetail.SourceType = "New";
		}
	}

	/// <summary>
	/// Setting OrganizationId on the row directly keeps it in step with the chosen branch; the
	/// cache clear discards cached rows of both views so they are reread under the new filter.
	/// </summary>
	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountSubledgerFilter.branchId> args)
	{
		if (args.Row is CWABBusinessAccountSubledgerFilter row)
		{
			row.OrganizationId = PXAccess.GetParentOrganizationID(row.BranchId);
		}
		CleanViewDetailCache();
	}

	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountSubledgerFilter.viewId> args)
	{
		CleanViewDetailCache();
	}

	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountSubledgerFilter.accountId> args)
	{
		CleanViewDetailCache();
	}

	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountSubledgerFilter.fiscalYear> args)
	{
		CleanViewDetailCache();
	}

	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountSubledgerFilter.organizationId> args)
	{
		CleanViewDetailCache();
	}

	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountViewDetail.businessAccountId> args)
	{
		args.Cache.SetDefaultExt<CWABBusinessAccountViewDetail.businessDescription>(args.Row);
	}

	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountViewDetail.subId> args)
	{
		args.Cache.SetDefaultExt<CWABBusinessAccountViewDetail.subDescription>(args.Row);
	}

	protected virtual void _(Events.FieldUpdated<CWABBusinessAccountViewDetail.accountId> args)
	{
		args.Cache.SetDefaultExt<CWABBusinessAccountViewDetail.accountDescription>(args.Row);
	}

	/// <summary>
	/// A change other than a pure toggle of Selected moves a "Loaded" row to "In Process"; TrimEnd
	/// allows for a padded status value. UpdateAllocatedAmount also goes through Update, so
	/// distributions trigger this too.
	/// </summary>
	protected virtual void _(Events.RowUpdated<CWABBusinessAccountViewDetail> args)
	{
		CWABBusinessAccountViewDetail row = args.Row;
		CWABBusinessAccountViewDetail oldRow = args.OldRow;
		if (row != null && oldRow != null && row.Selected == oldRow.Selected && row.Status.TrimEnd() == "Loaded")
		{
			row.Status = "In Process";
		}
	}

	/// <summary>
	/// Requires the license row to exist with IsLicensed set. Unlicensed, both views and Distribute
	/// are locked; licensed, inserting and distributing further need both a view and a fiscal year
	/// in the filter.
	/// </summary>
	protected virtual void _(Events.RowSelected<CWABBusinessAccountSubledgerFilter> args)
	{
		bool isLicensed = CWABLicense.Current.IsLicensed!.Value;
		CWABViewHelper.SetViewListAllowInsertUpdateDelete(new List<PXView> { Filter.View, BusinessAccountViewDetails.View}, isLicensed);
		Distribute.SetEnabled(isLicensed);
		if (!isLicensed)
			return;
		CWABBusinessAccountSubledgerFilter filter = args.Row;
		if (filter != null)
		{
			bool allowInsert = filter.ViewId != null && filter.FiscalYear != null;

			BusinessAccountViewDetails.AllowInsert = allowInsert;
			Distribute.SetEnabled(allowInsert);
		}
	}

	/// <summary>
	/// Seeds one zero-valued detail per regular period of the filter's year, so each PeriodN column
	/// has a row to edit and to distribute into.
	/// </summary>
	protected virtual void _(Events.RowInserted<CWABBusinessAccountViewDetail> args)
	{
		if (args.Row != null)
		{
			int numberOfPeriods = GetNumberOfPeriods(Filter.Current.FiscalYear);
			int? organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

			for (int fieldNbr = 1; fieldNbr <= numberOfPeriods; fieldNbr++)
			{
				InsertAccountDetail(fieldNbr, Filter.Current.FiscalYear, organizationId, args.Row.NoteId);
			}
		}
	}

	/// <summary>
	/// PeriodN values live only in the detail cache, so both caches must be cleared together to
	/// keep the view and its period amounts consistent.
	/// </summary>
	private void CleanViewDetailCache()
	{
		BusinessAccountViewDetails.Cache.Clear();
		BusinessAccountDetails.Cache.Clear();
	}

	/// <summary>
	/// CreateBusinessAccountDetail dereferences the period, so the period number must exist in the
	/// year for the branch's organization.
	/// </summary>
	private void InsertAccountDetail(int fieldNbr, string year, int? organizationId, Guid? refNoteId)
	{
		FinPeriod finPeriod = GetFinPeriod(fieldNbr, year, organizationId);
		CWABBusinessAccountDetail accountDetail = CreateBusinessAccountDetail(finPeriod, refNoteId, 0m);
		BusinessAccountDetails.Insert(accountDetail);
	}

	private void ValidateViewDetailAmounts(CWABBusinessAccountViewDetail viewDetail)
	{
		decimal? viewDetailAmount = viewDetail.Amount;
		decimal roundedAllocatedAmount = DecimalHelper.Round(viewDetail.AllocatedAmount, 2);
		if (viewDetailAmount != roundedAllocatedAmount)
		{
			BusinessAccountViewDetails.Cache.RaiseException<CWABBusinessAccountViewDetail.accountId>(viewDetail, "Distributed Amount is not equal to Amount.", null, PXErrorLevel.RowWarning);
		}
		else
		{
			BusinessAccountViewDetails.Cache.ClearFieldSpecificError<CWABBusinessAccountViewDetail.accountId>(viewDetail, "Distributed Amount is not equal to Amount.");
		}
	}

	private void VerifyLedgerBranchesForViewDetails(CWABBusinessAccountViewDetail viewDetail)
	{
		var ledgerBranchIds = GetLedgerBranches()
			.Select(branch => branch.BranchID);

		bool invalidBranchIdFound = BusinessAccountViewDetails
			.SelectMain()
			.Any(detail => detail.BranchId.IsNotIn(ledgerBranchIds));


		if (invalidBranchIdFound)
			BusinessAccountViewDetails.Cache.RaiseException<CWABBusinessAccountViewDetail.branchId>(viewDetail, "View contains branches that are not belonged to the selected Ledger.", null, PXErrorLevel.RowError);
	}

	/// <summary>
	/// Runs from the constructor, so columns follow the master year with the most periods, not the
	/// filter's year. fieldNumber is copied per iteration because a for loop shares one variable,
	/// and the lambdas would otherwise all see the final value.
	/// </summary>
	private void GenerateColumns()
	{
		int numberOfPeriods = GetNumberOfPeriods();
		var maxFinYear = GetMasterFinYear();
		for (int i = 1; i <= numberOfPeriods; i++)
		{
			int fieldNumber = i;
			string fieldName = "Period" + i;

			if (!BusinessAccountViewDetails.Cache.Fields.Contains(fieldName))
			{
				BusinessAccountViewDetails.Cache.Fields.Add(fieldName);
			}

			FieldSelecting.AddHandler(typeof(CWABBusinessAccountViewDetail), fieldName, (cache, args) => PeriodFieldSelecting(args, maxFinYear, fieldNumber));
			FieldUpdating.AddHandler(typeof(CWABBusinessAccountViewDetail), fieldName, (cache, args) => PeriodFieldUpdating(args, fieldNumber));
		}
	}

	/// <summary>
	/// An existing period row takes the entered value as is; when none exists, one is inserted with
	/// the value floored at zero, null counting as 0. Either way the row's AllocatedAmount is then
	/// recomputed from all its details.
	/// </summary>
	private void PeriodFieldUpdating(PXFieldUpdatingEventArgs args, int fieldNbr)
	{
		if (args.Row is not CWABBusinessAccountViewDetail row) return;
		CWABBusinessAccountDetail businessAccountDetail = GetBusinessAccountDetail(row.NoteId, fieldNbr);
		decimal newValue = Math.Max(0m, (decimal)(args.NewValue ?? 0m));
		if (businessAccountDetail != null)
		{
			UpdateDetail(args.NewValue, businessAccountDetail);
		}
		else
		{
			InsertDetail(row.NoteId, newValue, fieldNbr);
		}

		UpdateAllocatedAmount(row);
	}

	/// <summary>
	/// Period and organization are resolved as in GetBusinessAccountDetail, so a later lookup by
	/// the same column number finds the inserted row.
	/// </summary>
	private void InsertDetail(Guid? refNoteId, decimal newValue, int fieldNbr)
	{
		int? organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);
		FinPeriod finPeriod = GetFinPeriod(fieldNbr, Filter.Current.FiscalYear, organizationId);
		CWABBusinessAccountDetail accountDetail = CreateBusinessAccountDetail(finPeriod, refNoteId, newValue);
		BusinessAccountDetails.Insert(accountDetail);
	}

	private CWABBusinessAccountDetail CreateBusinessAccountDetail(IPeriod finPeriod, Guid? refNoteId, decimal? value)
	{
		return new CWABBusinessAccountDetail
		{
			RefNoteId = refNoteId,
			FiscalYear = Filter.Current.FiscalYear,
			FinPeriodId = finPeriod.FinPeriodID,
			Value = value
		};
	}

	/// <summary>
	/// A method of "Evenly", ignoring trailing spaces, splits each amount equally; any other value,
	/// null included, is looked up as a distribution assumption code for the fiscal year and its
	/// per-period values act as weights.
	/// </summary>
	private void PerformDistribution(IEnumerable<CWABBusinessAccountViewDetail> viewDetailsToDistribute, string method)
	{
		if (method?.TrimEnd() != "Evenly")
		{
			string fiscalYear = Filter.Current.FiscalYear;
			var assumption = GetDistributionAssumption(fiscalYear, method);
			Guid? assumptionRefNoteId = assumption?.NoteId;
			var details = GetDistributionDetails(assumptionRefNoteId, fiscalYear).ToList();
			decimal? detailsSum = details.Sum(detail => detail.Value);

			viewDetailsToDistribute.ForEach(viewDetail => DistributeViewDetailAmount(viewDetail, details, detailsSum.GetValueOrDefault()));
		}
		else
		{
			viewDetailsToDistribute.ForEach(DistributeBusinessAccountViewDetailEvenly);
		}
	}

	/// <summary>
	/// Weights are scaled by Amount over the weight total: Amount 1200 with weights 1, 2 and 3
	/// gives a ratio of 200 and periods of 200, 400 and 600. A zero total makes every period 0, and
	/// a period with no weight also gets 0.
	/// </summary>
	private void DistributeViewDetailAmount(CWABBusinessAccountViewDetail viewDetail, IReadOnlyCollection<CWABDistributionAssumptionDetail> details, decimal detailsSum)
	{
		if (viewDetail != null)
		{
			List<CWABBusinessAccountDetail> processedDetails = new List<CWABBusinessAccountDetail>();
			decimal viewDetailAmount = viewDetail.Amount.GetValueOrDefault();
			decimal distributionRatio = detailsSum != 0 ? viewDetailAmount / detailsSum : 0;

			var accountViewDetails = GetBusinessAccountDetails(viewDetail.NoteId).ToList();
			int? organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);
			// The loop runs over as many period numbers as the row has details, matching each
			// numbered period to its detail by FinPeriodId.
			for (int period = 1; period <= accountViewDetails.Count; period++)
			{
				FinPeriod finPeriod = GetFinPeriod(period, Filter.Current.FiscalYear, organizationId);

				CWABBusinessAccountDetail accountDetail = accountViewDetails.FirstOrDefault(detail => detail.FinPeriodId == finPeriod?.FinPeriodID);
				if (accountDetail != null)
				{
					CWABDistributionAssumptionDetail detail = details.FirstOrDefault(detail => detail.FinPeriodId == finPeriod?.FinPeriodID);
					accountDetail.Value = (detail?.Value ?? 0) * distributionRatio;
					processedDetails.Add(accountDetail);
				}
			}

			// Only non-zero periods take part in rounding, so a remainder adjustment never lands
			// on a period that received nothing.
			var detailsToRound = processedDetails
				.Where(detail => detail.Value.GetValueOrDefault() != 0)
				.ToList();

			RoundDetails(detailsToRound);

			// Clearing Selected before the Update in UpdateAllocatedAmount keeps the distributed
			// row from being picked again and lets RowUpdated treat the change as an edit.
			viewDetail.Selected = false;
			UpdateAllocatedAmount(viewDetail);
		}
	}

	/// <summary>
	/// The remainder from PeriodRounder fixes the walk order: negative goes from the latest period
	/// back, otherwise from the earliest. Each value is rounded to two places and then adjusted,
	/// with the remainder passed by ref so the adjustment carries across periods.
	/// </summary>
	private void RoundDetails(IReadOnlyCollection<CWABBusinessAccountDetail> details)
	{
		List<decimal> rawAmounts = details.Select(detail => detail.Value.GetValueOrDefault()).ToList();
		int remainingAmount = PeriodRounder.GetPeriodRemainder(rawAmounts);

		var enumeratedDetails = remainingAmount < 0
			? details.OrderByDescending(detail => detail.FinPeriodId).ToList()
			: details.OrderBy(detail => detail.FinPeriodId).ToList();

		foreach (var detail in enumeratedDetails)
		{
			decimal amount = DecimalHelper.Round(detail.Value, 2);
			PeriodRounder.SetPeriodAmountAccordingRemainder(ref amount, ref remainingAmount);

			UpdateAccountDetail(detail, amount);
		}
	}

	/// <summary>
	/// Each period starts from Amount divided by the detail count, rounded to two places: 100 over
	/// 3 periods gives 33.33 each, 99.99 in all, before the remainder adjustment. With no details
	/// the share is 0, and the walk order follows the sign of the remainder as in RoundDetails.
	/// </summary>
	private void DistributeBusinessAccountViewDetailEvenly(CWABBusinessAccountViewDetail viewDetail)
	{
		List<CWABBusinessAccountDetail> viewDetailsAPeriod = GetBusinessAccountDetails(viewDetail?.NoteId).ToList();
		decimal amount = viewDetailsAPeriod.Count == 0 ? 0 : DecimalHelper.Round((viewDetail?.Amount / viewDetailsAPeriod.Count).GetValueOrDefault(), 2);
		int itemRemainingAmount = PeriodRounder.GetPeriodRemainder((viewDetail?.Amount).GetValueOrDefault(), amount, viewDetailsAPeriod.Count);

		var enumeratedList = itemRemainingAmount < 0
			? viewDetailsAPeriod.OrderByDescending(detail => detail.FinPeriodId)
			: viewDetailsAPeriod.OrderBy(detail => detail.FinPeriodId);

		foreach (var detail in enumeratedList)
		{
			decimal updatedAmount = DecimalHelper.Round(amount, 2);
			PeriodRounder.SetPeriodAmountAccordingRemainder(ref updatedAmount, ref itemRemainingAmount);
			UpdateAccountDetail(detail, updatedAmount);
		}
		UpdateAllocatedAmount(viewDetail);
	}

	private void UpdateAccountDetail(CWABBusinessAccountDetail accountDetail, decimal detailAmount)
	{
		accountDetail.Value = detailAmount;
		BusinessAccountDetails.Update(accountDetail);
	}

	/// <summary>
	/// Shows each dynamic column as a two-decimal editable field labelled like "Period 01". With no
	/// row the value is 0; a row without a detail for that period shows empty.
	/// </summary>
	private void PeriodFieldSelecting(PXFieldSelectingEventArgs args, IYear finYear, int fieldNbr)
	{
		CWABBusinessAccountViewDetail viewDetail = (CWABBusinessAccountViewDetail)args.Row;
		PXDecimalState returnState = CreatePeriodFieldState(args, finYear);
		returnState.DisplayName = $"{"Period"} {fieldNbr:00}";
		returnState.Enabled = true;
		returnState.Visible = true;
		returnState.Visibility = PXUIVisibility.Visible;
		args.ReturnState = returnState;
		args.ReturnValue = viewDetail != null ? GetBusinessAccountDetail(viewDetail.NoteId, fieldNbr)?.Value : 0m;
	}

	/// <summary>
	/// Reads the details through a fresh select, so values just updated in the cache are included,
	/// then pushes the total through Update, which raises RowUpdated.
	/// </summary>
	private void UpdateAllocatedAmount(CWABBusinessAccountViewDetail viewDetail)
	{
		var accountDetails = GetBusinessAccountDetails(viewDetail.NoteId);
		viewDetail.AllocatedAmount = accountDetails.Sum(accountDetail => accountDetail.Value);
		BusinessAccountViewDetails.Update(viewDetail);
	}

	private void UpdateDetail(object argsNewValue, CWABDistributionDetailEntityBase detail)
	{
		detail.Value = (decimal?)argsNewValue;
		BusinessAccountDetails.Cache.Update(detail);
	}

	/// <summary>
	/// The column number becomes a period of the filter's year for the current branch's
	/// organization; a missing period yields a null id and so no detail.
	/// </summary>
	private CWABBusinessAccountDetail GetBusinessAccountDetail(Guid? refNoteId, int fieldNbr)
	{
		var finYear = Filter.Current.FiscalYear;
		int? organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);
		FinPeriod financeYear = GetFinPeriod(fieldNbr, finYear, organizationId);
		string finPeriodId = financeYear?.FinPeriodID;

		return SelectFrom<CWABBusinessAccountDetail>
			.Where<CWABBusinessAccountDetail.refNoteId.IsEqual<@P.AsGuid>
				.And<CWABBusinessAccountDetail.finPeriodId.IsEqual<@P.AsString>>>
			.View.Select(this, refNoteId, finPeriodId);
	}

	private IEnumerable<CWABBusinessAccountDetail> GetBusinessAccountDetails(Guid? refNoteId)
	{
		return SelectFrom<CWABBusinessAccountDetail>
			.Where<CWABBusinessAccountDetail.refNoteId.IsEqual<@P.AsGuid>>
			.View.Select(this, refNoteId).FirstTableItems;
	}

	/// <summary>
	/// Loads every assumption detail and filters by reference and year in memory.
	/// </summary>
	private IEnumerable<CWABDistributionAssumptionDetail> GetDistributionDetails(Guid? refNoteId, string fiscalYear)
	{
		return SelectFrom<CWABDistributionAssumptionDetail>.View.Select(this).FirstTableItems
			.Where(detail => detail.RefNoteId == refNoteId && detail.FiscalYear == fiscalYear);
	}

	/// <summary>
	/// Returns the first assumption with this year and code, or null, which leaves the weights
	/// empty.
	/// </summary>
	private CWABDistributionAssumption GetDistributionAssumption(string finYear, string code)
	{
		return SelectFrom<CWABDistributionAssumption>
			.Where<CWABDistributionAssumption.fiscalYear.IsEqual<@P.AsString>
				.And<CWABDistributionAssumption.code.IsEqual<@P.AsString>>>
			.View.Select(this, finYear, code);
	}

	/// <summary>
	/// periodNbr is compared as a two-digit string, so column 3 looks up "03".
	/// </summary>
	private FinPeriod GetFinPeriod(int fieldNbr, string year, int? organizationId)
	{
		var finPeriod = SelectFrom<FinPeriod>
			.Where<FinPeriod.finYear.IsEqual<@P.AsString>
				.And<FinPeriod.periodNbr.IsEqual<@P.AsString>>
				.And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
			.OrderBy<FinPeriod.finPeriodID.Asc>
			.View.Select(this, year, fieldNbr.ToString("00"), organizationId);
		return finPeriod;
	}

	private IEnumerable<FinPeriod> GetFinPeriods(string year)
	{
		int? organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

		return SelectFrom<FinPeriod>
			.Where<FinPeriod.finYear.IsEqual<@P.AsString>
				.And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
			.OrderBy<FinPeriod.finPeriodID.Asc>
			.View.Select(this, year, organizationId).FirstTableItems;
	}

	/// <summary>
	/// Orders by period count descending and takes the first, i.e. the master year with the most
	/// periods.
	/// </summary>
	private MasterFinYear GetMasterFinYear()
	{
		var finYear = SelectFrom<MasterFinYear>
			.OrderBy<MasterFinYear.finPeriods.Desc>
			.View.Select(this);
		return finYear;
	}

	private IEnumerable<CWABBusinessAccountViewDetail> GetViewDetails()
	{
		return SelectFrom<CWABBusinessAccountViewDetail>
			.View.Select(this).FirstTableItems;
	}

	private IEnumerable<Branch> GetBranches()
	{
		return SelectFrom<Branch>
			.Where<Branch.organizationID.IsEqual<CWABBusinessAccountSubledgerFilter.organizationId.FromCurrent>>
			.View.Select(this).FirstTableItems;
	}

	private IEnumerable<Branch> GetLedgerBranches()
	{
		return SelectFrom<Branch>
			.InnerJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>
			.Where<OrganizationLedgerLink.ledgerID.IsEqual<CWABBusinessAccountSubledgerFilter.ledgerId.FromCurrent>>
			.View.Select(this).FirstTableItems;
	}

	private IEnumerable<Account> GetAccessedAccounts()
	{
		return SelectFrom<Account>
			.Where<Match<Current<AccessInfo.userName>>>
			.View.Select(this).FirstTableItems;
	}

	/// <summary>
	/// Returns nothing until both a view and a fiscal year are chosen; keys are trimmed before
	/// comparing. Account, organization, branch and subaccount narrow the rows only when set. Rows
	/// are then limited to accounts the current user matches by restriction group and to
	/// subaccounts SubaccountVisibilityService reports as visible.
	/// </summary>
	private IEnumerable GetFilteredViewDetails(IEnumerable<CWABBusinessAccountViewDetail> viewDetails)
	{
		var filter = Filter.Current;
		if (filter.ViewId == null || filter.FiscalYear == null)
		{
			return Enumerable.Empty<CWABBusinessAccountViewDetail>();
		}

		viewDetails = viewDetails
			.Where(detail => detail.ViewId?.Trim() == filter.ViewId?.Trim() && detail.FiscalYear?.Trim() == filter.FiscalYear?.Trim());

		if (filter.AccountId.HasValue)
		{
			viewDetails = viewDetails
				.Where(detail => detail.AccountId == filter.AccountId);
		}

		if (filter.OrganizationId.HasValue)
		{
			var branches = GetBranches()
				.Select(branch => branch.BranchID);

			viewDetails = viewDetails
				.Where(detail => detail.BranchId.IsIn(branches));
		}

		if (filter.BranchId.HasValue)
		{
			viewDetails = viewDetails
				.Where(detail => detail.BranchId == filter.BranchId);
		}

		if (filter.SubId.HasValue)
		{
			viewDetails = viewDetails
				.Where(detail => detail.SubId == filter.SubId);
		}

		var accessedAccountIds = GetAccessedAccounts()
			.Select(account => account.AccountID);

		return viewDetails
			.Where(detail => detail.AccountId.IsIn(accessedAccountIds) && SubaccountVisibilityService.IsSubVisible(detail.SubId, this));
	}

	/// <summary>
	/// Two decimal places across the full decimal range, with the field named after the year's
	/// period count.
	/// </summary>
	private static PXDecimalState CreatePeriodFieldState(PXFieldSelectingEventArgs args, IYear finYear)
	{
		return PXDecimalState.CreateInstance(args.ReturnState, 2, "Period" + finYear.FinPeriods, false, 0, decimal.MinValue, decimal.MaxValue);
	}
}
#pragma warning restore CS1591
