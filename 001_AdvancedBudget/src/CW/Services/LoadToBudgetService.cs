/*
 * Loads figures into the GL budget. Budget line lookups, account and subaccount lookups, and
 * distribution mapping writes run through the graph given to the constructor. Line inserts,
 * updates and deletes go to a GLBudgetEntry passed in by the caller, which this service never
 * saves. PrepareBudgetGraph builds that entry graph for one year and ledger and detaches the
 * extension's line-deletion handlers. Mappings are written immediately, one record per source and
 * reference pair.
 */
using AdvancedBudget.CW.DataTransferObjects;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.GL;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using AdvancedBudget.GL.GraphExtensions;
using AdvancedBudget.Common.Extensions;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AdvancedBudget.CW.Services
{
	public class LoadToBudgetService
	{
		private PXGraph Graph { get; }

		public LoadToBudgetService(PXGraph graph)
		{
			Graph = graph;
		}

		public GLBudgetLine GetBudgetLineByNoteId(Guid? noteId)
		{
			var select = new PXSelect<GLBudgetLine, Where<GLBudgetLine.noteID, Equal<@P.AsGuid>>>(Graph);

			return select.Select(noteId);
		}

		public IEnumerable<GLBudgetLineDetail> GetBudgetLineDetails(GLBudgetLine budgetLine)
		{
			var select = new PXSelect<GLBudgetLineDetail, 
				Where<GLBudgetLineDetail.groupID, Equal<@P.AsGuid>, 
					And<GLBudgetLineDetail.finYear, Equal<@P.AsString>, 
						And<GLBudgetLineDetail.accountID, Equal<@P.AsInt>, 
							And<GLBudgetLineDetail.subID, Equal<@P.AsInt>>>>>>(Graph);

			return select.Select(budgetLine.GroupID, budgetLine.FinYear, budgetLine.AccountID, budgetLine.SubID)
				.FirstTableItems.ToList();
		}

		public List<CWABBudgetDistributionMapping> GetBudgetDistributionMappingsByRefNote(Guid? refNoteId)
		{
			var select = new PXSelect<CWABBudgetDistributionMapping, 
				Where<CWABBudgetDistributionMapping.refNoteId, Equal<@P.AsGuid>>>(Graph);

			return select.Select(refNoteId).FirstTableItems.ToList();
		}

		public static GLBudgetEntry PrepareBudgetGraph(string year, int? ledgerId) 
		{
			var budgetGraph = CreateBudgetEntryGraph(year, ledgerId);
			var budgetGraphExt = budgetGraph.GetExtension<CWABGLBudgetEntryExt>();
			// Both handlers are removed from this graph instance only, so deleting lines here
			// skips the extension's RowDeleting and RowDeleted logic.
			budgetGraph.RowDeleting.RemoveHandler<GLBudgetLine>(budgetGraphExt.GLBudgetLine_RowDeleting);
			budgetGraph.RowDeleted.RemoveHandler<GLBudgetLine>(budgetGraphExt.GLBudgetLine_RowDeleted);

			return budgetGraph;
		}

		public GLBudgetLine InsertBudgetLine(GLBudgetEntry budgetGraph, IBudgetLine line, int? ledgerId, string sourceType)
		{
			var budgetLine = CreateBudgetLine(line, ledgerId);
			var budgetLineExt = budgetLine.GetExtension<CWABGroupGlBudgetLine>();
			// The source type is set before Insert so the inserted row already carries it. The
			// returned instance, not the local one, is the cached row.
			budgetLineExt.UsrCWABSourceType = sourceType;
			budgetLine = budgetGraph.BudgetArticles.Insert(budgetLine);

			return budgetLine;
		}

		/// <summary>
		/// Works as an upsert keyed on the source and reference pair. Each call persists the
		/// mapping cache right away rather than waiting for a graph save.
		/// </summary>
		public void InsertBudgetDistributionMapping(Guid? source, Guid? reference, string type, decimal? value, decimal? periodValue = null, string finPeriodId = null, int? item = null, int? businessAccount = null)
		{
			var mapping = GetBudgetDistributionMapping(source, reference);
			
			if (mapping == null)
			{
				mapping = CreateBudgetDistributionMapping(source, reference, type, value, periodValue, finPeriodId, item, businessAccount);
				Graph.Caches[typeof(CWABBudgetDistributionMapping)].Insert(mapping);
				Graph.Caches[typeof(CWABBudgetDistributionMapping)].Persist(PXDBOperation.Insert);
			}
			else
			{
				// On update, only value, period value, business account and item change. Type and
				// FinPeriodId keep what was stored when the mapping was created.
				mapping.Value = value;
                mapping.PeriodValue = periodValue;
				mapping.BusinessAccountId = businessAccount;
				mapping.Item = item;
				Graph.Caches[typeof(CWABBudgetDistributionMapping)].Update(mapping);
				Graph.Caches[typeof(CWABBudgetDistributionMapping)].Persist(PXDBOperation.Update);
			}
		}

		public void UpdateBudgetLine(GLBudgetEntry budgetGraph, GLBudgetLine budgetLine, decimal? amount, string sourceType)
		{
			// The amount goes through the Round(2) extension before being written, so the new line
			// amount matches how CreateBudgetLine sets it on insert.
			budgetLine.Amount = amount.Round(2);
			var budgetLineExt = budgetLine.GetExtension<CWABGroupGlBudgetLine>();
			budgetLineExt.UsrCWABSourceType = sourceType;
			budgetGraph.BudgetArticles.Update(budgetLine);
		}

		public bool DoesUserConfirmOperation<TEntity>(IEnumerable<GLBudgetLine> existingBudgetLines, PXSelectBase<TEntity> select) where TEntity : class, IBqlTable, new()
		{
			var accountSubaccountPairs = CreateListOfAccountSubAccountPairs(existingBudgetLines);

			var message = $"There already exists a Budget Line for {accountSubaccountPairs} pair. It will be overridden by the data being loaded. Do you want to continue?";

			// The reply is judged with IsPositive, so only a positive answer lets the load
			// continue.
			var result = select.Ask("Do you want to override existing lines?", message, MessageButtons.YesNo, MessageIcon.Question);

			return result.IsPositive();
		}

		/// <summary>
		/// Filters the entry graph's details in memory on six keys: group, year, account,
		/// subaccount, ledger and branch.
		/// </summary>
		public IEnumerable<GLBudgetLineDetail> GetBudgetLineDetails(GLBudgetLine line, GLBudgetEntry budgetGraph, int? accountId, int? subId, int? branchId)
		{
			var details = budgetGraph.Select<GLBudgetLineDetail>().AsEnumerable()
				.Where(detail => detail.GroupID == line.GroupID &&
					detail.FinYear == line.FinYear &&
					detail.AccountID == line.AccountID &&
					detail.SubID == line.SubID &&
					detail.LedgerID == line.LedgerID &&
					detail.BranchID == line.BranchID)
				.ToList();

			// A null tstamp means the line has not been saved yet, so its details can only be
			// found among rows inserted into the Allocations cache. Those rows are matched on the
			// supplied account, subaccount and branch plus the line's group.
			if (details.Count == 0 && line.tstamp == null)
			{
				details = budgetGraph.Allocations.Cache.Inserted.RowCast<GLBudgetLineDetail>()
					.Where(detail => detail.AccountID == accountId &&
						detail.SubID == subId &&
						detail.BranchID == branchId &&
						detail.GroupID == line.GroupID)
					.ToList();
			}

			return details;
		}

		public void DeleteBudgetLine(GLBudgetEntry budgetEntry, GLBudgetLine budgetLine)
		{
			// The details are read before the line is deleted. The query runs on the service graph
			// and only matches group, year, account and subaccount.
			var budgetLineDetails = GetBudgetLineDetails(budgetLine);

			budgetEntry.BudgetArticles.Delete(budgetLine);
			// The details are then removed from the entry graph's Allocations cache, so they leave
			// together with the line when that graph is saved.
			budgetEntry.Allocations.Cache.DeleteAll(budgetLineDetails);
		}

		public static List<GLBudgetLine> GetBudgetLines(GLBudgetEntry budgetGraph, IEnumerable<int?> branchIds)
		{
			return GetRelatedBranchBudgetLines(budgetGraph, branchIds).ToList();
		}

		public static GLBudgetLineDetail CreateBudgetLineDetail(GLBudgetLine line, decimal? value, string periodId)
		{
			// Copies every key from the line so GetBudgetLineDetails can match the detail back to
			// it. ReleasedAmount starts at zero.
			var detail = new GLBudgetLineDetail
			{
				AccountID = line.AccountID,
				FinYear = line.FinYear,
				Amount = value,
				BranchID = line.BranchID,
				SubID = line.SubID,
				FinPeriodID = periodId,
				GroupID = line.GroupID,
				LedgerID = line.LedgerID,
				ReleasedAmount = 0m
			};

			return detail;
		}

		private string CreateListOfAccountSubAccountPairs(IEnumerable<GLBudgetLine> existingBudgetLines)
		{
			var sb = new StringBuilder();

			// Lines sharing an account and subaccount produce one entry. For example, two lines on
			// one pair plus one on another give "A-S1,B-S2," before trimming.
			var budgetLinesPairs = existingBudgetLines.GroupBy(line => new { line.AccountID, line.SubID });
			foreach (var budgetLine in budgetLinesPairs)
			{
				var account = GetAccount(budgetLine.Key.AccountID);
				var subaccount = GetSubaccount(budgetLine.Key.SubID);
				sb.Append(account.AccountCD + "-" + subaccount.SubCD + ",");
			}

			var length = sb.ToString().Length;

			// This drops the trailing comma. With no lines the builder is empty, and Remove(-1, 1)
			// throws.
			var str = sb.ToString().Remove(length - 1, 1);

			return str;
		}

		private Account GetAccount(int? accountId)
		{
			var select = new PXSelect<Account,
				Where<Account.accountID, Equal<@P.AsInt>>>(Graph);

			// The result set converts to its first row, or null when the ID matches nothing.
			var account = select.Select(accountId);

			return account;
		}

		private Sub GetSubaccount(int? subId)
		{
			var select = new PXSelect<Sub,
				Where<Sub.subID, Equal<@P.AsInt>>>(Graph);

			var subAccount = select.Select(subId);

			return subAccount;
		}

		/// <summary>
		/// Unlike the provider's overloads, this requires an exact source and reference match,
		/// which is what makes InsertBudgetDistributionMapping an upsert.
		/// </summary>
		private CWABBudgetDistributionMapping GetBudgetDistributionMapping(Guid? sourceNoteId, Guid? refNoteId)
		{
			var select = new PXSelect<CWABBudgetDistributionMapping, 
				Where<CWABBudgetDistributionMapping.sourceNoteId, Equal<@P.AsGuid>, 
					And<CWABBudgetDistributionMapping.refNoteId, Equal<@P.AsGuid>>>>(Graph);

			return select.Select(sourceNoteId, refNoteId);
		}

		private static GLBudgetEntry CreateBudgetEntryGraph(string year, int? ledgerId)
		{
			var budgetEntry = PXGraph.CreateInstance<GLBudgetEntry>();
			budgetEntry.Filter.Current.FinYear = year;
			budgetEntry.Filter.Current.LedgerID = ledgerId;
			// The filter's year and ledger scope everything the new graph's views select.
			budgetEntry.Filter.Current.ShowTree = false;

			return budgetEntry;
		}

		private static GLBudgetLine CreateBudgetLine(IBudgetLine line, int? ledgerId)
		{
			// Only accounts, branch, ledger and amount are set here. Other fields are left to the
			// graph's Insert.
			var budgetLine = new GLBudgetLine
			{
				AccountID = line.AccountId,
				SubID = line.SubaccountId,
				BranchID = line.BranchId,
				LedgerID = ledgerId,
				Amount = line.Amount.Round(2)
			};

			return budgetLine;
		}

		private static IEnumerable<GLBudgetLine> GetRelatedBranchBudgetLines(GLBudgetEntry budgetEntry, IEnumerable<int?> branchIds)
		{
			var budgetLines = new List<GLBudgetLine>();

			foreach (var branchId in branchIds)
			{
				// Each branch is queried separately and the results are concatenated, so a
				// repeated branch ID adds its lines twice.
				budgetLines.AddRange(GetBranchBudgetLines(budgetEntry, branchId));
			}

			// The branch filter is cleared afterwards, even for an empty list, so later selects on
			// the graph are not limited to the last branch.
			budgetEntry.Filter.Current.BranchID = null;

			return budgetLines;
		}

		private static IEnumerable<GLBudgetLine> GetBranchBudgetLines(GLBudgetEntry budgetEntry, int? branchId)
		{
			// BudgetArticles is read only after the filter carries this branch. Callers should go
			// through GetRelatedBranchBudgetLines, which resets the filter afterwards.
			budgetEntry.Filter.Current.BranchID = branchId;
			var lines = budgetEntry.BudgetArticles.Select().FirstTableItems.ToList();

			return lines;
		}

		private CWABBudgetDistributionMapping CreateBudgetDistributionMapping(Guid? source, Guid? reference, string type, decimal? value, decimal? periodValue, string finPeriodId, int? item, int? accountId)
		{
			var mapping = new CWABBudgetDistributionMapping
			{
				SourceNoteId = source,
				RefNoteId = reference,
				Type = type,
				Value = value,
				PeriodValue = periodValue,
				FinPeriodId = finPeriodId,
				Item = item,
				BusinessAccountId = accountId
			};

			return mapping;
		}
	}
}
