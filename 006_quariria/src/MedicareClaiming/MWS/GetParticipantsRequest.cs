/*
 * Request body for the participant lookup. It adds one field to MWSRequestBase.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class GetParticipantsRequest : MWSRequestBase
    {
        [JsonProperty("participantType")]
        public string Type { get; set; }

        /// <summary>
        /// Every new request starts with the participant type "F".
        /// </summary>
        public GetParticipantsRequest()
        {
            Type = "F";
        }
    }
}
