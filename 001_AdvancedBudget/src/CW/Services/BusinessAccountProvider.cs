/*
 * Wraps read-only queries that all run through the graph given to the constructor: budget lines
 * and their period details, budget distribution mappings, and business account details. The
 * single-record methods return the first matching row, or null when none matches. The other
 * methods return every match.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.GL.DAC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AdvancedBudget.CW.Services
{
	public class BusinessAccountProvider
	{
		private readonly PXGraph graph;

		public BusinessAccountProvider(PXGraph graph)
		{
			this.graph = graph;
		}

		public IEnumerable<GLBudgetLine> GetBudgetLines()
		{
			// No filter is applied, so every budget line is read and copied into a list at once.
			return PXSelect<GLBudgetLine>.Select(graph).FirstTableItems.ToList();
		}

		public CWABBudgetDistributionMapping GetBudgetDistributionMapping(Guid? refNoteId, string type)
		{
			return PXSelect<CWABBudgetDistributionMapping,
				Where<CWABBudgetDistributionMapping.refNoteId, Equal<@P.AsGuid>,
					And<CWABBudgetDistributionMapping.type, Equal<@P.AsString>>>>
				.Select(graph, refNoteId, type);
		}

		/// <summary>
		/// Looks up a mapping that shares the given source but points at any reference other than
		/// notRefNoteId. If several qualify, only the first is returned.
		/// </summary>
		public CWABBudgetDistributionMapping GetBudgetDistributionMapping(Guid? sourceId, Guid? notRefNoteId)
		{
			return PXSelect<CWABBudgetDistributionMapping,
				Where<CWABBudgetDistributionMapping.sourceNoteId, Equal<@P.AsGuid>,
					And<CWABBudgetDistributionMapping.refNoteId, NotEqual<@P.AsGuid>>>>
				.Select(graph, sourceId, notRefNoteId);
		}

		public CWABBusinessAccountDetail GetBusinessAccountDetail(Guid? refNoteId, string finPeriodId)
		{
			return PXSelect<CWABBusinessAccountDetail,
				Where<CWABBusinessAccountDetail.refNoteId, Equal<@P.AsGuid>,
					And<CWABBusinessAccountDetail.finPeriodId, Equal<@P.AsString>>>>
				.Select(graph, refNoteId, finPeriodId);
		}

		public IEnumerable<CWABBusinessAccountDetail> GetBusinessAccountDetails(Guid? refNoteId)
		{
			// The result is not materialized, so it is enumerated only when the caller iterates
			// it.
			return PXSelect<CWABBusinessAccountDetail,
				Where<CWABBusinessAccountDetail.refNoteId, Equal<@P.AsGuid>>>
				.Select(graph, refNoteId).FirstTableItems;
		}

		public IEnumerable<GLBudgetLineDetail> GetBudgetLineDetails(GLBudgetLine budgetLine)
		{
			// Matches on group, year, account and subaccount only. Ledger and branch are not
			// compared, unlike the in-memory overload in LoadToBudgetService.
			return PXSelect<GLBudgetLineDetail,
				Where<GLBudgetLineDetail.groupID, Equal<@P.AsGuid>,
					And<GLBudgetLineDetail.finYear, Equal<@P.AsString>,
						And<GLBudgetLineDetail.accountID, Equal<@P.AsInt>,
							And<GLBudgetLineDetail.subID, Equal<@P.AsInt>>>>>>.Select(graph,
				budgetLine.GroupID,
				budgetLine.FinYear,
				budgetLine.AccountID,
				budgetLine.SubID)
				.FirstTableItems;
		}
	}
}
