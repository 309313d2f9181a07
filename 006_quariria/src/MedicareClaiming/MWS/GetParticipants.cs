/*
 * Fetches the participant list from the MWS GPR endpoint. A caller creates the default request
 * through GetParticipantsRequect and passes it to SendGetParticipantsRequect. That method posts it
 * with no subject id and an empty correlation id, then passes the reply to the inherited
 * HandleResponse. The override here leaves the reply unparsed: it stores the raw JSON and marks
 * the result a success.
 */
using quariria.helpers;
using quariria.viewinterfaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace quariria.MedicareClaiming.MWS
{
    class GetParticipants : ClaimingFunctions
    {
        public GetParticipants(int? masterid, IDialog dialog) : base(masterid, dialog)
        {
        }

        public GetParticipantsRequest GetParticipantsRequect()
        {
            return new GetParticipantsRequest();
        }

        public async Task<ResponseResult> SendGetParticipantsRequect(GetParticipantsRequest request)
        {
            MWSUrl mwsUrl = MWSUrl.GPR;
            return await HandleResponse(await SendRequest(HttpMethod.Post, null, mwsUrl, request, "")
                        .ConfigureAwait(false));
        }
        /// <summary>
        /// Sets Success to true whatever the JSON contains. Callers read the participants from
        /// AnyMessage.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            Result.AnyMessage = responseJson;
            Result.Success = true;
            return Result;
        }
    }
}
