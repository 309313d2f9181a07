namespace DALVALIX.Xero.OAuth2.License
{
    using System;

    /// <summary>
    /// The dates and type that every licence version carries.
    /// </summary>
    internal interface ILicenseData
    {
        DateTime LicenceIssuedDate { get; }

        DateTime? LicenceExpiryDate { get; }

        DateTime? EndOfSupportDate { get; }

        LicenceType LicenceType { get; }
    }
}
