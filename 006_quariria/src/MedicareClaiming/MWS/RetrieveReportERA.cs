/*
 * Report payload holding an array of ContentERA items under "content".
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class RetrieveReportERA : MWSRequestBase
    {
        [JsonProperty("content")]
        public ContentERA[] Contents { get; set; }
    }
}
