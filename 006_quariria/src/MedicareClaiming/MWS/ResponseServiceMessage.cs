/*
 * JSON shape of a service error reply: a severity, an array of service messages, and code, message
 * and HTTP fields, all held as strings. Because it derives from HttpResponseMessage, an instance
 * also carries the usual status code, header and content members.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{
    public partial class ResponseServiceMessage : HttpResponseMessage
    {
        [JsonProperty("highestSeverity")]
        public string HighestSeverity { get; set; }

        [JsonProperty("serviceMessage")]
        public ServiceMessage[] ServiceErrorMessage { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("codeType")]
        public string CodeType { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("httpCode")]
        public string HttpCode { get; set; }

        [JsonProperty("httpMessage")]
        public string HttpMessage { get; set; }

        [JsonProperty("moreInformation")]
        public string MoreInformation { get; set; }
    }
}
