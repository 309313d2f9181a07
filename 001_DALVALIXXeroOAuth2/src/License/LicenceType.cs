/*
 * The kind of licence that ILicenseData.LicenceType reports.
 */
namespace DALVALIX.Xero.OAuth2.License
{
    internal enum LicenceType
    {
        Completely_free,
        Trial,
        Paid,
    }
}
