using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AccApiStandIn;
using Newtonsoft.Json.Linq;
using quariria.acc;
using Xunit;

namespace quariria.Tests
{
    /// <summary>
    /// The run's certificates in the current user's stores and the stand-in claims service, for the
    /// whole class: AccApi keeps one HTTP client (with the client certificate it found first) per process.
    /// AccApi finds the certificate and its key in the store's files, as another process does: Mono reads
    /// the store again after a change and keeps no key of it in memory.
    /// </summary>
    public sealed class AccService : IDisposable
    {
        public AccService()
        {
            Certificates = new RunCertificates();
            // The certificates go into the stores before the server is built with them, and before
            // any AccApi call picks its client certificate.
            Certificates.Install();
            Server = new AccClaimsServer(FreePort(), "acc-key", Certificates);
        }

        public RunCertificates Certificates { get; }

        public AccClaimsServer Server { get; }

        public void Dispose()
        {
            // The server is stopped before the certificates it was given are removed.
            Server.Dispose();
            Certificates.Dispose();
        }

        internal static int FreePort()
        {
            // Port 0 makes the OS pick an unused port. The listener is stopped right away, so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class AccTests : IClassFixture<AccService>
    {
        private readonly AccApi _api = new AccApi();

        public AccTests(AccService service)
        {
            _api.SetApiSettings("ACC Claim API", "acc-key", service.Server.BaseUrl);
            _api.SetApiSettings("ACC Invoice API", "acc-key", service.Server.BaseUrl);
        }

        /// <summary>
        /// Builds a claim with fixed vendor, provider and patient. Only the accident date (written
        /// as yyyy-MM-dd) and the diagnosis code change between tests.
        /// </summary>
        private static string Claim(DateTime accidentDate, string readCode) => new JObject
        {
            ["vendorId"] = "V100",
            ["providerId"] = "P200",
            ["patient"] = new JObject { ["nhi"] = "ZZZ0016", ["name"] = "Jo Bloggs" },
            ["accidentDate"] = accidentDate.ToString("yyyy-MM-dd"),
            ["diagnoses"] = new JArray(new JObject { ["code"] = readCode, ["description"] = "Sprain of ankle" })
        }.ToString();

        [Fact]
        public async Task ClaimIsSubmittedThenItsStatusReadAndInvoiced()
        {
            // An accident three days back is within a year, so the server accepts the claim.
            string answer = await _api.SubmitClaimAsync(Claim(DateTime.Today.AddDays(-3), "S5710"));
            Assert.Equal("", _api.error);
            // The claim number from the submit answer is the key for both the summary and the
            // invoice.
            string claimNumber = (string)JObject.Parse(answer)["claimNumber"];

            string status = await _api.GetClaimSummary(claimNumber, "V100", "P200");
            Assert.Equal("Accepted", _api.GetStatusfromClaimJson(status));
            Assert.Equal("", _api.error);

            string invoice = await _api.SubmitInvoiceAsync(new JObject
            {
                ["vendorId"] = "V100",
                ["claimNumber"] = claimNumber,
                ["invoiceNumber"] = "INV-1",
                ["lines"] = new JArray(new JObject { ["code"] = "GP1", ["fee"] = 45.5 }, new JObject { ["code"] = "MS1", ["fee"] = 12 })
            }.ToString());
            Assert.Equal("", _api.error);
            Assert.Equal("Received", (string)JObject.Parse(invoice)["status"]);
            // The total is the sum of the line fees: 45.5 + 12 = 57.5.
            Assert.Equal(57.5m, (decimal)JObject.Parse(invoice)["total"]);
        }

        [Fact]
        public async Task ClaimWithoutRequiredFieldsGetsTheValidationAnswer()
        {
            var claim = JObject.Parse(Claim(DateTime.Today, "S5710"));
            claim.Remove("accidentDate");

            // On a validation failure the call returns "" and puts the server's reasons into
            // error, behind the prefix.
            Assert.Equal("", await _api.SubmitClaimAsync(claim.ToString()));
            Assert.StartsWith("ACC Validation error: ", _api.error);
            Assert.Contains("accidentDate is required", _api.error);
        }

        [Fact]
        public async Task DeclinedClaimHasNoCoverStatusButTheReason()
        {
            // Two years back is more than a year after the accident, so the claim is declined.
            string answer = await _api.SubmitClaimAsync(Claim(DateTime.Today.AddYears(-2), "S5710"));
            string status = await _api.GetClaimSummary((string)JObject.Parse(answer)["claimNumber"], "V100", "P200");

            // A declined claim gives no status, and its reason is moved into error.
            Assert.Equal("", _api.GetStatusfromClaimJson(status));
            Assert.Equal("The claim was lodged more than a year after the accident", _api.error);
        }
    }
}
