/*
 * Submits a DVA claim, reusing the allied health request shape, as a JSON POST and turns the reply
 * into a ResponseResult. SendDVAAssistClaim first rewrites referral and self-deemed fields for the
 * chosen URL. It then stores the request in _request and sends it keyed by the sanitised veteran
 * number of the first medical event's patient. The error formatter and log writer read _request,
 * and the log writer also reads _response, set by ResponseMessageHandle, so both depend on a prior
 * send on this instance. A successful reply adds a transaction log row whose scalar result is
 * returned in AnyMessage.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using quariria.BaseClasses;
using quariria.helpers;
using quariria.viewinterfaces;
using lanvevel;
using lanvevel.DataTables;
using Newtonsoft.Json;
using BaseDB = lanvevel.DatabaseExtensions;

namespace quariria.MedicareClaiming.MWS
{
    internal class DVAAssistClaim : ClaimingFunctions
    {
        /// <summary>
        /// Request of the current send, set by SendDVAAssistClaim and read by the error formatter
        /// and log writer; one instance tracks one claim at a time.
        /// </summary>
        private AlliedHealthClaimRequest _request;
        /// <summary>
        /// Parsed reply, assigned in ResponseMessageHandle before WriteTansLog reads ClaimId and
        /// Status.
        /// </summary>
        private DVAClaimResponse _response;
        /// <summary>
        /// Supplies only location and device; the first two base arguments are null.
        /// </summary>
        public DVAAssistClaim(string locationId, int deviceId)
            : base(null, null, locationId, deviceId)
        {
        }

        public async Task<ResponseResult> SendDVAAssistClaim(AlliedHealthClaimRequest request, MWSUrl url)
        {
            // Rewrites the request before it is stored and serialized, so the sent body already
            // reflects the URL's referral rules.
            FixServiceTypeCodeValidation(request, url);

            _request = request;
            // First() needs at least one medical event; a null patient, membership or veteran
            // number passes null on through the null-conditional chain.
            var dhs_subjectId = BaseFuncs.SanitiseMedicareNumber(request.VAAClaim.MedicalEvents.First().Patient?.VeteranMembership?.VeteranNumber);
            // request.Id is the correlation id from the request constructor and is logged again as
            // @Hicclaim on success.
            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, url, request, request.Id).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Success needs Status to equal "SUCCESS" exactly. Anything else, null included, returns
        /// Success false with the raw JSON in ErrorText and skips the log insert.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            _response = JsonConvert.DeserializeObject<DVAClaimResponse>(responseJson);
            var retContent = new ResponseResult();

            if (!string.IsNullOrEmpty(_response.Status) && _response.Status == "SUCCESS")
            {
                retContent.Success = true;

                var sb = new StringBuilder();
                // AnyMessage is a line "<ClaimId>,SUCCESS," followed by the log insert's result,
                // e.g. claim XYZ and result 7 give "XYZ,SUCCESS," then "7".
                sb.AppendLine(_response.ClaimId + "," + _response.Status + ",");

                sb.Append(WriteTansLog());
                retContent.AnyMessage = sb.ToString();

                return retContent;
            }
            
            retContent.Success = false;
            retContent.ErrorText = responseJson;

            return retContent;
            
        }

        /// <summary>
        /// Formats a failed reply as text: highest severity, each service message with matching
        /// patient details, then top-level fields and the HTTP status, trimmed. A null response
        /// message returns an empty string.
        /// </summary>
        internal override async Task<string> ErrorMessageHandle(HttpResponseMessage responseMessage)
        {
            var responseMsg = new StringBuilder("");
            if (responseMessage != null)
            {
                var responseJson = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body that deserializes to null becomes an empty message, so the field checks
                // below add nothing for it.
                var errorMessage = JsonConvert.DeserializeObject<ResponseServiceMessage>(responseJson) ?? new ResponseServiceMessage();
                if (!string.IsNullOrWhiteSpace(errorMessage.HighestSeverity))
                {
                    responseMsg.AppendLine("HighestSeverity:" + errorMessage.HighestSeverity);
                    responseMsg.AppendLine();
                }
                if (errorMessage.ServiceErrorMessage != null)
                {
                    foreach (var sm in errorMessage.ServiceErrorMessage)
                    {
                        // Extracts the event id from the reason: "Invalid item. Error located in
                        // Medical Event 02, Service 01." splits on '.' into three parts. The
                        // second-to-last is cut at the first comma, " Error located in Medical
                        // Event 02", and its last space-separated word, "02", is compared with
                        // each event Id.
                        if (sm.Reason.Contains("Error located in Medical Event"))
                        {
                            var messageSplit = sm.Reason.Split('.');
                            var errorLocations = messageSplit[messageSplit.Length - 2].Split(',');
                            errorLocations = errorLocations[0].Split(' ');
                            var id = errorLocations[errorLocations.Length - 1];

                            // Each matching event adds the patient's name, birth date and event
                            // date so the failing invoice can be found.
                            foreach (var medicalEvent in _request.VAAClaim.MedicalEvents)
                            {
                                if (!string.IsNullOrWhiteSpace(id) && id == medicalEvent.Id)
                                {
                                    responseMsg.AppendLine("Patient Details: " + medicalEvent.Patient.PatientIdentity.FamilyName + " " + medicalEvent.Patient.PatientIdentity.GivenName + " DOB: " + medicalEvent.Patient.PatientIdentity.DateOfBirth + " Date of Invoice: " + medicalEvent.MedicalEventDate);
                                    responseMsg.AppendLine();
                                }
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(sm.Code))
                            responseMsg.AppendLine("Code: " + sm.Code);
                        if (!string.IsNullOrWhiteSpace(sm.Reason))
                            responseMsg.AppendLine("Reason: " + sm.Reason);
                        if (!string.IsNullOrWhiteSpace(sm.Severity))
                            responseMsg.AppendLine("Severity: " + sm.Severity);

                        responseMsg.AppendLine();
                    }
                }

                if (!string.IsNullOrWhiteSpace(errorMessage.Code))
                    responseMsg.AppendLine("Code: " + errorMessage.Code);
                if (!string.IsNullOrWhiteSpace(errorMessage.Message))
                    responseMsg.AppendLine("Message: " + errorMessage.Message);
                if (!string.IsNullOrWhiteSpace(errorMessage.HttpCode))
                    responseMsg.AppendLine("HttpCode: " + errorMessage.HttpCode);
                if (!string.IsNullOrWhiteSpace(errorMessage.HttpMessage))
                    responseMsg.AppendLine("HttpMessage: " + errorMessage.HttpMessage);
                if (!string.IsNullOrWhiteSpace(errorMessage.MoreInformation))
                    responseMsg.AppendLine("MoreInformation: " + errorMessage.MoreInformation);
                // Written for every non-null response, after all parsed fields.
                responseMsg.AppendLine("Status: " + (int)responseMessage.StatusCode + " " + responseMessage.ReasonPhrase);
            }

            return responseMsg.ToString().Trim();
        }

        private string WriteTansLog()
        {
            var now = DateTime.Now;

            string notes = null;
            var timeOfDay = now.TimeOfDay.ToString();

            byte paid = 0, sdd = 0, procd = 0;
            var username = DatabaseConnector.UserName;

            var vipClaim = _response.ClaimId;
            var patKey = _request.Id;

            //Log provider 
            var srvProviderno = _request.VAAClaim.ServiceProvider.ProviderNumber;
            var srvProviderId = _request.VAAClaim.ServiceProvider.ProviderId;
            var payeProviderno = _request.VAAClaim.PayeeProvider?.ProviderNumber;
            var payeProviderId = _request.VAAClaim.PayeeProvider?.ProviderId;
            // A missing payee provider, or one with a blank number, falls back to the service
            // provider's number and id together.
            if (string.IsNullOrWhiteSpace(payeProviderno))
            {
                payeProviderno = srvProviderno;
                payeProviderId = srvProviderId;
            }
            var id = BaseDB.ExecuteScalar(
                "dbo.MWSTranslogInsert",
                new[]
                {
                    BaseDB.NewParameter("@Transdate", SqlDbType.DateTime, now, -1, ParameterDirection.Input),
                    BaseDB.Varchar("@Hicclaim", patKey, 100, ParameterDirection.Input),
                    BaseDB.Varchar("@Vipclaim", vipClaim, 100, ParameterDirection.Input),
                    BaseDB.Varchar("@Firstname", null, 100, ParameterDirection.Input),
                    BaseDB.Varchar("@Surname", null, 100, ParameterDirection.Input),
                    BaseDB.Varchar("@Medno", null, 100, ParameterDirection.Input),
                    BaseDB.Varchar("@Refno", null, 100, ParameterDirection.Input),
                    BaseDB.NewParameter("@Fk_patkey_masterid", SqlDbType.Int, null, -1, ParameterDirection.Input),
                    BaseDB.Varchar("@Srvprovno", srvProviderno, 100, ParameterDirection.Input), 
                    BaseDB.NewParameter("@SrvProviderId", SqlDbType.Int, srvProviderId, -1, ParameterDirection.Input), 
                    BaseDB.NewParameter("@Tdate", SqlDbType.Date, now, -1, ParameterDirection.Input),
                    BaseDB.Varchar("@Ttime", timeOfDay, 100, ParameterDirection.Input),
                    BaseDB.Varchar("@Ctype", "DVA", 100, ParameterDirection.Input),
                    BaseDB.NewParameter("@Paid", SqlDbType.TinyInt, paid, -1, ParameterDirection.Input),
                    BaseDB.NewParameter("@Sdd", SqlDbType.TinyInt, sdd, -1, ParameterDirection.Input),
                    BaseDB.NewParameter("@Procd", SqlDbType.TinyInt, procd, -1, ParameterDirection.Input),
                    BaseDB.Varchar("@Payeprovno", payeProviderno, 100, ParameterDirection.Input),
                    BaseDB.NewParameter("@payeProviderid", SqlDbType.Int, payeProviderId, -1, ParameterDirection.Input),
                    BaseDB.Varchar("@Notes", notes, -1, ParameterDirection.Input),
                    BaseDB.Varchar("@Hiclocation", MWSHelper.LocationId, 100, ParameterDirection.Input),
                    BaseDB.Varchar("@FundBrandId", "", -1, ParameterDirection.Input),
                    BaseDB.Varchar("@FundMembershipNum", "", -1, ParameterDirection.Input),
                    BaseDB.NewParameter("@mws", SqlDbType.TinyInt, 1, -1, ParameterDirection.Input),
                    BaseDB.NewParameter("@fk_prodadevice_prodadeviceid", SqlDbType.Int, MWSHelper.DeviceId, -1, ParameterDirection.Input),
                    BaseDB.Varchar("@UserName", username, 50, ParameterDirection.Input),
                    BaseDB.Varchar("claimstatus", _response.Status, 100, ParameterDirection.Input)
                });
            return id.ToString();
        }

        /// <summary>
        /// Edits the request in place before sending. Only DVAG, DVAS and DVAP change anything; any
        /// other URL leaves the request as it is.
        /// </summary>
        internal override void FixServiceTypeCodeValidation(MWSRequestBase requestBase, MWSUrl mwsUrl)
        {
            // 1. Referral and ReferralOverrideCode null if services is self-deemed 
            var request = (AlliedHealthClaimRequest)requestBase;
            // For DVAG every event loses its referral and override code, and every service loses
            // its self-deemed code, whatever they held.
            if (mwsUrl == MWSUrl.DVAG)
            {
                foreach (var medicalEvent in request.VAAClaim.MedicalEvents)
                {
                    medicalEvent.Referral = null;
                    medicalEvent.ReferralOverrideCode = null;
                    foreach (var service in medicalEvent.Services)
                    {
                        service.SelfDeemedCode = null;
                    }
                }
            }
            else if (mwsUrl == MWSUrl.DVAS)
            {
                // The flag is reset for each medical event, so it applies only to the event
                // whose services set it.
                foreach (var medicalEvent in request.VAAClaim.MedicalEvents)
                {
                    var isSelfDeemed = false;
                    foreach (var service in medicalEvent.Services)
                    {
                        // One SD or SS service is enough to mark the whole event self-deemed.
                        if (service.SelfDeemedCode == "SD" || service.SelfDeemedCode == "SS")
                        {
                            isSelfDeemed = true;
                            break;
                        }
                    }
                    // No referral, no SD/SS and no override gives "N"; any SD/SS clears the
                    // override even if set. A referral present, or an override already set without
                    // SD/SS, leaves the event unchanged.
                    if (medicalEvent.Referral == null && !isSelfDeemed && medicalEvent.ReferralOverrideCode == null)
                        medicalEvent.ReferralOverrideCode = "N";
                    else if (isSelfDeemed)
                        medicalEvent.ReferralOverrideCode = null;
                }
            }
            else if (mwsUrl == MWSUrl.DVAP)
            {
                // As in the DVA S rule, the flag is reset for each event. Only SD counts
                // here.
                foreach (var medicalEvent in request.VAAClaim.MedicalEvents)
                {
                    var isSelfDeemed = false;
                    foreach (var service in medicalEvent.Services)
                    {
                        // SS does not count under DVAP.
                        if (service.SelfDeemedCode == "SD")
                        {
                            isSelfDeemed = true;
                            break;
                        }
                    }
                    // Every event gets a value here: no referral and no SD gives "N", replacing
                    // any existing override. Otherwise, including every event with a referral, the
                    // override is cleared.
                    if (medicalEvent.Referral == null && !isSelfDeemed)
                        medicalEvent.ReferralOverrideCode = "N";
                    else
                        medicalEvent.ReferralOverrideCode = null;
                }
            }
        }
    }
}
