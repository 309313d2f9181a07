using quariria.HEXServices;
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// MWS Patient Claim Interactive Request Class
    /// </summary>
    public class PatientClaimInteractiveRequest : MWSRequestBase
    {
        /// <summary>
        /// Wrapped under "patientClaimInteractive" in the request body.
        /// </summary>
        [JsonProperty("patientClaimInteractive")]
        public PatientClaimInteractive PCIPatientClaimInteractive { get; set; }
    }
}
