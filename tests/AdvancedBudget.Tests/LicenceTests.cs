using System;
using System.IO;
using AdvancedBudget.Common;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.Common.Licensing.Interfaces;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>The licence check, from the config switch to the licence server (which always refuses).</summary>
    public class LicenceTests
    {
        /// <summary>Records whether the server was asked; it refuses, like the licence server's stand-in.</summary>
        private sealed class RecordingLicensingService : ICWABLicensingService
        {
            public int Calls;
            public bool IsTheLicenseValidFromServer(string productID)
            {
                Calls++;
                return false;
            }
        }

        /// <summary>Runs the check in an application domain whose config file carries the given setting.</summary>
        public sealed class CheckInDomain : MarshalByRefObject
        {
            public string Run()
            {
                var server = new RecordingLicensingService();
                try
                {
                    bool valid = new CWABLicenseHelper(server).IsTheLicenseValid();
                    return $"{valid} {server.Calls}";
                }
                catch (FormatException)
                {
                    return "FormatException";
                }
            }
        }

        private static string CheckWithSetting(string value)
        {
            string config = Path.GetTempFileName();
            string setting = value == null ? "" : $"<add key=\"ForceInvalidLicense\" value=\"{value}\" />";
            File.WriteAllText(config, $"<?xml version=\"1.0\"?><configuration><appSettings>{setting}</appSettings></configuration>");
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("licence-" + value, null, setup);
            try
            {
                var check = (CheckInDomain)domain.CreateInstanceAndUnwrap(typeof(CheckInDomain).Assembly.FullName, typeof(CheckInDomain).FullName);
                return check.Run();
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        [Theory]
        [InlineData("true", "False 0")]          // forced invalid: the server is not asked
        [InlineData("false", "False 1")]         // the server decides, and refuses
        [InlineData(null, "False 1")]            // a missing setting counts as false
        [InlineData("sometimes", "FormatException")]
        public void ConfigSwitchDecidesWhetherTheServerIsAsked(string setting, string expected)
        {
            Assert.Equal(expected, CheckWithSetting(setting));
        }

        [Fact]
        public void LicenceServerRefuses()
        {
            Assert.False(new CWABLicensingService().IsTheLicenseValidFromServer("ADVBDGT"));
            Assert.False(new CWABLicenseHelper(appSetting: new CWABAppSetting(false)).IsTheLicenseValid());
        }
    }
}
