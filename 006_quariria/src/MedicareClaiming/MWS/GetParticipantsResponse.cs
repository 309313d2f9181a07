/*
 * Extends HttpResponseMessage with the participant array parsed from the reply's "participant"
 * key.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{
    public class GetParticipantsResponse : HttpResponseMessage
    {
        [JsonProperty("participant")]
        public GPRWParticipant[] GPRParticipants { get; set; }

        public GetParticipantsResponse() : base()
        {
        }
    }
}
