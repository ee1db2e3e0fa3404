/*
 * Holds the nullable values of one account event, exposed through IBudgetLine.
 */
namespace AdvancedBudget.CW.DataTransferObjects
{
    public class AccountEvent : IBudgetLine
    {
        public int? AccountId { get; set; }
        public int? SubaccountId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? PeriodValue { get; set; }
        public int? BranchId { get; set; }
    }
}
