/*
 * Data contract for the JSON body of a token response. DataMember names map the snake_case fields
 * onto properties, and GetAuthToken copies the needed ones into a XeroToken.
 */
namespace DALVALIX.Xero.OAuth2.Internal.OAuth
{
    using System.Runtime.Serialization;

    [DataContract]
    internal class OAuthToken
    {
        /// <summary>
        /// Lifetime in seconds, which GetAuthToken adds to the request start time to get
        /// ExpiresAtUtc.
        /// </summary>
        [DataMember(Name = "expires_in", Order = 1)]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "access_token", Order = 0)]
        public string AccessToken { get; set; } = string.Empty;

        [DataMember(Name = "token_type", Order = 2)]
        public string TokenType { get; set; } = string.Empty;

        [DataMember(Name = "refresh_token", Order = 3)]
        public string RefreshToken { get; set; } = string.Empty;

        [DataMember(Name = "scope", Order = 4)]
        public string Scope { get; set; } = string.Empty;

        [DataMember(Name = "id_token", Order = 5)]
        public string IdentityToken { get; set; } = string.Empty;
    }
}
