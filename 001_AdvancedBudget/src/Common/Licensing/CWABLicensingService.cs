/*
 * Asks a new CWLicensingMaint graph, created on each call, whether the given product ID is
 * licensed.
 */
using AdvancedBudget.Common.Licensing.Interfaces;
using AlvinixLicensing;
using PX.Data;

namespace AdvancedBudget.Common.Licensing
{
    public sealed class CWABLicensingService : ICWABLicensingService
    {
        public bool IsTheLicenseValidFromServer(string productID)
        {
            return CWLicensingMaint.CheckLicense(PXGraph.CreateInstance<CWLicensingMaint>(), productID);
        }
    }
}
