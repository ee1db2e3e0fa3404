namespace AdvancedBudget.CW.DataTransferObjects
{
    /// <summary>
    /// Account, subaccount, branch and ledger that together identify a budget line. The class
    /// defines no Equals or GetHashCode, so two keys with equal fields are still different
    /// dictionary keys.
    /// </summary>
    public class BudgetLineKey
    {
        public int? AccountID { get; }
        public int? SubID { get; }
        public int? BranchID { get; }
        public int? LedgerID { get; }

        public BudgetLineKey(int? accountId, int? subId, int? branchId, int? ledgerId)
        {
            AccountID = accountId;
            SubID = subId;
            BranchID = branchId;
            LedgerID = ledgerId;
        }
    }
}
