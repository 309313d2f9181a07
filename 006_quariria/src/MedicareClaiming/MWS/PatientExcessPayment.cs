using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Excess and bonus amounts are kept as strings as received, so callers parse them if needed.
    /// </summary>
    public class PatientExcessPayment
    {
        /// <summary>
        /// The amount of excess charged by the provider claimed for the service delivered to the patient where the provider is non-assigned
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }

        /// <summary>
        /// The amount of excess payment amount in Dollars.
        /// </summary>
        [JsonProperty("amountDescription")]
        public string AmountDescription { get; set; }

        /// <summary>
        /// The amount of bonus payment amount in Dollars.
        /// </summary>
        [JsonProperty("bonusAmount")]
        public string BonusAmount { get; set; }
    }
}
