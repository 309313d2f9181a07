using quariria.viewinterfaces;

namespace quariria.ext
{
    /// <summary>
    /// Who exported the settings: the licensee practice (its facility's name) and its licence
    /// account number, both as the host program knows them.
    /// </summary>
    internal static class SettingsExportHelpers
    {
        internal static string GetLicensee()
        {
            return Facilities.All.FindById(Statics.UDFProperty.LicenseeId())?.Name ?? "";
        }

        internal static string GetLicenseAccountNumber()
        {
            return Statics.Property.Get("{LICENSEACCOUNTNUMBER}") ?? "";
        }
    }
}
