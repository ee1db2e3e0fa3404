/*
 * Copies the detail rows of one view to a per-user session clipboard and pastes them into the view
 * that is current at paste time. Copy and paste both take the ViewId from the current view row, so
 * selecting another view between the two moves the details across. Paste deletes the target view's
 * details from the cache. It then inserts one new row per clipboard entry, carrying over Column
 * and Account.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Common.Extensions;
using PX.Data;

namespace AdvancedBudget.CW.Actions
{
    public class CWABViewCopyPaste<TNode> : PXCopyPasteAction<TNode> where TNode : class, IBqlTable, new()
    {
        public CWABViewCopyPaste(PXGraph graph, string name) : base(graph, name)
        {
        }

        [PXUIField(DisplayName = "", MapEnableRights = PXCacheRights.Select)]
        [PXButton(ImageKey = "Copy", SpecialType = PXSpecialButtonType.Copy, Tooltip = "Clipboard")]
        protected override System.Collections.IEnumerable Handler(PXAdapter adapter)
        {
            if (adapter.Menu == bmCopy.Command)
            {
                return CopyViewEvents(adapter);
            }

            if (adapter.Menu == bmPaste.Command)
            {
                // A null result from the as cast skips the paste and returns the adapter's
                // records.
                var viewEvents =
                    PXSharedUserSession.CurrentUser.Items["CWABViewDetail"]
                        as IEnumerable<CWABViewDetail>;

                if (viewEvents != null)
                {
                    return PasteViewEvents(viewEvents, adapter);
                }
            }

            return adapter.Get();
        }

        private IEnumerable CopyViewEvents(PXAdapter adapter)
        {
            // The base copy handling runs first, and its return value is discarded.
            base.Handler(adapter);

            // Requires a current view row; with none, reading ViewId throws.
            var viewId = ((CWABView) Graph.Caches[typeof(CWABView)].Current).ViewId;
            var assumptions = GetViewEvents(viewId);

            PXSharedUserSession.CurrentUser.Add("CWABViewDetail", assumptions);

            return adapter.Get();
        }

        private IEnumerable PasteViewEvents(IEnumerable<CWABViewDetail> viewEvents, PXAdapter adapter)
        {
            var viewId = ((CWABView) Graph.Caches[typeof(CWABView)].Current).ViewId;

            // The target view's existing details are removed first, so the paste replaces them.
            DeleteEvents(viewId);
            InsertViewEvents(viewEvents, viewId);

            return adapter.Get();
        }

        private List<CWABViewDetail> GetViewEvents(string viewId)
        {
            // Selects all detail rows and keeps those whose ViewId equals the argument.
            var assumptionDetails = Graph.Select<CWABViewDetail>()
                .Where(events => events.ViewId == viewId)
                .ToList();

            return assumptionDetails;
        }

        private void DeleteEvents(string viewId)
        {
            var assumptionDetails = GetViewEvents(viewId);
            Graph.Caches[typeof(CWABViewDetail)].DeleteAll(assumptionDetails);
        }

        private void InsertViewEvents(IEnumerable<CWABViewDetail> events, string viewId)
        {
            foreach (var viewEvent in events)
            {
                var newViewEvent = CreateViewEvent(viewEvent, viewId);
                Graph.Caches[typeof(CWABViewDetail)].Insert(newViewEvent);
            }
        }

        private static CWABViewDetail CreateViewEvent
        (
            CWABViewDetail viewViewDetails,
            string viewId
        )
        {
            // Only ViewId, Column and Account are set; other fields of the source row are not
            // copied.
            return new CWABViewDetail
            {
                ViewId = viewId,
                Column = viewViewDetails.Column,
                Account = viewViewDetails.Account
            };
        }
    }
}
