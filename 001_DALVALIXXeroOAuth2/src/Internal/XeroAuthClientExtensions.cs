/*
 * Completes the authorization-code step after the redirect. It reads code and state from the
 * redirect URI's query and checks the state against the LoginInfo that produced the login URL.
 * Only then does it ask the client to exchange the code, passing along the stored code verifier.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    internal static class XeroAuthClientExtensions
    {
        public static async Task<XeroToken> ExchangeForToken(this IXeroAuthClient client, Uri uri, LoginInfo login, CancellationToken cancellationToken)
        {
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            DALVALIXDebug.WriteLine("Login", "Got code");
            var code = queryParams["code"];
            var state = queryParams["state"];
            // A mismatched or missing state stops the exchange before any request is sent, and the
            // error message shows both the expected and the received state.
            if (state != login.State)
            {
                throw new InvalidOperationException(StringResources.FormatString(nameof(Resources.InvalidState), login.State, state));
            }

            if (string.IsNullOrEmpty(code))
            {
                throw new InvalidOperationException(StringResources.FormatString(nameof(Resources.NoCodeReturned)));
            }

            DALVALIXDebug.WriteLine("Login", "Get token");

            return await client.RequestAccessToken(code, login.CodeVerifier, cancellationToken).ConfigureAwait(false);
        }
    }
}
