/*
 * Registers devices with the PRODA service and gets access tokens for them, building on the HTTP
 * client inherited from MedicareHttpClient. Callers use the nested static PRODAHelper, which
 * creates one HttpService on first use and reuses it until ResetConnection disposes it. Activation
 * makes a new key pair, sends the public JWK by PUT and saves the private key locally only after a
 * success response; token requests sign a JWT with the saved key and POST it form-encoded. Failed
 * responses come back as error objects, not exceptions, and are written to the error log table.
 * URLs and settings are read from database tables keyed by a tenant chosen once from an ini flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using quariria.MedicareClaiming;
using quariria.MedicareClaiming.MWS;
using quariria.PRODA.Model;
using quariria.helpers;
using lanvevel;
using Newtonsoft.Json;

namespace quariria.PRODA
{
    /// <summary>
    /// Instances are created only through PRODAHelper, because the constructor is private; Dispose
    /// is reached through PRODAHelper.ResetConnection.
    /// </summary>
    public sealed class HttpService : MedicareHttpClient, IDisposable
    {
        #region Additional Members

        /// <summary>
        /// Read once per instance from the settings table; goes into the audit header of every
        /// request.
        /// </summary>
        private string _productId;
        /// <summary>
        /// Read once per instance; sent as client_id in the token request body.
        /// </summary>
        private string _clientId;

        #endregion Additional Members

        #region Constants

        /// <summary>
        /// Audit type id for the organisation subject in the MWS header; DHSSubjectTypeId below
        /// types the device subject.
        /// </summary>
        const string DHSAuditTypeId = "http://ns.humanservices.gov.au/audit/type/proda/organisation";
        const string DHSSubjectTypeId = "http://ns.humanservices.gov.au/audit/type/proda/device";

        #endregion Constants


        #region API Calls

        /// <summary>
        /// Settings are resolved for the tenant fixed in PRODAHelper's static constructor; a
        /// setting with no row gives an empty string, not null.
        /// </summary>
        private HttpService()
        {
            _productId = PRODAHelper.GetValueFromSetting("ProductId");
            _clientId = PRODAHelper.GetValueFromSetting("ClientId");
        }

        /// <summary>
        /// A fresh key pair is made on every call, including re-activations with an access token.
        /// With no token the body carries orgId, the device's Dac as otac and the JWK; with a token
        /// the body is the JWK alone.
        /// </summary>
        private async Task<KeyResponse> DeviceActivation(Device device, AccessToken accessToken, string url)
        {
            //public key and private key will be used to be injected to JWK
            //private key will ony be used for this organization. It will never pass over the wire
            CryptoService.GenerateKeys(out string publicKey, out string privateKey);

            //json object of deviceJWK
            string jwk = CryptoService.GeneratePublicJwk(device.DeviceName, publicKey);

            //merge access token if this is existing device. First time activation does not need access token
            string payload = accessToken == null
                ? "{\"orgId\" : \"" + device.OrganisationId + "\", \"otac\": \"" + device.Dac + "\", \"key\": " + jwk + "}"
                : jwk;

            //add required headers
            HttpResponseMessage response = await NewRequest(device, payload, accessToken, HttpMethod.Put, url).ConfigureAwait(false);

            // The body is read before the status check because both success and error bodies are
            // parsed as JSON.
            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // The private key is saved only on success, so a failed call never replaces a key
            // saved earlier. A later token request signs with whatever key is stored under the
            // device name, so the saved key must match the JWK PRODA accepted.
            if (response.IsSuccessStatusCode)
            {
                //save private key. Private key will have to be used to sign the token assertion
                //we will not store the private key in the database for security reasons
                //In case if private key has to be generated, make sure the jwk for public key is generated and sent to proda api
                CryptoService.SaveKey(privateKey, device.DeviceName);
                return JsonConvert.DeserializeObject<KeyResponse>(json);
            }
            else
            {
                // Error bodies are returned inside a KeyResponse with Error set; the public
                // DeviceActivation checks that field.
                return KeyErrorHandle(json, response);
            }
        }

        /// <summary>
        /// Runs before both activation and token requests. Each call gets two new urn:uuid ids,
        /// names the device as the subject with the device type id and the organisation as the
        /// audit subject, and hands the header to the base class's AddDefaultHeaders.
        /// </summary>
        private void AddActivationRequestHeaders(string orgId, string deviceName)
        {
            var mwsHeader = MWSHeader.Factory.NewHeader(""
                , ""
                , "urn:uuid:" + Guid.NewGuid().ToString()
                , "urn:uuid:" + Guid.NewGuid().ToString()
                , deviceName
                , DHSSubjectTypeId
                , orgId
                , DHSAuditTypeId
                , ""
                , _productId
                , "");

            AddDefaultHeaders(mwsHeader);
        }

        /// <summary>
        /// A null AccessToken or a null Token sends no Authorization header, which is the
        /// first-time activation case.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequest(HttpRequestMessage request, AccessToken accessToken)
        {
            //add access token if this is not first time activation
            if (accessToken?.Token != null)
            {
                // The bearer token is set on this request only, not on the shared client's
                // default headers, so it does not carry over to later requests.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.Token);
            }

            // Uses the client held by the base class, so every request shares its connection and
            // defaults.
            return await _httpClient.SendAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by activation and token calls; audit headers are added first, then the request is
        /// built and sent.
        /// </summary>
        private async Task<HttpResponseMessage> NewRequest(Device device,
            string payload, AccessToken accessToken,
            HttpMethod httpMethod, string url)
        {
            AddActivationRequestHeaders(device.OrganisationId, device.DeviceName);

            var request = new HttpRequestMessage(httpMethod, url)
            {
                Content = new StringContent(payload)
            };

            //adjust content type header for token url
            //must be form encoded
            request.Content.Headers.ContentType = httpMethod == HttpMethod.Put
                ? new MediaTypeHeaderValue("application/json")
                : new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            return await SendRequest(request, accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The assertion is a JWT signed with the device's saved private key, so activation must
        /// have succeeded first. An existing token, if given, is also sent as a bearer header.
        /// </summary>
        private async Task<TokenResponse> GenerateTokenRequest(AccessToken accessToken,
            Device device, ServiceProvider serviceProvider, string url)
        {
            //generate jwt signature using device private key
            string assertion = CryptoService.GenerateSignedJWT(device.DeviceName, device.OrganisationId, serviceProvider);

            //build proda token request url
            string payload = "client_id=" + _clientId + "&grant_type=urn:ietf:params:oauth:grant-type:jwt-bearer&assertion=" + assertion;

            //add required headers
            HttpResponseMessage response = await NewRequest(device, payload, accessToken, HttpMethod.Post, url).ConfigureAwait(false);

            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Success bodies become TokenResponse; failures go through TokenErrorHandle, so
            // callers check Error instead of catching.
            return response.IsSuccessStatusCode
                ? JsonConvert.DeserializeObject<TokenResponse>(json)
                : TokenErrorHandle(json, response);
        }

        /// <summary>
        /// The request text is stored on the error so ErrorLogging can save it with the code. A
        /// body that is not JSON makes DeserializeObject throw, and the caller's catch handles it.
        /// </summary>
        private TokenResponse TokenErrorHandle(string json, HttpResponseMessage response)
        {
            var tokenResponse = new TokenResponse { Error = JsonConvert.DeserializeObject<Model.TokenError>(json) };

            tokenResponse.Error.Request = response.RequestMessage.ToString();
            return tokenResponse;
        }

        /// <summary>
        /// Like TokenErrorHandle, but for activation errors, whose items ErrorLogging saves one row
        /// each together with Request and Status.
        /// </summary>
        private KeyResponse KeyErrorHandle(string json, HttpResponseMessage response)
        {
            var keyResponse = new KeyResponse { Error = JsonConvert.DeserializeObject<Model.KeyError>(json) };
            keyResponse.Error.Request = response.RequestMessage.ToString();
            return keyResponse;
        }
        #endregion API Calls


        /// <summary>
        /// Public entry points for activation, tokens, device lookups, settings and error logging;
        /// they share the cached HttpService and the tenant below.
        /// </summary>
        public static class PRODAHelper
        {
            #region Additional Members
            /// <summary>
            /// Created lazily by RequestAccessToken or DeviceActivation and cleared by
            /// ResetConnection, so the next call builds a new instance and rereads its settings.
            /// </summary>
            static HttpService _httpService = null;
            static readonly string _currentTenant;


            #endregion Additional Members

            static PRODAHelper()
            {
                // Fixed for the life of the process: "production" when ProdaOption is set, else
                // "vendor". It is the default owner for GetURL and GetValueFromSetting.
                _currentTenant = GeneralFunctions.CheckVipIni("ProdaOption") ? "production" : "vendor";
            }

            /// <summary>
            /// True only when no other device with status below 2 uses this friendly name; the
            /// device's own row is excluded by name, so keeping its current name passes. count(*)
            /// returns one row, so the callback runs and sets the result.
            /// </summary>
            public static bool FriendlyNameCheck(string friendlyName, string identifier)
            {
                bool success = false;

                "select count(*) as countOf from [dbo].[u_prodadevice] where [status] < 2 and [friendlyname] = @friendlyName and [deviceName] != @deviceName"
                    .Select(r => { success = DatabaseExtensions.to<int>("countOf", r) == 0; }
                        , false
                        , DatabaseExtensions.NewParameter("@friendlyName", SqlDbType.VarChar, friendlyName)
                        , DatabaseExtensions.NewParameter("@deviceName", SqlDbType.VarChar, identifier));

                return success;
            }



            /// <summary>
            /// An empty tenant falls back to the current tenant. No matching row returns an empty
            /// string; with several rows the last one read wins.
            /// </summary>
            public static string GetURL(string linkName, string tenant = "")
            {
                var url = "";
                string owner = string.IsNullOrEmpty(tenant) ? _currentTenant : tenant;
                "select [LinkURL] from [dbo].[s_prodaLinks] where [owner] = @owner and [linkName] =  @linkName "
                    .Select(r =>
                    {
                        url = DatabaseExtensions.to<string>("LinkURL", r);
                    }
                    , false
                    , "@owner".Varchar(owner)
                    , "@linkName".Varchar(linkName));

                return url;
            }


            //enter device params into jwt
            public static async Task<AccessToken> RequestAccessToken(AccessToken existingAccessToken,
                Device device, ServiceProvider serviceProvider, string user = "VIPService")
            {
                // The URL lookup sits outside the try block, so a database failure there reaches
                // the caller instead of being logged.
                AccessToken aToken = new AccessToken();
                var url = GetURL("GetToken");

                try
                {
                    _httpService = _httpService ?? new HttpService();
                    var response = await _httpService.GenerateTokenRequest(existingAccessToken, device, serviceProvider, url).ConfigureAwait(false);

                    // On error only ErrorMessage is set, so Token stays null and NewAccessToken
                    // will not save it.
                    if (response.Error != null)
                    {
                        aToken.ErrorMessage = ParseErrors(response.Error);
                        ErrorLogging(response.Error, user, device);
                    }
                    else
                    {
                        // existingAccessToken must not be null; NewAccessToken passes a new
                        // instance, so the id keeps its default value.
                        aToken.ProdaAccessTokenID = existingAccessToken.ProdaAccessTokenID;
                        aToken.DeviceID = device.DeviceID;
                        aToken.ServiceProvider = serviceProvider.Code;
                        aToken.Token = response.AccessToken;
                        aToken.RefreshSeconds = response.ExpiresIn;
                        // Expiry counts from the local clock after the response; for example,
                        // ExpiresIn of 3600 gives one hour from now.
                        aToken.TokenExpiry = DateTime.Now.AddSeconds(response.ExpiresIn);
                        aToken.Updated = DateTime.Now;
                        // Each successful token also refreshes the device's expiry dates from the
                        // response and saves them.
                        device.DeviceExpiry = response.DeviceExpriy;
                        device.KeyExpiry = response.KeyExpiry;
                        Device.UpdateExpiryDates(device);
                    }

                    return aToken;
                }
                catch (Exception ex)
                {
                    // Callers see only this generic text; the full exception goes to the error
                    // log.
                    aToken.ErrorMessage = "There has been an error. Please check error log for more details";
                    ErrorLogging(ex, user, device);

                    return aToken;
                }

            }



            /// <summary>
            /// Lists friendly names of status 0 devices only, without removing duplicates.
            /// </summary>
            public static List<string> GetFrienddlyNameList()
            {
                List<string> friendlyDeviceNames = new List<string>();

                "select [friendlyname] \r\n              from dbo.u_prodadevice where [status] = 0"
                    .Select(r =>
                    {
                        friendlyDeviceNames.Add(DatabaseExtensions.to<string>("friendlyname", r));
                    });

                return friendlyDeviceNames;
            }

            /// <summary>
            /// Returns devices with status 0 and activated 'active'. deviceexpiry is read as
            /// nullable, but keyexpiry as a plain DateTime.
            /// </summary>
            public static List<Device> GetActiveDevices()
            {
                List<Device> devices = new List<Device>();

                "select [prodadeviceid], [devicename], [dac], [organisationid], [friendlyname], [deviceexpiry], [keyexpiry]\r\n              from dbo.u_prodadevice where [status] = 0 and [activated] = 'active'"
                    .Select(r =>
                    {
                        var device = new Device(DatabaseExtensions.to<Int32>("prodadeviceid", r)
                            , DatabaseExtensions.to<string>("devicename", r)
                            , DatabaseExtensions.to<string>("dac", r)
                            , DatabaseExtensions.to<string>("organisationid", r)
                            , DatabaseExtensions.to<string>("friendlyname", r)
                            , DatabaseExtensions.to<DateTime?>("deviceexpiry", r)
                            , DatabaseExtensions.to<DateTime>("keyexpiry", r));

                        devices.Add(device);
                    });

                return devices;
            }

            /// <summary>
            /// The URL is a template whose placeholders are filled from the device. With no access
            /// token the request takes the first-time activation form. The same Device object is
            /// changed and returned in every outcome.
            /// </summary>
            public static async Task<Device> DeviceActivation(Device device
                , string url
                , string user = "VIPService"
                , AccessToken accessToken = null)
            {
                //adjust urls based on device details to prepare for request
                url = GetURLWithValues(url, device.DeviceName, device.OrganisationId);

                try
                {
                    _httpService = _httpService ?? new HttpService();
                    var response = await _httpService.DeviceActivation(device, accessToken, url).ConfigureAwait(false);

                    if (response.Error != null)
                    {
                        // A rejected activation marks the device INACTIVE and clears DeviceExpiry
                        // so it does not look valid.
                        device.Activated = "INACTIVE";
                        device.DeviceExpiry = null;
                        device.ErrorMessage = ParseErrors(response.Error);
                        ErrorLogging(response.Error, user, device);
                    }
                    else
                    {
                        // The status and expiries from PRODA replace the device's values as
                        // returned.
                        device.Activated = response.DeviceStatus;
                        device.DeviceExpiry = response.DeviceExpiry;
                        device.KeyExpiry = response.KeyExpiry;
                    }

                    return device;
                }
                catch (Exception ex)
                {
                    // Unlike the error-response path, an exception leaves DeviceExpiry and
                    // KeyExpiry as they were.
                    device.ErrorMessage = "There has been an error. Please check error log for more details";
                    device.Activated = "INACTIVE";
                    ErrorLogging(ex, user, device);

                    return device;
                }
            }


            public static string GetURLWithValues(string url, string deviceName = "", string orgId = "")
            {
                // Both org placeholder spellings are replaced. For example,
                // "…/<orgId>/<deviceName>" with orgId "123" and deviceName "d1" gives "…/123/d1";
                // the empty defaults just remove the placeholders.
                return url.Replace("<org_id>", orgId).Replace("<orgId>", orgId).Replace("<deviceName>", deviceName);
            }


            //last minute extra cleaning up
            public static void ResetConnection()
            {
                // Disposing and nulling forces the next request to build a new HttpService.
                _httpService?.Dispose();
                _httpService = null;
            }


            //Disable/Enable Proda Functionality 
            public static bool PRODAEnabledRenteFen() => !GeneralFunctions.CheckVipIni("DisablePRODAFunctionality");



            //Getting new access token should be here
            //cron job will call this function and handle it from there
            public static async Task<AccessToken> NewAccessToken(string serviceProvider, Device device, string user)
            {
                AccessToken accessToken = new AccessToken();

                // Looks up the service provider by code and requests a token with an empty
                // starting token, so no bearer header is sent.
                accessToken = await RequestAccessToken(accessToken, device, ServiceProvider.GetByCode(serviceProvider), user).ConfigureAwait(false);

                // ParseErrors always returns a string on failure, so a null ErrorMessage means
                // success and only then is the token saved.
                if (accessToken.ErrorMessage == null)
                    AccessToken.SaveToken(accessToken);

                return accessToken;
            }

            public static async Task<Device> NewDevice(Device device, string user)
            {
                // First-time activation: the URL comes from the DeviceActivation link and no
                // access token is passed.
                var url = GetURL("DeviceActivation");

                return await DeviceActivation(device, url, user).ConfigureAwait(false);
            }


            /// <summary>
            /// KeyError gives a Code and a Message line per item, for example "Code: E1" then
            /// "Message: M"; TokenError gives two lines; any other object gives an empty string.
            /// </summary>
            public static string ParseErrors(object error)
            {
                var errorString = new System.Text.StringBuilder();

                if (error is KeyError keyError)
                {
                    foreach (KeyErrorItem errorItem in keyError.Errors)
                    {
                        errorString.Append("Code: ").AppendLine(errorItem.Code);
                        errorString.Append("Message: ").AppendLine(errorItem.Message);
                    }
                }
                else if (error is TokenError tokenError)
                {
                    errorString.AppendLine("Error Description: " + tokenError.ErrorDescription);
                    errorString.AppendLine("Error: " + tokenError.Error);
                }

                return errorString.ToString();
            }

            /// <summary>
            /// device must not be null because its DeviceID goes into every row. An exception gives
            /// one row typed "Exception" with its full text, a KeyError gives one row per item, and
            /// a TokenError gives one row.
            /// </summary>
            public static void ErrorLogging(object error, string user, Device device)
            {
                //create a log based on error type
                if (error is Exception)
                {
                    var errorItem = new PRODAErrorLogItem(DateTime.Now, device.DeviceID, user, "Exception", error.ToString(), String.Empty, String.Empty);

                    PRODAErrorLogItem.SaveErrorItem(errorItem);

                }

                //create a list of error logs based on how many errors were returned
                if (error is KeyError keyError)
                {
                    foreach (KeyErrorItem item in keyError.Errors)
                    {
                        var errorItem = new PRODAErrorLogItem(DateTime.Now, device.DeviceID, user, item.Code, item.Message, keyError.Request, keyError.Status);
                        PRODAErrorLogItem.SaveErrorItem(errorItem);
                    }
                }

                if (error is TokenError tokenError)
                {
                    var errorItem = new PRODAErrorLogItem(DateTime.Now, device.DeviceID, user, tokenError.Error, tokenError.ErrorDescription, tokenError.Request, String.Empty);

                    PRODAErrorLogItem.SaveErrorItem(errorItem);
                }
            }

            /// <summary>
            /// Matches rows for the owner or rows with a blank owner. If both exist, the row read
            /// last wins; none gives an empty string.
            /// </summary>
            public static string GetValueFromSetting(string Name, string tenant = "")
            {
                var value = "";

                string owner = string.IsNullOrEmpty(tenant) ? _currentTenant : tenant;

                "select [value] from [dbo].[s_prodaSetting] where ([owner] = @owner or [owner] = '') and [Name] =  @Name "
                    .Select(r =>
                    {
                        value = DatabaseExtensions.to<string>("value", r);
                    }

                    , false
                    , "@owner".Varchar(owner)
                    , "@Name".Varchar(Name));

                return value;
            }


            /// <summary>
            /// Runs the stored procedure with the device name and date range and copies each row
            /// into a table with display column names.
            /// </summary>
            public static DataTable PopulateErrorLogTable(string deviceName, DateTime? startDate, DateTime? endDate)
            {
                var returnTable = AddErrorLogColumns();


                @"EXEC [dbo].[PRODAErrorItemsSelect]"
                    .with(""
                    , dr =>
                    {
                        var dataRow = returnTable.NewRow();

                        dataRow["B2B Device"] = DatabaseExtensions.to<string>("Device", dr);
                        dataRow["Request"] = DatabaseExtensions.to<string>("request", dr);
                        dataRow["Error Code"] = DatabaseExtensions.to<string>("errorCode", dr);
                        dataRow["Error Message"] = DatabaseExtensions.to<string>("errorDescription", dr);
                        dataRow["Creator"] = DatabaseExtensions.to<string>("creator", dr);
                        // The table's columns have no type set, so they default to string and the
                        // date is stored as text.
                        dataRow["Created Date"] = DatabaseExtensions.to<DateTime>("created", dr);

                        returnTable.Rows.Add(dataRow);
                    }
                    , deviceName
                    , startDate
                    , endDate);

                return returnTable;
            }

            /// <summary>
            /// The column names must match the keys used in PopulateErrorLogTable, or adding rows
            /// fails.
            /// </summary>
            static DataTable AddErrorLogColumns()
            {
                var returnTable = new DataTable();

                returnTable.Columns.Add("B2B Device");
                returnTable.Columns.Add("Request");
                returnTable.Columns.Add("Error Code");
                returnTable.Columns.Add("Error Message");
                returnTable.Columns.Add("Creator");
                returnTable.Columns.Add("Created Date");

                return returnTable;
            }


        }



    }
}
