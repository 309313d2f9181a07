namespace DALVALIX.Xero.OAuth2
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using DALVALIX.Xero.OAuth2.Internal;
    using DALVALIX.Xero.OAuth2.License;

    /// <summary>
    /// Gets, refreshes and keeps the Xero OAuth2 token, signing in through a browser form when needed. Every
    /// call checks the licence first.
    /// </summary>
    public class TokenHelper
    {
        private readonly TokenHelperInternal _helper;

        public TokenHelper(TokenHelperOptions options)
        {
            DALVALIXLicenseHelper.AssertLicense();
            _helper = CreateInternal(options);
        }

        /// <summary>
        /// The helper with the default encrypter, file writer, sign-in form and Xero client.
        /// </summary>
        internal static TokenHelperInternal CreateInternal(TokenHelperOptions options)
        {
            Func<IXeroAuthClient> clientFactory = () => new XeroAuthClient(options);
            return new TokenHelperInternal(options, () => new DefaultEncrypter(), () => new DefaultFileWriter(),
                () => new FormsTokenProvider(clientFactory), clientFactory);
        }

        public Task<XeroToken> GetToken(CancellationToken cancellationToken = default)
        {
            DALVALIXLicenseHelper.AssertLicense();
            return _helper.GetTokenInternal(cancellationToken);
        }

        public Task<XeroToken> RefreshToken(CancellationToken cancellationToken = default)
        {
            DALVALIXLicenseHelper.AssertLicense();
            return _helper.RefreshTokenInternal(cancellationToken);
        }

        public Task SetToken(XeroToken token, CancellationToken cancellationToken = default)
        {
            DALVALIXLicenseHelper.AssertLicense();
            return _helper.SetTokenInternal(token, cancellationToken);
        }

        /// <summary>
        /// Forgets the cached token; the next <see cref="GetToken"/> reads the token file again.
        /// </summary>
        public void ClearToken()
        {
            DALVALIXLicenseHelper.AssertLicense();
            _helper.ClearTokenInternal();
        }

        /// <summary>
        /// Signs the browser out, so the next sign-in asks for the user again.
        /// </summary>
        public void ClearLoginSession()
        {
            DALVALIXLicenseHelper.AssertLicense();
            _helper.ClearLoginSessionInternal();
        }
    }
}
