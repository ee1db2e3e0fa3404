namespace AdvancedBudget.CW.Bases.Interfaces
{
    /// <summary>
    /// A dated sub-entity: a split row with its own start and end dates over a subaccount and
    /// branch, so it can be checked both as a date entity and as a sub-entity.
    /// </summary>
    public interface ISubDateEntityBase : IDateEntityBase, ISubEntityBase
    {
    }
}
