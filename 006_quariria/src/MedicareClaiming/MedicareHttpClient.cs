/*
 * Base class for Medicare web service calls. Each instance owns one HttpClient, which sends a JSON
 * request carrying authorization and dhs-* headers. SendRequest looks up the access token and
 * builds the header object. It then resets the client's default headers from that object through
 * the overridable AddDefaultHeaders, serialises the request, and sends it to the base URL plus the
 * endpoint. When the logging setting is on, LogMwsMessage then records the masked headers, the
 * payload, the status and the response body. Dispose releases the client.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using quariria.helpers;
using quariria.MedicareClaiming.MWS;
using quariria.PRODA;
using lanvevel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quariria.MedicareClaiming
{
    public abstract class MedicareHttpClient:IDisposable
    {
        /// <summary>
        /// The client is created once per instance and reused for every call. Its default headers
        /// are rewritten before each request, so they hold only the latest request's values.
        /// </summary>
        internal readonly HttpClient _httpClient;
        private readonly string _baseUrl;
        /// <summary>
        /// Read once, when the instance is constructed, from the EnableMWSLogging setting; changing
        /// the setting later does not affect an existing client.
        /// </summary>
        private readonly bool _mwsLogging =  GeneralFunctions.CheckVipIni("EnableMWSLogging");
        protected MedicareHttpClient()
        {
            _httpClient= new HttpClient();
            // The base address of the web service is fetched once; SendRequest appends endpoints
            // to it.
            _baseUrl =  HttpService.PRODAHelper.GetURL("MedicareWebSerive", "");
        }

        public void Dispose()
        {
           _httpClient?.Dispose();
        }

        /// <summary>
        /// Clears the headers first so that none from a previous call carry over. Authorization,
        /// Accept and X-IBM-Client-Id are skipped when blank; the seven dhs-* headers are always
        /// added.
        /// </summary>
        internal virtual void AddDefaultHeaders(MWSHeader header)
        {
            //Preparing the request headers
            _httpClient.DefaultRequestHeaders.Clear();
            if(!string.IsNullOrWhiteSpace(header.Authorization))
                _httpClient.DefaultRequestHeaders.Add("Authorization",header.Authorization);

            if (!string.IsNullOrWhiteSpace(header.Accept))
                _httpClient.DefaultRequestHeaders.Add("Accept",header.Accept);

            _httpClient.DefaultRequestHeaders.Add("dhs-auditId", header.DhsAuditId);
            _httpClient.DefaultRequestHeaders.Add("dhs-auditIdType", header.DhsAuditIdType);
            _httpClient.DefaultRequestHeaders.Add("dhs-subjectId", header.DhsSubjectId);
            _httpClient.DefaultRequestHeaders.Add("dhs-subjectIdType", header.DhsSubjectIdType);
            _httpClient.DefaultRequestHeaders.Add("dhs-productId", header.DhsProductId);
            _httpClient.DefaultRequestHeaders.Add("dhs-messageId", header.DhsMessageId);
            _httpClient.DefaultRequestHeaders.Add("dhs-correlationId", header.DhsCorrelationId);

            if(!string.IsNullOrWhiteSpace(header.XIBMClientId))
                _httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", header.XIBMClientId);
        }

        /// <summary>
        /// Returns the raw response without checking its status; callers interpret it.
        /// dhsCorrelationId defaults to empty and is passed straight to the header factory.
        /// </summary>
        public async Task<HttpResponseMessage>  SendRequest(HttpMethod httpMethod, string dhs_subjectId, MWSUrl mwsUrl, MWSRequestBase request, string dhsCorrelationId="")
        {
            // The token is looked up on every call, so each request uses whatever token is current
            // for this device.
            var authorization = AccessToken.FindToken("MCOL",MWSHelper.DeviceId).Token;
            var commonMWSHeader = MWSHeader.Factory.NewHeaderWithValidation(authorization,"application/json",dhs_subjectId,mwsUrl.SubjectIdType,MWSHelper.LocationId,"application/json",dhsCorrelationId);
            AddDefaultHeaders(commonMWSHeader);
            // Null properties are left out of the JSON, so unset optional request fields are not
            // sent at all.
            var payloadBody =  JsonConvert.SerializeObject(request, Formatting.Indented,
                new JsonSerializerSettings{NullValueHandling = NullValueHandling.Ignore});
            // Appends the endpoint unless the base URL already ends with it, which avoids doubling
            // it. For example, base "B/v1" with endpoint "/report" gives "B/v1/report", while base
            // "B/v1/report" stays unchanged.
            var url = !_baseUrl.EndsWith(mwsUrl.EndPoint) ? _baseUrl + mwsUrl.EndPoint : _baseUrl;
            var httpRequest = new HttpRequestMessage(httpMethod, url) { Content = new StringContent(payloadBody) };
            // Content-Type is set on the body's content headers because it describes the body and
            // cannot go in the client's default request headers.
            httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            
            // The time is taken before sending, so the log records when the request left rather
            // than when the reply arrived.
            var transmissionDate = DateTime.Now;
            var httpResponse = await _httpClient.SendAsync(httpRequest).ConfigureAwait(false);
            if (_mwsLogging)
            {
                try
                {
                    // The urn:uuid: prefix is stripped so the log keeps only the identifier
                    // itself.
                    await LogMwsMessage( transmissionDate, commonMWSHeader.DhsCorrelationId.Replace("urn:uuid:", ""), payloadBody, commonMWSHeader, httpMethod, url, httpResponse).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Logging is best effort and must not affect the request result.
                }
            }
            return httpResponse;
        }
        /// <summary>
        /// Builds one log entry and passes it to MWSHelper.CreateMwsLog. The entry holds the header
        /// JSON with the authorization value masked, the request body, the status code name and the
        /// response text.
        /// </summary>
        private async Task LogMwsMessage(DateTime transmissionTime, string correlationId, string messagePayload, MWSHeader header, HttpMethod httpMethod,string url, HttpResponseMessage response)
        {
            
            var responseCode = "";
            var responseJson = "";
            // Stays the literal text null when no header object is given. The response code and
            // body likewise stay empty when response is null.
            var headerJson = "null";
            if (header != null)
            {
                var headerObject = JObject.FromObject(header);
                foreach (var property in headerObject.Properties().ToList())
                {
                    // Any property whose name contains "authorization", in any letter case, has
                    // its value replaced by *** so the token is not written to the log.
                    if (property.Name.IndexOf("authorization", StringComparison.OrdinalIgnoreCase) >= 0)
                        property.Value = "***";
                }
                headerJson = headerObject.ToString(Formatting.None);
            }

            if (response != null)
            {
                responseCode = response.StatusCode.ToString();
                // SendAsync buffers the response body by default, so reading it here still leaves
                // it readable for the caller of SendRequest.
                responseJson =await response.Content.ReadAsStringAsync().ConfigureAwait(true);
            }
        
            MWSHelper.CreateMwsLog(transmissionTime, correlationId, url,  headerJson, messagePayload, responseCode, responseJson);
            
        }
    }
}
