/*
 * Checks how the Medicare claiming senders build their JSON requests and read the answers, with no
 * web service or practice database present. A sender is made with no constructor run, holding just
 * the fields its request and answer methods read. Each built request is serialized and read back
 * as JSON, so the tests compare exact bodies. Each claim is first passed through
 * FixServiceTypeCodeValidation for the service whose rules it follows. Answers go either as text
 * to ResponseMessageHandle or, wrapped as an HTTP response with a status, to HandleResponse, and
 * the tests check the ResponseResult each one leaves.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quariria.helpers;
using quariria.MedicareClaiming.MWS;
using quariria.viewinterfaces;
using Xunit;

namespace quariria.Tests
{
    // The claiming web services and the practice database are not here: the senders' constructors
    // read the service address and the logging setting from the database, and each send reads
    // the access token there. So a sender is made as its constructor leaves it, without those
    // reads; the requests are built and the answers read through the senders' own methods, and
    // the body is written the way MedicareHttpClient.SendRequest writes it.
    public class MedicareClaimingTests
    {
        public MedicareClaimingTests()
        {
            // Each test gets a new instance, so the culture is set before every test and any
            // culture-dependent text the senders write is the same on every machine.
            CultureInfo.CurrentCulture = new CultureInfo("en-AU");
        }

        private static T Sender<T>(IDialog dialog = null, int? masterId = null) where T : ClaimingFunctions
        {
            var sender = (T)FormatterServices.GetUninitializedObject(typeof(T));
            const BindingFlags fields = BindingFlags.Instance | BindingFlags.NonPublic;
            // These are set on ClaimingFunctions itself, since GetField with these flags does not
            // find private fields through a derived type.
            typeof(ClaimingFunctions).GetField("Dialog", fields).SetValue(sender, dialog);
            typeof(ClaimingFunctions).GetField("MasterId", fields).SetValue(sender, masterId);
            // BaseFuncs is filled through its backing field with the default BaseFunctions, which
            // the request builders use for identities and cards.
            typeof(ClaimingFunctions).GetField("<BaseFuncs>k__BackingField", fields).SetValue(sender, new BaseFunctions.Default());
            // The result starts as failed with empty text, so the answer handlers have one to fill
            // in.
            sender.Result = new ResponseResult(false, "");
            return sender;
        }

        private static JObject Sent(MWSRequestBase request)
        {
            string body = JsonConvert.SerializeObject(request, Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            // DateParseHandling.None keeps date strings as plain text, so they compare exactly
            // with the expected strings.
            using (var reader = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        private static HttpResponseMessage Answer(HttpStatusCode status, string json)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(json) };
        }

        private class NoDialog : IDialog
        {
            public string Asked;
            public void OK(string message, string title) { }
            public bool OKCancel(string message, string title) => false;
            /// <summary>
            /// Keeps the question it was asked and answers no; every other prompt does nothing or
            /// returns false or the default.
            /// </summary>
            public bool YesNo(string message, string title) { Asked = message; return false; }
            public Response YesNoCancel(string message, string title) => default(Response);
            public bool Error(string message, string title) => false;
            public void Warning(string message, string title) { }
        }

        [Fact]
        public void PatientVerificationRequest()
        {
            var pv = Sender<PatientVerification>();
            // The inputs are untidy on purpose: the body carries trimmed names, the card number
            // without dashes, "p" from the other name, "1" for "M" and the fund code in upper case
            // cut to three letters.
            var request = pv.GetPatientVerificationRequest("OPV", new DateTime(2024, 3, 5), " John ", "Smith ", "M", new DateTime(1980, 1, 2), "paul",
                "2953-70153-1", "1", "HF123", "abcdef", null, null, "");

            JObject body = Sent(request);
            Assert.Equal("OPV", (string)body["typeCode"]);
            Assert.Equal("2024-03-05", (string)body["dateOfService"]);
            JToken patient = body["patient"];
            Assert.Equal(JObject.Parse(@"{""secondInitial"":""p"",""sex"":""1"",""givenName"":""John"",""familyName"":""Smith"",""dateOfBirth"":""1980-01-02""}"), patient["identity"], JToken.EqualityComparer);
            Assert.Equal(JObject.Parse(@"{""memberNumber"":""2953701531"",""memberRefNumber"":""1""}"), patient["medicare"], JToken.EqualityComparer);
            Assert.Equal(JObject.Parse(@"{""memberNumber"":""HF123"",""organisation"":""ABC""}"), patient["healthFund"], JToken.EqualityComparer);
            // No known-as names: the block is left out.
            Assert.Null(patient["alsoKnownAs"]);

            // The card check sends no fund, the fund check no card.
            Assert.Null(Sent(pv.GetPatientVerificationRequest("PVM", null, "John", "Smith", "f", null, null, "2953701531", "1", "HF123", "abc", null, null, null))["patient"]["healthFund"]);
            Assert.Null(Sent(pv.GetPatientVerificationRequest("PVF", null, "John", "Smith", "f", null, null, "2953701531", "1", "HF123", "abc", null, null, null))["patient"]["medicare"]);
        }

        private static PatientClaimInteractiveRequest PciRequest()
        {
            return new PatientClaimInteractiveRequest
            {
                PCIPatientClaimInteractive = new PatientClaimInteractive("Smith", "John", new DateTime(1980, 1, 2), "2953-70153-1", "1", "0412345678")
                {
                    AccountPaidInd = "N",
                    AccountReferenceId = "P00123",
                    SubmissionAuthorityInd = "Y",
                    Referral = new MWSReferral { TypeCode = "S", IssueDate = "2024-01-01" },
                    ServiceProvider = new MWSProvider { ProviderNumber = "2447781L", ProviderId = 4 },
                    MedicalEvents = new[] {
                        new MedicalEvent { Id = "01", MedicalEventDate = "2024-03-05", TransactionId = 77, Services = new[] {
                            new Service { Id = "0001", ItemNumber = "23", ChargeAmount = MWSHelper.GetMWSAmount(45.5m), PatientContribAmount = MWSHelper.GetMWSAmount(0m), SelfDeemedCode = "SD", DebitItemId = 9 } } } }
                }
            };
        }

        [Fact]
        public void PatientClaimInteractiveRequest()
        {
            var request = PciRequest();
            // Run for the general service, whose rules strip the referral and the self-deemed
            // code.
            Sender<PCIClaim>().FixServiceTypeCodeValidation(request, MWSUrl.PCIG);

            JToken claim = Sent(request)["patientClaimInteractive"];
            // The properties must come out in this order, so the body's layout is checked along
            // with its values.
            Assert.Equal(new[] { "accountPaidInd", "accountReferenceId", "submissionAuthorityInd", "patient", "claimant", "medicalEvent", "serviceProvider" },
                ((JObject)claim).Properties().Select(p => p.Name));
            Assert.Equal("2953701531", (string)claim["patient"]["medicare"]["memberNumber"]);
            Assert.Equal("1980-01-02", (string)claim["claimant"]["identity"]["dateOfBirth"]);
            Assert.Equal("0412345678", (string)claim["claimant"]["contactDetails"]["phoneNumber"]);
            Assert.Equal(JObject.Parse(@"{""providerNumber"":""2447781L""}"), claim["serviceProvider"], JToken.EqualityComparer);
            JToken medicalEvent = claim["medicalEvent"][0];
            // The transaction id is kept in the object but not written to the body.
            Assert.Null(medicalEvent["transactionId"]);
            // Amounts in cents; a general claim drops the referral and the self-deemed code.
            Assert.Equal(JObject.Parse(@"{""id"":""0001"",""chargeAmount"":""4550"",""itemNumber"":""23""}"), medicalEvent["service"][0], JToken.EqualityComparer);
        }

        private static BulkBillStoreForwardRequest BulkBillRequest(string serviceType, params (MWSReferral referral, string overrideCode, string selfDeemed)[] events)
        {
            // The location id starts the request's id, which is checked below.
            var request = new BulkBillStoreForwardRequest("LOC00001");
            request.BulkBillStoreForwardClaim.ServiceTypeCode = serviceType;
            request.BulkBillStoreForwardClaim.ServiceProvider = new MWSProvider { ProviderNumber = "2447781L" };
            request.BulkBillStoreForwardClaim.MedicalEvents = events.Select((e, i) => new MedicalEvent
            {
                Id = "0" + (i + 1),
                MedicalEventDate = "2024-03-05",
                Referral = e.referral,
                ReferralOverrideCode = e.overrideCode,
                Patient = new BaseFunctions.Default().GetClaimPatient(new BaseFunctions.Default().GetIdentity("Ann", "Lee", "F", new DateTime(1990, 6, 1)),
                    new BaseFunctions.Default().GetMedicare("2953-70153-1", "2")),
                Services = new[] { new Service { Id = "0001", ItemNumber = "23", ChargeAmount = MWSHelper.GetMWSAmount(39.1m), SelfDeemedCode = e.selfDeemed } }
            }).ToArray();
            return request;
        }

        [Fact]
        public void BulkBillClaimRequest()
        {
            var request = BulkBillRequest("O", (new MWSReferral { TypeCode = "S" }, "L", "SD"));
            // The location id and 16 hex digits: the correlation id, not sent in the body.
            Assert.Matches("^LOC00001[0-9a-f]{16}$", request.Id);
            // Run for the general bulk-bill service looked up by its code, which drops the
            // referral, the override and the self-deemed code shown in the expected body.
            Sender<BBSClaim>().FixServiceTypeCodeValidation(request, MWSUrl.GetByCode("BBGW"));

            JObject body = Sent(request);
            Assert.Equal(new[] { "claim" }, body.Properties().Select(p => p.Name));
            Assert.Equal(JObject.Parse(@"{""serviceTypeCode"":""O"",""medicalEvent"":[{""id"":""01"",""medicalEventDate"":""2024-03-05"",
                ""patient"":{""identity"":{""sex"":""2"",""givenName"":""Ann"",""familyName"":""Lee"",""dateOfBirth"":""1990-06-01""},""medicare"":{""memberRefNumber"":""2"",""memberNumber"":""2953701531""}},
                ""service"":[{""id"":""0001"",""chargeAmount"":""3910"",""itemNumber"":""23""}]}],""serviceProvider"":{""providerNumber"":""2447781L""}}"),
                body["claim"], JToken.EqualityComparer);
        }

        [Fact]
        public void ServiceTypeRules()
        {
            // Specialist: a self-deemed code is kept and asks for no override; without one, and
            // without a referral, the override is "N".
            var pci = PciRequest();
            pci.PCIPatientClaimInteractive.Referral = null;
            Sender<PCIClaim>().FixServiceTypeCodeValidation(pci, MWSUrl.PCIS);
            Assert.Equal("SD", pci.PCIPatientClaimInteractive.MedicalEvents[0].Services[0].SelfDeemedCode);
            Assert.Null(pci.PCIPatientClaimInteractive.ReferralOverrideCode);
            pci.PCIPatientClaimInteractive.MedicalEvents[0].Services[0].SelfDeemedCode = null;
            Sender<PCIClaim>().FixServiceTypeCodeValidation(pci, MWSUrl.PCIS);
            Assert.Equal("N", pci.PCIPatientClaimInteractive.ReferralOverrideCode);

            // Pathology: an override drops the self-deemed code and is replaced by "N".
            pci = PciRequest();
            pci.PCIPatientClaimInteractive.ReferralOverrideCode = "L";
            Sender<PCIClaim>().FixServiceTypeCodeValidation(pci, MWSUrl.PCIP);
            Assert.Null(pci.PCIPatientClaimInteractive.MedicalEvents[0].Services[0].SelfDeemedCode);
            Assert.Equal("N", pci.PCIPatientClaimInteractive.ReferralOverrideCode);

            // Bulk-bill specialist: an override drops the self-deemed code; a self-deemed event
            // loses its override, and the events after it keep theirs.
            var bbs = BulkBillRequest("S", (null, "L", "SS"), (null, null, null), (null, null, "SD"), (null, "L", null));
            Sender<BBSClaim>().FixServiceTypeCodeValidation(bbs, MWSUrl.BBS);
            MedicalEvent[] events = bbs.BulkBillStoreForwardClaim.MedicalEvents;
            // The first event had both an override and SS, so SS goes and its L stays; the second
            // had neither and gets N; the third keeps SD with no override; the fourth keeps its L.
            Assert.Equal(new[] { null, null, "SD", null }, events.Select(e => e.Services[0].SelfDeemedCode));
            Assert.Equal(new[] { "L", "N", null, "L" }, events.Select(e => e.ReferralOverrideCode));

            // DVA specialist: only the self-deemed event goes without an override.
            var dva = new AlliedHealthClaimRequest("LOC00001") { VAAClaim = new VAAClaim { MedicalEvents = BulkBillRequest("S", (null, null, "SD"), (null, null, null)).BulkBillStoreForwardClaim.MedicalEvents } };
            Sender<DVAAssistClaim>().FixServiceTypeCodeValidation(dva, MWSUrl.DVAS);
            Assert.Equal(new[] { null, "N" }, dva.VAAClaim.MedicalEvents.Select(e => e.ReferralOverrideCode));
        }

        [Fact]
        public void ServiceUrlsByCode()
        {
            Assert.Same(MWSUrl.OPV, MWSUrl.GetByCode("OPVW"));
            Assert.Same(MWSUrl.IHCPR, MWSUrl.GetByCode("IHCW"));
            Assert.Same(MWSUrl.RTV, MWSUrl.GetByCode("RTVW"));
            // A code and its service map both ways: GetByCode finds the same instance, and
            // GetServiceCode gives the code back.
            Assert.Equal("/mcp/eclipseremittanceadvice/retrievereport/v1", MWSUrl.GetByCode("RTVW").EndPoint);
            Assert.Equal("RTVW", MWSUrl.GetServiceCode(MWSUrl.RTV));
            // An eligibility check's code is its claim type with "W".
            Assert.Same(MWSUrl.ECM, MWSUrl.GetByCode("ECM" + "W"));
            // An empty code is not in the lookup, so callers must pass a known code or catch
            // KeyNotFoundException.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => MWSUrl.GetByCode(""));
        }

        [Fact]
        public void PatientVerificationAnswer()
        {
            var dialog = new NoDialog();
            // The dialog and master id let the handler ask whether to change patient details; the
            // answer is no, which leaves the message "Not Updated".
            var pv = Sender<PatientVerification>(dialog, 12);
            ResponseResult result = pv.ResponseMessageHandle(@"{""medicareStatus"":{""status"":{""code"":""0"",""text"":""Patient is eligible""},
                ""currentMembership"":{""memberNumber"":""2953701541"",""memberRefNumber"":""2""}},
                ""healthFundStatus"":{""status"":{""code"":""9633"",""text"":""Not a member""},""processDate"":""2024-03-05""}}");

            // The fund's failure decides; both statuses and the card the service holds are shown.
            Assert.False(result.Success);
            // The card number the service returned, which differs from the one held, is shown
            // after both statuses.
            Assert.Equal(string.Join(Environment.NewLine, "Medicare Status: 0 - Patient is eligible", "", "Health Fund Status: 9633 - Not a member",
                "Health Fund ProcessDate: 2024-03-05", "", "Medicare card No : 2953701541", "Medicare card ref No : 2"), result.ErrorText);
            Assert.EndsWith("Do you wish to change patient details?", dialog.Asked);
            Assert.Equal("Not Updated", result.AnyMessage);

            // With only a successful card status there is no question, and the status line becomes
            // the message.
            result = Sender<PatientVerification>().ResponseMessageHandle(@"{""medicareStatus"":{""status"":{""code"":""0"",""text"":""Patient is eligible""}}}");
            Assert.True(result.Success);
            Assert.Equal("Medicare Status: 0 - Patient is eligible", result.AnyMessage);
        }

        [Fact]
        public void ConcessionVerificationAnswer()
        {
            // The card is fine but there is no concession: the check fails on the concession.
            ResponseResult result = Sender<OnlineConcessionVerification>().ResponseMessageHandle(@"{""medicareStatus"":{""status"":{""code"":""0"",""text"":""Patient is eligible""}},
                ""concessionStatus"":{""status"":{""code"":""9651"",""text"":""No concession entitlement""}}}");
            Assert.False(result.Success);
            Assert.Equal("Concession Status: 9651 - No concession entitlement", result.ErrorText);
            Assert.Equal("Medicare Status: 0 - Patient is eligible", result.AnyMessage);
        }

        [Fact]
        public void PatientClaimAnswer()
        {
            var pci = Sender<PCIClaim>();
            // Puts the sent request in place, so the answer is read against the claim it belongs
            // to.
            typeof(PCIClaim).GetField("_request", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pci, PciRequest());
            string json = @"{""status"":""MEDICARE_PENDABLE"",""claimAssessment"":{""claimId"":""A1234@"",
                ""patient"":{""currentMembership"":{""memberNumber"":""2953701541"",""memberRefNumber"":""1""}},
                ""error"":{""code"":""9202"",""text"":""Invalid value""},
                ""medicalEvent"":[{""id"":""01"",""service"":[{""id"":""0001"",""itemNumber"":""23"",""assessmentCode"":""160""},{""id"":""0002"",""itemNumber"":""36""}]}]}}";

            // The summary is built, then the lodgement is recorded in the practice database,
            // which is not here.
            Assert.Throws<InvalidOperationException>(() => pci.ResponseMessageHandle(json));
            // The summary lists only the service that has an assessment code; the second service
            // is left out.
            Assert.Equal(string.Join(Environment.NewLine, "Claim Status: MEDICARE_PENDABLE", "Claim Assessment Status: 9202 - Invalid value",
                "Patient Medicare Number: 2953701541", "Patient Medicare RefNumber: 1",
                "Service Item Number: 23", "Assessment Code: 160 - Maximum number of services for this item already paid", "",
                "The claim has been marked as Pendable, adjustments may need to be made to the invoice to be accepted by Medicare."), pci.Result.ErrorText);
            // The whole raw answer is kept as the message next to the summary in ErrorText.
            Assert.Equal(json, pci.Result.AnyMessage);
            Assert.False(pci.Result.Success);
        }

        [Fact]
        public async System.Threading.Tasks.Task BulkBillAndReportAnswers()
        {
            // A bulk-bill claim that is not a SUCCESS hands back the answer as the error.
            const string refused = @"{""claimId"":""B1234@"",""status"":""REJECTED""}";
            ResponseResult result = Sender<BBSClaim>().ResponseMessageHandle(refused);
            Assert.False(result.Success);
            Assert.Equal(refused, result.ErrorText);

            // A report is handed back as it came.
            result = await Sender<STSReport>().HandleResponse(Answer(HttpStatusCode.OK, @"{""status"":""SUCCESS""}"));
            Assert.True(result.Success);
            Assert.Equal(@"{""status"":""SUCCESS""}", result.AnyMessage);
            var report = Sender<BulkBillReport>().GetBulkBillReportRequest("2447781L", "T1", " ", new DateTime(2024, 3, 5));
            // Only the provider number and the date reach the body; the other two arguments add
            // nothing to it.
            Assert.Equal(JObject.Parse(@"{""payeeProvider"":{""providerNumber"":""2447781L""},""lodgementDate"":""2024-03-05""}"), Sent(report), JToken.EqualityComparer);
        }

        [Fact]
        public async System.Threading.Tasks.Task ErrorBody()
        {
            const string body = @"{""highestSeverity"":""Error"",""serviceMessage"":[
                {""code"":""9202"",""severity"":""Error"",""reason"":""Invalid value. Error located in Medical Event 02, Service 01.""},
                {""code"":""3001"",""severity"":""Warning"",""reason"":""Check the date""}]}";
            ResponseResult result = await Sender<PatientVerification>().HandleResponse(Answer(HttpStatusCode.BadRequest, body));
            Assert.False(result.Success);
            // Each service message gives its code, reason and severity, with a blank line between
            // messages, after the status line and the highest severity.
            Assert.Equal(string.Join(Environment.NewLine, "Status: 400 Bad Request", "HighestSeverity:Error",
                "Code: 9202", "Reason: Invalid value. Error located in Medical Event 02, Service 01.", "Severity: Error", "",
                "Code: 3001", "Reason: Check the date", "Severity: Warning"), result.ErrorText);

            result = await Sender<PatientVerification>().HandleResponse(Answer(HttpStatusCode.InternalServerError, @"{""httpCode"":""500"",""httpMessage"":""Internal Server Error""}"));
            // A server error adds a line asking to contact Medicare directly, then the status,
            // code and message from its body.
            Assert.Equal(string.Join(Environment.NewLine, "Contact Medicare directly for support", "Status: 500 Internal Server Error",
                "HttpCode: 500", "HttpMessage: Internal Server Error"), result.ErrorText);

            // A bulk-bill claim's error names the patient of the medical event it points at.
            var bbs = Sender<BBSClaim>();
            // Two events share one patient, so a message that points at event 02 can still be tied
            // to a patient through the stored request.
            typeof(BBSClaim).GetField("_request", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bbs, BulkBillRequest("O", (null, null, null), (null, null, null)));
            result = await bbs.HandleResponse(Answer(HttpStatusCode.BadRequest, body));
            Assert.StartsWith(string.Join(Environment.NewLine, "HighestSeverity:Error", "", "Patient Details: Lee Ann DOB: 1990-06-01 Date of Invoice: 2024-03-05", "",
                "Code: 9202"), result.ErrorText);
            // For a bulk-bill claim the status line moves to the end, after the patient details
            // and messages.
            Assert.EndsWith("Status: 400 Bad Request", result.ErrorText);
        }
    }
}
