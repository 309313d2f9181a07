namespace DALVALIX.Xero.OAuth2.License
{
    using System;

    /// <summary>
    /// Thrown when no valid licence is found.
    /// </summary>
    public class DALVALIXLicenseException : Exception
    {
        public DALVALIXLicenseException(string message)
            : base(message)
        {
        }

        public DALVALIXLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
