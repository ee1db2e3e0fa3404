/*
 * Copies the detail rows of the current business account view and fiscal year into the user's
 * shared session on Copy. On Paste, it replaces the current view and year's detail rows with
 * re-keyed copies of that stored list. Handler routes by menu command, and CopyView and PasteView
 * both read the current CWABBusinessAccountView from the graph's cache, so a record must be
 * current before either runs. The session key string links the two commands and must match in both
 * places.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.Extensions;

namespace AdvancedBudget.CW.Actions
{
    public class CWABBusinessAccountViewCopyPaste<TNode> : PXCopyPasteAction<TNode> where TNode : class, IBqlTable, new()
    {
        public CWABBusinessAccountViewCopyPaste(PXGraph graph, string name) : base(graph, name) {}

        [PXButton(ImageKey = "Copy", SpecialType = PXSpecialButtonType.CopyPaste, Tooltip = "Clipboard"), PXUIField(DisplayName = "", MapEnableRights = PXCacheRights.Select)]
        protected override IEnumerable Handler(PXAdapter adapter)
        {
            if (adapter.Menu == bmCopy.Command)
                return CopyView(adapter);
            
            // An entry of another type gives null through the as cast. In that case, and for any
            // command other than Copy or Paste, adapter.Get() is returned without running the base
            // handler.
            var viewDetails = adapter.Menu == bmPaste.Command
                ? PXSharedUserSession.CurrentUser.Items["CWABBusinessAccountViewDetail"] as IEnumerable<CWABBusinessAccountViewDetail>
                : null;
            return viewDetails != null ? PasteView(viewDetails, adapter) : adapter.Get();
        }

        private IEnumerable CopyView(PXAdapter adapter)
        {
            base.Handler(adapter);
            var currentView = (CWABBusinessAccountView)Graph.Caches[typeof(CWABBusinessAccountView)].Current;
            
            var viewEvents = GetViewEvents(currentView.ViewId, currentView.FiscalYear);
            PXSharedUserSession.CurrentUser.Add("CWABBusinessAccountViewDetail", viewEvents);
            
            return adapter.Get();
        }

        private IEnumerable PasteView(IEnumerable<CWABBusinessAccountViewDetail> viewEvents, PXAdapter adapter)
        {
            var currentView = (CWABBusinessAccountView)Graph.Caches[typeof(CWABBusinessAccountView)].Current;

            // Deletion comes before insertion so that the pasted rows replace the target's details
            // rather than adding to them.
            DeleteDetails(currentView.ViewId, currentView.FiscalYear);
            InsertViewDetails(viewEvents, currentView.ViewId, currentView.FiscalYear);

            return adapter.Get();
        }

        private List<CWABBusinessAccountViewDetail> GetViewEvents(string viewId, string year)
        {
            // Every detail is selected and then filtered in memory by view and year. ToList fixes
            // the result as a list that can be deleted or kept in the session.
            return Graph.Select<CWABBusinessAccountViewDetail>().Where(detail => detail.ViewId == viewId && detail.FiscalYear == year).ToList();
        }

        private void DeleteDetails(string viewId, string year)
        {
            var detailsToDelete = GetViewEvents(viewId, year);
            Graph.Caches[typeof(CWABBusinessAccountViewDetail)].DeleteAll(detailsToDelete);
        }

        private void InsertViewDetails(IEnumerable<CWABBusinessAccountViewDetail> details, string viewId, string year)
        {
            foreach (var detail in details)
            {
                var newViewDetail = CreateViewDetail(detail, viewId, year);
                Graph.Caches[typeof(CWABBusinessAccountViewDetail)].Insert(newViewDetail);
            }
        }

        /// <summary>
        /// Only account, subaccount, branch and default amount carry over. View and year come from
        /// the paste target, and every other field takes its default on insert.
        /// </summary>
        private static CWABBusinessAccountViewDetail CreateViewDetail(CWABBusinessAccountViewDetail viewDetail, string viewId, string year)
        {
            return new CWABBusinessAccountViewDetail
            {
                ViewId = viewId,
                FiscalYear = year, 
                AccountId = viewDetail.AccountId,
                SubId = viewDetail.SubId,
                BranchId = viewDetail.BranchId,
                DefaultAmount = viewDetail.DefaultAmount
            };
        }
    }
}
