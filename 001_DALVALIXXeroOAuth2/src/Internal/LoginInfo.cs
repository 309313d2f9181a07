/*
 * Pairs the authorization URL with the state and code verifier that the later code exchange checks
 * and sends.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;

    internal class LoginInfo
    {
        public LoginInfo(Uri uri, string state, string codeVerifier)
        {
            Uri = uri;
            State = state;
            CodeVerifier = codeVerifier;
        }

        public Uri Uri { get; }

        public string State { get; }

        public string CodeVerifier { get; }
    }
}
