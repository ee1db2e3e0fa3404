/*
 * Maintains a view record and its detail rows, with editing gated by a license flag and by whether
 * any event refers to the view. The license filter row gets its flag once, on insert. Each time
 * the view is selected, that flag allows or blocks insert, update and delete on both views. If
 * licensed, Delete and row removal are then turned off whenever events exist. Detail rows are read
 * through a delegate that keeps only the current view's rows whose account the user may access.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.Common;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.CW.DAC;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.Objects.EP;
using PX.SM;

namespace AdvancedBudget.CW.Graphs
{
    public class CWABViewMaint : PXGraph<CWABViewMaint, DAC.CWABView>
    {
        #region Views declaration

        [PXHidden]
        [PXCheckCurrent]
        public PXSetup<DAC.CWABAssumptionSetup> Setup;

        public SelectFrom<DAC.CWABView>.View CWABView;

        public PXSelect<DAC.CWABViewDetail,
            Where<DAC.CWABViewDetail.viewId, Equal<Current<DAC.CWABView.viewId>>>> CWABViewDetail;

        public PXFilter<DAC.CWABLicense> CWABLicense;
        #endregion

        #region Actions

        public Actions.CWABViewCopyPaste<DAC.CWABView> CopyPaste;
        #endregion

        #region Methods declaration

        /// <summary>
        /// Loads every row the detail select returns, then filters in memory. A row is kept only if
        /// its ViewId matches the current view and its Account equals the AccountID of an account
        /// the user can access.
        /// </summary>
        public virtual System.Collections.IEnumerable cWABViewDetail()
        {
            //Allow user to see only those rows that he can see in Inquiry, even if there are undeleted rows in Filtration Rule
            var accessedAccounts = GetAccessedAccounts();
            IEnumerable<DAC.CWABViewDetail> viewDetails = Select<DAC.CWABViewDetail>().ToList();
            return viewDetails.Where(detail => detail.ViewId == CWABView.Current.ViewId
                && accessedAccounts.Any(account => account.AccountID == detail.Account));
        }
        #endregion

        #region Additional methods

        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            var row = args.Row;
            if (row == null)
            {
                return;
            }
            // The license check runs only when the flag is still unset, so a value set earlier is
            // kept.
            if (row.IsLicensed == null)
            {
                var licenseHelper = new CWABLicenseHelper(null, null);
                row.IsLicensed = licenseHelper.IsTheLicenseValid();
            }
        }

        protected virtual void _(Events.RowSelected<DAC.CWABView> args)
        {
            var row = args.Row;
            if (row == null)
            {
                return;
            }
            // Reads the flag filled in when the filter row was inserted. It must be non-null here.
            bool isLicensed = CWABLicense.Current.IsLicensed.Value;
            CWABViewHelper.SetViewListAllowInsertUpdateDelete(new List<PXView>() { CWABView.View, CWABViewDetail.View }, isLicensed);
            if (!isLicensed)
            {
                return;
            }

            // Deletion stays enabled only when no event refers to this view.
            var events = GetEvents();
            bool isNotEventDefined = !events.Any();
            SetEnabledView(isNotEventDefined);
        }

        protected virtual void _(Events.RowSelected<DAC.CWABViewDetail> args)
        {
            var row = args.Row;
            if (row == null)
            {
                return;
            }
            var events = GetEvents();
            bool isNotEventDefined = !events.Any();
            var rowStatus = CWABViewDetail.Cache.GetStatus(row);
            // Unsaved rows count as inserted. A new line can therefore still get an account and
            // value while events exist, but its column stays locked.
            bool isInserted = rowStatus == PXEntryStatus.Inserted || rowStatus == PXEntryStatus.InsertedDeleted;
            PXUIFieldAttribute.SetEnabled<DAC.CWABViewDetail.column>(CWABViewDetail.Cache, row, isNotEventDefined);
            PXUIFieldAttribute.SetEnabled<DAC.CWABViewDetail.account>(
                CWABViewDetail.Cache,
                row,
                isNotEventDefined || isInserted);
            PXUIFieldAttribute.SetEnabled<DAC.CWABViewDetail.value>(CWABViewDetail.Cache,
                row,
                isNotEventDefined || isInserted);
        }

        protected virtual void _(Events.FieldDefaulting<DAC.CWABView.viewId> args)
        {
            args.NewValue = string.Empty;
        }

        protected virtual void _(Events.RowInserting<DAC.CWABViewDetail> args)
        {
            // Stamps each new detail row with the current view's ID, so it passes the delegate's
            // ViewId filter.
            args.Row.ViewId = CWABView.Current.ViewId;
        }

        protected virtual void _(Events.FieldUpdated<DAC.CWABViewDetail.account> args)
        {
            // Re-defaults the description whenever the account changes, so it follows the newly
            // chosen account.
            args.Cache.SetDefaultExt<DAC.CWABViewDetail.description>(args.Row);
        }

        private void SetEnabledView(bool isEnabled)
        {
            // Turns off the header Delete action and per-row deletion of detail lines together.
            Delete.SetEnabled(isEnabled);
            CWABViewDetail.AllowDelete = isEnabled;
        }

        private IEnumerable<Account> GetAccessedAccounts()
        {
            // The Match clause limits the result to accounts the current user's access
            // restrictions allow.
            return SelectFrom<Account>.
                Where<Match<Current<AccessInfo.userName>>>.
                View.
                Select(this).FirstTableItems;
        }

        private IEnumerable<CWABEvent> GetEvents()
        {
            // Returns events tied to the current view. Any single result is enough to lock
            // deletion and most detail editing.
            return SelectFrom<CWABEvent>.
                Where<CWABEvent.viewId.IsEqual<CWABView.viewId.FromCurrent>>.
                View.Select(this).FirstTableItems;
        }
        #endregion
    }
}
