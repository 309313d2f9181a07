/*
 * Wraps a same-day delete under "sameDayDelete". The lodgement time and correlation id stay out of
 * the body.
 */
using Newtonsoft.Json;
using System;

namespace quariria.MedicareClaiming.MWS
{
    public class SameDayDeleteRequest : MWSRequestBase
    {
        [JsonProperty("sameDayDelete")]
        public SameDayDelete PCISameDayDelete { get; set; }

        [JsonIgnore]
        public DateTime? DateTimeOfLodgement { get; set; }

        [JsonIgnore]
        public string CorrelationId { get; set; }
    }
}
