/*
 * Talks to the OAuth2 authorization server. GetLoginUrl builds the authorization URL with a fresh
 * state and, when PKCE is on, a code verifier and S256 challenge. RequestAccessToken trades the
 * returned code for tokens, and RefreshToken trades a refresh token for new ones. Both post a
 * form-encoded body to TokenUri, authenticating either by client_id in the body (PKCE) or by Basic
 * client credentials. They convert the response through GetAuthToken, then fill the token's tenant
 * list from the connections endpoint with the new access token. Every request goes through one
 * static HttpClient.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    using DALVALIX.Xero.OAuth2.Internal.OAuth;
    using DALVALIX.Xero.OAuth2.License;

    using Nito.AsyncEx;

    internal class XeroAuthClient : IXeroAuthClient
    {
        private readonly TokenHelperOptions _options;

        /// <summary>
        /// PKCE challenge method: the challenge is the SHA-256 of the verifier, Base64Url encoded.
        /// </summary>
        private const string Sha256ChallengeMethod = "S256";

        /// <summary>
        /// This can be changed to a proxy to intercept fiddler calls.
        /// </summary>
        internal static string TokenHost { get; set; } = "XkmToTDakIpK0WG1UET9rOH04hO7cbK2PJU/WhQkw14=";

        /// <summary>
        /// TokenHost and TokenPath are combined by TokenUri on each access, so changing either
        /// affects the next request of every instance.
        /// </summary>
        internal static string TokenPath { get; set; } = "Aqva5kNW9bpkrynd1Pf+zw==";

        /// <summary>
        /// AuthorizeHost and AuthorizePath are combined the same way by GetAuthorizeUri, read each
        /// time a login URL is built.
        /// </summary>
        internal static string AuthorizeHost { get; set; } = "bWHIs4jOTZHeGqMnTvuyng==";

        internal static string AuthorizePath { get; set; } = "VPd4CL4xTyVhq9DGmnEZvLqNkNTJox6Q0D8A27aXoz0=";

        /// <summary>
        /// Queried with the new access token after every token request to list the tenants.
        /// </summary>
        internal static string ConnectionsUri { get; set; } = "https://api.xero.com/connections";

        public XeroAuthClient(TokenHelperOptions options)
        {
            _options = options;
        }

        public string ClientId => _options.ClientId;

        /// <summary>
        /// Empty under PKCE even if a secret is configured; AddBasicAuth is only reached with PKCE
        /// off, where the configured secret is used.
        /// </summary>
        public string ClientSecret => UsePKCE ? string.Empty : _options.ClientSecret;

        public string Scope => _options.Scope;

        /// <summary>
        /// OriginalString keeps the redirect exactly as configured, so the redirect_uri in the
        /// token request matches the one sent in the authorization URL.
        /// </summary>
        public string RedirectUri => _options.RedirectUri.OriginalString;

        private bool UsePKCE => _options.UsePKCE;

        /// <summary>
        /// Shared by every instance and request, so connections are pooled across calls.
        /// </summary>
        private static System.Net.Http.HttpClient HttpClient { get; } = new System.Net.Http.HttpClient();

        public async Task<XeroToken> RequestAccessToken(string code, string codeVerifier, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, TokenUri))
            {
                var body = new Dictionary<string, string>
                {
                    { "grant_type", "authorization_code" },
                    { "code", code },
                    { "redirect_uri", RedirectUri },
                };

                // Under PKCE the client proves it started the login by sending the verifier
                // matching the challenge from GetLoginUrl; otherwise it authenticates with Basic
                // credentials.
                if (UsePKCE)
                {
                    body.Add("client_id", ClientId);
                    body.Add("code_verifier", codeVerifier);
                }
                else
                {
                    AddBasicAuth(request);
                }

                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                request.Content = new FormUrlEncodedContent(body);

                // Tenants are fetched with the fresh access token and appended, so a token is
                // returned only if the connections call succeeds too.
                var token = await GetAuthToken(request, cancellationToken).ConfigureAwait(false);
                token.Tenants.AddRange(await GetTenants(token, cancellationToken).ConfigureAwait(false));
                return token;
            }
        }

        private async Task<XeroToken> GetAuthToken(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Taken before sending so expiry errs early: expires_in 1800 with a send at time T
            // gives T plus 30 minutes, even if the response arrives seconds later.
            var start = DateTime.UtcNow;
            var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
            var responseText = await response.Content.ReadAsStringAsync().WaitAsync(cancellationToken).ConfigureAwait(false);

            // The response body becomes the exception message; RefreshTokenInternal catches this
            // type to fall back to interactive login.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseText);
            }

            var msg = responseText.DeserializeJson<OAuthToken>();

            // TokenType and Scope are not carried over, and Tenants is filled afterwards by the
            // caller.
            return new XeroToken
            {
                AccessToken = msg.AccessToken,
                RefreshToken = msg.RefreshToken,
                ExpiresAtUtc = start.AddSeconds(msg.ExpiresIn),
                IdentityToken = msg.IdentityToken,
            };
        }

        public async Task<XeroToken> RefreshToken(XeroToken token, CancellationToken cancellationToken = default)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, TokenUri))
            {
                var body = new Dictionary<string, string>
                               {
                                   { "grant_type", "refresh_token" },
                                   { "refresh_token", token.RefreshToken },
                               };

                // The refresh sends no code_verifier; under PKCE the client is named by client_id
                // alone.
                if (UsePKCE)
                {
                    body.Add("client_id", ClientId);
                }
                else
                {
                    AddBasicAuth(request);
                }

                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                request.Content = new FormUrlEncodedContent(body);

                var newToken = await GetAuthToken(request, cancellationToken).ConfigureAwait(false);
                newToken.Tenants.AddRange(await GetTenants(newToken, cancellationToken).ConfigureAwait(false));
                return newToken;
            }
        }

        /// <summary>
        /// Builds a new Uri on each access from the current TokenHost and TokenPath, always over
        /// https.
        /// </summary>
        private static Uri TokenUri => new UriBuilder
        {
            Host = TokenHost,
            Scheme = "https",
            Path = TokenPath,
        }.Uri;

        private static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            DALVALIXDebug.WriteLine("HTTP", $"{request.Method}: {request.RequestUri}");

            // With the default completion option the whole body is buffered before this completes,
            // so callers can read it afterwards.
            var response = await HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

            DALVALIXDebug.WriteLine("HTTP", $"ReadContent: {request.RequestUri}");

            return response;
        }

        private static async Task<IEnumerable<XeroTenant>> GetTenants(XeroToken token, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, ConnectionsUri))
            {
                // Authorizes with the token just issued, not with any cached token.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

                using (var response = await SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException(responseText);
                    }

                    // The connections response is a JSON array, read into XeroTenant entries.
                    return responseText.DeserializeJson<XeroTenant[]>();
                }
            }
        }

        public LoginInfo GetLoginUrl()
        {
            // A new random state for each login URL; ExchangeForToken rejects a redirect whose
            // state differs.
            var state = $"{Guid.NewGuid()}";

            var builder = GetAuthorizeUri();

            // An empty parsed collection whose ToString URL-encodes the pairs, e.g. a scope of
            // "openid offline_access" is sent as openid+offline_access.
            var queryParams = HttpUtility.ParseQueryString(string.Empty);
            queryParams["redirect_uri"] = RedirectUri;
            queryParams["response_type"] = "code";
            queryParams["client_id"] = ClientId;
            queryParams["state"] = state;
            queryParams["scope"] = Scope;

            string codeVerifier;
            if (UsePKCE)
            {
                // The verifier stays in LoginInfo on the client; only its hash goes into the URL.
                codeVerifier = GenerateCodeVerifierAndChallenge(out string codeChallenge);

                queryParams["code_challenge"] = codeChallenge;
                queryParams["code_challenge_method"] = Sha256ChallengeMethod;
            }
            else
            {
                // Without PKCE the verifier is empty and RequestAccessToken does not send it.
                codeVerifier = string.Empty;
            }

            builder.Query = queryParams.ToString();
            return new LoginInfo(builder.Uri, state, codeVerifier);
        }

        /// <summary>
        /// Builds the authorize URI.
        /// </summary>
        /// <returns>UriBuilder.</returns>
        private static UriBuilder GetAuthorizeUri()
        {
            return new UriBuilder
            {
                Host = AuthorizeHost,
                Scheme = "https",
                Path = AuthorizePath,
            };
        }

        private void AddBasicAuth(HttpRequestMessage request)
        {
            // Base64 of ClientId:ClientSecret in ASCII, e.g. id abc and secret xyz give abc:xyz,
            // encoded as YWJjOnh5eg==.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(ClientId + ":" + ClientSecret)));
        }

        private string GenerateCodeVerifierAndChallenge(out string codeChallenge)
        {
            // PKCEKeyLength is the count of random bytes before Base64Url encoding, so the
            // verifier text is longer, e.g. 32 bytes give 43 characters.
            string codeVerifier = IdentityModel.CryptoRandom.CreateUniqueId(_options.PKCEKeyLength, IdentityModel.CryptoRandom.OutputFormat.Base64Url);

            using (var sha = SHA256.Create())
            {
                // Hashes the verifier's UTF-8 text, not decoded bytes, as S256 requires; the
                // 32-byte digest encodes to a 43-character challenge.
                var codeChallengeBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier));

                codeChallenge = IdentityModel.Base64Url.Encode(codeChallengeBytes);

                return codeVerifier;
            }
        }
    }
}
