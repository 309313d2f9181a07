using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DALVALIX.Xero.OAuth2
{
    /// <summary>
    /// DataMember names are the JSON keys, and Order only sets output order. XeroToken's
    /// access_token, refresh_token and id_token follow OAuth2 response names, while expires_at_utc
    /// and tenants do not. When they are absent from input, ExpiresAtUtc stays DateTime.MinValue
    /// and Tenants keeps its empty list.
    /// </summary>
    [DataContract]
    public class XeroTenant
    {
        /// <summary>
        /// ID of the connection. This needs to be the value passed in Xero API requests as the <c>xero-tenant-id</c> header.
        /// </summary>
        [DataMember(Name = "id", Order = 0)]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// UUID of the tenant. All connections associated with the same Xero organisation will have the same
        /// <c>TenantId</c> (but different <see cref="Id"/>s)
        /// </summary>
        [DataMember(Name = "tenantId", Order = 1)]
        public string TenantId { get; set; } = string.Empty;

        /// <summary>
        /// Tenant type
        /// </summary>
        [DataMember(Name = "tenantType", Order = 2)]
        public string TenantType { get; set; } = string.Empty;

        /// <summary>
        /// Datetime the connection was created
        /// </summary>
        [DataMember(Name = "createdDateUtc", Order = 3)]
        public DateTime CreatedDateUtc { get; set; }

        /// <summary>
        /// Datetime the connection was last updated
        /// </summary>
        [DataMember(Name = "updatedDateUtc", Order = 4)]
        public DateTime UpdatedDateUtc { get; set; }
    }

    /// <summary>
    /// Contains the authentication token.
    /// </summary>
    [DataContract]
    public class XeroToken
    {
        /// <summary>
        /// Access token required (in the  'Authorization' header) for all Xero API requests.
        /// <see href="https://developer.xero.com/documentation/guides/oauth2/auth-flow/"/>
        /// </summary>
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; } = string.Empty;

        /// <summary>
        /// UTC date/time the access token expires
        /// </summary>
        [DataMember(Name = "expires_at_utc")]
        public DateTime ExpiresAtUtc { get; set; }

        /// <summary>
        /// Token used to generate a new <see cref="AccessToken"/> before the token expires
        /// </summary>
        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; } = string.Empty;

        /// <summary>
        /// Identity token containing details of the authenticated user.
        /// </summary>
        [DataMember(Name = "id_token")]
        public string IdentityToken { get; set; } = string.Empty;

        /// <summary>
        /// Tenants (organisations) the token is linked to. Only organisations that the authenticated user has access
        /// to will be listed.
        /// </summary>
        [DataMember(Name = "tenants")]
        public List<XeroTenant> Tenants { get; set; } = new List<XeroTenant>();
    }
}
