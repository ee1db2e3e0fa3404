/*
 * Turns insert, update and delete permission on or off together, for one view or for each view in
 * a list.
 */
using PX.Data;
using System.Collections.Generic;

namespace AdvancedBudget.Common
{
    public sealed class CWABViewHelper
    {
        public static void SetViewListAllowInsertUpdateDelete(List<PXView> views, bool allowValue)
        {
            // A null list throws; an empty list changes nothing.
            views.ForEach(view =>
            {
                SetViewAllowInsertUpdateDelete(view, allowValue);
            });
        }

        public static void SetViewAllowInsertUpdateDelete(PXView view, bool allowValue)
        {
            view.AllowInsert = view.AllowUpdate = view.AllowDelete = allowValue;
        }
    }
}
