/*
 * Morbidity details for an episode not coded by DRG: ansnap and casemix classification strings, an
 * impairment code, and the modes by which the inpatient episode started and ended.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class NonDRGMorbiditySegment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("ansnapClass")]
        public string AnsnapClass { get; set; }

        [JsonProperty("ansnapId")]
        public string AnsnapId { get; set; }

        [JsonProperty("ansnapVersion")]
        public string AnsnapVersion { get; set; }

        [JsonProperty("arocImpairmentCode")]
        public string ArocImpairmentCode { get; set; }

        [JsonProperty("casemixCode")]
        public string CasemixCode { get; set; }

        [JsonProperty("casemixCodeTypeCode")]
        public string CasemixCodeTypeCode { get; set; }

        [JsonProperty("modeOfEpisodeEndInpatient")]
        public string ModeOfEpisodeEndInpatient { get; set; }

        [JsonProperty("modeOfEpisodeStartInpatient")]
        public string ModeOfEpisodeStartInpatient { get; set; }

        /// <summary>
        /// Admission and discharge FIM scores are separate FimScore arrays, and each is null when
        /// its key is absent.
        /// </summary>
        [JsonProperty("admissionFimScore")]
        public FimScore[] AdmissionFimScore { get; set; }

        [JsonProperty("dischargeFimScore")]
        public FimScore[] DischargeFimScore { get; set; }
    }
}
