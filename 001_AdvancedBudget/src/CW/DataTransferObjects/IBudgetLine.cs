/*
 * Read-only contract for one budget line: account, subaccount, amount and branch.
 */
namespace AdvancedBudget.CW.DataTransferObjects
{
    public interface IBudgetLine
    {
        int? AccountId { get; }
        int? SubaccountId { get; }
        decimal? Amount { get; }
        int? BranchId { get; }
    }
}
