/*
 * Enforces that an account appears at most once among the details of the current view. The check
 * runs when the field is verified and when a row is saved. Both paths use ValidateAccount, which
 * counts matching details under the view in the current CWABView record. It raises an error on the
 * field, showing the account code.
 */
using System;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.Extensions;
using PX.Data;
using PX.Objects.Common.Extensions;
using PX.Objects.GL;


namespace AdvancedBudget.CW.Descriptor.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class CWABViewDetailAccountUniqueAttribute : PXEventSubscriberAttribute, IPXRowPersistingSubscriber,
        IPXFieldVerifyingSubscriber
    {
        public void RowPersisting(PXCache cache, PXRowPersistingEventArgs args)
        {
            if (args.Row != null)
            {
                var accountIndex = (int?)cache.GetValue(args.Row, _FieldName);

                // An inserted row is always checked. An updated row is checked only if its account
                // differs from the saved original, so saving unchanged rows never fails here.
                // Deletes are not checked.
                if (args.Operation == PXDBOperation.Insert)
                {
                    ValidateAccount(cache, args.Row, accountIndex);
                }

                if (args.Operation == PXDBOperation.Update)
                {
                    var viewDetail = (CWABViewDetail)cache.GetOriginal(args.Row);
                    if (viewDetail?.Account != accountIndex)
                    {
                        ValidateAccount(cache, args.Row, accountIndex);
                    }
                }
            }
        }

        public void FieldVerifying(PXCache cache, PXFieldVerifyingEventArgs args) =>
            ValidateAccount(cache, args.Row, (int?)args.NewValue);

        private void ValidateAccount(PXCache cache, object row, int? newAccount)
        {
            if (cache.Graph.Caches[typeof(CWABView)].Current is CWABView filter)
            {
                // The error fires only when at least two detail rows share this view and account.
                // A single match passes. If no CWABView is current, nothing is checked.
                bool assumptionExists = cache.Graph.Select<CWABViewDetail>().Where(assumption =>
                    assumption.ViewId == filter.ViewId && assumption.Account == newAccount).HasAtLeastTwoItems();
                if (assumptionExists)
                {
                    // The cast requires the host graph to be a CWABViewMaint. If the account is
                    // not found, the error shows a null code.
                    Account account = GetAccount((CWABViewMaint)cache.Graph, newAccount);
                    RaiseException(cache, row, account?.AccountCD);
                }
            }
        }

        private void RaiseException(PXCache cache, object row, string accountCd)
        {
            cache.RaiseException(_FieldName, row, "Account already exists.", accountCd, PXErrorLevel.Error);
        }

        private Account GetAccount(CWABViewMaint viewMaint, int? accountId)
        {
            return PXSelect<Account, Where<Account.accountID, Equal<Required<Account.accountID>>>>.Select(viewMaint, accountId);
        }
    }
}
