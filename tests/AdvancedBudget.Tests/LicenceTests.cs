using AdvancedBudget.Common;
using AdvancedBudget.Common.Licensing;
using Xunit;

namespace AdvancedBudget.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void LicenceServerRefuses()
        {
            Assert.False(new CWABLicensingService().IsTheLicenseValidFromServer("ADVBDGT"));
            Assert.False(new CWABLicenseHelper(appSetting: new CWABAppSetting(false)).IsTheLicenseValid());
        }
    }
}
