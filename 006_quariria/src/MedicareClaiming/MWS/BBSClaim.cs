/*
 * Sends a bulk bill store-and-forward claim and turns the reply into a ResponseResult, recording
 * each successful claim in a database transaction log. SendBBSClaim first rewrites each medical
 * event's referral and self-deemed fields to suit the target URL. It then keeps the request in
 * _request before posting it, because the error handler later matches returned event ids against
 * it. The success handler stores the parsed reply in _response, and WriteTansLog reads both
 * _request and _response, so it can only run after a reply has been parsed. Failures are turned
 * into readable text built from the service's error JSON.
 */
using quariria.helpers;
using quariria.viewinterfaces;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// An instance holds state for one claim at a time: both fields are overwritten by each
    /// SendBBSClaim call and each parsed success reply.
    /// </summary>
    class BBSClaim : ClaimingFunctions
    {
        /// <summary>
        /// Request last passed to SendBBSClaim, after its referral fields were adjusted;
        /// ErrorMessageHandle and WriteTansLog read it.
        /// </summary>
        BulkBillStoreForwardRequest _request;
        /// <summary>
        /// Parsed reply from the success path; WriteTansLog takes the claim id and status from it.
        /// </summary>
        BBSResponse _response;

        public BBSClaim(int? masterid = null, IDialog dialog = null) : base(masterid, dialog)
        {
        }

        /// <summary>
        /// Stores the parsed reply in the shared field first, because the log insert called below
        /// reads it.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            _response = JsonConvert.DeserializeObject<BBSResponse>(responseJson);

            ResponseResult result = new ResponseResult();
            // Success needs the status to be exactly SUCCESS, case-sensitive; any other value,
            // including null, gives a failure whose ErrorText is the raw JSON, and no log row is
            // written.
            if (!string.IsNullOrEmpty(_response.Status) && _response.Status == "SUCCESS")
            {
                result.Success = true;
                StringBuilder anyMessage = new StringBuilder();
                // The message is the claim id and status, each followed by a comma, on one line,
                // then the text returned by the log insert.
                anyMessage.AppendLine(_response.ClaimId + "," + _response.Status + ",");
                anyMessage.Append(WriteTansLog());
                result.AnyMessage = anyMessage.ToString();
                return result;
            }
            else
            {
                result.Success = false;
                result.ErrorText = responseJson;
                return result;
            }
        }

        internal override async Task<string> ErrorMessageHandle(HttpResponseMessage responseMessage)
        {
            // With no response message the result is an empty string; otherwise the text is built
            // from blocks separated by blank lines and trimmed at the end, which drops the
            // trailing blank line.
            StringBuilder responseMsg = new StringBuilder("");
            if (responseMessage != null)
            {
                string responseJson = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                // An empty body or the literal null deserialises to null; the empty fallback
                // object lets the field checks below run and leaves only the status line.
                ResponseServiceMessage errorMessage = JsonConvert.DeserializeObject<ResponseServiceMessage>(responseJson) ?? new ResponseServiceMessage();
                if (!string.IsNullOrWhiteSpace(errorMessage.HighestSeverity)) 
                { 
                    responseMsg.AppendLine("HighestSeverity:" + errorMessage.HighestSeverity);
                    responseMsg.AppendLine();
                }
                if (errorMessage.ServiceErrorMessage != null)
                {
                    foreach (ServiceMessage sm in errorMessage.ServiceErrorMessage)
                    {
                        // When the reason names a medical event, the event id is pulled out of the
                        // text so that the patient's name, birth date and event date can be shown
                        // with the error.
                        if (sm.Reason.Contains("Error located in Medical Event"))
                        {
                            // The id is expected in the second-to-last period-separated piece,
                            // before its first comma, as the last space-separated word: for "Claim
                            // rejected. Error located in Medical Event 02, Service 01." the steps
                            // give " Error located in Medical Event 02, Service 01", then " Error
                            // located in Medical Event 02", then "02".
                            string[] messageSplit = sm.Reason.Split('.');
                            string[] errorLocations = messageSplit[messageSplit.Length - 2].Split(',');
                            errorLocations = errorLocations[0].Split(' ');
                            string id = errorLocations[errorLocations.Length - 1];
                            // Ids are compared by plain string equality against the events of the
                            // stored request, so every event carrying that id is listed.
                            foreach (MedicalEvent medicalEvent in _request.BulkBillStoreForwardClaim.MedicalEvents)
                            {
                                if (!string.IsNullOrWhiteSpace(id) && id == medicalEvent.Id)
                                {
                                    responseMsg.AppendLine("Patient Details: "
                                        + medicalEvent.Patient.PatientIdentity.FamilyName + " "
                                        + medicalEvent.Patient.PatientIdentity.GivenName + " DOB: "
                                        + medicalEvent.Patient.PatientIdentity.DateOfBirth + " Date of Invoice: "
                                        + medicalEvent.MedicalEventDate);
                                    responseMsg.AppendLine();
                                }
                            }
                        }
                        // Each service message prints only its non-blank fields, then a blank
                        // line.
                        if (!string.IsNullOrWhiteSpace(sm.Code)) responseMsg.AppendLine("Code: " + sm.Code);
                        if (!string.IsNullOrWhiteSpace(sm.Reason)) responseMsg.AppendLine("Reason: " + sm.Reason);
                        if (!string.IsNullOrWhiteSpace(sm.Severity)) responseMsg.AppendLine("Severity: " + sm.Severity);
                        responseMsg.AppendLine();
                    }
                }
                // Top-level fields follow the per-message blocks; the numeric HTTP status code and
                // reason phrase are always appended last.
                if (!string.IsNullOrWhiteSpace(errorMessage.Code)) responseMsg.AppendLine("Code: " + errorMessage.Code);
                if (!string.IsNullOrWhiteSpace(errorMessage.Message)) responseMsg.AppendLine("Message: " + errorMessage.Message);
                if (!string.IsNullOrWhiteSpace(errorMessage.HttpCode)) responseMsg.AppendLine("HttpCode: " + errorMessage.HttpCode);
                if (!string.IsNullOrWhiteSpace(errorMessage.HttpMessage)) responseMsg.AppendLine("HttpMessage: " + errorMessage.HttpMessage);
                if (!string.IsNullOrWhiteSpace(errorMessage.MoreInformation)) responseMsg.AppendLine("MoreInformation: " + errorMessage.MoreInformation);
                responseMsg.AppendLine("Status: " + (int)responseMessage.StatusCode + " " + responseMessage.ReasonPhrase);
            }
            return responseMsg.ToString().Trim();
        }

        /// <summary>
        /// The request object is changed in place before sending, so the caller's instance keeps
        /// the adjusted referral fields.
        /// </summary>
        public async Task<ResponseResult> SendBBSClaim(BulkBillStoreForwardRequest request, MWSUrl url)
        {
            FixServiceTypeCodeValidation(request, url);

            // Stored before sending so the handlers can look up medical events, ids and provider
            // numbers.
            _request = request;

            // The subject id comes from the first medical event's patient Medicare member number,
            // so the claim needs at least one medical event; First throws on an empty array.
            string dhs_subjectId = BaseFuncs.SanitiseMedicareNumber(request.BulkBillStoreForwardClaim.MedicalEvents.First().Patient.PatientMedicare.MemberNumber);

            // The request's Id, generated in its constructor, is passed as the final argument of
            // SendRequest.
            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, url, request, request.Id).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts one transaction log row through dbo.MWSTranslogInsert and returns the scalar it
        /// yields as text; a null scalar becomes an empty string.
        /// </summary>
        private string WriteTansLog()
        {
            // One timestamp feeds the full date-time, the date-only parameter and the time-of-day
            // text, so all three agree.
            DateTime transDate = DateTime.Now;
            string notes = null;
            string ttime = transDate.TimeOfDay.ToString();
            // New rows start with the paid, sdd and processed flags at zero; the patient name,
            // Medicare and reference fields are passed as null.
            byte paid = 0;
            byte sdd = 0;
            byte procd = 0;
            string username = lanvevel.DatabaseConnector.UserName;
            // The service's claim id goes to @Vipclaim and the request Id to @Hicclaim.
            string vicclaim = _response.ClaimId;
            string hicclaim = _request.Id;
            string srvprovno = _request.BulkBillStoreForwardClaim.ServiceProvider.ProviderNumber;
            int? srvproviderid = _request.BulkBillStoreForwardClaim.ServiceProvider.ProviderId;

            // The null-conditional reads allow a claim with no payee provider at all.
            string payeProviderno = _request.BulkBillStoreForwardClaim.PayeeProvider?.ProviderNumber;
            int? payeProviderid = _request.BulkBillStoreForwardClaim.PayeeProvider?.ProviderId;

            // A blank payee number falls back to the service provider: with PayeeProvider null,
            // the number read above is null, so both the payee number and the payee id are copied
            // from the service provider.
            if (string.IsNullOrWhiteSpace(payeProviderno))
            {
                payeProviderno = srvprovno;
                payeProviderid = srvproviderid;
            }

            string pkey = "BBSW";

            // @mws is fixed at 1, the two fund fields are empty strings, the location and device
            // come from MWSHelper, and the status is the one from the parsed reply.
            int? retVal = lanvevel.DatabaseExtensions.ExecuteScalar("dbo.MWSTranslogInsert",
                lanvevel.DatabaseExtensions.NewParameter("@Transdate", System.Data.SqlDbType.DateTime, transDate, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Hicclaim", hicclaim, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Vipclaim", vicclaim, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Firstname", null, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Surname", null, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Medno", null, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Refno", null, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@Fk_patkey_masterid", System.Data.SqlDbType.Int, null, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Srvprovno", srvprovno, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@SrvProviderId", System.Data.SqlDbType.Int, srvproviderid, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@Tdate", System.Data.SqlDbType.Date, transDate, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Ttime", ttime, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Ctype", pkey, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@Paid", System.Data.SqlDbType.TinyInt, paid, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@Sdd", System.Data.SqlDbType.TinyInt, sdd, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@Procd", System.Data.SqlDbType.TinyInt, procd, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Payeprovno", payeProviderno, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@payeProviderid", System.Data.SqlDbType.Int, payeProviderid, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Notes", notes, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@Hiclocation", MWSHelper.LocationId, 100, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@FundBrandId", "", -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@FundMembershipNum", "", -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@mws", System.Data.SqlDbType.TinyInt, 1, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.NewParameter("@fk_prodadevice_prodadeviceid", System.Data.SqlDbType.Int, MWSHelper.DeviceId, -1, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@UserName", username, 50, System.Data.ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("claimstatus", _response.Status, 100, System.Data.ParameterDirection.Input)
                );

            return retVal.ToString();
        }

        /// <summary>
        /// Adjusts referral and self-deemed fields for the target URL; any URL other than BBG, BBS
        /// and BBP leaves the request unchanged. The cast throws InvalidCastException for any other
        /// request type.
        /// </summary>
        internal override void FixServiceTypeCodeValidation(MWSRequestBase requestBase, MWSUrl mwsUrl)
        {
            BulkBillStoreForwardRequest request = (BulkBillStoreForwardRequest)requestBase;
            if (mwsUrl == MWSUrl.BBG)
            {
                // For BBG every referral, every referral override code and every service
                // self-deemed code is cleared.
                foreach (MedicalEvent medicalEvent in request.BulkBillStoreForwardClaim.MedicalEvents)
                {
                    medicalEvent.Referral = null;
                    medicalEvent.ReferralOverrideCode = null;
                    foreach (Service service in medicalEvent.Services)
                    {
                        service.SelfDeemedCode = null;
                    }
                }
            }
            else if (mwsUrl == MWSUrl.BBS)
            {
                // For BBS, selfDeemed is reset for each medical event, so it applies only to the
                // event whose services set it.
                foreach (MedicalEvent medicalEvent in request.BulkBillStoreForwardClaim.MedicalEvents)
                {
                    bool selfDeemed = false;
                    foreach (Service service in medicalEvent.Services)
                    {
                        // An SD or SS code is dropped when the event already has an override code;
                        // otherwise it marks the event as self-deemed. The override code does not
                        // change inside this loop, so the check gives the same answer for every
                        // service of the event.
                        if (service.SelfDeemedCode == "SD" || service.SelfDeemedCode == "SS")
                        {
                            if (medicalEvent.ReferralOverrideCode != null) service.SelfDeemedCode = null;
                            else selfDeemed = true;
                        }
                    }
                    // Examples: no referral, no override and no SD or SS service sets the override
                    // to N; an SD service with no override keeps its code and the override stays
                    // null; an event with override L and an SS service loses the service code and
                    // keeps L.
                    if (medicalEvent.Referral == null && !selfDeemed && medicalEvent.ReferralOverrideCode == null) medicalEvent.ReferralOverrideCode = "N";
                    else if (selfDeemed) medicalEvent.ReferralOverrideCode = null;
                }
            }
            else if (mwsUrl == MWSUrl.BBP)
            {
                // For BBP only "SD" counts as self-deemed, and the flag is likewise reset for
                // each event.
                foreach (MedicalEvent medicalEvent in request.BulkBillStoreForwardClaim.MedicalEvents)
                {
                    bool selfDeemed = false;
                    foreach (Service service in medicalEvent.Services)
                    {
                        // Other codes, SS included, stay on the service and do not affect the
                        // override.
                        if (service.SelfDeemedCode == "SD") selfDeemed = true;
                    }
                    // Without SD, a missing referral or any existing override code leads to N, so
                    // an override of L becomes N, while a referral with no override is left alone.
                    // With SD the override is cleared, but referral and service codes are kept.
                    if (!selfDeemed && (medicalEvent.Referral == null || medicalEvent.ReferralOverrideCode != null)) medicalEvent.ReferralOverrideCode = "N";
                    else if (selfDeemed) medicalEvent.ReferralOverrideCode = null;
                }
            }
        }
    }
}
