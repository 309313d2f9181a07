using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Co-payment figures are kept as strings as received, with no parsing into numbers.
    /// </summary>
    public class PatientCoPayment
    {
        /// <summary>
        /// Co-Payment for Patient.
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }

        /// <summary>
        /// Value whether patient paid co-payment value successfully.
        /// </summary>
        [JsonProperty("amountDescription")]
        public string AmountDescription { get; set; }

        /// <summary>
        /// Days remaining to pay co payment as non assignment (MEA)
        /// </summary>
        [JsonProperty("daysRemaining")]
        public string DaysRemaining { get; set; }
    }
}
