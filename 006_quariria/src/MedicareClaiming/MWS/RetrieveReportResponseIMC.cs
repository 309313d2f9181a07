/*
 * Report reply holding an array of ContentIMC items under "content".
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class RetrieveReportResponseIMC : MWSRequestBase
    {
        [JsonProperty("content")]
        public ContentIMC[] Contents { get; set; }
    }

}
