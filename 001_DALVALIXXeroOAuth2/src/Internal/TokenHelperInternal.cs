/*
 * Keeps one cached Xero token. GetTokenInternal loads it from the token file, falls back to
 * interactive login through the token provider when nothing loads, and refreshes it once it is
 * within RefreshTime of expiry. Every token obtained by login, refresh or SetTokenInternal is
 * serialized to JSON, encrypted when Options.Encrypt is set, and written to the token file;
 * loading reverses those steps. Dependencies arrive as factories called at each use, and the
 * _token field is the state all the methods read and replace.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using DALVALIX.Xero.OAuth2.License;

    using Nito.AsyncEx;

    internal class TokenHelperInternal
    {
        /// <summary>
        /// Factories rather than instances: each access to Encrypter, FileWriter or TokenProvider
        /// calls its factory again, and a client is created per refresh.
        /// </summary>
        private readonly Func<IEncrypter> _encrypter;
        private readonly Func<IFileWriter> _writer;
        private readonly Func<ITokenProvider> _tokenProvider;
        private readonly Func<IXeroAuthClient> _clientFactory;

        /// <summary>
        /// Token in use; null until loaded, obtained or set, and reset by ClearTokenInternal.
        /// </summary>
        private XeroToken _token;

        internal TokenHelperInternal(
            TokenHelperOptions options,
            Func<IEncrypter> encrypter,
            Func<IFileWriter> writer,
            Func<ITokenProvider> tokenProvider,
            Func<IXeroAuthClient> clientFactory)
        {
            // Touching ModuleInit runs its static constructor, registering the CefSharp assembly
            // resolver before the rest of the helper is used.
            ModuleInit.Check();

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (string.IsNullOrWhiteSpace(options.ClientId))
            {
                throw new ArgumentException(StringResources.FormatString(nameof(Resources.NullParameter), nameof(options.ClientId)), nameof(options));
            }

            // A client secret is required only when PKCE is off; with PKCE it may be blank.
            if (string.IsNullOrWhiteSpace(options.ClientSecret) && !options.UsePKCE)
            {
                throw new ArgumentException(StringResources.FormatString(nameof(Resources.NullParameter), nameof(options.ClientSecret)), nameof(options));
            }

            if (string.IsNullOrWhiteSpace(options.Scope))
            {
                throw new ArgumentException(StringResources.FormatString(nameof(Resources.NullParameter), nameof(options.Scope)), nameof(options));
            }

            if (options.RedirectUri == null)
            {
                throw new ArgumentException(StringResources.FormatString(nameof(Resources.NullParameter), nameof(options.RedirectUri)), nameof(options));
            }

            _encrypter = encrypter;
            _writer = writer;
            _tokenProvider = tokenProvider;
            _clientFactory = clientFactory;
            Options = options;
        }

        internal TokenHelperOptions Options { get; }

        private IEncrypter Encrypter => _encrypter();

        private IFileWriter FileWriter => _writer();

        private ITokenProvider TokenProvider => _tokenProvider();

        internal async Task<XeroToken> GetTokenInternal(CancellationToken cancellationToken)
        {
            DALVALIXDebug.WriteLine("Token", "Get");
            // Only the first call, or the first call after ClearTokenInternal, reads the file;
            // later calls reuse the cached token.
            if (_token == null)
            {
                _token = await LoadTokenInternal(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                DALVALIXDebug.WriteLine("Token", "Cached");
            }

            // Nothing cached and nothing loadable means a full interactive login.
            if (_token == null)
            {
                _token = await GetTokenFromWebsite(cancellationToken).ConfigureAwait(false);
            }
            else if ((DateTime.UtcNow + Options.RefreshTime) >= _token.ExpiresAtUtc)
            {
                // Refreshes early: with a RefreshTime of 5 minutes and a token expiring at time T,
                // any call from T minus 5 minutes onward refreshes, because now plus 5 minutes
                // reaches the expiry.
                _token = await RefreshTokenInternal(cancellationToken).ConfigureAwait(false);
            }

            return _token;
        }

        /// <summary>
        /// Refresh's the tokens.
        /// </summary>
        /// <param name="cancellationToken">Cancellation Token.</param>
        /// <returns>New XeroToken.</returns>
        public async Task<XeroToken> RefreshTokenInternal(CancellationToken cancellationToken)
        {
            // Captured before the first await, since ConfigureAwait(false) may resume on another
            // thread; the fallback login below is posted back to this context, and with no current
            // context a default one runs it on the thread pool.
            var context = SynchronizationContext.Current ?? new SynchronizationContext();

            DALVALIXDebug.WriteLine("Token", "Refresh");
            // Refreshing needs the existing refresh token, so a token must have been loaded,
            // obtained or set first.
            if (_token == null)
            {
                throw new InvalidOperationException(StringResources.FormatString(nameof(Resources.GetTokenBeforeRefresh)));
            }

            var client = _clientFactory();
            try
            {
                // The refreshed token replaces the cached one and is saved before returning.
                _token = await client.RefreshToken(_token, cancellationToken).ConfigureAwait(false);
                await SaveToken(_token, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                // GetAuthToken and GetTenants throw HttpRequestException for a non-success status,
                // so a failed refresh ends in interactive login instead of an error.
                _token = await context.PostAsync(() => GetTokenFromWebsite(cancellationToken)).ConfigureAwait(false);
            }

            return _token;
        }

        private async Task<XeroToken> GetTokenFromWebsite(CancellationToken cancellationToken)
        {
            DALVALIXDebug.WriteLine("Token", "Connect");
            // The provider's token is saved here, and the caller then caches it.
            var token = await TokenProvider.GetToken(Options, cancellationToken).ConfigureAwait(false);
            await SaveToken(token, cancellationToken).ConfigureAwait(false);

            return token;
        }

        internal async Task<XeroToken> LoadTokenInternal(CancellationToken cancellationToken)
        {
            try
            {
                DALVALIXDebug.WriteLine("Token", "Load");
                // Options.Encrypt must match how the file was written, because it decides whether
                // these bytes are decrypted or decoded as UTF-8.
                var data = await FileWriter.Read(Options.TokenFile, cancellationToken).ConfigureAwait(false);
                var json = await BytesToString(data, cancellationToken).ConfigureAwait(false);
                // Also sets the cache directly, so callers other than GetTokenInternal see the
                // loaded token too.
                _token = json.DeserializeJson<XeroToken>();
                return _token;
            }
            catch
            {
                // noop
            }

            // Any failure, such as a missing file, failed decryption or bad JSON, returns null,
            // which GetTokenInternal treats as having no token and answers with a login.
            return null;
        }

        private async Task<string> BytesToString(byte[] bytes, CancellationToken cancellationToken)
        {
            if (Options.Encrypt)
            {
                return await Encrypter.Decrypt(bytes, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
        }

        private async Task SaveToken(XeroToken token, CancellationToken cancellationToken)
        {
            DALVALIXDebug.WriteLine("Token", "Save");
            // Serialize, convert to bytes, then write; this is the inverse of the read, convert
            // and deserialize steps in LoadTokenInternal.
            var json = token.SerializeJson();

            var data = await StringToBytes(json, cancellationToken).ConfigureAwait(false);
            await FileWriter.Save(Options.TokenFile, data, cancellationToken).ConfigureAwait(false);
        }

        private async Task<byte[]> StringToBytes(string contents, CancellationToken cancellationToken)
        {
            if (Options.Encrypt)
            {
                return await Encrypter.Encrypt(contents, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return System.Text.Encoding.UTF8.GetBytes(contents);
            }
        }

        /// <summary>
        /// Drops only the in-memory token; the file is untouched, so the next GetTokenInternal
        /// reloads it.
        /// </summary>
        public void ClearTokenInternal()
        {
            _token = null;
        }

        /// <summary>
        /// Clears the provider's login session; neither the cached nor the saved token is touched.
        /// </summary>
        public void ClearLoginSessionInternal()
        {
            TokenProvider.ClearSession(Options);
        }

        /// <summary>
        /// Replaces the cache and saves at once, so the file matches what later calls return.
        /// </summary>
        public async Task SetTokenInternal(XeroToken token, CancellationToken cancellationToken)
        {
            _token = token;
            await SaveToken(token, cancellationToken).ConfigureAwait(false);
        }
    }
}
