/*
 * Defines the JSON shapes exchanged with the MWS endpoints for claiming and veteran verification,
 * plus two ClaimingFunctions subclasses that send requests. Newtonsoft.Json uses the JsonProperty
 * attributes to set names on the wire, and JsonIgnore members hold local bookkeeping that is never
 * serialized. STSReport posts a StatusReportRequest to the STS address and returns the reply body
 * as raw text. VeteranVerification builds a VeteranVerificationRequest from patient details and
 * posts it to the OVV address, keyed by the veteran number. It then reads the
 * VeteranVerificationResponse, compares the returned details with the card type it was built with,
 * and asks through its dialog whether to update the patient.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quariria.helpers;
using quariria.viewinterfaces;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// One service line of a claim as sent to MWS. Most values travel as strings, including money
    /// amounts such as chargeAmount, while distance, quantity and rate are nullable integers.
    /// </summary>
    public class Service
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("accessionDateTime")] public string? AccessionDateTime { get; set; }
        [JsonProperty("aftercareOverrideInd")] public string? AftercareOverrideInd { get; set; }
        [JsonProperty("chargeAmount")] public string? ChargeAmount { get; set; }
        [JsonProperty("collectionDateTime")] public string? CollectionDateTime { get; set; }
        [JsonProperty("duplicateServiceOverrideInd")] public string? DuplicateServiceOverrideInd { get; set; }
        [JsonProperty("fieldQuantity")] public string? FieldQuantity { get; set; }
        [JsonProperty("facilityId")] public string? FacilityId { get; set; }
        [JsonProperty("itemNumber")] public string? ItemNumber { get; set; }
        [JsonProperty("hospitalInd")] public string? HospitalInd { get; set; }
        [JsonProperty("lspNumber")] public string? LspNumber { get; set; }
        [JsonProperty("multipleProcedureOverrideInd")] public string? MultipleProcedureOverrideInd { get; set; }
        [JsonProperty("numberOfPatientsSeen")] public string? NumberOfPatientsSeen { get; set; }
        [JsonProperty("patientContribAmount")] public string? PatientContribAmount { get; set; }
        [JsonProperty("restrictiveOverrideCode")] public string? RestrictiveOverrideCode { get; set; }
        [JsonProperty("rule3ExemptInd")] public string? Rule3ExemptInd { get; set; }
        [JsonProperty("s4b3ExemptInd")] public string? S4b3ExemptInd { get; set; }
        [JsonProperty("scpId")] public string? ScpId { get; set; }
        [JsonProperty("selfDeemedCode")] public string? SelfDeemedCode { get; set; }
        [JsonProperty("text")] public string? Text { get; set; }
        [JsonProperty("timeDuration")] public string? TimeDuration { get; set; }
        [JsonProperty("dateOfService")] public string? DateOfService { get; set; }
        [JsonProperty("timeOfService")] public string? TimeOfService { get; set; }
        /// <summary>
        /// Written as a JSON number, as are serviceQuantity and serviceRate, unlike the
        /// string-typed fields around them.
        /// </summary>
        [JsonProperty("distanceKilometres")] public int? DistanceKilometres { get; set; }
        [JsonProperty("opticalScriptCode")] public string? OpticalScriptCode { get; set; }
        [JsonProperty("accountReferenceNumber")] public string? AccountReferenceNumber { get; set; }
        [JsonProperty("secondDeviceInd")] public string? SecondDeviceInd { get; set; }
        [JsonProperty("restrictionOverrideInd")] public string? RestrictionOverrideInd { get; set; }
        [JsonProperty("serviceCode")] public string? ServiceCode { get; set; }
        [JsonProperty("serviceCodeTypeCode")] public string? ServiceCodeTypeCode { get; set; }
        [JsonProperty("serviceQuantity")] public int? ServiceQuantity { get; set; }
        [JsonProperty("serviceRate")] public int? ServiceRate { get; set; }
        [JsonProperty("timeDependantOverrideInd")] public string? TimeDependantOverrideInd { get; set; }

        /// <summary>
        /// Both members below are JsonIgnore, so they stay with the object for local use and are
        /// never written into or read from the request body.
        /// </summary>
        [JsonIgnore] public int? DebitItemId { get; set; }
        [JsonIgnore] public string? Description { get; set; }

    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// One message attached to a service, with a code, a reason and a severity, all kept as text.
    /// </summary>
    public class ServiceMessage
    {   
         [JsonProperty("code")] public string? Code { get; set; }
        [JsonProperty("reason")] public string? Reason { get; set; }
        [JsonProperty("severity")] public string? Severity { get; set; }
    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Code and text pair. VeteranVerification treats code "0" as success and shows both parts as
    /// "code - text".
    /// </summary>
    public class Status
    {
        [JsonProperty("code")] public string? Code { get; set; }
        [JsonProperty("text")] public string? Text { get; set; }
        
    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Body of the status report request that STSReport.SendStatusReportRequest posts.
    /// </summary>
    public class StatusReportRequest : MWSRequestBase
    {
        [JsonProperty("associateName")] public string? AssociateName { get; set; }
        [JsonProperty("fromDateTime")] public string? FromDateTime { get; set; }
        [JsonProperty("toDateTime")] public string? ToDateTime { get; set; }
        [JsonProperty("reportStatus")] public string? ReportStatus { get; set; }
        [JsonProperty("requestTransmissionType")] public string? RequestTransmissionType { get; set; }
        /// <summary>
        /// An array property mapped to the singular JSON name transactionId, so several ids go out
        /// under one key as a JSON array.
        /// </summary>
        [JsonProperty("transactionId")] public string[]? TransactionIds { get; set; }

    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Shape of the status report reply, with one TransactionStatus entry per transaction.
    /// STSReport does not deserialize into it and returns the raw JSON instead.
    /// </summary>
    public class StatusReportResponse : MWSRequestBase
    {
        [JsonProperty("status")] public string? Status { get; set; }
        [JsonProperty("transactionStatus")] public TransactionStatus[]? TransactionStatus { get; set; }

    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Sends status report requests. It is built with no master id and no dialog, so nothing in it
    /// prompts the user.
    /// </summary>
    internal class STSReport : ClaimingFunctions
    {
        public STSReport():base(null, null)
        {
        }

        /// <summary>
        /// Posts the request to MWSUrl.STS with a null subject id, then lets HandleResponse turn
        /// the HTTP reply into a ResponseResult. ConfigureAwait(false) lets both continuations run
        /// off the caller's synchronization context.
        /// </summary>
        public async Task<ResponseResult> SendStatusReportRequest(StatusReportRequest request)
        {
            var mwsUrl = MWSUrl.STS;
            var responseMessage = await SendRequest(HttpMethod.Post, null, mwsUrl, request).ConfigureAwait(false);
            return await HandleResponse(responseMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts any reply body as success and stores the unparsed JSON in AnyMessage. Reading
        /// it, for example as a StatusReportResponse, is left to the caller.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            Result.AnyMessage = responseJson;
            Result.Success = true;
            return Result;
        }
    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// One row of a status report reply. It identifies a transaction by id and reference, with its
    /// lodgement time and its process and report status.
    /// </summary>
    public class TransactionStatus : MWSRequestBase
    {
        [JsonProperty("associateName")] public string? AssociateName { get; set; }
        [JsonProperty("lodgementDateTime")] public string? LodgementDateTime { get; set; }
        [JsonProperty("processStatus")] public string? ProcessStatus { get; set; }
        [JsonProperty("reference")] public string? Reference { get; set; }
        [JsonProperty("reportStatus")] public string? ReportStatus { get; set; }
        [JsonProperty("requestTransmissionType")] public string? RequestTransmissionType { get; set; }
        [JsonProperty("transactionId")] public string? TransactionId { get; set; }

    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// A veteran claim grouping medical events with the service and payee providers.
    /// serviceTypeCode and hospitalInd sit at claim level, not per event.
    /// </summary>
    public class VAAClaim
    {
        [JsonProperty("serviceTypeCode")] public string? ServiceTypeCode { get; set; }
        [JsonProperty("hospitalInd")] public string? HospitalInd { get; set; }
        [JsonProperty("medicalEvent")] public MedicalEvent[]? MedicalEvents { get; set; }
        [JsonProperty("serviceProvider")] public MWSProvider? ServiceProvider { get; set; }
        [JsonProperty("payeeProvider")] public MWSProvider? PayeeProvider { get; set; }


    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Veteran number plus an optional entitlement code. VeteranVerification maps the code to a
    /// card type name.
    /// </summary>
    public class VeteranMembership
    {
        [JsonProperty("veteranNumber")] public string VeteranNumber { get; set; }
        [JsonProperty("entitlementCode")] public string? EntitlementCode { get; set; }

        /// <summary>
        /// The entitlement code defaults to null, which is how GetVeteranPatient builds it, so
        /// outgoing verification requests carry only the veteran number.
        /// </summary>
        public VeteranMembership(string veteranNumber, string? entitlemenCode = null)
        {
            this.VeteranNumber = veteranNumber;
            this.EntitlementCode = entitlemenCode;
        }
    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Content of the veteranStatus reply element: the membership and identity on record, and a
    /// status with code and text.
    /// </summary>
    public class VeteranMembershipStatus
    {
        [JsonProperty("currentMembership")] public VeteranMembership CurrentMembership { get; set; }
        [JsonProperty("currentMember")] public Identity? CurrentMember { get; set; }
        [JsonProperty("status")] public Status? Status { get; set; }
    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Patient block of a veteran verification request. The address is null when locality or
    /// postcode was missing.
    /// </summary>
    public class VeteranPatient
    {
        [JsonProperty("identity")] public Identity Identity { get; set; }
        [JsonProperty("residentialAddress")] public ResidentialAddress? ResidentialAddress { get; set; }
        [JsonProperty("veteranMembership")] public VeteranMembership VeteranMembership { get; set; }
        public VeteranPatient(Identity identity,ResidentialAddress address,VeteranMembership veteranMembership)
        {
            Identity = identity;
            ResidentialAddress = address;
            VeteranMembership = veteranMembership;
        }
    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Verifies a veteran through the OVV service. When the reply carries details, or a card type
    /// that differs from the expected one, it asks the user through Dialog whether to copy them
    /// onto the patient.
    /// </summary>
    internal class VeteranVerification : ClaimingFunctions
    {
        /// <summary>
        /// Expected card type name, compared with MatchDVACardType output using ordinal,
        /// case-sensitive equality. It must use the same spellings, such as "Gold" or "White".
        /// </summary>
        private string DVACardType;
        /// <summary>
        /// masterid and dialog go to the base class; dvaCardColor becomes the expected card type
        /// compared against the reply.
        /// </summary>
        public VeteranVerification(int? masterid, IDialog? dialog, string dvaCardColor) : base(masterid, dialog)
        {
            DVACardType = dvaCardColor;
        }

        /// <summary>
        /// Passes only when the base checks pass and Payload is null or empty.
        /// </summary>
        internal override bool Validate() => base.Validate() && string.IsNullOrEmpty(Payload);

        /// <summary>
        /// Wraps the VeteranPatient built by GetVeteranPatient in a new request.
        /// </summary>
        public VeteranVerificationRequest GetVeteranVerificationRequest(string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string locality, string postcode, string veteranNumber, string entitlementCode) => new VeteranVerificationRequest(GetVeteranPatient(givenName,familyName,sex,birthdate,middleName,locality,postcode,veteranNumber));

        /// <summary>
        /// Adds a residential address only when locality and postcode are both non-empty, trimming
        /// each; otherwise the address is null. veteranNumber must not be null, because Trim is
        /// called on it. Building the identity is delegated to BaseFuncs.GetIdentity.
        /// </summary>
        private VeteranPatient GetVeteranPatient(string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string locality,string postcode,string veteranNumber)
        {
            var residentialAddress = !string.IsNullOrEmpty(locality) && !string.IsNullOrEmpty(postcode) ? new ResidentialAddress(locality.Trim(), postcode.Trim()) : default;
            return new VeteranPatient(BaseFuncs.GetIdentity(givenName, familyName, sex, birthdate, middleName), residentialAddress, new VeteranMembership(veteranNumber.Trim()));
        }

        /// <summary>
        /// Passes the request's veteran number as the subject id to SendRequest, so Patient must be
        /// set. ConfigureAwait(true) and the following plain await keep both continuations on the
        /// captured context, unlike STSReport.
        /// </summary>
        public async Task<ResponseResult> SendOVVRequest(VeteranVerificationRequest ovvRequest)
        {
            var mwsUrl = MWSUrl.OVV;
            var dhs_subjectId = ovvRequest.Patient!.VeteranMembership.VeteranNumber;
            
            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, mwsUrl, ovvRequest).ConfigureAwait(true));
        }

        /// <summary>
        /// Reads the verification reply and sets Success from the status code. It then collects any
        /// returned names, number and mapped card type so the user can confirm an update.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            var response = JsonConvert.DeserializeObject<VeteranVerificationResponse>(responseJson);
            var error = new StringBuilder("");
            string entitlementCode = "", veteranNumber = "", givenName = "", familyName = "";
            // A body that deserializes to null, such as the JSON literal null, raises an exception
            // instead of returning a result.
            if (response == null) throw new Exception("PatientVerificationResponse is Null");

            if (response.VeteranStatus != null)
            {
                // Status is judged only when both code and text are present. Otherwise Success
                // keeps whatever value Result already held.
                if (!string.IsNullOrWhiteSpace(response.VeteranStatus.Status?.Code) && !string.IsNullOrWhiteSpace(response.VeteranStatus.Status?.Text))
                {
                    // Example: code "0" with text "OK" gives Success true and AnyMessage "Veteran
                    // Status: 0 - OK". Code "1" gives Success false, and the same line goes into
                    // the error buffer instead.
                    Result.Success = !string.IsNullOrWhiteSpace(response.VeteranStatus.Status.Code) && response.VeteranStatus.Status.Code == "0";
                    var statusMessage = "Veteran Status: " + response.VeteranStatus.Status.Code + " - " + response.VeteranStatus.Status.Text;
                    if (Result.Success)
                        Result.AnyMessage = statusMessage;
                    else
                        error.AppendLine(statusMessage);
                }

                // Missing membership or member parts become empty strings, so the checks below
                // treat them as blank.
                veteranNumber = response.VeteranStatus.CurrentMembership?.VeteranNumber ?? "";
                entitlementCode = response.VeteranStatus.CurrentMembership?.EntitlementCode ?? "";
                givenName = response.VeteranStatus.CurrentMember?.GivenName ?? "";
                familyName = response.VeteranStatus.CurrentMember?.FamilyName ?? "";
            }

            // At this point ErrorText holds only the status error. It is replaced below whenever
            // the details block runs.
            Result.ErrorText = error.ToString().Trim();



            // The prompt runs when any name or number came back, or when the mapped card type
            // differs from the expected one. Example: entitlement "PTEC" maps to "Gold", so with
            // DVACardType "White" the line "DVA card type : Gold" is added. An empty or unknown
            // code maps to "", which also differs from any non-empty expected type.
            if ((!string.IsNullOrWhiteSpace(givenName) || !string.IsNullOrWhiteSpace(familyName) || !string.IsNullOrWhiteSpace(veteranNumber)) || MatchDVACardType(entitlementCode) != DVACardType)
            {
                // The buffer may already hold the failed status line. The details follow it after
                // a blank line and appear in the same dialog.
                error.AppendLine();
                if (!string.IsNullOrWhiteSpace(givenName)) error.AppendLine("First name : " + givenName);
                if (!string.IsNullOrWhiteSpace(familyName)) error.AppendLine("Family name : " + familyName);
                if (!string.IsNullOrWhiteSpace(veteranNumber)) error.AppendLine("DVA card No : " + veteranNumber);
                if (MatchDVACardType(entitlementCode) != DVACardType) error.AppendLine("DVA card type : " + MatchDVACardType(entitlementCode));

                // Snapshot of the status line and details, taken before the question is appended.
                // It becomes ErrorText whichever answer the user gives.
                var response_part = error.ToString().Trim();

                error.AppendLine();
                error.AppendLine("Do you wish to change patient details?");

                // Trim drops the leading blank line when there was no status error.
                if (Dialog.YesNo(error.ToString().Trim(), "Update patient details"))
                {
                    // Passes family name, given name, two empty strings, the veteran number and
                    // the mapped card type. AnyMessage is then overwritten, replacing any success
                    // status line.
                    UpdatePatientDetailsWithVerificationDetails(familyName, givenName, "", "", veteranNumber, MatchDVACardType(entitlementCode));
                    Result.AnyMessage = "Updated";
                }
                else
                {
                    Result.AnyMessage = "Not Updated";
                }

                // Replaces the earlier ErrorText with the status line, if any, plus the details,
                // without the question.
                Result.ErrorText = response_part;
            }
            return Result;
        }

        /// <summary>
        /// Maps an entitlement code to the card type names used in DVACardType: PTEC to Gold, STEC
        /// to White, RPBC to Orange. PCC and CSHC map to themselves, and anything else, including
        /// empty, maps to an empty string.
        /// </summary>
        private string MatchDVACardType(string cardType)
        {
            switch (cardType)
            {
                case "PTEC":
                    return "Gold";
                case "STEC":
                    return "White";
                case "RPBC":
                    return "Orange";
                case "PCC":
                    return "PCC";
                case "CSHC":
                    return "CSHC";
                default:
                    return "";
            }
        }
    }
}
namespace quariria.MedicareClaiming.MWS
{
 /// <summary>
 /// Request body holding the single patient block. SendOVVRequest reads the veteran number from it.
 /// </summary>
 internal class VeteranVerificationRequest : MWSRequestBase
       {  
        [JsonProperty("patient")] public VeteranPatient? Patient {get;set;}
        public VeteranVerificationRequest(VeteranPatient veteranPatient)
        {
            this.Patient = veteranPatient;
        }
    }
}
namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Reply shape for verification. ResponseMessageHandle reads only veteranStatus from it.
    /// </summary>
    public class VeteranVerificationResponse : HttpResponseMessage
    {
        [JsonProperty("veteranStatus")] public VeteranMembershipStatus VeteranStatus { get; set; }


    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// One accommodation charge line within an accommodation summary: bed band and level, day rate,
    /// day count and date range. ServiceId is JsonIgnore and stays local.
    /// </summary>
    public class AccommodationDetailsSegment
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("bedBandCode")] public string? BedBandCode { get; set; }
        [JsonProperty("bedLevelAddOnInd")] public string? BedLevelAddOnInd { get; set; }
        [JsonProperty("bedLevelCode")] public string? BedLevelCode { get; set; }
        [JsonProperty("chargeAmount")] public int? ChargeAmount { get; set; }
        [JsonProperty("chargeRaisedCode")] public string? ChargeRaisedCode { get; set; }
        [JsonProperty("dayRate")] public int? DayRate { get; set; }
        [JsonProperty("fromDate")] public string? FromDate { get; set; }
        [JsonProperty("numberOfDays")] public int? NumberOfDays { get; set; }
        [JsonProperty("patientClassificationCode")] public string? PatientClassificationCode { get; set; }
        [JsonProperty("programCode")] public string? ProgramCode { get; set; }
        [JsonProperty("serviceCode")] public string? ServiceCode { get; set; }
        [JsonProperty("serviceCodeTypeCode")] public string? ServiceCodeTypeCode { get; set; }
        [JsonProperty("toDate")] public string? ToDate { get; set; }
        [JsonIgnore] public int? ServiceId { get; set; }
    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// Totals for a stay, with day counts for accommodation, leave and non-certified stay, plus
    /// arrays of accommodation, critical care and leave period lines.
    /// </summary>
    public class AccommodationSummarySegment
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("accommodationDays")] public int? AccommodationDays { get; set; }
        [JsonProperty("chargeRaisedCode")] public string? ChargeRaisedCode { get; set; }
        [JsonProperty("fromDate")] public string? FromDate { get; set; }
        [JsonProperty("leaveDays")] public int? LeaveDays { get; set; }
        [JsonProperty("nonCertifiedDaysOfStay")] public int? NonCertifiedDaysOfStay { get; set; }
        [JsonProperty("numberOfDays")] public int? NumberOfDays { get; set; }
        [JsonProperty("toDate")] public string? ToDate { get; set; }
        [JsonProperty("totalChargeAmount")] public int? TotalChargeAmount { get; set; }
        [JsonProperty("accommodation")] public AccommodationDetailsSegment[] Accommodation { get; set; }
        [JsonProperty("criticalCare")] public CriticalCareSegment[]? CriticalCare { get; set; }
        [JsonProperty("leavePeriod")] public LeavePeriodSegment[]? LeavePeriod { get; set; }
    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// Identity of a newborn added to a hospital claim.
    /// </summary>
    public class AddNewBabySegment
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("baby")] public Identity? Baby { get; set; }

    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// A certificate attached to the claim, with issuer, provider number, issue date and the day
    /// range it covers.
    /// </summary>
    public class CertificateSegment
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("fromDate")] public string? FromDate { get; set; }
        [JsonProperty("issueDate")] public string? IssueDate { get; set; }
        [JsonProperty("issuerName")] public string? IssuerName { get; set; }
        [JsonProperty("numberOfDays")] public int? NumberOfDays { get; set; }
        [JsonProperty("providerNumber")] public string? ProviderNumber { get; set; }
        [JsonProperty("text")] public string? Text { get; set; }
        [JsonProperty("toDate")] public string? ToDate { get; set; }
        [JsonProperty("typeCode")] public string? TypeCode { get; set; }

    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// Critical care charge line with ICU hours and separate hour and day counts. ServiceId is
    /// JsonIgnore.
    /// </summary>
    public class CriticalCareSegment
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("chargeAmount")] public int? ChargeAmount { get; set; }
        [JsonProperty("chargeRaisedCode")] public string? ChargeRaisedCode { get; set; }
        [JsonProperty("criticalCareAddOnInd")] public string? CriticalCareAddOnInd { get; set; }
        [JsonProperty("criticalCareLevelCode")] public string? CriticalCareLevelCode { get; set; }
        [JsonProperty("criticalCareTypeCode")] public string? CriticalCareTypeCode { get; set; }
        [JsonProperty("dayRate")] public int? DayRate { get; set; }
        [JsonProperty("fromDate")] public string? FromDate { get; set; }
        [JsonProperty("icuHours")] public int? IcuHours { get; set; }
        [JsonProperty("numberOfDays")] public int? NumberOfDays { get; set; }
        [JsonProperty("numberOfHours")] public int? NumberOfHours { get; set; }
        [JsonProperty("serviceCode")] public string? ServiceCode { get; set; }
        [JsonProperty("serviceCodeTypeCode")] public string? ServiceCodeTypeCode { get; set; }
        [JsonProperty("toDate")] public string? ToDate { get; set; }
        
        [JsonIgnore] public int? ServiceId { get; set; }
    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// Diagnosis grouping data: principal and additional diagnoses, procedures, the DRG and ICD
    /// versions used, and ventilation hours.
    /// </summary>
    public class DRGMorbiditySegment
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("additionalDiagnosis")] public string[]? AdditionalDiagnosis { get; set; }
        [JsonProperty("drgCode")] public string? DrgCode { get; set; }
        [JsonProperty("drgVersion")] public string? DrgVersion { get; set; }
        [JsonProperty("icdVersion")] public string? IcdVersion { get; set; }
        [JsonProperty("principalDiagnosis")] public string? PrincipalDiagnosis { get; set; }
        [JsonProperty("procedures")] public string[]? Procedures { get; set; }
        [JsonProperty("ventilationHours")] public int? VentilationHours { get; set; }
    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// Code and text pair in the hospital claim namespace, shaped like Status.
    /// </summary>
    public class Explanation
    {
        [JsonProperty("code")] public string? Code { get; set; }
        [JsonProperty("text")] public string? Text { get; set; }

    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class FimScore
    {
        [JsonProperty("scoreCode")] public string? ScoreCode { get; set; }
    }
}
namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// Top-level in-hospital claim body. It links the summary, patient, episode and each kind of
    /// segment, most of them as arrays typed nullable.
    /// </summary>
    public class HospitalClaim
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("compensationClaimCode")] public string? CompensationClaimCode { get; set; }
        [JsonProperty("contiguousClaimCode")] public string? ContiguousClaimCode { get; set; }
        [JsonProperty("facilityTypeCode")] public string? FacilityTypeCode { get; set; }
        [JsonProperty("paymentModel")] public string? PaymentModel { get; set; }
        [JsonProperty("previousClaimCode")] public string? PreviousClaimCode { get; set; }
        [JsonProperty("previousTransactionId")] public string? PreviousTransactionId { get; set; }
        /// <summary>
        /// Charge totals here are nullable integers, unlike Service.ChargeAmount, which is text.
        /// </summary>
        [JsonProperty("totalChargeAmount")] public int? TotalChargeAmount { get; set; }
        [JsonProperty("totalHospitalChargeAmount")] public int? TotalHospitalChargeAmount { get; set; }
        [JsonProperty("totalMedicalChargeAmount")] public int? TotalMedicalChargeAmount { get; set; }
        [JsonProperty("urgencyCode")] public string? UrgencyCode { get; set; }
        [JsonProperty("senderContact")] public Contact? SenderContact { get; set; }
        [JsonProperty("summary")] public HospitalClaimSummary Summary { get; set; }
        [JsonProperty("patientSummary")] public HospitalPatient PatientSummary { get; set; }
        [JsonProperty("episode")] public HospitalEpisode Episode { get; set; }
        [JsonProperty("singleValueBenefit")] public SingleValueBenefitSegment SingleValueBenefit { get; set; }
        [JsonProperty("addNewBaby")] public AddNewBabySegment? AddNewBaby { get; set; }
        [JsonProperty("transfer")] public TransferSegment[]? Transfer { get; set; }
        [JsonProperty("accommodationSummary")] public AccommodationSummarySegment AccommodationSummary { get; set; }
        [JsonProperty("principal")] public PrincipalServiceSegment[]? Principal { get; set; }
        [JsonProperty("transport")] public TransportSegment[]? Transport { get; set; }
        [JsonProperty("miscellaneous")] public MiscellaneousServiceSegment[]? Miscellaneous { get; set; }
        [JsonProperty("drgMorbidity")] public DRGMorbiditySegment DrgMorbidity { get; set; }
        [JsonProperty("nonDRGMorbidity")] public NonDRGMorbiditySegment[]? NonDRGMorbidity { get; set; }
        [JsonProperty("certificate")] public CertificateSegment[]? Certificate { get; set; }
        [JsonProperty("medical")] public MedicalServiceSegment[]? Medical { get; set; }
        [JsonProperty("remarks")] public RemarksSegment[]? Remarks { get; set; }


        /// <summary>
        /// The providers and the transaction id are JsonIgnore, so they stay with the claim for
        /// local use and never appear in its JSON.
        /// </summary>
        [JsonIgnore] public MWSProvider ServiceProvider { get; set; }
        [JsonIgnore] public MWSProvider PayeeProvider { get; set; }
        [JsonIgnore] public int? TransactionId { get; set; }
    }
}
