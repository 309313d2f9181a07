/*
 * Report reply holding an array of ContentIHC items under "content".
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class RetrieveReportResponseIHC : MWSRequestBase
    {
        [JsonProperty("content")]
        public ContentIHC[] Contents { get; set; }
    }
}
