/*
 * Declares the subaccount, description, branch and organization members common to sub-entities.
 */
namespace AdvancedBudget.CW.Bases.Interfaces
{
    public interface ISubEntityBase
    {
        int? SubaccountId { get; set; }
        string Description { get; set; }
        int? BranchId { get; set; }
        int? OrganizationId { get; set; }
    }
}
