/*
 * Locks the budget subledger type on a general ledger account once the account is in use. When an
 * Account row is selected, three queries look for the account ID as an employee budget's pay rate,
 * overtime or bonus account, in view details, and in business account view details. If any of them
 * finds a row, the field is disabled.
 */
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.GL.CacheExtensions;

using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;

namespace AdvancedBudget.GL.GraphExtensions
{
    public class CWABAccountMaintExt : PXGraphExtension<AccountMaint>
    {
        protected void _(Events.RowSelected<Account> args)
        {
            Account row = args.Row;
            if (row == null)
            {
                return;
            }

            CWABAccountExt accountExt = row.GetExtension<CWABAccountExt>();

            CWABEmployeeBudget cwabEmployeeBudget = GetEmployeeBudget(row.AccountID);
            CWABViewDetail cwabViewDetail = GetViewDetail(row.AccountID);
            CWABBusinessAccountViewDetail cwabBusinessAccountViewDetail = GetBusinessAccountViewDetail(row.AccountID);

            // The flag is true when at least one query returned a row. Example: an account used
            // only as an overtime account gives a non-null employee budget, so the field is
            // disabled.
            bool isNotEmpty = cwabEmployeeBudget != null
                              || cwabViewDetail != null
                              || cwabBusinessAccountViewDetail != null;

            if (accountExt != null)
            {
                // This runs only when the account carries the extension. The field stays editable
                // only while no query found a reference.
                PXUIFieldAttribute.SetEnabled<CWABAccountExt.usrCWABBudgetSubledgerType>(
                    args.Cache,
                    row,
                    !isNotEmpty);
            }
        }

        private CWABEmployeeBudget GetEmployeeBudget(int? accountId)
        {
            // The same ID is passed three times, once for each @P placeholder, so one row using
            // the account in any of the three columns is enough.
            return SelectFrom<CWABEmployeeBudget>
                .Where<CWABEmployeeBudget.payRateAccountId.IsEqual<@P.AsInt>
                    .Or<CWABEmployeeBudget.overtimeAccountId.IsEqual<@P.AsInt>>
                    .Or<CWABEmployeeBudget.bonusAccountId.IsEqual<@P.AsInt>>>
                .View
                .Select(Base, accountId, accountId, accountId);
        }

        private CWABViewDetail GetViewDetail(int? accountId)
        {
            return SelectFrom<CWABViewDetail>
                .Where<CWABViewDetail.account.IsEqual<@P.AsInt>>
                .View
                .Select(Base, accountId);
        }

        private CWABBusinessAccountViewDetail GetBusinessAccountViewDetail(int? accountId)
        {
            return SelectFrom<CWABBusinessAccountViewDetail>
                .Where<CWABBusinessAccountViewDetail.accountId.IsEqual<@P.AsInt>>
                .View
                .Select(Base, accountId);
        }
    }
}
