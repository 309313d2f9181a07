/*
 * Holds the referral part of a claim for Newtonsoft.Json: issue date, period, period code, type
 * code and provider. A second provider, FromProvider, stays out of the JSON.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MWSReferral
    {
        [JsonProperty("issueDate")]
        public string IssueDate { get; set; }

        [JsonProperty("period")]
        public string Period { get; set; }

        [JsonProperty("periodCode")]
        public string PeriodCode { get; set; }

        [JsonProperty("typeCode")]
        public string TypeCode { get; set; }

        [JsonProperty("provider")]
        public MWSProvider Provider { get; set; }

        [JsonIgnore]
        public MWSProvider FromProvider { get; set; }

    }
}
