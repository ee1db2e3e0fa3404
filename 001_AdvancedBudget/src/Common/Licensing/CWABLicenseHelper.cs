/*
 * Decides whether the "ADVBDGT" product is licensed. The app-setting override returns false before
 * any server call; otherwise the licensing service decides. Null constructor arguments fall back
 * to the default implementations, so callers can pass in substitutes.
 */
using AdvancedBudget.Common.Licensing.Interfaces;

namespace AdvancedBudget.Common.Licensing
{
    public sealed class CWABLicenseHelper
    {
        private ICWABLicensingService _iCWABLicensingService;
        private CWABAppSetting _appSetting;

        private const string _productID = "ADVBDGT";
        public CWABLicenseHelper(ICWABLicensingService iCWABLicensingService = null, CWABAppSetting appSetting = null)
        {
            _iCWABLicensingService = iCWABLicensingService ?? new CWABLicensingService();
            _appSetting = appSetting ?? new CWABAppSetting();
        }
        public bool IsTheLicenseValid()
        {
            if (_appSetting.GetForInvalidLicense())
            {
                return false;
            }

            return _iCWABLicensingService.IsTheLicenseValidFromServer(_productID);
        }
    }
}
