/*
 * Sends a report retrieval request through the shared claiming client and hands the response to
 * HandleResponse. Its ResponseMessageHandle override keeps the response JSON as raw text.
 */
using quariria.helpers;
using quariria.MedicareClaiming.MWS;

using System;using System.Net.Http;
using System.Threading.Tasks;


namespace quariria.MedicareClaiming
{
    class RetrieveReport : ClaimingFunctions
    {
        public RetrieveReport()
            : base(default(int?), null)
        {
            
        }
        public async Task<ResponseResult> SendRetrieveReportRequest(RetrieveReportRequest request, MWSUrl mwSUrl)
        {
            var mwsUrl = mwSUrl;
            // No subject id is sent with this request.
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request).ConfigureAwait(false)).ConfigureAwait(false);
        }
        /// <summary>
        /// Accepts any response text as success and stores it unparsed in AnyMessage for the caller
        /// to read.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            Result.AnyMessage = responseJson;
            Result.Success = true;
            return Result;
        }
    }
}
