using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using DALVALIX.Xero.OAuth2.Internal;
using DALVALIX.Xero.OAuth2.License;
using Xunit;

namespace DALVALIX.Xero.OAuth2.Tests
{
    // Sign-in runs through TokenHelperInternal as TokenHelper builds it, the form under Xvfb (DISPLAY)
    // and the stand-in browser and sign-in service.
    public class TokenHelperTests : IClassFixture<SignInService>, IDisposable
    {
        private static readonly Uri CookieSite = new Uri("https://localhost/");
        private readonly SignInService _service;
        // Closes a sign-in form that never gets its redirect, so a broken sign-in fails instead of hanging.
        private readonly CancellationTokenSource _timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        private readonly string _tokenFile = Path.Combine(Path.GetTempPath(), "xero-token-" + Guid.NewGuid().ToString("N") + ".json");

        public TokenHelperTests(SignInService service)
        {
            _service = service;
        }

        public void Dispose()
        {
            _timeout.Dispose();
            File.Delete(_tokenFile);
        }

        /// <summary>
        /// The server takes a PKCE client only when its code_verifier hashes to the stored
        /// challenge, and a client without a challenge only with Basic credentials of
        /// test-client:test-secret, so each value of pkce exercises one branch of its token check.
        /// </summary>
        private TokenHelperOptions Options(bool pkce = true, string clientId = null) => new TokenHelperOptions
        {
            ClientId = clientId ?? _service.Server.ClientId,
            ClientSecret = pkce ? string.Empty : _service.Server.ClientSecret,
            UsePKCE = pkce,
            Scope = "openid offline_access accounting.transactions",
            RedirectUri = new Uri("https://localhost/callback"),
            TokenFile = _tokenFile,
        };

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task SignInEndsInATokenWithTenantsSavedToTheFile(bool pkce)
        {
            var options = Options(pkce);
            var token = await TokenHelper.CreateInternal(options).GetTokenInternal(_timeout.Token);

            // A single tenant carrying the server's TenantId and, as Id, its ConnectionId shows
            // that the helper called /connections with the access token it got.
            Assert.Equal(_service.Server.TenantId, Assert.Single(token.Tenants).TenantId);
            Assert.Equal(_service.Server.ConnectionId, token.Tenants[0].Id);
            // The server's expires_in is 1800 seconds, so an expiry set at sign-in lies 30 minutes
            // ahead; the lower bound of 29 minutes leaves room for the time the sign-in took.
            Assert.InRange(token.ExpiresAtUtc, DateTime.UtcNow.AddMinutes(29), DateTime.UtcNow.AddMinutes(30));
            Assert.NotEmpty(token.IdentityToken);

            // A new helper reads the same token from the file.
            var loaded = await TokenHelper.CreateInternal(options).GetTokenInternal(_timeout.Token);
            Assert.Equal(token.AccessToken, loaded.AccessToken);
            Assert.Equal(token.RefreshToken, loaded.RefreshToken);
        }

        [Fact]
        public async Task RefreshGivesNewTokensAndSavesThem()
        {
            var options = Options();
            var helper = TokenHelper.CreateInternal(options);
            var first = await helper.GetTokenInternal(_timeout.Token);

            var refreshed = await helper.RefreshTokenInternal(_timeout.Token);

            // The server removes each refresh token when it is used and issues a fresh pair for
            // the same grant, so both tokens must differ from the first ones.
            Assert.NotEqual(first.AccessToken, refreshed.AccessToken);
            Assert.NotEqual(first.RefreshToken, refreshed.RefreshToken);
            Assert.Single(refreshed.Tenants);
            Assert.Equal(refreshed.AccessToken, (await TokenHelper.CreateInternal(options).LoadTokenInternal(_timeout.Token)).AccessToken);
            // The old refresh token is used up.
            await Assert.ThrowsAsync<HttpRequestException>(() => new XeroAuthClient(options).RefreshToken(first));
        }

        [Fact]
        public async Task RefreshBeforeAnyTokenIsRefused()
        {
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => TokenHelper.CreateInternal(Options()).RefreshTokenInternal(_timeout.Token));
            Assert.Equal(Resources.GetTokenBeforeRefresh, ex.Message);
        }

        [Fact]
        public async Task RefreshThatTheServiceRefusesSignsInAgain()
        {
            var helper = TokenHelper.CreateInternal(Options());
            // The server never issued "revoked", so its refresh grant answers 400 invalid_grant;
            // the test expects the helper to fall back to a full sign-in, shown by a new access
            // token and the server's tenant.
            await helper.SetTokenInternal(new XeroToken { AccessToken = "old", RefreshToken = "revoked", ExpiresAtUtc = DateTime.UtcNow.AddHours(1) }, _timeout.Token);

            var token = await helper.RefreshTokenInternal(_timeout.Token);

            Assert.NotEqual("old", token.AccessToken);
            Assert.Equal(_service.Server.TenantId, Assert.Single(token.Tenants).TenantId);
        }

        [Fact]
        public async Task TokenIsRefreshedOnlyWhenItExpiresWithinRefreshTime()
        {
            var options = Options();
            var helper = TokenHelper.CreateInternal(options);
            var first = await helper.GetTokenInternal(_timeout.Token);

            // With the default RefreshTime, the fresh token, 30 minutes from expiry, must come
            // back as the very same cached object.
            Assert.Same(first, await helper.GetTokenInternal(_timeout.Token));

            // The helper holds this options object, so raising RefreshTime to an hour now puts the
            // 30-minute expiry inside it, and the next call must refresh.
            options.RefreshTime = TimeSpan.FromHours(1);
            var refreshed = await helper.GetTokenInternal(_timeout.Token);
            Assert.NotEqual(first.AccessToken, refreshed.AccessToken);
        }

        [Fact]
        public async Task SetTokenIsSavedAndReadAgainAfterClear()
        {
            var helper = TokenHelper.CreateInternal(Options());
            var token = new XeroToken { AccessToken = "set", RefreshToken = "r", ExpiresAtUtc = DateTime.UtcNow.AddHours(1) };

            await helper.SetTokenInternal(token, _timeout.Token);
            helper.ClearTokenInternal();
            var loaded = await helper.GetTokenInternal(_timeout.Token);

            // NotSame shows that the token came back from the file after ClearTokenInternal
            // dropped the cached one, with its values kept.
            Assert.NotSame(token, loaded);
            Assert.Equal("set", loaded.AccessToken);
            Assert.Equal(token.ExpiresAtUtc, loaded.ExpiresAtUtc);
        }

        [Fact]
        public async Task ExchangeRefusesAWrongStateAndAMissingCode()
        {
            var client = new XeroAuthClient(Options());
            var login = client.GetLoginUrl();

            var wrongState = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                client.ExchangeForToken(new Uri("https://localhost/callback?code=abc&state=other"), login, _timeout.Token));
            Assert.Contains(login.State, wrongState.Message);
            Assert.Contains("other", wrongState.Message);

            var noCode = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                client.ExchangeForToken(new Uri("https://localhost/callback?state=" + login.State), login, _timeout.Token));
            Assert.Equal(Resources.NoCodeReturned, noCode.Message);
        }

        [Fact]
        public async Task ClosingTheFormWithoutARedirectCancelsTheSignIn()
        {
            // The service refuses an unknown app, so the page never redirects; the cancel closes the form.
            using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
            {
                var ex = await Assert.ThrowsAsync<TaskCanceledException>(() =>
                    TokenHelper.CreateInternal(Options(clientId: "unknown")).GetTokenInternal(cancel.Token));
                Assert.Equal(StringResources.FormatString("NoTokenReturned"), ex.Message);
            }

            Assert.False(File.Exists(_tokenFile));
        }

        [Fact]
        public async Task ClearLoginSessionEmptiesTheBrowserCookies()
        {
            var helper = TokenHelper.CreateInternal(Options());
            await helper.GetTokenInternal(_timeout.Token);
            Assert.NotEmpty(Cef.GetGlobalCookieManager().Cookies.GetCookies(CookieSite));

            helper.ClearLoginSessionInternal();

            Assert.Empty(Cef.GetGlobalCookieManager().Cookies.GetCookies(CookieSite));
        }

        [Fact]
        public async Task EncryptedTokenFileNeedsTheHiddenKey()
        {
            var options = Options();
            options.Encrypt = true;

            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                TokenHelper.CreateInternal(options).SetTokenInternal(new XeroToken(), _timeout.Token));
            // Turning on Encrypt makes saving any token fail in this setup, with a message naming
            // Resources.encryptionkey.bin.
            Assert.Contains("Resources.encryptionkey.bin", ex.Message);
        }

        [Fact]
        public void NoLicenceFileRefusesTheHelper()
        {
            // Only this test uses the public constructor, and it must throw the licence exception
            // with the NoLicenceFound text; every other test builds its helper through
            // CreateInternal.
            var ex = Assert.Throws<DALVALIXLicenseException>(() => new TokenHelper(Options()));
            Assert.Equal(StringResources.FormatString("NoLicenceFound"), ex.Message);
        }
    }
}
