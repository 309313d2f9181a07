using System.Net.Http;
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Derives from HttpResponseMessage, but its fields come only from the JSON body.
    /// </summary>
    public class PaymentInfo : System.Net.Http.HttpResponseMessage
    {
        /// <summary>
        /// Payment deposit amount
        /// </summary>
        [JsonProperty("depositAmount")]
        public string DepositAmount { get; set; }

        /// <summary>
        /// Bank account details.
        /// </summary>
        [JsonProperty("accountInfo")]
        public BankAccount BankAccount { get; set; }

        /// <summary>
        /// Payment reference number.
        /// </summary>
        [JsonProperty("paymentReference")]
        public string PaymentReference { get; set; }





    }
}
