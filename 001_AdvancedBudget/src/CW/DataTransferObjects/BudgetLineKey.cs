namespace AdvancedBudget.CW.DataTransferObjects
{
    /// <summary>
    /// Account, subaccount, branch and ledger that together identify a budget line. Two keys with
    /// equal fields are equal, so they can group or index rows.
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

        public override bool Equals(object obj) => obj is BudgetLineKey key && key.AccountID == AccountID && key.SubID == SubID && key.BranchID == BranchID && key.LedgerID == LedgerID;

        public override int GetHashCode() => (AccountID, SubID, BranchID, LedgerID).GetHashCode();
    }
}
