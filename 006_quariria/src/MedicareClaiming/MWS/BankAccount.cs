/*
 * Maps EFT bank account name, account number and BSB code to the JSON fields accountName,
 * accountNumber and bsbCode.
 */
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class BankAccount
    {
        [JsonProperty("accountName")]
        public string BankAccountName { get; set; }
        [JsonProperty("accountNumber")]
        public string BankAccountNumber { get; set; }
        [JsonProperty("bsbCode")]
        public string BankBsbCode { get; set; }
    }
}
