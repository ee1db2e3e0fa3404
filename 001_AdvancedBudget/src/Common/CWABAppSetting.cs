/*
 * Holds one flag that makes license checks report invalid. It comes from the constructor argument
 * when one is given, otherwise from the "ForceInvalidLicense" app setting.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace AdvancedBudget.Common
{
    public sealed class CWABAppSetting
    {
        private readonly bool _forceInvalidLicenseValue;
        private const string _forceInvalidLicenseProperty = "ForceInvalidLicense";

        [SuppressMessage("Minor Code Smell", "S100:Methods and properties should be named in PascalCase", Justification = "<Pending>")]
        public CWABAppSetting(bool? forceInvalidLicense = null)
        {
            // Convert.ToBoolean returns false for a missing setting (null) and throws
            // FormatException for text other than "true" or "false", in any letter case.
            _forceInvalidLicenseValue = !forceInvalidLicense.HasValue
                                      ? Convert.ToBoolean(ConfigurationManager.AppSettings.Get(_forceInvalidLicenseProperty))
                                      : forceInvalidLicense.Value;
        }

        public bool GetForInvalidLicense()
        {
            return _forceInvalidLicenseValue;
        }
    }
}
