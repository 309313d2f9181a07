/*
 * Gets a token through an interactive login form. A new auth client builds the login URL together
 * with its state and code verifier, and the form displays that URL. The handler passed to the form
 * exchanges a redirect URI for a token through ExchangeForToken, using that same LoginInfo. Its
 * result is awaited after Display completes. The state check and the PKCE verifier only match if
 * the URL and the exchange share one GetLoginUrl call.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using DALVALIX.Xero.OAuth2.Internal.Controls;

    internal class FormsTokenProvider : ITokenProvider
    {
        private readonly Func<IXeroAuthClient> _clientFactory;

        public FormsTokenProvider(Func<IXeroAuthClient> clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public Task<XeroToken> GetToken(TokenHelperOptions options, CancellationToken cancellationToken)
        {
            return GetTokenInternal(options, cancellationToken);
        }

        public async Task<XeroToken> GetTokenInternal(TokenHelperOptions options, CancellationToken cancellationToken)
        {
            var client = _clientFactory();
            var login = client.GetLoginUrl();

            var handler = new AuthFlowHandler<XeroToken>(async (uri, token) => await client.ExchangeForToken(uri, login, token).ConfigureAwait(false));
            using (var loginForm = new LoginForm(options, handler))
            {
                await loginForm.Display(login.Uri.AbsoluteUri, cancellationToken).ConfigureAwait(false);
                return await handler.GetResultAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public void ClearSession(TokenHelperOptions options)
        {
            CefHelper.ClearLogin(options);
        }
    }
}
