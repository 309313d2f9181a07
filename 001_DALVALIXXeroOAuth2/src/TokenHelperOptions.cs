namespace DALVALIX.Xero.OAuth2
{
    using System;

    /// <summary>
    /// Settings of the Xero app and of where and how the token is kept.
    /// </summary>
    public class TokenHelperOptions
    {
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// Needed only when <see cref="UsePKCE"/> is off.
        /// </summary>
        public string ClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// Space separated scopes asked for at sign-in.
        /// </summary>
        public string Scope { get; set; } = string.Empty;

        public bool UsePKCE { get; set; }

        public Uri? RedirectUri { get; set; }

        /// <summary>
        /// A token that expires within this time is refreshed before it is returned.
        /// </summary>
        public TimeSpan RefreshTime { get; set; } = TimeSpan.FromMinutes(5);

        public string TokenFile { get; set; } = string.Empty;

        /// <summary>
        /// Encrypts the token file with the key the assembly carries.
        /// </summary>
        public bool Encrypt { get; set; }

        /// <summary>
        /// Keeps the sign-in browser's session cookies between runs.
        /// </summary>
        public bool CacheCookies { get; set; }

        public bool HighDPI { get; set; }

        /// <summary>
        /// Number of random bytes in the PKCE code verifier.
        /// </summary>
        public int PKCEKeyLength { get; set; } = 32;
    }
}
