/*
 * Sends a same-day delete for an earlier interactive claim and, when the reply status is SUCCESS,
 * undoes the local record of that claim. SendSameDayDeleteRequest stamps the lodgement time, keeps
 * the request and posts it with the caller's correlation id. ResponseMessageHandle, the override
 * for the reply JSON, then marks the translog row as same-day deleted. It also resets the send
 * flags on every transaction whose hicolrefno equals that row's vipclaim, with both updates in one
 * new transaction scope.
 */
using quariria.helpers;
using quariria.viewinterfaces;
using lanvevel;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Transactions;

namespace quariria.MedicareClaiming.MWS
{
    internal class PCISameDayDelete : ClaimingFunctions
    {
        /// <summary>
        /// Set by SendSameDayDeleteRequest. ResponseMessageHandle reads its TranslogId, so the send
        /// must come first.
        /// </summary>
        private SameDayDeleteRequest _request;

        public PCISameDayDelete(int? masterid = null, IDialog dialog = null) : base(masterid, dialog) { }

        public async Task<ResponseResult> SendSameDayDeleteRequest(SameDayDeleteRequest request)
        {
            request.DateTimeOfLodgement = System.DateTime.Now;
            this._request = request;

            // The subject id comes from the sanitised patient member number.
            var dhs_subjectId = BaseFuncs.SanitiseMedicareNumber(request.PCISameDayDelete.SDDPatient.PatientMedicare.MemberNumber);
            // The correlation id is supplied by the caller on the request rather than generated
            // here.
            var httpResponse = await SendRequest(HttpMethod.Post, dhs_subjectId, MWSUrl.SDD, request, request.CorrelationId).ConfigureAwait(false);

            var result = await HandleResponse(httpResponse).ConfigureAwait(false);

            return result;
        }

        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            SameDayDeleteResponse response = JsonConvert.DeserializeObject<SameDayDeleteResponse>(responseJson);

            //StringBuilder
            StringBuilder errorBuilder = new StringBuilder("");
            // The summary holds only the status line.
            errorBuilder.AppendLine("Claim Status: " + response.Status);

            Result.AnyMessage = responseJson;
            Result.ErrorText = errorBuilder.ToString().Trim();

            if (response.Status == "SUCCESS")
            {
                // Setting sdd to 1 removes the row from PCIClaim's correlation-id reuse lookup,
                // which selects only rows with sdd = 0.
                using (var ts = DatabaseExtensions.NewTransaction(TransactionScopeOption.RequiresNew))
                {
                    "UPDATE dbo.u_translog SET sdd = 1 WHERE translogid = @translogId".Update(
                        DatabaseExtensions.NewParameter("@translogId", SqlDbType.Int, _request.PCISameDayDelete.TranslogId, -1, ParameterDirection.Input)
                    );

                    "UPDATE dbo.u_transact SET hicolsent = 0, easyclaim = 0 WHERE hicolrefno = (SELECT vipclaim FROM dbo.u_translog WHERE translogid = @translogId)".Update(
                        DatabaseExtensions.NewParameter("@translogId", SqlDbType.Int, _request.PCISameDayDelete.TranslogId, -1, ParameterDirection.Input)
                    );

                    // Success is set only inside this scope. Any other status returns with Success
                    // unchanged and no database writes.
                    Result.Success = true;
                    // Without Complete, both updates roll back when the scope is disposed.
                    ts.Complete();
                }
            }

            return Result;
        }
    }
}
