/*
 * Manages RSA signing keys and access tokens for PRODA devices, stored in the u_prodadevice and
 * u_prodaAccessToken tables. CryptoService creates a key pair, stores the private half encrypted,
 * turns the public half into a JWK, and signs short-lived RS256 JWTs with the stored key. Device
 * and AccessToken map the table rows and run two sweeps. CheckProdaRSAKeys renews keys for live
 * devices, first making sure a usable access token exists. CheckProdaAccessToken renews tokens
 * that are near expiry. Both sweeps start their refreshes concurrently, wait for all of them, then
 * reset the helper's connection, and PRODAErrorLogItem records failed requests through a stored
 * procedure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Jose;
using dravodor.ws;
using lanvevel;

namespace quariria.PRODA {
    /// <summary>
    /// Stateless helpers. A device's key must be generated and saved with SaveKey before
    /// GenerateSignedJWT can read it back through GetKey.
    /// </summary>
    public static class CryptoService {

        /// <summary>
        /// Modulus length in bits for new key pairs, which gives a 256-byte modulus and 256-byte
        /// RS256 signatures.
        /// </summary>
        private const int KeySize = 2048;

        /// <summary>
        /// Both halves are exported as CSP blobs and Base64-encoded. Only the private blob is then
        /// passed through EncryptString, so privateKey is already in the form SaveKey expects and
        /// GetKey returns, while publicKey goes to GeneratePublicJwk as it is.
        /// </summary>
        public static void GenerateKeys(out string publicKey, out string privateKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KeySize)) {
                publicKey = Convert.ToBase64String(rsa.ExportCspBlob(false));
                privateKey = EncryptString(Convert.ToBase64String(rsa.ExportCspBlob(true)));
            }
        }

        /// <summary>
        /// Builds a JSON Web Key from a Base64 public CSP blob. Modulus and exponent use unpadded
        /// base64url, and kid is set to the device name, which
        /// matches the kid header in GenerateSignedJWT.
        /// </summary>
        public static string GeneratePublicJwk(string deviceName, string publicKey)
        {
            Dictionary<string, string> jwk = new Dictionary<string, string>();
            
            // ExportParameters(false) yields only modulus and exponent, which is all a public CSP
            // blob holds.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider()) {
                rsa.ImportCspBlob(Convert.FromBase64String(publicKey));
                // Base64 becomes base64url by stripping '=' padding, then mapping '+' to '-' and
                // '/' to '_'. For example, 'ab+/cQ==' becomes 'ab-_cQ'.
                jwk.Add("n", Convert.ToBase64String(rsa.ExportParameters(false).Modulus).TrimEnd('=').Replace('+', '-').Replace('/', '_')); 
                jwk.Add("e", Convert.ToBase64String(rsa.ExportParameters(false).Exponent).TrimEnd('=').Replace('+', '-').Replace('/', '_')); 
            }

            jwk.Add("kid", deviceName);
            jwk.Add("kty", "RSA");
            jwk.Add("use", "sig");
            jwk.Add("alg", "RS256");

            return JsonConvert.SerializeObject(jwk);
        }

        /// <summary>
        /// Reads the encrypted private key by device name, decrypts it, imports it and signs the
        /// payload with RS256. The RSA provider is disposed as soon as the token string is built.
        /// The kid header carries the device name, the same value GeneratePublicJwk puts in the
        /// JWK.
        /// </summary>
        public static string GenerateSignedJWT(string deviceName, string orgId, ServiceProvider serviceprovider)
        {
            Dictionary<string, object> payload = CreateAccessTokenPayload(deviceName, orgId, serviceprovider);
            Dictionary<string, object> extraHeaders = new Dictionary<string, object>() { { "kid", deviceName } };
            string encodedString = "";
            string privateKey = DecryptString(GetKey(deviceName));
            
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider()) {
                rsa.ImportCspBlob(Convert.FromBase64String(privateKey));
                encodedString = JWT.Encode(payload, rsa, JwsAlgorithm.RS256, extraHeaders);
            }
            return encodedString;

        }

        /// <summary>
        /// Both wrappers delegate to model.SecureData and act as a matched pair. Keys already
        /// stored were written through EncryptString, so changing one side stops those keys from
        /// being read back.
        /// </summary>
        public static string DecryptString(string privateKey)
        {
            return model.SecureData.DecryptString(privateKey);
        }

        public static string EncryptString(string privateKey)
        {
            return model.SecureData.EncryptString(privateKey);
        }
        /// <summary>
        /// Expects the already encrypted value produced by GenerateKeys. Rows are matched by device
        /// name, so every row with that name receives the key.
        /// </summary>
        public static void SaveKey(string encryptedKey, string deviceName)
        {
            "update dbo.u_prodadevice set privatekey = @encryptedKey where devicename = @deviceName".Update( 
                        "@encryptedKey".Varchar(encryptedKey),
                        "@deviceName".Varchar(deviceName)
                        );
        }

        /// <summary>
        /// Returns the stored key still encrypted, or the empty string when no row matches. If the
        /// callback runs for several rows, each run overwrites key, so the last row read wins.
        /// </summary>
        public static string GetKey(string deviceName)
        {
            string key = "";
            @"select [privatekey] from [dbo].[u_prodadevice] where [devicename] = @deviceName".Select((r) => { key = r.to<string>("privatekey"); }, false,
                "@deviceName".Varchar(deviceName)
                );
            return key;
        }

        /// <summary>
        /// Counts seconds since 1970-01-01 UTC and adds the offset before truncating the fraction.
        /// For example, 1000.7 s elapsed plus 300 gives 1300.
        /// </summary>
        private static long GetCurrentUnixTimestamp(double secondsToAdd = 0.0)
        {
            TimeSpan UTCNowTime = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
            return (long)Math.Truncate(UTCNowTime.TotalSeconds + secondsToAdd);
        }

        /// <summary>
        /// Claims for the signed JWT. The device is the subject and the organisation id is the
        /// issuer, and the service provider's audience is written under both aud and token.aud. exp
        /// is 300 seconds after iat, so each token is valid for five minutes from signing.
        /// </summary>
        private static Dictionary<string, object> CreateAccessTokenPayload(string deviceName, string orgId, ServiceProvider serviceProvider)
        {
            return new Dictionary<string, object>()
            {
                    { "sub",        deviceName                  },
                    { "iss",        orgId                      },
                    { "aud",        serviceProvider.Audience    },
                    { "token.aud",  serviceProvider.Audience    },
                    { "exp",        GetCurrentUnixTimestamp(300) },
                    { "iat",        GetCurrentUnixTimestamp()    }
            };
        }
    }

    /// <summary>
    /// One row of u_prodadevice. Identity fields can be set only through the constructor or
    /// DeviceGetForProdaDeviceId, while the expiry, activation and error fields stay publicly
    /// settable.
    /// </summary>
    public class Device
    {
        public int DeviceID { get; private set; }
        public string DeviceName { get; private set; }
        public string Dac { get; private set; }
        public string OrganisationId { get; private set; }
        public DateTime? DeviceExpiry { get; set; }
        public string Activated { get; set; }
        public string ErrorMessage { get; set; }

        public string FriendlyName { get; private set; }

        public DateTime? KeyExpiry { get; set; }

        public Device(int deviceID, string deviceName, string dac, string organisationId, string friendlyName="", DateTime? deviceExpiry = null, DateTime? keyExpiry = null)
        {
            DeviceID        = deviceID;
            DeviceName      = deviceName;
            Dac             = dac;
            OrganisationId  = organisationId;
            FriendlyName    = friendlyName;
            DeviceExpiry    = deviceExpiry;
            KeyExpiry       = keyExpiry;
        }

        public Device() { }

        /// <summary>
        /// Always returns a Device and never null. When no row matches, or the id read is 0 or
        /// less, the result keeps DeviceID 0 and null strings. KeyExpiry is not read here, so it
        /// stays null on the result.
        /// </summary>
        public static Device DeviceGetForProdaDeviceId(int prodaDeviceId)
        {
            Device device = new Device();
            
            @"select [prodadeviceid], [devicename], [friendlyname], [dac], [deviceexpiry], [organisationid], [privatekey] from [dbo].[u_prodadevice] where [prodadeviceid] = @prodaDeviceId".Select((r) =>
            {
                int deviceId = r.to<int>("prodadeviceid");
                if (deviceId > 0)
                {
                    device.DeviceID         = deviceId;
                    device.DeviceName       = r.to<string>("devicename");
                    device.FriendlyName     = r.to<string>("friendlyname");
                    device.Dac              = r.to<string>("dac");
                    device.DeviceExpiry     = r.to<DateTime>("deviceexpiry");
                    device.OrganisationId   = r.to<string>("organisationId");
                }
            }, false,
                "@prodaDeviceId".NewParameter(SqlDbType.Int, prodaDeviceId)
                );
            
            return device;
        }

        /// <summary>
        /// Rows are matched by DeviceName, not DeviceID, and the updated column takes the database
        /// server's clock.
        /// </summary>
        public static void UpdateExpiryDates(Device device)
        {
            "update dbo.u_prodadevice set deviceexpiry = @deviceExpiry, keyexpiry = @keyExpiry, updated = GETDATE() where devicename = @deviceName".Update(
                        "@deviceExpiry".NewParameter(SqlDbType.DateTime, device.DeviceExpiry),
                        "@keyExpiry".NewParameter(SqlDbType.DateTime, device.KeyExpiry),
                        "@deviceName".Varchar(device.DeviceName)
                        );
        }

        /// <summary>
        /// Skips devices whose DeviceExpiry is past or null, because a lifted comparison with null
        /// is false. For each remaining device whose keys are due, it starts a refresh and passes
        /// in the device's stored token. The tasks run concurrently, and the connection reset comes
        /// only after every task has finished.
        /// </summary>
        public static async Task CheckProdaRSAKeys()
        {
            var devices             = HttpService.PRODAHelper.GetActiveDevices();
            var serviceProvider     = ServiceProvider.GetByCode("PRODA");

            var listOfTasks = new List<Task>();

            foreach(var d in devices)
            {
                if (d.DeviceExpiry > DateTime.Now)
                {
                    if (KeysRequireRefresh(d))
                    {
                        var accesstoken     = AccessToken.FindToken(serviceProvider.Code, d.DeviceID);
                        listOfTasks.Add(RefreshRSAKeys(d, serviceProvider, accesstoken));
                    }
                }
            }

            await Task.WhenAll(listOfTasks).ConfigureAwait(false);

            HttpService.PRODAHelper.ResetConnection();
        }

        /// <summary>
        /// The key's creation date is taken as 11 days before its expiry, and renewal is due once
        /// more than 72 hours of whole calendar days have passed since then, that is 4 or more
        /// days. For example, expiry on day 20 gives creation on day 9, so keys are renewed from
        /// day 13. Keys that have already expired return false; a null KeyExpiry also returns
        /// false.
        /// </summary>
        private static bool KeysRequireRefresh(Device d)
        {
            if (d.KeyExpiry == null || d.KeyExpiry < DateTime.Now) return false;
            var createDate          = ((DateTime)d.KeyExpiry).AddDays(-11);
            TimeSpan dateDifference = DateTime.Now.Date - createDate.Date;

            return dateDifference.TotalHours > 72;
        }

        /// <summary>
        /// Makes sure a usable token exists before asking for new keys. With no stored token
        /// (FindToken leaves Token null), a new one is requested and inserted. A token that is then
        /// due for refresh is requested again and updated in place. Any error message ends the
        /// method early and leaves the keys unchanged.
        /// </summary>
        private static async Task RefreshRSAKeys(Device device, ServiceProvider serviceProvider, AccessToken accessToken)
        {

            if (accessToken.Token == null)
            {
                accessToken = await HttpService.PRODAHelper.RequestAccessToken(accessToken, device, serviceProvider, "VIPService").ConfigureAwait(false);
                if (!string.IsNullOrEmpty(accessToken.ErrorMessage)) 
                {
                    return;
                }
                AccessToken.SaveToken(accessToken); 
            }
            if (AccessToken.IsRefreshRequired(accessToken))
            {
                accessToken = await HttpService.PRODAHelper.RequestAccessToken(accessToken, device, serviceProvider, "VIPService").ConfigureAwait(false);
                if (!string.IsNullOrEmpty(accessToken.ErrorMessage))
                {
                    return;
                }
                AccessToken.UpdateAccessToken(accessToken);
            }

            // DeviceActivation against the RefreshKey URL returns the device with its new expiry
            // dates, which are then written back by device name.
            string url          = HttpService.PRODAHelper.GetURL("RefreshKey", ""); 
            var aDevice         = await HttpService.PRODAHelper.DeviceActivation(device, url, null, accessToken).ConfigureAwait(false);
            UpdateExpiryDates(aDevice);
        }

    }

    /// <summary>
    /// Rows are looked up by device id and service-provider code in FindToken, and are written back
    /// by ProdaAccessTokenID in UpdateAccessToken.
    /// </summary>
    public class AccessToken
    {
        public int ProdaAccessTokenID { get; set; }

        public int DeviceID { get; set; }
        public string ServiceProvider { get; set; }
        public int RefreshSeconds { get; set; }
        
        public DateTime Updated { get; set; }
        public DateTime TokenExpiry { get; set; }
        public string Token { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Always inserts a new row rather than updating one. The values are bound by position, so
        /// their order must match the parameter declaration string.
        /// </summary>
        public static void SaveToken(AccessToken accessToken)
        {
            "insert into dbo.u_prodaAccessToken (fk_prodadevice_prodadeviceid, serviceProvider, tokenExpiry, token, refreshSeconds, updated)values(@deviceId, @serviceProvider, @tokenExpiry, @token, @refreshSeconds, @updated)".with(
                       "@deviceId int, @serviceProvider varchar(50), @tokenExpiry datetime, @token varchar(max), @refreshSeconds int, @updated datetime",
                       accessToken.DeviceID,
                       accessToken.ServiceProvider,
                       accessToken.TokenExpiry,
                       accessToken.Token,
                       accessToken.RefreshSeconds,
                       accessToken.Updated
                   );
        }

        /// <summary>
        /// Loads every active token and starts a refresh for each one IsRefreshRequired flags,
        /// looking up its service provider by the stored code. It waits for all refreshes before
        /// resetting the helper's connection.
        /// </summary>
        public static async Task CheckProdaAccessToken()
        {
            var accessTokenList = GetAccessTokenRecords();

            var listOfTasks = new List<Task>();
            foreach (var accessToken in accessTokenList)
            {
                if (IsRefreshRequired(accessToken))
                {
                    listOfTasks.Add(RefreshAccessToken(accessToken, quariria.PRODA.ServiceProvider.GetByCode(accessToken.ServiceProvider)));
                }
            }

            await Task.WhenAll(listOfTasks).ConfigureAwait(false);

            HttpService.PRODAHelper.ResetConnection();
        }

        public static bool IsRefreshRequired(AccessToken accessToken)
        {
            // Refresh is due once now passes expiry minus 20% of the lifetime in minutes.
            // RefreshSeconds / 60 is integer division, and Convert.ToInt32 rounds the decimal to
            // nearest, with ties to even. For example, 3600 s gives 60 min and a margin of 12, so
            // refresh starts 12 minutes before expiry. 150 s gives 2 min and a margin of 0.4,
            // which rounds to 0.
            return accessToken.TokenExpiry.AddMinutes(-(Convert.ToInt32((decimal)(accessToken.RefreshSeconds / 60) * .20M))) < DateTime.Now;
        }

        /// <summary>
        /// Returns only tokens with status 0 whose device also has status 0 and activated =
        /// 'ACTIVE'. Updated is left at its default value on each item.
        /// </summary>
        private static List<AccessToken> GetAccessTokenRecords()
        {
            List<AccessToken> accessTokenList = new List<AccessToken>();
            
            @"select [prodaAccessTokenId], [fk_prodadevice_prodadeviceid], [serviceProvider], [tokenExpiry], [token], [refreshSeconds], [devicename], [friendlyname], [organisationid] from [dbo].[u_prodaAccessToken] t inner join [dbo].[u_prodadevice] d on [fk_prodadevice_prodadeviceid] = [prodadeviceid] where t.[status] = 0 and d.[status] = 0 and [activated] = 'ACTIVE'".Select((r) =>
            {
                var aToken              = new AccessToken
                {
                    ProdaAccessTokenID  = r.to<int>("prodaAccessTokenId"),
                    DeviceID            = r.to<int>("fk_prodadevice_prodadeviceid"),
                    ServiceProvider     = r.to<string>("serviceProvider"),
                    RefreshSeconds      = r.to<int>("refreshSeconds"),
                    TokenExpiry         = r.to<DateTime>("tokenExpiry"),
                    Token               = r.to<string>("token")
                };

                accessTokenList.Add(aToken);

            }, true);

            return accessTokenList;

        }

        /// <summary>
        /// Reloads the device by id so the request has its name and organisation. The row is
        /// updated only when a token comes back. Otherwise the old row stays unchanged and is still
        /// due on the next CheckProdaAccessToken run.
        /// </summary>
        private static async Task RefreshAccessToken(AccessToken accessToken, ServiceProvider serviceProvider)
        {
            var device          = Device.DeviceGetForProdaDeviceId(accessToken.DeviceID);
            if (device != null)
            {
                var aToken          = await HttpService.PRODAHelper.RequestAccessToken(accessToken, device, serviceProvider, "VIPService").ConfigureAwait(false);
                if (aToken.Token != null)
                {
                    UpdateAccessToken(aToken);
                }
            }
        }

        /// <summary>
        /// When nothing matches, returns a fresh object with ID 0 and a null Token, which
        /// RefreshRSAKeys treats as having no token. If several rows match, each callback run
        /// overwrites the fields, so the last row read wins.
        /// </summary>
        public static AccessToken FindToken(string serviceProvider, int deviceId)
        {
            var accessToken         = new AccessToken();
            @"select [prodaAccessTokenId], [fk_prodadevice_prodadeviceid], [serviceProvider], [tokenExpiry], [token], [refreshSeconds] from [dbo].[u_prodaAccessToken] where [fk_prodadevice_prodadeviceid] = @deviceId and [serviceProvider] = @serviceProvider".Select((r) =>
            {
                accessToken.ProdaAccessTokenID = r.to<int>("prodaAccessTokenId");
                accessToken.DeviceID           = r.to<int>("fk_prodadevice_prodadeviceid");
                accessToken.ServiceProvider    = r.to<string>("serviceProvider");
                accessToken.RefreshSeconds     = r.to<int>("refreshSeconds");
                accessToken.TokenExpiry        = r.to<DateTime>("tokenExpiry");
                accessToken.Token              = r.to<string>("token");
            }, false, 
                "@deviceId".NewParameter(SqlDbType.Int, deviceId), 
                "@serviceProvider".NewParameter(SqlDbType.VarChar, serviceProvider)
                );

            return accessToken;
        }

        /// <summary>
        /// Overwrites token, expiry and lifetime in the row found by ProdaAccessTokenID, so the
        /// object must carry the id of an existing row. The updated column takes the server clock.
        /// </summary>
        public static void UpdateAccessToken(AccessToken accessToken)
        {
            @"update [dbo].[u_prodaAccessToken] set [tokenExpiry] = @tokenExpiry, [token] = @token, [refreshSeconds] = @refreshSeconds, [updated] = getdate() where [prodaAccessTokenId] = @prodaAccessTokenId".Update(
                "@tokenExpiry".NewParameter(SqlDbType.DateTime, accessToken.TokenExpiry),
                "@token".NewParameter(SqlDbType.VarChar, accessToken.Token),
                "@refreshSeconds".NewParameter(SqlDbType.Int, accessToken.RefreshSeconds),
                "@prodaAccessTokenId".NewParameter(SqlDbType.Int, accessToken.ProdaAccessTokenID)
                );
        }

    }

    /// <summary>
    /// Immutable record of one failed request. Equality uses DeviceId alone, so two items for the
    /// same device compare equal whatever their other fields hold.
    /// </summary>
    public class PRODAErrorLogItem : IEquatable<PRODAErrorLogItem>
    {
        public DateTime Created { get; private set; }
        public int DeviceId { get; }
        public string User { get; }
        public string ErrorCode { get; }
        public string ErrorMessage { get; }
        public string Request { get; }
        public string HTTPCode { get; }

        public PRODAErrorLogItem(DateTime created, int deviceId, string user, string errorCode, string errorMessage, string request, string httpCode)
        {
            this.Created        = created;
            this.DeviceId       = deviceId;
            this.User           = user;
            this.ErrorCode      = errorCode;
            this.ErrorMessage   = errorMessage;            
            this.Request        = request;
            this.HTTPCode       = httpCode;
        }

        public static void SaveErrorItem(PRODAErrorLogItem e)
        {
            @"EXEC [dbo].[PRODAErrorItemInsert]".with("", fds =>
            {
            }, e.DeviceId, e.Request, e.Created, e.User, e.ErrorMessage, e.ErrorCode, e.HTTPCode);
        }

        public bool Equals(PRODAErrorLogItem other) => other != null && this.DeviceId.Equals(other.DeviceId);
    }
}
