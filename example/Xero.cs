/*
 * Registers the xero-token command. It fills PKCE token options from the client id, redirect URI
 * and token file, and waits synchronously for TokenHelper.GetToken. It then prints the access
 * token, its UTC expiry in round-trip format, and each tenant's id and type.
 */
using System;
using DALVALIX.Xero.OAuth2;
using DALVALIX.Xero.OAuth2.License;

namespace Example
{
    // Part 001: get a Xero OAuth2 token: from the token file, refreshed, or by signing in (PKCE) in the browser form.
    internal static partial class Program
    {
        private static void AddXero()
        {
            Add("xero-token", "<clientId> <redirectUri> <tokenFile>", a =>
            {
                var options = new TokenHelperOptions
                {
                    ClientId = a[0],
                    RedirectUri = new Uri(a[1]),
                    TokenFile = a[2],
                    UsePKCE = true,
                    Scope = "openid profile email offline_access",
                };
                try
                {
                    // GetAwaiter().GetResult() blocks and rethrows the task's own exception rather
                    // than an AggregateException, so the license catch below can match it.
                    var token = new TokenHelper(options).GetToken().GetAwaiter().GetResult();
                    Console.WriteLine("access token " + token.AccessToken + " expires " + token.ExpiresAtUtc.ToString("o"));
                    foreach (var tenant in token.Tenants) Console.WriteLine("tenant " + tenant.TenantId + " " + tenant.TenantType);
                    return 0;
                }
                catch (DALVALIXLicenseException ex)
                {
                    // Only the license exception becomes exit code 2. Any other failure
                    // propagates.
                    Console.WriteLine("Error: " + ex.Message);
                    return 2;
                }
            });
        }
    }
}
