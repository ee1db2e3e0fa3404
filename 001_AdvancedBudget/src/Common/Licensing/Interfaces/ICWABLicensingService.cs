/*
 * Reports as a bool whether the license for a product id is valid.
 */
namespace AdvancedBudget.Common.Licensing.Interfaces
{
	public interface ICWABLicensingService
	{
		bool IsTheLicenseValidFromServer(string productID);
	}
}
