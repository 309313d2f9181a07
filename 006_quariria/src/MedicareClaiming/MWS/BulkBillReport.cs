/*
 * Builds bulk bill and DVA report requests and sends them to the processing or payment report
 * endpoints. Each send method fixes the URL, BPR or BPY for bulk bill and DVR or DVY for DVA, and
 * posts with no subject id. It passes either the caller's correlation id or an empty string.
 * Replies are not parsed here: the success handler hands back the raw JSON as the message.
 */
using quariria.helpers;
using quariria.viewinterfaces;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace quariria.MedicareClaiming.MWS
{
    class BulkBillReport : ClaimingFunctions
    {
        public BulkBillReport(int? masterid = null, IDialog dialog = null) : base(masterid, dialog)
        {
        }

        /// <summary>
        /// The provider number becomes the payee provider; a blank claim id becomes null, and the
        /// lodgement date is written as yyyy-MM-dd, so a four-digit year, two-digit month and
        /// two-digit day joined by hyphens, while a null date stays null.
        /// </summary>
        public BulkBillReportRequest GetBulkBillReportRequest(string providerNumber, string transactId, string claimId = null, DateTime? lodgementDate = null)
        {
            return new BulkBillReportRequest {
                PayeeProvider = new MWSProvider { ProviderNumber = providerNumber },
                ClaimId = string.IsNullOrWhiteSpace(claimId) ? null : claimId, 
                LodgementDate = lodgementDate == null ? null : lodgementDate?.ToString("yyyy-MM-dd")
            };
        }

        /// <summary>
        /// The MWS variants take their correlation id from the caller, and the DBS variants pass an
        /// empty string instead; every variant posts with a null subject id.
        /// </summary>
        public async Task<ResponseResult> SendMWSBulkBillProcessReportRequest(BulkBillReportRequest request, string dhsCorrelationId)
        {
            MWSUrl mwsUrl = MWSUrl.BPR;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, dhsCorrelationId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<ResponseResult> SendDBSBulkBillProcessReportRequest(BulkBillReportRequest request)
        {
            MWSUrl mwsUrl = MWSUrl.BPR;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, "").ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<ResponseResult> SendMWSBulkBillPaymentReportRequest(BulkBillReportRequest request, string dhsCorrelationId)
        {
            MWSUrl mwsUrl = MWSUrl.BPY;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, dhsCorrelationId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<ResponseResult> SendDBSBulkBillPaymentReportRequest(BulkBillReportRequest request)
        {
            MWSUrl mwsUrl = MWSUrl.BPY;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, "").ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<ResponseResult> SendMWSDVAProcessReportRequest(BulkBillReportRequest request, string dhsCorrelationId)
        {
            MWSUrl mwsUrl = MWSUrl.DVR;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, dhsCorrelationId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<ResponseResult> SendDBSDVAProcessReportRequest(BulkBillReportRequest request)
        {
            MWSUrl mwsUrl = MWSUrl.DVR;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, "").ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<ResponseResult> SendMWSDVAPaymentReportRequest(BulkBillReportRequest request, string dhsCorrelationId)
        {
            MWSUrl mwsUrl = MWSUrl.DVY;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, dhsCorrelationId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<ResponseResult> SendDBSDVAPaymentReportRequest(BulkBillReportRequest request)
        {
            MWSUrl mwsUrl = MWSUrl.DVY;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, "").ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets only two properties on the inherited Result, success and the raw JSON as message,
        /// and returns that same shared instance rather than a new one.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            Result.AnyMessage = responseJson;
            Result.Success = true;
            return Result;
        }
    }

    /// <summary>
    /// Request body for all four report endpoints: the payee provider, plus an optional claim id
    /// and lodgement date.
    /// </summary>
    public class BulkBillReportRequest : MWSRequestBase
    {
        [JsonProperty("payeeProvider")]
        public MWSProvider PayeeProvider { get; set; }
        [JsonProperty("claimId")]
        public string ClaimId { get; set; }
        [JsonProperty("lodgementDate")]
        public string LodgementDate { get; set; }
    }
}
