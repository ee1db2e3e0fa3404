/*
 * Adds a numbering sequence, given its id, prefix and description, when one is required.
 */
namespace AdvancedBudget.Common.Initializers.Interfaces
{
	public interface INumberingSequenceInitializer
	{
		void InsertNumberingSequenceIfRequired(string numberingId, string prefix, string description);
	}
}
