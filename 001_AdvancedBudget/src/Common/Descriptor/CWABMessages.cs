/*
 * Shared texts for warnings, a graph-level error count and license expiry on screens and
 * processing.
 */
using PX.Common;

namespace AdvancedBudget.Common.Descriptor
{
	[PXLocalizable]
	public static class CWABMessages
	{
		public const string Warning = "Warning";
		/// <summary>
		/// The single placeholder holds how many records raised an error.
		/// </summary>
		public const string GraphHasAtLeastOneError = "{0} record raised at least one error. Please review the errors.";
		public const string ExpiredLicenseErrorForExtension = "Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to use this screen";
		public const string ExpiredLicenseErrorForProcessingScreen = "Advanced Budgeting license has expired. Please renew the license or unpublish the Advanced Budgeting to process items";
	}
}
