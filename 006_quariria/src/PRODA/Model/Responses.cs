using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace quariria.PRODA.Model
{
    /// <summary>
    /// The answer of the token link: an OAuth access token for the device, with the device's and
    /// its key's expiry dates. Error is set instead when the service refuses the request.
    /// </summary>
    public class TokenResponse
    {
        [JsonIgnore] public TokenError Error { get; set; }
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("expires_in")] public int ExpiresIn { get; set; }
        [JsonProperty("device_expiry")] public DateTime? DeviceExpriy { get; set; }
        [JsonProperty("key_expiry")] public DateTime? KeyExpiry { get; set; }
    }

    /// <summary>
    /// The answer of the device activation and key refresh links. Error is set instead when the
    /// service refuses the request.
    /// </summary>
    public class KeyResponse
    {
        [JsonIgnore] public KeyError Error { get; set; }
        [JsonProperty("deviceStatus")] public string DeviceStatus { get; set; }
        [JsonProperty("deviceExpiry")] public DateTime? DeviceExpiry { get; set; }
        [JsonProperty("keyExpiry")] public DateTime? KeyExpiry { get; set; }
    }

    /// <summary>
    /// An OAuth error body of the token link; Request is the request that produced it.
    /// </summary>
    public class TokenError
    {
        [JsonProperty("error")] public string Error { get; set; }
        [JsonProperty("error_description")] public string ErrorDescription { get; set; }
        [JsonIgnore] public string Request { get; set; }
    }

    /// <summary>
    /// The error body of the activation and key links: one item per fault, with the HTTP status.
    /// Request is the request that produced it.
    /// </summary>
    public class KeyError
    {
        [JsonProperty("errors")] public List<KeyErrorItem> Errors { get; set; } = new List<KeyErrorItem>();
        [JsonProperty("status")] public string Status { get; set; }
        [JsonIgnore] public string Request { get; set; }
    }

    public class KeyErrorItem
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }
}
