/*
 * Holds the JSON hospital patient record. It combines the identifier, admission weight, record id
 * and symptom date with the nested patient, alias and fund membership objects from BaseFunctions'
 * builders. AdmissionWeight is nullable, so it can be left unset.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class HospitalPatient
    {
        [JsonProperty("id")]
        public string Id { get; set; } //Required
        [JsonProperty("admissionWeight")]
        public int? AdmissionWeight { get; set; }
        [JsonProperty("medicalRecordId")]
        public string MedicalRecordId { get; set; }
        [JsonProperty("symptomAwarenessDate")]
        public string SymptomAwarenessDate { get; set; }
        [JsonProperty("patient")]
        public ClaimPatient Patient { get; set; }
        [JsonProperty("alsoKnownAs")]
        public AlsoKnownAs AlsoKnownAs { get; set; }
        [JsonProperty("fundMembership")]
        public HealthFund FundMembership { get; set; }//Required
        public HospitalPatient()
        {
        }
    }
}
