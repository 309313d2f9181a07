/*
 * Same-day delete reply; PCISameDayDelete treats the status "SUCCESS" as done.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{
    public class SameDayDeleteResponse : HttpResponseMessage
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
