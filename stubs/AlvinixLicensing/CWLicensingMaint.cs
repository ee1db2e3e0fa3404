// Stand-in for the ERP host: the licence server's client. It has no server to ask and always refuses.
using PX.Data;

namespace AlvinixLicensing
{
    public class CWLicensingMaint : PXGraph<CWLicensingMaint>
    {
        /// <summary>Always false: no licence server is reachable from this stand-in.</summary>
        public static bool CheckLicense(CWLicensingMaint graph, string productID) => false;
    }
}
