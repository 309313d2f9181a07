/*
 * Sends claim and invoice requests to a remote API that needs a client certificate, and returns
 * the replies as JSON text. SetApiSettings fills static endpoint URLs and API keys, so it must run
 * before any submit or query, and those values are shared by every instance. Each public call
 * builds a request through SendJsonContentToAcc or SendParametersToAcc. Both end in
 * GetApiResponse, which creates the shared HttpClient on first use and parses the reply. Send and
 * parse failures are caught and land in the instance's error field, which each request clears
 * first; certificate expiry notices land in warning.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quariria.helpers;

namespace quariria.acc
{
	public class AccApi
	{
		/// <summary>
		/// Shared by all instances and created lazily in GetApiResponse. It stays null, and
		/// creation is retried on the next request, while no client certificate can be found.
		/// </summary>
		private static HttpClient _client = null;

		/// <summary>
		/// Claim endpoints and key, filled by SetApiSettings for "ACC Claim API". They are static,
		/// so a later call overwrites them for every instance.
		/// </summary>
		private static string _claimApiKey;
		private static string _claimUrl;
		private static string _claimStatusUrl;
		private static string _claimSummaryUrl;

		/// <summary>
		/// Invoice endpoints and key, filled by SetApiSettings for "ACC Invoice API", and likewise
		/// shared by every instance.
		/// </summary>
		private static string _invoiceUrl;
		private static string _invoiceApiKey;
		private static string _invoiceSubmissions;
		private static string _invoiceBatchQueries;
		private static string _paymentsQueries;

		/// <summary>
		/// Holds the last failure text for this instance. It is cleared at the start of each
		/// request and of GetStatusfromClaimJson, so read it right after the call it belongs to.
		/// </summary>
		public string error;
		/// <summary>
		/// Set when the client certificate is close to expiry; nothing in this class clears it.
		/// </summary>
		public string warning;

		/// <summary>
		/// Records a failure both in error, for the caller, and through the logger returned by
		/// DbLoggerFactory.GetLogger.
		/// </summary>
		private void LogError(string errorString)
		{
			error = errorString;
			DbLoggerFactory.GetLogger().LogMessage(errorString);
		}

		/// <summary>
		/// Builds endpoint URLs by plain concatenation, so url must end with a slash: a base of
		/// "X/" gives "X/api/v2/claims/status". An unrecognised apiName changes nothing.
		/// </summary>
		public void SetApiSettings(string apiName, string apiKey, string url)
		{
			string fullUrl = url + "api/v2/";
			switch (apiName) {
				case "ACC Claim API":
					_claimApiKey = apiKey;
					_claimUrl = fullUrl + "claims";
					_claimStatusUrl = fullUrl + "claims/status";
					_claimSummaryUrl = fullUrl + "claims/summary/status";
					break; 
				case "ACC Invoice API":
					_invoiceUrl = fullUrl + "claims/vendors/invoice";
					_invoiceApiKey = apiKey;
					_invoiceSubmissions = fullUrl + "claims/vendors/submissions";
					_invoiceBatchQueries = fullUrl + "claims/vendors/invoice/batch";
					_paymentsQueries = fullUrl + "claims/vendors/payments";
					break; 
			}
		}

		/// <summary>
		/// Sets process-wide ServicePointManager options, then wraps the first client certificate
		/// found in a handler. Returns null when no certificate exists, with error already set by
		/// GetClientCertificate.
		/// </summary>
		private HttpClient GetClient()
		{
			ServicePointManager.Expect100Continue = true;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			// Removing the callback before adding it keeps repeated calls from registering it
			// twice.
			ServicePointManager.ServerCertificateValidationCallback -= ValidateServiceCertificate;
			ServicePointManager.ServerCertificateValidationCallback += ValidateServiceCertificate;

			X509Certificate2 certificate = GetClientCertificate();
			if (certificate == null) {
				return null;
			}

			HttpClientHandler httpHandler = new HttpClientHandler();
			httpHandler.ClientCertificates.Add(certificate);

			HttpClient httpClient = new HttpClient(httpHandler);
			return httpClient;
		}

		// Add any custom certificate validation logic in this function
		private bool ValidateServiceCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Accepts a certificate only when there are no policy errors. Any error is logged and
			// rejects the connection, which then shows up as an exception caught in
			// GetApiResponse.
			bool isCertValid = true;

			if (sslPolicyErrors != SslPolicyErrors.None) {
				var cert = (X509Certificate2)certificate;
				StringBuilder log = new(); 
				log.AppendFormat("SSL Policy Error(s): {0} - Cert Issuer: {1} - SubjectName: {2}", sslPolicyErrors.ToString(), cert.Issuer, cert.SubjectName.Name);
				// Chain details are added only when chain errors are the sole problem; a
				// combination with other policy errors compares unequal and skips them.
				if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors) {
					if (chain != null && chain.ChainStatus != null) {
						foreach (var status in chain.ChainStatus) {
							log.AppendFormat("|Chain Status: {0} - {1}", status.Status.ToString(), status.StatusInformation.Trim());
						}
					}
				}
				LogError(log.ToString().Trim());
				isCertValid = false;
			}
			return isCertValid;
		}

		/// <summary>
		/// Tries the current user's personal store before the machine's and takes the first
		/// certificate found. Returns null, with error set, when neither store has one.
		/// </summary>
		public X509Certificate2 GetClientCertificate()
		{
			X509Certificate2 cert = FindCertificate(StoreName.My, StoreLocation.CurrentUser)
				?? FindCertificate(StoreName.My, StoreLocation.LocalMachine);

			if (cert == null) {
				LogError("Unable to locate the correct client certificate.");
			} else {
				DateTime expiryDate = cert.NotAfter;
				// Warns when expiry is less than a month away: a certificate expiring in three
				// weeks warns, one expiring in five weeks does not.
				if (DateTime.Now.AddMonths(1) > expiryDate) {
					warning = "Your client certificate will expire on " + expiryDate + Environment.NewLine + "Please arrange a new certificate";
				}
			}
			return cert;
		}

		/// <summary>
		/// Returns the first certificate in the store whose issuer matches the fixed issuer name,
		/// or null. The true argument to Find limits results to currently valid certificates, and
		/// the finally block closes the store even if opening or searching throws.
		/// </summary>
		private X509Certificate2 FindCertificate(StoreName store, StoreLocation loc)
		{
			X509Store xstore = new(store, loc); //HealthSecure Located here

			X509Certificate2 cert = null;
			try {
				xstore.Open(OpenFlags.ReadOnly);

				X509Certificate2Collection valid = xstore.Certificates;
				X509Certificate2Collection found = valid.Find(X509FindType.FindByIssuerName, "HealthSecure", true);
				if (found.Count > 0) {
					cert = found[0];
				}
			} finally {
				xstore.Close();
			}

			return cert;
		}

		/// <summary>
		/// Posts content as JSON to the claim endpoint and returns the reply's JSON text, or ""
		/// when the reply is empty or the request failed. Unlike the other calls, it prefixes any
		/// error with "ACC ".
		/// </summary>
		public async Task<string> SubmitClaimAsync(string content)
		{
			//placeholder for shaping data
			string returnString = "";
			JObject jsonData = await SendJsonContentToAcc(_claimUrl, content, _claimApiKey, HttpMethod.Post).ConfigureAwait(continueOnCapturedContext: false);
			if (jsonData.Count > 0) {
				//placeholder for shaping data
				returnString = jsonData.ToString();
			}

			if (!string.IsNullOrEmpty(error))
				error = "ACC " + error;
			return returnString;
		}

		/// <summary>
		/// Sends the three identifiers as a query string on a GET to the claim status endpoint, for
		/// example "claimNumber=A1&amp;vendorId=V&amp;providerId=P" after "?". Returns the reply
		/// JSON text, or "" on failure or an empty reply.
		/// </summary>
		public async Task<string> GetClaimSummary(string claimNumber, string vendorId, string providerId)
		{
			string url = _claimStatusUrl;
			Dictionary<string, string> parameters = new Dictionary<string, string>{
				{ "claimNumber", claimNumber },
				{ "vendorId", vendorId },
				{ "providerId", providerId }
			};


			//HTTP GET
			JObject jsonData = await SendParametersToAcc(_claimStatusUrl,
				new FormUrlEncodedContent(parameters), _claimApiKey, HttpMethod.Get).ConfigureAwait(continueOnCapturedContext: false);

			string returnString = "";
			if (jsonData.Count > 0) {
				//placeholder for shaping data
				returnString = jsonData.ToString();
			}
			return returnString;
		}

		/// <summary>
		/// Returns claimStatusList[0].coverStatus. If that is missing,
		/// claimStatusList[0].diagnoses[0].resultError is copied into error and "" is returned; if
		/// both are missing, the whole JSON is logged. The input must be JSON object text; an empty
		/// object returns "".
		/// </summary>
		public string GetStatusfromClaimJson(string jsonString)
		{
			string status = "";
			error = "";
			JObject jsonData = JObject.Parse(jsonString);
			if (jsonData.Count > 0) {
				JToken returnString = jsonData["claimStatusList"][0]["coverStatus"];

				if (returnString == null) {
					returnString = jsonData["claimStatusList"][0]["diagnoses"][0]["resultError"];
					if (returnString == null) {
						LogError("Unrecognised json Format" + Environment.NewLine + jsonData.ToString());
					} else {
						error = returnString.ToString();
					}
				} else {
					status = returnString.ToString();
				}
			}
			return status;
		}

		/// <summary>
		/// Same flow as SubmitClaimAsync, but against the invoice endpoint and key and without the
		/// error prefix.
		/// </summary>
		public async Task<string> SubmitInvoiceAsync(string content)
		{
			//placeholder for shaping data
			string returnString = "";
			JObject jsonData = await SendJsonContentToAcc(_invoiceUrl, content, _invoiceApiKey, HttpMethod.Post).ConfigureAwait(continueOnCapturedContext: false);
			if (jsonData.Count > 0) {
				//placeholder for shaping data
				returnString = jsonData.ToString();
			}
			return returnString;
		}

		/// <summary>
		/// Wraps content as a UTF-8 application/json body, adds the apiKey header and hands the
		/// request to GetApiResponse.
		/// </summary>
		private async Task<JObject> SendJsonContentToAcc(string url, string content, string apiKey, HttpMethod httpMethod)
		{
			error = "";
			//Define a new http request message
			HttpRequestMessage requestMessage = new(
				httpMethod,
				url);

			//Add our api key to the request header
			requestMessage.Headers.Add("apiKey", apiKey);

			// Fill in the content of the request - convert the content into a StringContent
			// object that is of content type application/json and assert UTF-8 encoding
			requestMessage.Content = new StringContent(content,
				Encoding.UTF8,
				"application/json");

			JObject result = await GetApiResponse(requestMessage).ConfigureAwait(continueOnCapturedContext: false);

			return result;
		}

		/// <summary>
		/// The URL-encoded form text becomes the query string, so no body is sent; otherwise the
		/// request matches SendJsonContentToAcc.
		/// </summary>
		private async Task<JObject> SendParametersToAcc(string url, FormUrlEncodedContent encodedContent, string apiKey, HttpMethod httpMethod)
		{
			string query = await encodedContent.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
			string formatedUrl = string.Format(url + "?" + query);

			//Define a new http request message
			HttpRequestMessage requestMessage = new(
				httpMethod,
				formatedUrl);

			//Add our api key to the request header
			requestMessage.Headers.Add("apiKey", apiKey);

			JObject result = await GetApiResponse(requestMessage).ConfigureAwait(continueOnCapturedContext: false);

			return result;
		}

		/// <summary>
		/// Returns a non-null JObject that stays empty unless a 200 or 202 reply parses. A 400 puts
		/// the body into error without logging it, while 500 and any other status are logged.
		/// Exceptions from sending or parsing are caught, and their message plus any inner
		/// exception replaces error.
		/// </summary>
		private async Task<JObject> GetApiResponse(HttpRequestMessage requestMessage)
		{
			error = "";
			JObject returnObject = new JObject(); //Return an empty Json Object in case Acc returns no content.

			// If creating the client fails, error is already non-empty, so the check below skips
			// sending and the empty object is returned.
			if (_client == null) {
				_client = GetClient();
			}

			if (string.IsNullOrWhiteSpace(error)) {
				try {
					//Send the request to ACC 
					HttpResponseMessage response = await _client.SendAsync(requestMessage).ConfigureAwait(continueOnCapturedContext: false);

					using (HttpContent responseContent = response.Content) {
						string responseData = await responseContent.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

						// Checking the response was OK if so deserialize the json content in the Invoice ID as an object.
						if (response.StatusCode == HttpStatusCode.OK
							|| response.StatusCode == HttpStatusCode.Accepted) {
							// Assumes the body is a JSON object; an array makes this cast fail, and
							// the failure is caught below. An empty body gives an empty object.
							returnObject = (JObject)JsonConvert.DeserializeObject(responseData) ?? new JObject();
						} else if (response.StatusCode == HttpStatusCode.BadRequest) {
							//responsebody contains the json essage details from ac
							error = "Validation error: " + responseData;
						} else if (response.StatusCode == HttpStatusCode.InternalServerError) {
							LogError("InternalServerError: " + responseData);
						} else {
							LogError("Unknown Error: " + responseData);
						}
					}
				} catch (Exception ex) {
					error = ex.Message + Environment.NewLine + (ex.InnerException == null ? "" : ex.InnerException.ToString());
				}
			}
			return returnObject;
		}

	}
}
