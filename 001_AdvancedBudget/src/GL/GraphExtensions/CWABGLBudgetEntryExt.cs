/*
 * Extends the general ledger budget entry screen with custom period distribution, drill-down to
 * subledger budgets, an approval lookup and protection of lines that come from other sources.
 * Distribution starts in the dialog: the distribution filter's row-selected handler loads the
 * fiscal year's distribution assumptions into the method list and the distributionMethod
 * dictionary. The OK action then spreads each chosen manual line, either by assumption percentages
 * or by the base graph's own method, and writes the results back into the per-user database slot
 * that holds the grid lines. Drill-down reads the current line's account subledger type, lets the
 * user pick among several matching views through popup filters, and opens the target screen in a
 * new window. Row events lock fields on lines whose source type is not "Manually", block deletion
 * of lines backed by subledger data, and keep branch and organization in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AdvancedBudget.CW.DatabaseSlots;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using AdvancedBudget.GL.Graphs;

using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CM;
using PX.Objects.CM.Extensions;
using PX.Objects.Common.Extensions;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;

using EnumerableExtensions = PX.Common.EnumerableExtensions;

// Turn off the warnings "Type or member is obsolete" for this class. Acumatica Framework uses obsolete attributes in base classes.
#pragma warning disable 618

namespace AdvancedBudget.GL.GraphExtensions
{
	public class CWABGLBudgetEntryExt : PXGraphExtension<GLBudgetEntry>
	{
		/// <summary>
		/// Trimmed assumption codes, used as both key and label; filled by the distribution
		/// filter's row-selected handler and read by the OK action to decide whether a chosen
		/// method is a custom one. It stays null until that handler has found at least one
		/// assumption.
		/// </summary>
		private Dictionary<string, string> distributionMethod;

		/// <summary>
		/// Supplies the LockSubmittedBudgetLines option that drives the released-line warning and
		/// the read-only state of released rows.
		/// </summary>
		public PXSetup<CWABAssumptionSetup> CWABAdvancedBudgetingSetup;
		public PXAction<BudgetFilter> CWABCustomDistributeOK;
		public PXAction<BudgetFilter> CWABDrillDown;
		public PXAction<BudgetFilter> CWABApprovalDetails;
		public PXAction<BudgetFilter> CWABDistributeGrouped;
		/// <summary>
		/// These three filters back the drill-down popups; SetAccountSub fills their display fields
		/// before any popup is shown, and the chosen view or budget ID is read back from them.
		/// </summary>
		public PXFilter<CWABLoadEmployeeBudgetFilter> CWABLoadEmployeeBudgetFilter;
		public PXFilter<CWABLoadEventFilter> CWABLoadEventFilter;
		public PXFilter<CWABLoadBusinessAccountFilter> CWABLoadBusinessAccountFilter;
		public SelectFrom<CWABBudgetDistributionMapping>.View CWABBudgetDistributionMappings;

		public override void Initialize()
		{
			// The license is checked before base initialization, so an invalid license stops the
			// screen from opening at all.
			var licenseHelper = new CWABLicenseHelper(null, null);
			if (!licenseHelper.IsTheLicenseValid())
			{
				throw new Exception("Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to use this screen");
			}
			
			base.Initialize();
		}

		public MasterFinYear GetMasterFinYear()
		{
			// Orders years by period count descending, so the first row is the year with the most
			// periods; its count sets how many period numbers custom distribution walks through.
			// With no rows the result is null.
			MasterFinYear masterFinYear = PXViewOf<MasterFinYear>.BasedOn<SelectFrom<MasterFinYear>.OrderBy<Desc<MasterFinYear.finPeriods>>>.Select(Base);

			return masterFinYear;
		}

		[PXButton]
		[PXUIField(DisplayName = "Distribute", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Select, Visible = true)]
		public virtual void cWABDistributeGrouped()
		{
			// Presses the base Distribute action, which opens the distribution dialog; the
			// dialog's OK is handled by cWABCustomDistributeOK.
			Base.Distribute.Press();
		}

		[PXButton]
		[PXUIField(MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
		protected virtual void cWABCustomDistributeOK()
		{
			// The filter branch is saved here and restored at the end because the child-line
			// queries read BudgetFilter.branchID from the current filter, and for the duration of
			// this action it has to match the current article's branch.
			BudgetDistributeFilter distributionFilter = Base.DistrFilter.Current;
			int? branchId = Base.Filter.Current.BranchID;
			
			Base.Filter.Current.BranchID = Base.BudgetArticles.Current.BranchID;

			List<GLBudgetLine> articlesToDistribute = GetArticlesToDistribute(distributionFilter).ToList();
			// Method codes are compared trimmed because the dictionary keys were trimmed; a method
			// not in the dictionary falls back to the base graph's distribution for each line.
			if (distributionMethod != null && distributionMethod.ContainsKey(distributionFilter.Method.TrimEnd()))
			{
				PerformDistribution(articlesToDistribute, distributionFilter.Method);
			}
			else
			{
				articlesToDistribute.ForEach(DistributeByAcumaticaMethods);
			}

			// Runs after either branch so the per-user slot sees the new amounts and sort orders
			// stay as they were.
			UpdateDistributedLines(articlesToDistribute);
			
			Base.Filter.Current.BranchID = branchId;
			// Clearing the dialog's cache drops the chosen method and options, so the next
			// distribution starts from defaults.
			Base.DistrFilter.Cache.Clear();
		}

		[PXButton]
		[PXUIField(DisplayName = "Drill down", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
		protected virtual void cWABDrillDown()
		{
			// The popup filters must carry account and subaccount text before any of the
			// drill-down popups can show them.
			SetAccountSub();

			Account account = GetAccount();
			CWABAccountExt accountExt = account?.GetExtension<CWABAccountExt>();

			// Only the three known subledger types lead anywhere; any other type, or an account
			// without the extension value, makes the action do nothing.
			switch (accountExt?.UsrCWABBudgetSubledgerType?.TrimEnd())
			{
				case "Employee":
					DrillDownToEmployeeBudget();
					break;

				case "General":
					DrillDownToEventView();
					break;

				case "BusAcc":
					DrillDownToBusinessAccountView();
					break;
			}
		}

		[PXButton]
		[PXUIField(DisplayName = "Approval Details", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
		protected virtual void cWABApprovalDetails()
		{
			GLBudgetLine glBudgetLine = Base.BudgetArticles.Current;
			// Rows not yet read from the database have no timestamp, so unsaved lines are skipped
			// and no approval screen opens.
			if (glBudgetLine?.tstamp != null)
			{
				CWABGlBudgetLineMaint graph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();
				graph.Lines.Current = GetApprovalBudgetLine(glBudgetLine.NoteID);
				// Organization is not stored on the approval line shown here, so it is derived
				// from the line's branch before the screen opens.
				graph.Lines.Current.OrganizationId = PXAccess.GetParentOrganizationID(graph.Lines.Current.BranchID);
				PXRedirectHelper.TryRedirect(graph, PXRedirectHelper.WindowMode.NewWindow);
			}
		}

		/// <summary>
		/// Merges with the base attributes so the comparison ledger keeps its other attributes but
		/// is not required when the filter is saved.
		/// </summary>
		[PXMergeAttributes(Method = MergeMethod.Merge)]
		[PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
		protected virtual void BudgetFilter_CompareToLedgerId_CacheAttached(PXCache cache)
		{
			//Needed to activate MergeAttributes method on a field
		}

		/// <summary>
		/// Makes the tree view start switched off by default while keeping the field's other
		/// attributes.
		/// </summary>
		[PXMergeAttributes(Method = MergeMethod.Merge)]
		[PXDefault(false)]
		protected virtual void BudgetFilter_ShowTree_CacheAttached(PXCache cache)
		{
			//Needed to activate MergeAttributes method on a field
		}

		protected void GLBudgetLine_RowSelected(PXCache cache, PXRowSelectedEventArgs args)
		{
			if (args.Row is GLBudgetLine articles)
			{
				// Lines in comparison mode carry a Comparison value, and the grouped Distribute
				// button is disabled for them.
				CWABDistributeGrouped.SetEnabled(!articles.Comparison.HasValue);
				LockUnlockBudgetDetailLine(cache, articles);
			}
		}

		public virtual void GLBudgetLine_RowDeleting(PXCache cache, PXRowDeletingEventArgs args)
		{
			// Deletion is refused only when the line's source type has matching records elsewhere;
			// see DoesBudgetLineHaveUnderlyingData for the three cases.
			if (args.Row is GLBudgetLine budgetLine && DoesBudgetLineHaveUnderlyingData(budgetLine))
			{
				throw new PXException("The line has underlying data. Deleting or editing are forbidden");
			}
		}

		public virtual void GLBudgetLine_RowDeleted(PXCache cache, PXRowDeletedEventArgs args)
		{
			if (args.Row is GLBudgetLine budgetLine)
			{
				// A line with a mapping acts as a mapping source; mappings whose source is this
				// mapping's RefNoteId are removed with it, so no dependent mapping is left behind.
				// The deletes happen in the cache and reach the database on save.
				CWABBudgetDistributionMapping distributionMapping = GetBudgetDistributionMapping(budgetLine);
				if (distributionMapping != null)
				{
					PXResultset<CWABBudgetDistributionMapping> result = PXViewOf<CWABBudgetDistributionMapping>
						.BasedOn<SelectFrom<CWABBudgetDistributionMapping>
							.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<@P.AsGuid>>>
						.Select(Base, distributionMapping.RefNoteId);
					CWABBudgetDistributionMappings.Cache.DeleteAll(result);
					CWABBudgetDistributionMappings.Cache.Delete(distributionMapping);
				}
			}
		}

		protected virtual void _(Events.RowSelecting<GLBudgetLine> args)
		{
			GLBudgetLine budgetLine = args.Row;
			if (budgetLine != null)
			{
				using (new PXConnectionScope())
				{
					CWABGroupGlBudgetLine budgetLineExt = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
					// The Distribute flag is derived on every read rather than stored: it is true
					// only for lines whose source type is exactly "Manually".
					budgetLineExt.UsrCWABDistribute = budgetLineExt.UsrCWABSourceType == "Manually";
				}
			}
		}

		protected virtual void _(Events.RowSelected<BudgetFilter> args)
		{
			if (args.Row != null)
			{
				// True when a branch is chosen; new lines and allocations can be added only then,
				// because inserted lines take their branch from the filter.
				bool isBranchEmpty = args.Row.BranchID != null;

				Base.BudgetArticles.AllowInsert = isBranchEmpty;
				Base.Allocations.AllowInsert = isBranchEmpty;

				CWABAssumptionSetup assumptionSetup = CWABAdvancedBudgetingSetup.Current;
				// A null exception clears any earlier warning on the year field, so the warning
				// follows the current setup value on every refresh.
				PXException exception = assumptionSetup?.LockSubmittedBudgetLines == true
					? new PXSetPropertyException("Released budget lines are locked by the administrator", PXErrorLevel.Warning)
					: null;

				args.Cache.RaiseExceptionHandling<BudgetFilter.finYear>(args.Row, args.Row.FinYear, exception);
			}
		}

		protected virtual void _(Events.FieldUpdated<BudgetFilter.finYear> args)
		{
			if (args.Row is BudgetFilter budgetFilter)
			{
				// Adjustment periods are left out so start and end show the first and last regular
				// periods; the organization comes from the user's current branch, not the
				// filter's.
				List<FinPeriod> finPeriods = GetFinPeriods()
					.Where(finPeriod => finPeriod.IsAdjustment == false)
					.ToList();

				CWABBudgetFilterExt budgetFilterExt = args.Cache.GetExtension<CWABBudgetFilterExt>(budgetFilter);

				// With no matching periods both bounds become null instead of keeping values from
				// the previous year.
				bool finPeriodsContainsValue = finPeriods.Any();
				budgetFilterExt.UsrCWABStartPeriod =
					finPeriodsContainsValue ? GetFormattedPeriod(finPeriods.First().FinPeriodID) : null;
				budgetFilterExt.UsrCWABEndPeriod =
					finPeriodsContainsValue ? GetFormattedPeriod(finPeriods.Last().FinPeriodID) : null;
			}
		}

		protected void BudgetDistributeFilter_RowSelected(PXCache cache, PXRowSelectedEventArgs args,
			PXRowSelected invokeBaseHandler)
		{
			// The base handler runs first so its own method list is in place before custom codes
			// are appended.
			invokeBaseHandler?.Invoke(cache, args);

			string finYear = Base.Filter.Current.FinYear;
			// Only one assumption per code is kept, which keeps the Add calls below from meeting a
			// repeated code.
			var distributionAssumptions = GetDistributionAssumption(finYear)
				.Distinct(assumption => assumption.Code)
				.ToList();

			// When the year has no assumptions the dictionary and the method list are left as they
			// were.
			if (distributionAssumptions.Any())
			{
				distributionMethod = new Dictionary<string, string>();
				distributionAssumptions.ForEach(assumption => AddCustomDistributions(assumption, distributionMethod));

				PXStringListAttribute.AppendList<BudgetDistributeFilter.method>(cache, args.Row,
					distributionMethod.Keys.ToArray(), distributionMethod.Values.ToArray());
			}
		}

		/// <summary>
		/// Taking the base handler and never invoking it stops the base graph's branch-change logic
		/// from running.
		/// </summary>
		protected void BudgetFilter_BranchID_FieldUpdated(PXCache cache, PXFieldUpdatedEventArgs args,
			PXFieldUpdated baseHandler)
		{
		}

		protected virtual void _(Events.RowInserting<GLBudgetLine> args)
		{
			GLBudgetLine budgetLine = args.Row;
			// A branch already set on the row is kept; only a missing branch is filled from the
			// filter.
			if (budgetLine != null && budgetLine.BranchID == null)
			{
				budgetLine.BranchID = Base.Filter.Current.BranchID;
			}
		}

		protected virtual void _(Events.FieldUpdated<BudgetFilter.branchID> args)
		{
			// Only a non-null branch updates the organization; clearing the branch leaves the
			// organization unchanged.
			if (args.Row is BudgetFilter { BranchID: { } } budgetFilter)
			{
				CWABBudgetFilterExt budgetFilterExt = budgetFilter.GetExtension<CWABBudgetFilterExt>();
				budgetFilterExt.UsrCWABOrganizationId = PXAccess.GetParentOrganizationID(budgetFilter.BranchID);
			}
		}
		
		protected virtual void _(Events.FieldUpdated<BudgetFilter, CWABBudgetFilterExt.usrCWABOrganizationId> args)
		{
			if (args.Row is BudgetFilter budgetFilter)
			{
				CWABBudgetFilterExt budgetFilterExt = budgetFilter.GetExtension<CWABBudgetFilterExt>();
				// Clearing the organization clears the branch too, since a branch cannot remain
				// without its organization.
				if (budgetFilterExt.UsrCWABOrganizationId == null)
				{
					Base.Filter.Current.BranchID = null;
				}
			}
		}

		protected virtual void _(Events.RowSelected<GLBudgetLine> args, PXRowSelected baseHandler)
		{
			baseHandler?.Invoke(args.Cache, args.Args);
			
			GLBudgetLine budgetLine = args.Row;
			if (budgetLine != null)
			{
				PXEntryStatus status = args.Cache.GetStatus(budgetLine);
				CWABGroupGlBudgetLine budgetLineExt = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
				// Saved lines from any source other than "Manually" keep their amounts and keys
				// read-only; newly inserted lines stay editable whatever their source type.
				if (status != PXEntryStatus.Inserted &&
					(budgetLineExt.UsrCWABSourceType != "Manually" ||
					 string.IsNullOrEmpty(budgetLineExt.UsrCWABSourceType)))
				{
					PXUIFieldAttribute.SetEnabled<GLBudgetLine.accountID>(args.Cache, budgetLine, false);
					PXUIFieldAttribute.SetEnabled<GLBudgetLine.subID>(args.Cache, budgetLine, false);
					PXUIFieldAttribute.SetEnabled<GLBudgetLine.description>(args.Cache, budgetLine, false);
					PXUIFieldAttribute.SetEnabled<GLBudgetLine.amount>(args.Cache, budgetLine, false);
					PXUIFieldAttribute.SetEnabled<GLBudgetLine.allocatedAmount>(args.Cache, budgetLine, false);
				}
			}
		}

		private void PerformDistribution(IEnumerable<GLBudgetLine> articlesToDistribute, string method)
		{
			string fiscalYear = Base.Filter.Current.FinYear;
			// The custom method is found by fiscal year and code; when none matches, the ID is
			// null and no details match it.
			Guid? assumptionId = GetDistributionAssumption(fiscalYear, method)?.NoteId;

			List<CWABDistributionAssumptionDetail> distributionDetails = GetDistributionDetails(assumptionId, fiscalYear).ToList();
			// Details act as weights: each period gets budget times its weight divided by this
			// total. Example: a 100.00 line with three weights of 1 gives a ratio of 33.333…, so
			// each period starts at 33.333….
			decimal? totalPercentage = distributionDetails.Sum(detail => detail.Value);

			foreach (GLBudgetLine article in articlesToDistribute.Where(article => article != null))
			{
				decimal budget = DecimalHelper.Round(article.Amount, 2);
				// A zero total avoids division by zero and puts 0 in every period.
				decimal? budgetPercentage = totalPercentage == 0 ? 0 : budget / totalPercentage;

				// Only leaf lines get period allocations; group lines and lines with a null
				// IsGroup only have their amount rounded and updated.
				if (article.IsGroup != null && article.IsGroup.Value == false)
				{
					// The rounding remainder starts at zero for each article and is carried across
					// that article's periods only.
					decimal? delta = 0.0m;
					MasterFinYear masterFinYear = GetMasterFinYear();
					DistributeBudgetByPeriods(masterFinYear?.FinPeriods ?? 0, fiscalYear,
						PXAccess.GetParentOrganizationID(Base.Accessinfo.BranchID), budgetPercentage ?? 0, article,
						distributionDetails, ref delta);
				}

				// The stored amount is replaced by the value rounded to two decimals, matching
				// what was spread across periods.
				article.Amount = budget;
				Base.BudgetArticles.Update(article);
			}
		}

		private void DistributeBudgetByPeriods(int periods, string finYear, int? organizationId, decimal budget,
			GLBudgetLine line, IReadOnlyCollection<CWABDistributionAssumptionDetail> assumptionDetails,
			ref decimal? delta)
		{
			// Period numbers run from 1 up to the largest period count of any master year; numbers
			// the year does not have find no period and are skipped.
			for (var i = 1; i <= periods; i++)
			{
				FinPeriod finPeriod = GetFinPeriod(i, finYear, organizationId);
				if (finPeriod != null)
				{
					IEnumerable<CWABDistributionAssumptionDetail> details =
						assumptionDetails.Where(detail => detail.FinPeriodId == finPeriod.FinPeriodID);
					// A period may have at most one detail: none gives a null amount and later 0,
					// while more than one makes SingleOrDefault throw.
					CWABDistributionAssumptionDetail singleDetail = details.SingleOrDefault();
					decimal? periodAmount = singleDetail?.Value * budget;
					decimal? periodAmountRounded = CalculatePeriodAmount(periodAmount, ref delta);

					// The base graph's UpdateAlloc is called by name with the rounded amount, the
					// line and the period number.
					Base.ExecuteMethod("UpdateAlloc", periodAmountRounded, line, i);
				}
			}
		}

		private void DistributeByAcumaticaMethods(GLBudgetLine article)
		{
			// The base OK handler works on the current article, so each line is made current
			// before it is called.
			Base.BudgetArticles.Current = article;
			Base.distributeOK();
			// After the base distribution the whole amount counts as allocated.
			article.AllocatedAmount = article.Amount;
			Base.BudgetArticles.Update(article);
		}

		private void DrillDownToEmployeeBudget()
		{
			List<int?> employeeBudgetDistributions =
				GetEmployeeBudgetDistributions()
					.Select(employeeBudget => employeeBudget.EmployeeBudgetId)
					.ToList();

			// A single matching budget is opened directly; zero or several make the user choose in
			// a popup.
			int? employeeBudgetId =
				employeeBudgetDistributions.IsSingleElement()
					? employeeBudgetDistributions.Single()
					: null;

			// AskExt clears the previous choice when the popup opens; the budget ID is taken only
			// on a positive answer, otherwise the redirect gets null.
			if (employeeBudgetId == null &&
				CWABLoadEmployeeBudgetFilter
					.AskExt((graph, view) => CWABLoadEmployeeBudgetFilter.Current.EmployeeBudgetId = null,
						true)
					.IsPositive())
			{
				employeeBudgetId = CWABLoadEmployeeBudgetFilter.Current.EmployeeBudgetId;
			}

			RedirectToEmployeeBudget(employeeBudgetId);
		}

		private void DrillDownToEventView()
		{
			var viewIds = GetViewIds().ToList();
			// Same choose-or-ask pattern as the employee budget drill-down, for event views.
			string viewId = viewIds.IsSingleElement() ? viewIds.Single() : null;
			if (viewId == null &&
				CWABLoadEventFilter
					.AskExt((graph, view) => CWABLoadEventFilter.Current.ViewId = null, true)
					.IsPositive())
			{
				viewId = CWABLoadEventFilter.Current.ViewId;
			}
			
			RedirectToEventView(viewId);
		}

		private void DrillDownToBusinessAccountView()
		{
			List<string> staticViewIds = GetBusinessAccountViews()
				.Select(view => view.ViewId)
				.ToList();
			
			// Same choose-or-ask pattern again, for business account views.
			string staticViewId = staticViewIds.IsSingleElement() ? staticViewIds.Single() : null;

			if (staticViewId == null && CWABLoadBusinessAccountFilter
				.AskExt((graph, view) => CWABLoadBusinessAccountFilter.Current.ViewId = null, true)
				.IsPositive())
			{
				staticViewId = CWABLoadBusinessAccountFilter.Current.ViewId;
			}

			RedirectToBusinessAccountView(staticViewId);
		}

		private void RedirectToEventView(string viewId)
		{
			CWABEventMaint graph = PXGraph.CreateInstance<CWABEventMaint>();
			SetEventMaintFilterValues(graph, viewId);
			PXRedirectHelper.TryRedirect(graph, PXRedirectHelper.WindowMode.NewWindow);
		}

		private void RedirectToEmployeeBudget(int? employeeBudgetId)
		{
			CWABEmployeeBudgetMaint graph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
			// The target screen opens on the chosen budget; a null ID finds no budget, so the
			// screen opens with no current record.
			CWABEmployeeBudget budget = GetEmployeeBudget(employeeBudgetId);
			graph.EmployeeBudgets.Current = budget;
			PXRedirectHelper.TryRedirect(graph, PXRedirectHelper.WindowMode.NewWindow);
		}

		private void RedirectToBusinessAccountView(string businessAccountViewId)
		{
			CWABBusinessAccountSubledgerBudgetMaint graph = PXGraph.CreateInstance<CWABBusinessAccountSubledgerBudgetMaint>();
			SetBusinessAccountMaintFilterValues(graph, businessAccountViewId);
			PXRedirectHelper.TryRedirect(graph, PXRedirectHelper.WindowMode.NewWindow);
		}

		private void SetEventMaintFilterValues(CWABEventMaint eventMaint, string viewId)
		{
			// The event screen's filter is filled from the current line so it opens on the same
			// branch, ledger, subaccount and year; its organization is derived from the line's
			// branch.
			GLBudgetLine budgetLine = Base.BudgetArticles.Current;

			eventMaint.Filter.Current.ViewId = viewId;
			eventMaint.Filter.Current.BranchId = budgetLine.BranchID;
			eventMaint.Filter.Current.LedgerId = budgetLine.LedgerID;
			eventMaint.Filter.Current.SubaccountId = budgetLine.SubID;
			eventMaint.Filter.Current.FiscalYear = budgetLine.FinYear;
			eventMaint.Filter.Current.OrganizationId = PXAccess.GetParentOrganizationID(budgetLine.BranchID);
		}

		private void SetBusinessAccountMaintFilterValues(CWABBusinessAccountSubledgerBudgetMaint businessAccountMaint, string viewId)
		{
			// Like the event filter, but the business account screen also filters by account.
			GLBudgetLine budgetLine = Base.BudgetArticles.Current;

			businessAccountMaint.Filter.Current.ViewId = viewId;
			businessAccountMaint.Filter.Current.BranchId = budgetLine.BranchID;
			businessAccountMaint.Filter.Current.LedgerId = budgetLine.LedgerID;
			businessAccountMaint.Filter.Current.SubId = budgetLine.SubID;
			businessAccountMaint.Filter.Current.FiscalYear = budgetLine.FinYear;
			businessAccountMaint.Filter.Current.AccountId = budgetLine.AccountID;
			businessAccountMaint.Filter.Current.OrganizationId = PXAccess.GetParentOrganizationID(budgetLine.BranchID);
		}

		private IEnumerable<GLBudgetLine> GetArticlesToDistribute(BudgetDistributeFilter filter)
		{
			// Only rows already in the cache's Updated set with Selected true count as selected.
			List<GLBudgetLine> selectedArticles = GetSelectedArticles().ToList();
			List<GLBudgetLine> articlesToDistribute = new List<GLBudgetLine>();
			// With Apply To All, lines sharing each selected line's parent group are added before
			// the selected lines themselves.
			if (filter.ApplyToAll == true)
			{
				foreach (GLBudgetLine article in selectedArticles)
				{
					articlesToDistribute.AddRange(GetAllArticles(filter, article.ParentGroupID));
				}
			}

			articlesToDistribute.AddRange(selectedArticles);

			// Only lines whose source type is "Manually" are distributed; lines from other sources
			// are dropped from every path.
			IEnumerable<GLBudgetLine> articles = articlesToDistribute.Where(
				line => line.GetExtension<CWABGroupGlBudgetLine>()?.UsrCWABSourceType ==
				        "Manually");
			return articles;
		}

		private IEnumerable<GLBudgetLine> GetAllArticles(BudgetDistributeFilter filter, Guid? parentGroupId)
		{
			// With subgroups included the whole subtree under the parent group is walked, groups
			// included; otherwise only the parent's direct leaf lines are taken, limited by user
			// access.
			return filter.ApplyToSubGroups == true
				? CollectChildNodes(parentGroupId)
				: GetAllGlBudgetLines(parentGroupId);
		}

		private IEnumerable<GLBudgetLine> GetSelectedArticles()
			=> Base.BudgetArticles.Cache.Updated.ToArray<GLBudgetLine>()
				.Where(article => article.Selected == true);

		private IEnumerable<GLBudgetLine> CollectChildNodes(Guid? groupId)
		{
			// Depth-first: each group is listed before its own children, and recursion stops at
			// leaf lines because only groups are expanded.
			List<GLBudgetLine> children = new List<GLBudgetLine>();

			IEnumerable<GLBudgetLine> groups = GetChildGroupsByGroupId(groupId);
			foreach (GLBudgetLine group in groups)
			{
				children.Add(group);
				if (group.IsGroup == true)
				{
					children.AddRange(CollectChildNodes(group.GroupID));
				}
			}

			return children;
		}

		private string GetFormattedPeriod(string period)
		{
			// Expects a period ID made of a four-character year followed by a two-digit period and
			// returns period-dash-year, so "123405" becomes "05-1234". Shorter strings make
			// Substring throw.
			return period.Substring(4, 2) + "-" + period.Substring(0, 4);
		}

		private void SetAccountSub()
		{
			Account account = GetAccount();
			// Shown text is account code, a dash and description; with no account both parts are
			// empty and only " - " remains.
			string accountSubText = account?.AccountCD + " - " + account?.Description;

			CWABLoadEmployeeBudgetFilter.Current.Account = accountSubText;
			CWABLoadEmployeeBudgetFilter.Current.SubaccountId = Base.BudgetArticles.Current?.SubID;

			CWABLoadEventFilter.Current.Account = accountSubText;
			CWABLoadEventFilter.Current.SubaccountId = Base.BudgetArticles.Current?.SubID;

			CWABLoadBusinessAccountFilter.Current.Account = accountSubText;
			CWABLoadBusinessAccountFilter.Current.SubaccountId = Base.BudgetArticles.Current?.SubID;
		}

		private CWABBudgetDistributionMapping GetBudgetDistributionMapping(GLBudgetLine budgetLine)
		{
			// The source-mapped row is matched by the line's NoteID; the first matching mapping is
			// returned, or null when there is none.
			return PXViewOf<CWABBudgetDistributionMapping>
				.BasedOn<SelectFrom<CWABBudgetDistributionMapping>
					.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<@P.AsGuid>>>
				.Select(Base, budgetLine.NoteID);
		}

		private FinPeriod GetFinPeriod(int fieldNbr, string year, int? organizationId)
		{
			// The period number is padded to two digits, so 3 is looked up as "03"; custom periods
			// are excluded and the lowest matching period ID is taken.
			FinPeriod finPeriod = PXViewOf<FinPeriod>.BasedOn<SelectFrom<FinPeriod>
					.Where<FinPeriod.finYear.IsEqual<@P.AsString>
						.And<FinPeriod.periodNbr.IsEqual<@P.AsString>>
							.And<FinPeriod.organizationID.IsEqual<@P.AsInt>>
								.And<FinPeriod.custom.IsNotEqual<True>>>
					.OrderBy<Asc<FinPeriod.finPeriodID>>>
				.Select(Base, year, fieldNbr.ToString("00"), organizationId);

			return finPeriod;
		}

		private IEnumerable<CWABDistributionAssumption> GetDistributionAssumption(string finYear)
		{
			// Returns every assumption for the year; the RowSelected handler then keeps one per
			// code.
			return PXViewOf<CWABDistributionAssumption>.BasedOn<SelectFrom<CWABDistributionAssumption>
				.Where<CWABDistributionAssumption.fiscalYear.IsEqual<@P.AsString>>>.Select(Base, finYear)
				.FirstTableItems;
		}

		private CWABDistributionAssumption GetDistributionAssumption(string finYear, string code)
		{
			CWABDistributionAssumption assumption = PXViewOf<CWABDistributionAssumption>.BasedOn<SelectFrom<CWABDistributionAssumption>
				.Where<CWABDistributionAssumption.fiscalYear.IsEqual<@P.AsString>
					.And<CWABDistributionAssumption.code.IsEqual<@P.AsString>>>>.Select(Base, finYear, code);

			return assumption;
		}

		private IEnumerable<string> GetViewIds()
		{
			int? organizationId = PXAccess.GetParentOrganizationID(Base.BudgetArticles.Current?.BranchID);

			// Lists distinct view IDs of events that match the current line's account and
			// subaccount and the filter's branch, year and ledger, within the organization of the
			// line's branch.
			return PXViewOf<CWABEvent>
				.BasedOn<SelectFrom<CWABEvent>
					.InnerJoin<CWABViewDetail>.On<CWABEvent.viewId.IsEqual<CWABViewDetail.viewId>>
					.Where<CWABEvent.subaccountId.IsEqual<GLBudgetLine.subID.FromCurrent>
						.And<CWABViewDetail.account.IsEqual<GLBudgetLine.accountID.FromCurrent>
							.And<CWABEvent.branchId.IsEqual<BudgetFilter.branchID.FromCurrent>
								.And<CWABEvent.fiscalYear.IsEqual<BudgetFilter.finYear.FromCurrent>
									.And<CWABEvent.ledgerId.IsEqual<BudgetFilter.ledgerID.FromCurrent>
										.And<CWABEvent.organizationId.IsEqual<@P.AsInt>>>>>>>>
				.Select(Base, organizationId).FirstTableItems.Select(e => e.ViewId).Distinct();
		}

		private Account GetAccount()
		{
			Account account = PXViewOf<Account>.BasedOn<SelectFrom<Account>
				.Where<Account.accountID.IsEqual<GLBudgetLine.accountID.FromCurrent>>>
				.Select(Base).FirstOrDefault();

			return account;
		}

		private IEnumerable<CWABDistributionAssumptionDetail> GetDistributionDetails(Guid? refNoteId,
			string fiscalYear)
		{
			// Loads all assumption details and filters them in memory by assumption ID and fiscal
			// year.
			return Base.Select<CWABDistributionAssumptionDetail>().Where(detail =>
				detail.RefNoteId == refNoteId && detail.FiscalYear == fiscalYear);
		}

		private IEnumerable<GLBudgetLine> GetAllGlBudgetLines(Guid? groupId)
		{
			// Direct children only, leaf lines only, limited to the filter's ledger and year and
			// by user access; a null filter branch lets every branch through.
			return PXViewOf<GLBudgetLine>.BasedOn<SelectFrom<GLBudgetLine>
				.Where<GLBudgetLine.parentGroupID.IsEqual<@P.AsGuid>
					.And<
						GLBudgetLine.ledgerID.IsEqual<BudgetFilter.ledgerID.FromCurrent>
							.And<GLBudgetLine.finYear.IsEqual<BudgetFilter.finYear.FromCurrent>
								.And<GLBudgetLine.isGroup.IsEqual<False>
									.And<Match<AccessInfo.userName.FromCurrent>>
									.And<
										GLBudgetLine.branchID.IsEqual<BudgetFilter.branchID.FromCurrent>
											.Or<BudgetFilter.branchID.FromCurrent.IsNull>>>>>>>
				.Select(Base, groupId).FirstTableItems;
		}

		private IEnumerable<GLBudgetLine> GetChildGroupsByGroupId(Guid? groupId)
		{
			// Unlike GetAllGlBudgetLines this returns groups and leaves alike, with no access
			// match, so CollectChildNodes can recurse into groups.
			return PXViewOf<GLBudgetLine>.BasedOn<SelectFrom<GLBudgetLine>
				.Where<GLBudgetLine.parentGroupID.IsEqual<@P.AsGuid>
					.And<
						GLBudgetLine.ledgerID.IsEqual<BudgetFilter.ledgerID.FromCurrent>
							.And<GLBudgetLine.finYear.IsEqual<BudgetFilter.finYear.FromCurrent>
								.And<GLBudgetLine.branchID.IsEqual<BudgetFilter.branchID.FromCurrent>
									.Or<BudgetFilter.branchID.FromCurrent.IsNull>>>>>>
				.Select(Base, groupId).FirstTableItems;
		}

		private PXResultset<CWABEvent> GetEvents(GLBudgetLine budgetLine)
		{
			// Matches events against the given line's own fields rather than the current row, so
			// it works for a line that is being deleted.
			return PXViewOf<CWABEvent>
				.BasedOn<SelectFrom<CWABEvent>
					.InnerJoin<CWABViewDetail>
					.On<CWABEvent.viewId.IsEqual<CWABViewDetail.viewId>>
					.Where<CWABEvent.branchId.IsEqual<@P.AsInt>
						.And<CWABEvent.ledgerId.IsEqual<@P.AsInt>
							.And<CWABEvent.fiscalYear.IsEqual<@P.AsString>
								.And<CWABViewDetail.account.IsEqual<@P.AsInt>
									.And<CWABEvent.subaccountId.IsEqual<@P.AsInt>>>>>.And<CWABEvent.organizationId.IsEqual<@P.AsInt>>>>
				.Select(Base, 
					budgetLine.BranchID, 
					budgetLine.LedgerID, 
					budgetLine.FinYear, 
					budgetLine.AccountID, 
					budgetLine.SubID, PXAccess.GetParentOrganizationID(budgetLine.BranchID));
		}

		private IEnumerable<CWABEmployeeBudgetDistribution> GetEmployeeBudgetDistributions(GLBudgetLine line)
		{
			// Matches distributions of any status by account, branch and subaccount only; fiscal
			// year and ledger are not checked.
			return PXViewOf<CWABEmployeeBudgetDistribution>.BasedOn<SelectFrom<CWABEmployeeBudgetDistribution>
				.Where<CWABEmployeeBudgetDistribution.accountId.IsEqual<@P.AsInt>
					.And<CWABEmployeeBudgetDistribution.branchId.IsEqual<@P.AsInt>
						.And<CWABEmployeeBudgetDistribution.subaccountId.IsEqual<@P.AsInt>>>>>
				.Select(Base, line.AccountID, line.BranchID, line.SubID).FirstTableItems;
		}

		private IEnumerable<FinPeriod> GetFinPeriods()
		{
			int? organizationId = PXAccess.GetParentOrganizationID(Base.Accessinfo.BranchID);

			return PXViewOf<FinPeriod>.BasedOn<SelectFrom<FinPeriod>
				.Where<FinPeriod.finYear.IsEqual<BudgetFilter.finYear.FromCurrent>
					.And<FinPeriod.organizationID.IsEqual<@P.AsInt>>>
				.OrderBy<Asc<FinPeriod.finPeriodID>>>.Select(Base, organizationId).FirstTableItems;
		}

		private IEnumerable<CWABBusinessAccountView> GetBusinessAccountViews()
		{
			// Distributions still in status "new" are excluded, and grouping by view ID yields one
			// row per view.
			return PXViewOf<CWABBusinessAccountView>
				.BasedOn<SelectFrom<CWABBusinessAccountView>
					.InnerJoin<CWABBusinessAccountViewDetail>
					.On<CWABBusinessAccountView.viewId.IsEqual<CWABBusinessAccountViewDetail.viewId>>
					.Where<CWABBusinessAccountViewDetail.subId.IsEqual<GLBudgetLine.subID.FromCurrent>
						.And<CWABBusinessAccountViewDetail.accountId.IsEqual<GLBudgetLine.accountID.FromCurrent>
							.And<CWABBusinessAccountView.fiscalYear.IsEqual<GLBudgetLine.finYear.FromCurrent>
								.And<CWABBusinessAccountViewDetail.status.IsNotEqual<
									CWABLoadingToBudgetStatusAttribute.@new>
									.And<CWABBusinessAccountViewDetail.branchId.IsEqual<
										GLBudgetLine.branchID.FromCurrent>>>>>>.Aggregate<To<
										GroupBy<CWABBusinessAccountView.viewId>>>>
				.Select(Base).FirstTableItems;
		}

		private IEnumerable<CWABEmployeeBudget> GetEmployeeBudgetDistributions()
		{
			// Only non-new distributions count, for the current line's year and ledger; grouping
			// by budget ID yields each budget once.
			return PXViewOf<CWABEmployeeBudget>.BasedOn<SelectFrom<CWABEmployeeBudget>.InnerJoin<CWABEmployeeBudgetDistribution>
					.On<CWABEmployeeBudgetDistribution.employeeBudgetId.IsEqual<CWABEmployeeBudget.employeeBudgetId>>
				.Where<CWABEmployeeBudgetDistribution.branchId.IsEqual<GLBudgetLine.branchID.FromCurrent>
					.And<CWABEmployeeBudgetDistribution.accountId.IsEqual<GLBudgetLine.accountID.FromCurrent>
						.And<CWABEmployeeBudgetDistribution.subaccountId.IsEqual<GLBudgetLine.subID.FromCurrent>
							.And<CWABEmployeeBudgetDistribution.status.IsNotEqual<CWABEmployeeBudgetDistributionStatusAttribute.@new>>>>
						.And<CWABEmployeeBudget.fiscalYear.IsEqual<GLBudgetLine.finYear.FromCurrent>
							.And<CWABEmployeeBudget.ledgerId.IsEqual<GLBudgetLine.ledgerID.FromCurrent>>>>
				.Aggregate<To<GroupBy<CWABEmployeeBudget.employeeBudgetId>>>>
				.Select(Base).FirstTableItems;
		}

		private CWABEmployeeBudget GetEmployeeBudget(int? employeeBudgetId)
		{
			CWABEmployeeBudget employeeBudget = PXViewOf<CWABEmployeeBudget>.BasedOn<SelectFrom<CWABEmployeeBudget>
					.Where<CWABEmployeeBudget.employeeBudgetId.IsEqual<@P.AsInt>>>
				.Select(Base, employeeBudgetId);

			return employeeBudget;
		}

		private CWABApproveGlBudgetLine GetApprovalBudgetLine(Guid? noteId)
		{
			return PXViewOf<CWABApproveGlBudgetLine>
				.BasedOn<SelectFrom<CWABApproveGlBudgetLine>
					.Where<CWABApproveGlBudgetLine.noteID.IsEqual<@P.AsGuid
					>>>
				.Select(Base, noteId);
		}

		private bool DoesBudgetLineHaveUnderlyingData(GLBudgetLine budgetLine)
		{
			if (budgetLine != null)
			{
				// All three lookups run first; the source type then decides which one matters.
				CWABGroupGlBudgetLine budgetLineExt = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
				var events = GetEvents(budgetLine);
				var employeeBudgetDistributions = GetEmployeeBudgetDistributions(budgetLine);
				var budgetDistributionMapping = GetBudgetDistributionMapping(budgetLine);

				// Each source type needs its own kind of backing record: events for
				// "SubledgerGroup", distributions for "EmployeeBudget", a mapping for
				// "BusinessAccount". Any other source type never blocks deletion.
				return budgetLineExt.UsrCWABSourceType == "SubledgerGroup" && events.Any()
				       || budgetLineExt.UsrCWABSourceType == "EmployeeBudget" &&
				       employeeBudgetDistributions.Any()
				       || budgetLineExt.UsrCWABSourceType == "BusinessAccount" &&
				       budgetDistributionMapping != null;
			}

			return false;
		}

		private static void AddCustomDistributions(CWABDistributionAssumption assumption,
			Dictionary<string, string> distrMethod)
		{
			// Key and label are the same trimmed code, so the dialog shows the code itself.
			distrMethod.Add(assumption.Code.TrimEnd(), assumption.Code.TrimEnd());
		}

		private static decimal? CalculatePeriodAmount(decimal? periodAmount, ref decimal? delta)
		{
			if (periodAmount != null)
			{
				// Each period is rounded to cents while the dropped fraction builds up in delta;
				// once delta reaches half a cent, one cent is added to this period and taken from
				// delta (and the reverse for negatives). With three periods of 33.333…, the
				// amounts are 33.33, 33.34 and 33.33, adding to exactly 100.00.
				decimal? periodAmountRounded = (decimal)Math.Round((double)periodAmount.Value, 2, MidpointRounding.AwayFromZero);
				delta = delta + (periodAmount - periodAmountRounded);
				if (delta >= 0.005m)
				{
					periodAmountRounded = periodAmountRounded + 0.01m;
					delta = delta - 0.01m;
				}

				if (delta <= -0.005m)
				{
					periodAmountRounded = periodAmountRounded - 0.01m;
					delta = delta + 0.01m;
				}

				return periodAmountRounded;
			}

			// A period without a detail gets 0 and leaves delta unchanged.
			return 0;
		}

		private BudgetLineDatabaseSlot GetDatabaseSlot()
		{
			BudgetFilter budgetFilter = Base.Filter.Current;
			// The slot key joins the type name, fiscal year and ledger ID with no separator, then
			// "|" and the user name, so each user has their own slot for each ledger and year; a
			// missing ledger becomes 0.
			string slotKey = GetDatabaseSlotKey(budgetFilter.LedgerID.GetValueOrDefault(), budgetFilter.FinYear);
			return PXDatabase.GetSlot<BudgetLineDatabaseSlot>(slotKey);
		}

		private string GetDatabaseSlotKey(int ledgerId, string yearId)
		{
			var key = nameof(GLBudgetLine);
			return $"{key}{yearId}{ledgerId}|{PXAccess.GetUserName()}";
		}

		private static void UpdateDatabaseSlotData(List<GLBudgetLine> storedLines, GLBudgetLine glBudgetLine, GLBudgetLine updatedLine)
		{
			// Each distributed line must already be in the slot list; otherwise FindIndex returns
			// -1 and the indexer throws.
			int lineIndex = storedLines.FindIndex(line => line.NoteID == glBudgetLine.NoteID);
			// The new row keeps the stored sort order so grid order is unchanged, and it is
			// unselected so the next distribution starts with an empty selection.
			updatedLine.SortOrder = storedLines[lineIndex].SortOrder;
			updatedLine.Selected = false;

			storedLines[lineIndex] = updatedLine;
		}

		private void UpdateDistributedLines(List<GLBudgetLine> articlesToDistribute)
		{
			// This call is for correct display of Bold text in the grid. Call the RowSelected handler to correct display of the row
			articlesToDistribute.ForEach(line => Base.BudgetArticles.Cache.RaiseRowSelected(line));

			BudgetLineDatabaseSlot budgetLineDatabaseSlot = GetDatabaseSlot();
			List<GLBudgetLine> budgetLines = budgetLineDatabaseSlot.Caches.ToList();
			// The updated rows replace the stored copies, so every distributed line must be in the
			// cache's Updated set.
			GLBudgetLine[] updatedGlBudgetLines = Base.BudgetArticles.Cache.Updated.ToArray<GLBudgetLine>();

			foreach (GLBudgetLine article in articlesToDistribute)
			{
				GLBudgetLine updatedArticle =
					updatedGlBudgetLines.SingleOrDefault(l => l.NoteID == article.NoteID);
				UpdateDatabaseSlotData(budgetLines, article, updatedArticle);
			}

			// The whole list is assigned back so the slot keeps the changed rows.
			budgetLineDatabaseSlot.Caches = budgetLines;
		}
		
		private void LockUnlockBudgetDetailLine(PXCache cache, GLBudgetLine article)
		{
			// Released lines become read-only only when the setup option to lock submitted lines
			// is on. Only the fields of the row being selected are disabled.
			bool isLocked = article.Released == true
			                && CWABAdvancedBudgetingSetup.Current?.LockSubmittedBudgetLines == true;
			if (isLocked)
			{
				PXUIFieldAttribute.SetEnabled(cache, article, false);
			}
		}
	}
}
