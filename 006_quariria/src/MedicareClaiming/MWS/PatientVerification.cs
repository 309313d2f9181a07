/*
 * Builds and sends patient verification requests of three kinds, OPV, PVM and PVF, and turns the
 * JSON reply into a result the caller can show. PatientVerification assembles a ClaimPatient
 * through the BaseFuncs helpers and wraps it in a PatientVerificationRequest with a type code and
 * service date. It posts that to the matching MWSUrl endpoint with a subject id taken from the
 * Medicare or health fund member number. ResponseMessageHandle reads the Medicare and health fund
 * statuses into the shared Result and, when Medicare reports membership details, asks through
 * Dialog whether to copy them into the patient record. PatientVerificationDates reads and stamps
 * per-kind verification dates in the u_patient table.
 */
using quariria.HEXServices;
using quariria.helpers;
using quariria.viewinterfaces;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Serialized through ToJsonPayload, which places the whole object under a
    /// patientVerificationRequest root property.
    /// </summary>
    [JsonObject(Title = "patientVerificationRequest")]
    public class PatientVerificationRequest : MWSRequestBase
    {
        /// <summary>
        /// Patient
        /// </summary>
        [JsonProperty("patient")]
        public ClaimPatient Patient { get; set; }

        /// <summary>
        /// Service date as yyyy-MM-dd text, or null when the caller gives no date, in which case
        /// ToJsonPayload leaves it out.
        /// </summary>
        [JsonProperty("dateOfService")]
        public string DateOfService { get; set; }

        /// <summary>
        /// Verification kind: the send methods set OPV, PVM or PVF, while
        /// GetPatientVerificationRequest copies whatever type string it is given.
        /// </summary>
        [JsonProperty("typeCode")]
        public string TypeCode { get; set; }

        /// <summary>
        /// Patient Verification Constructor
        /// </summary>
        public PatientVerificationRequest()
        {
        }

        /// <summary>
        /// Patient Verification To Json String Method.
        /// </summary>
        /// <returns></returns>
        public string ToJsonPayload()
        {
            // Output is indented, and null properties such as a missing DateOfService or an absent
            // Medicare part are left out of the JSON rather than written as null.
            var siSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            };
            // Wraps this request in an anonymous object so the JSON gets one root property, e.g.
            // {"patientVerificationRequest": {"patient": {...}, "typeCode": "PVM"}}.
            var TmpPVR = new
            {
                patientVerificationRequest = this
            };
            return JsonConvert.SerializeObject(TmpPVR, siSettings);
        }
       
        
    }

    /// <summary>
    /// Patient Verification Response Class
    /// </summary>
    public class PatientVerificationResponse : System.Net.Http.HttpResponseMessage
    {
        /// <summary>
        /// Medicare Status 
        /// </summary>
        [JsonProperty("medicareStatus")]
        public MedicareStatus MedicareResponseStatus { get; set; }

        /// <summary>
        /// Health Fund Status
        /// </summary>
        [JsonProperty("healthFundStatus")]
        public HealthFundStatus HealthFundResponseStatus { get; set; }
    }

    /// <summary>
    /// Patient Verification Dates 
    /// </summary>
    public class PatientVerificationDates
    {
        /// <summary>
        /// These five dates have private setters, so only LoadVerificationDates assigns them; each
        /// stays null on a new instance until a load sets it.
        /// </summary>
        public DateTime? OCVVerificationDate { get;private set; }
        public DateTime? OPVVerificationDate { get; private set; }
        public DateTime? PVFVerificationDate { get; private set; }
        public DateTime? PVMVerificationDate { get; private set; }
        public DateTime? OVVVerificationDate { get; private set; }

        /// <summary>
        /// Patient Verification Dates Constructor
        /// </summary>
        public PatientVerificationDates()
        {
        }

        /// <summary>
        /// Gets Patient Verification Dates From DataBase
        /// </summary>
        /// <param name="masterID"></param>
        public void LoadVerificationDates(int masterID)
        {
            // Reads the five date columns of the u_patient row linked to masterID, passing the id
            // as the int parameter @masterId rather than in the SQL text. The callback assigns
            // each column to its property; if it is never called, the properties keep their
            // earlier values.
            lanvevel.DatabaseExtensions.Select($@"SELECT  [OPVVerificationDate], [PVMVerificationDate], [PVFVerificationDate], [OVVVerificationDate], [OCVVerificationDate] 
              FROM dbo.u_patient where [fk_master_masterid] = @masterId", (IDataReader r) =>
            {
                // Each column name read here must match one in the SELECT list above, and each is
                // converted to a nullable DateTime.
                OPVVerificationDate = lanvevel.DatabaseExtensions.to<DateTime?>("OPVVerificationDate", r);
                PVMVerificationDate = lanvevel.DatabaseExtensions.to<DateTime?>("PVMVerificationDate", r);
                PVFVerificationDate = lanvevel.DatabaseExtensions.to<DateTime?>("PVFVerificationDate", r);
                OVVVerificationDate = lanvevel.DatabaseExtensions.to<DateTime?>("OVVVerificationDate", r);
                OCVVerificationDate = lanvevel.DatabaseExtensions.to<DateTime?>("OCVVerificationDate", r);
            }, false, lanvevel.DatabaseExtensions.NewParameter("@masterId", SqlDbType.Int, masterID, -1, ParameterDirection.Input));
        }

        /// <summary>
        /// Update Patient Verification Date
        /// </summary>
        /// <param name="masterID"></param>
        /// <param name="ColumnName"></param>
        public void UpdateVerificationDate(int masterID, string ColumnName)
        {
            // A null or empty ColumnName writes nothing; a name of only spaces still reaches the
            // SQL.
            if (string.IsNullOrEmpty(ColumnName))
                return;
            // A column name cannot be a SQL parameter, so it is put in square brackets with each ]
            // doubled, keeping it one quoted identifier; e.g. PVMVerificationDate gives
            // [PVMVerificationDate]. The stored value comes from the database server's GETDATE(),
            // not the client clock.
            var sql = $"Update dbo.u_patient set [{ColumnName.Replace("]", "]]")}]  = GETDATE() where fk_master_masterid = @masterId";
            // Updates every u_patient row whose fk_master_masterid equals masterID, with the id
            // passed as a parameter.
            lanvevel.DatabaseExtensions.Update(sql, lanvevel.DatabaseExtensions.NewParameter("@masterId", SqlDbType.Int, masterID, -1, ParameterDirection.Input));
        }
    }

    /// <summary>
    /// Verification workflow built on its base class, which supplies the BaseFuncs helpers,
    /// SendRequest, HandleResponse, Result, Payload and Dialog used below.
    /// </summary>
    internal class PatientVerification : ClaimingFunctions
    {
        /// <summary>
        /// Patient Verification Constructor
        /// </summary>
        /// <param name="masterid"></param>
        /// <param name="dialog"></param>
        public PatientVerification(int? masterid, IDialog dialog)
            : base(masterid, dialog)
        {
        }

        /// <summary>
        /// Gets Patient Verification Details For Validate Them
        /// </summary>
        internal override bool Validate()
        {
            // Passes only when the base checks pass and Payload is still null or empty.
            return base.Validate() && string.IsNullOrEmpty(Payload);
        }

        /// <summary>
        /// Getting Patient Verification Request
        /// </summary>
        /// <param name="requestType"></param>
        /// <param name="requestDate"></param>
        /// <param name="givenName"></param>
        /// <param name="familyName"></param>
        /// <param name="sex"></param>
        /// <param name="birthdate"></param>
        /// <param name="middleName"></param>
        /// <param name="medicareNo"></param>
        /// <param name="medicareRefNo"></param>
        /// <param name="healthFundNo"></param>
        /// <param name="healthFundOrg"></param>
        /// <param name="knowAsGivenName"></param>
        /// <param name="kownAsFamilyName"></param>
        /// <param name="healthFundMemRefNo"></param>
        /// <returns></returns>
        public PatientVerificationRequest GetPatientVerificationRequest(string requestType, DateTime? requestDate, string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string medicareNo, string medicareRefNo, string healthFundNo, string healthFundOrg, string knowAsGivenName, string kownAsFamilyName, string healthFundMemRefNo)
        {
            // Picks the patient builder by type: "OPV" and "PVM" get their own shape. Any other
            // value, null included, gets the PVF shape with no Medicare part.
            ClaimPatient patient = requestType == "OPV" ? GetOPVPatient(givenName, familyName, sex, birthdate, middleName, medicareNo, medicareRefNo, healthFundNo,
                                                                                 healthFundOrg, knowAsGivenName, kownAsFamilyName, healthFundMemRefNo) :
                                                                        requestType == "PVM" ? GetPVMPatient(givenName, familyName, sex, birthdate, medicareNo, medicareRefNo) :
                                                                                               GetPVFPatient(givenName, familyName, sex, birthdate, middleName, healthFundNo,
                                                                                                              healthFundOrg, knowAsGivenName, kownAsFamilyName, healthFundMemRefNo);
            // Same request the send methods build: the date becomes yyyy-MM-dd text with leading
            // zeros, and a missing date stays null.
            return new PatientVerificationRequest()
            {
                DateOfService = requestDate.HasValue ? requestDate.Value.ToString("yyyy-MM-dd") : null,
                TypeCode = requestType,
                Patient = patient
            };
        }

        /// <summary>
        /// Gets OPV Patient
        /// </summary>
        /// <param name="givenName"></param>
        /// <param name="familyName"></param>
        /// <param name="sex"></param>
        /// <param name="birthdate"></param>
        /// <param name="middleName"></param>
        /// <param name="medicareNo"></param>
        /// <param name="medicareRefNo"></param>
        /// <param name="healthFundNo"></param>
        /// <param name="healthFundOrg"></param>
        /// <param name="knownAsGivenName"></param>
        /// <param name="kownAsFamilyName"></param>
        /// <param name="healthFundMemRefNo"></param>
        /// <returns></returns>
        private ClaimPatient GetOPVPatient(string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string medicareNo, string medicareRefNo, string healthFundNo,
                                           string healthFundOrg, string knownAsGivenName, string kownAsFamilyName, string healthFundMemRefNo)
        {
            // Fullest form: identity with middle name, Medicare card, health fund membership and
            // known-as names all go in.
            return BaseFuncs.GetClaimPatient(BaseFuncs.GetIdentity(givenName, familyName, sex, birthdate, middleName),
                                                   BaseFuncs.GetMedicare(medicareNo, medicareRefNo),
                                                   BaseFuncs.GetHealthFund(healthFundNo, healthFundOrg, healthFundMemRefNo),
                                                   BaseFuncs.GetKnownAs(knownAsGivenName, kownAsFamilyName));
        }

        /// <summary>
        /// Gets PVM Patient
        /// </summary>
        /// <param name="givenName"></param>
        /// <param name="familyName"></param>
        /// <param name="sex"></param>
        /// <param name="birthdate"></param>
        /// <param name="medicareNo"></param>
        /// <param name="medicareRefNo"></param>
        /// <returns></returns>
        private ClaimPatient GetPVMPatient(string givenName, string familyName, string sex, DateTime? birthdate, string medicareNo, string medicareRefNo)
        {
            // Medicare-only form: identity without a middle name plus the Medicare card, with no
            // health fund or known-as parts.
            return BaseFuncs.GetClaimPatient(BaseFuncs.GetIdentity(givenName, familyName, sex, birthdate,null),
                                                   BaseFuncs.GetMedicare(medicareNo, medicareRefNo));
                                                  
        }

        /// <summary>
        /// Gets PVF Patient
        /// </summary>
        /// <param name="givenName"></param>
        /// <param name="familyName"></param>
        /// <param name="sex"></param>
        /// <param name="birthdate"></param>
        /// <param name="middleName"></param>
        /// <param name="healthFundNo"></param>
        /// <param name="healthFundOrg"></param>
        /// <param name="knowAsGivenName"></param>
        /// <param name="kownAsFamilyName"></param>
        /// <param name="healthFundMemRefNo"></param>
        /// <returns></returns>
        private ClaimPatient GetPVFPatient(string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string healthFundNo,
                                                      string healthFundOrg, string knowAsGivenName, string kownAsFamilyName, string healthFundMemRefNo)
        {
            // Health fund form: null goes in the Medicare slot, so the request carries no Medicare
            // card and its subject id must come from the health fund.
            return BaseFuncs.GetClaimPatient(BaseFuncs.GetIdentity(givenName, familyName, sex, birthdate, middleName),
                                                   null,
                                                   BaseFuncs.GetHealthFund(healthFundNo, healthFundOrg, healthFundMemRefNo),
                                                   BaseFuncs.GetKnownAs(knowAsGivenName, kownAsFamilyName));
        }

        /// <summary>
        /// Sends OPV Request
        /// </summary>
        /// <param name="requestDate"></param>
        /// <param name="givenName"></param>
        /// <param name="familyName"></param>
        /// <param name="sex"></param>
        /// <param name="birthdate"></param>
        /// <param name="middleName"></param>
        /// <param name="medicareNo"></param>
        /// <param name="medicareRefNo"></param>
        /// <param name="healthFundNo"></param>
        /// <param name="healthFundOrg"></param>
        /// <param name="knowAsGivenName"></param>
        /// <param name="kownAsFamilyName"></param>
        /// <param name="healthFundMemRefNo"></param>
        /// <returns></returns>
        public async Task<ResponseResult> SendOPVRequest(DateTime? requestDate, string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string medicareNo, string medicareRefNo, string healthFundNo, string healthFundOrg, string knowAsGivenName, string kownAsFamilyName, string healthFundMemRefNo)
        {
            // Builds the same request that GetPatientVerificationRequest("OPV", ...) would return
            // for these arguments.
            var pvRequest = new PatientVerificationRequest()
            {
                TypeCode = "OPV",
                DateOfService = requestDate.HasValue ? requestDate.Value.ToString("yyyy-MM-dd") : null,
                Patient = GetOPVPatient(givenName, familyName, sex, birthdate, middleName, medicareNo, medicareRefNo, healthFundNo,
                                                healthFundOrg, knowAsGivenName, kownAsFamilyName, healthFundMemRefNo)
            };

            // Subject id is the Medicare member number with hyphens removed, e.g. "12-34" gives
            // "1234"; with no Medicare part it is the empty string.
            String dhs_subjectId = (pvRequest.Patient.PatientMedicare?.MemberNumber ?? "").Replace("-", "");

            // Posts to the OPV endpoint; ConfigureAwait(true) resumes on the captured context, so
            // HandleResponse runs there with the reply.
            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, MWSUrl.OPV, pvRequest).ConfigureAwait(true));
        }

        /// <summary>
        /// Sends PVM Request
        /// </summary>
        /// <param name="requestDate"></param>
        /// <param name="givenName"></param>
        /// <param name="familyName"></param>
        /// <param name="sex"></param>
        /// <param name="birthdate"></param>
        /// <param name="medicareNo"></param>
        /// <param name="medicareRefNo"></param>
        /// <returns></returns>
        public async Task<ResponseResult> SendPVMRequest(DateTime? requestDate, string givenName, string familyName, string sex, DateTime? birthdate, string medicareNo, string medicareRefNo)
        {
            var pvRequest = new PatientVerificationRequest()
            {
                TypeCode = "PVM",
                DateOfService = requestDate.HasValue ? requestDate.Value.ToString("yyyy-MM-dd") : null,
                Patient = GetPVMPatient(givenName, familyName, sex, birthdate, medicareNo, medicareRefNo)
            };

            // Same subject id rule as OPV: hyphens are stripped, and a null Medicare part gives
            // the empty string.
            String dhs_subjectId = (pvRequest.Patient.PatientMedicare?.MemberNumber ?? "").Replace("-", "");

            // Posts to the PVM endpoint and returns whatever HandleResponse makes of the reply.
            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, MWSUrl.PVM, pvRequest).ConfigureAwait(true));
        }

        /// <summary>
        /// Sends PVF Request
        /// </summary>
        /// <param name="requestDate"></param>
        /// <param name="givenName"></param>
        /// <param name="familyName"></param>
        /// <param name="sex"></param>
        /// <param name="birthdate"></param>
        /// <param name="middleName"></param>
        /// <param name="healthFundNo"></param>
        /// <param name="healthFundOrg"></param>
        /// <param name="knowAsGivenName"></param>
        /// <param name="kownAsFamilyName"></param>
        /// <param name="healthFundMemRefNo"></param>
        /// <returns></returns>
        public async Task<ResponseResult> SendPVFRequest(DateTime? requestDate, string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string healthFundNo, string healthFundOrg, string knowAsGivenName, string kownAsFamilyName, string healthFundMemRefNo)
        {
            // PVF has no Medicare part, so the subject id below comes from the health fund
            // instead.
            var pvRequest = new PatientVerificationRequest()
            {
                TypeCode = "PVF",
                DateOfService = requestDate.HasValue ? requestDate.Value.ToString("yyyy-MM-dd") : null,
                Patient = GetPVFPatient(givenName, familyName, sex, birthdate, middleName, healthFundNo,
                                                healthFundOrg, knowAsGivenName, kownAsFamilyName, healthFundMemRefNo)
            };

            // The health fund member number is used as is; unlike the Medicare cases, hyphens are
            // kept.
            String dhs_subjectId = (pvRequest.Patient.PatientHealthFund).MemberNumber;

            // Posts to the PVF endpoint and returns whatever HandleResponse makes of the reply.
            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, MWSUrl.PVF, pvRequest).ConfigureAwait(true));

        }

        /// <summary>
        /// Gets Medicare And Health Fund Responses Status Check Results 
        /// </summary>
        /// <param name="responseJson"></param>
        /// <returns></returns>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            // Only the medicareStatus and healthFundStatus properties are mapped by attribute;
            // both may be absent from the reply and then stay null.
            PatientVerificationResponse response = JsonConvert.DeserializeObject<PatientVerificationResponse>(responseJson);
            // Collects failure lines and extra details; it becomes ErrorText and, when details
            // come back, the dialog text as well.
            StringBuilder sb = new StringBuilder("");
            // These three hold the member number, reference number and given name that Medicare
            // reports, and stay empty when Medicare sends none.
            string AMRefNo = "";
            string AMFNNo = "";
            string AMFName = "";

            // A JSON null reply deserializes to null and is reported by throwing rather than by
            // setting Result.
            if (response == null)
            {
                throw new Exception("PatientVerificationResponse is Null");
            }

            // Medicare part: sets Success and either the success message or a failure line, then
            // reads the membership details.
            if (response.MedicareResponseStatus != null)
            {
                if (response.MedicareResponseStatus.ResponseStatus != null)
                {
                    // Code and text must both be non-blank; otherwise Result.Success and the
                    // messages are left as they were before this call.
                    if (!string.IsNullOrWhiteSpace(response.MedicareResponseStatus.ResponseStatus.Code) &&
                        !string.IsNullOrWhiteSpace(response.MedicareResponseStatus.ResponseStatus.Text))
                    {
                        // Success only for code "0"; e.g. code "1" makes it false.
                        Result.Success = (!string.IsNullOrWhiteSpace(response.MedicareResponseStatus.ResponseStatus.Code) && response.MedicareResponseStatus.ResponseStatus.Code == "0");
                        // E.g. code "0" with text "Ok" gives "Medicare Status: 0 - Ok".
                        var mdrSatusmsg = "Medicare Status: " + response.MedicareResponseStatus.ResponseStatus.Code + " - " + response.MedicareResponseStatus.ResponseStatus.Text;
                        if (Result.Success)
                        {
                            // On success the message goes to AnyMessage, replacing any earlier
                            // value.
                            Result.AnyMessage = mdrSatusmsg;
                        }
                        else
                        {
                            // On failure it is queued in sb as an error line instead.
                            sb.AppendLine(mdrSatusmsg);
                        }
                    }
                }
                // Read whenever the Medicare status exists, whatever its code, so details can be
                // offered even after a failure.
                AMFNNo = response.MedicareResponseStatus.CurrentMembership?.MemberNumber ?? "";
                AMRefNo = response.MedicareResponseStatus.CurrentMembership?.MemberRefNumber ?? "";
                AMFName = response.MedicareResponseStatus.CurrentMember?.GivenName ?? "";
            }

            // The health fund part runs after Medicare, so when both statuses carry a code and
            // text, the health fund outcome decides Result.Success.
            if (response.HealthFundResponseStatus != null)
            {
                if (response.HealthFundResponseStatus.ResponseStatus != null)
                {
                    if (!string.IsNullOrWhiteSpace(response.HealthFundResponseStatus.ResponseStatus.Code) &&
                        !string.IsNullOrWhiteSpace(response.HealthFundResponseStatus.ResponseStatus.Text))
                    {
                        var HFResult = (!string.IsNullOrWhiteSpace(response.HealthFundResponseStatus.ResponseStatus.Code) && response.HealthFundResponseStatus.ResponseStatus.Code == "0");
                        var hfpSatusmsg = "Health Fund Status: " + response.HealthFundResponseStatus.ResponseStatus.Code + " - " + response.HealthFundResponseStatus.ResponseStatus.Text;
                        // Overwrites the Medicare outcome: Medicare "0" with health fund "1" ends
                        // as a failure.
                        Result.Success = HFResult;
                        if (HFResult)
                        {
                            // When Medicare already left a message, this one is appended after a
                            // blank line; e.g. both succeed gives the Medicare line, an empty
                            // line, then the health fund line.
                            Result.AnyMessage = string.IsNullOrWhiteSpace(Result.AnyMessage) ? hfpSatusmsg : Result.AnyMessage + Environment.NewLine + Environment.NewLine + hfpSatusmsg;
                        }
                        else
                        {
                            // On health fund failure, an earlier success message is copied into
                            // the error text too, then a blank line separates it from the health
                            // fund line.
                            if (!string.IsNullOrWhiteSpace(Result.AnyMessage.Trim())) sb.AppendLine(Result.AnyMessage);
                            if (!string.IsNullOrWhiteSpace(sb.ToString().Trim())) sb.AppendLine();
                            sb.AppendLine(hfpSatusmsg);
                        }
                    }
                }

                // The process date is added whenever present, success or not, so it appears in
                // ErrorText even when both checks pass.
                if (!string.IsNullOrWhiteSpace(response.HealthFundResponseStatus.ProcessDate))
                    sb.AppendLine("Health Fund ProcessDate: " + response.HealthFundResponseStatus.ProcessDate);
            }

            // This ErrorText is final only when no membership details came back; otherwise it is
            // replaced below.
            Result.ErrorText = sb.ToString().Trim();
            // Any one of the three Medicare membership values triggers the prompt.
            if ((!string.IsNullOrWhiteSpace(AMFName) || !string.IsNullOrWhiteSpace(AMFNNo) || !string.IsNullOrWhiteSpace(AMRefNo)))
            {
                // A blank line separates the status lines from the details.
                sb.AppendLine();
                if (!string.IsNullOrWhiteSpace(AMFName)) sb.AppendLine("First name : " + AMFName);
                if (!string.IsNullOrWhiteSpace(AMFNNo)) sb.AppendLine("Medicare card No : " + AMFNNo);
                if (!string.IsNullOrWhiteSpace(AMRefNo)) sb.AppendLine("Medicare card ref No : " + AMRefNo);
                // Snapshot taken before the question is added, so ErrorText gets the statuses and
                // details but not the prompt.
                var TmpResult = sb.ToString().Trim();
                sb.AppendLine();
                sb.AppendLine("Do you wish to change patient details?");
                // With no Dialog or a No answer nothing is written and AnyMessage becomes "Not
                // Updated".
                if (Dialog != null && Dialog.YesNo(sb.ToString().Trim(), "Update patient details"))
                {
                    // Copies the given name, card number and reference number, passing empty
                    // strings in the first, fifth and sixth slots.
                    UpdatePatientDetailsWithVerificationDetails("", AMFName, AMFNNo, AMRefNo, "", "");
                    // AnyMessage now reports only whether the update happened, replacing any
                    // status message set above.
                    Result.AnyMessage = "Updated";
                }
                else
                {
                    Result.AnyMessage = "Not Updated";
                }
                // ErrorText becomes the status lines plus the membership details, without the
                // question.
                Result.ErrorText = TmpResult;
            }
            // Returns the shared Result that the steps above changed in place.
            return Result;
        }
    }
}
