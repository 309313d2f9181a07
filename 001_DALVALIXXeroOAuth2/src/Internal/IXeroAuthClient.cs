/*
 * Builds the sign-in address, trades a returned code and PKCE verifier for a token, and refreshes
 * a token.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System.Threading;
    using System.Threading.Tasks;

    internal interface IXeroAuthClient
    {
        LoginInfo GetLoginUrl();

        Task<XeroToken> RequestAccessToken(string code, string codeVerifier, CancellationToken cancellationToken);

        Task<XeroToken> RefreshToken(XeroToken token, CancellationToken cancellationToken = default);
    }
}
