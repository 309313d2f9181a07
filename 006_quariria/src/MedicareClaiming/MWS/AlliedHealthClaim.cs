/*
 * Submits an allied health veteran claim as a JSON POST and turns the reply into a ResponseResult.
 * SendVAAClaim first rewrites self-deemed codes for the chosen URL. It then stores the request in
 * _request and sends it keyed by the sanitised veteran number of the first medical event's
 * patient. ErrorMessageHandle and WriteTansLog read _request, and WriteTansLog also reads
 * _response, which ResponseMessageHandle sets, so both only work after a send on this instance. A
 * successful reply also inserts a transaction log row, and the insert's scalar result is returned
 * inside AnyMessage.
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
using lanvevel;
using lanvevel.DataTables;
using Newtonsoft.Json;
using BaseDB = lanvevel.DatabaseExtensions;

namespace quariria.MedicareClaiming.MWS
{
    internal class AlliedHealthClaim : ClaimingFunctions
    {
        /// <summary>
        /// Request of the current send, set by SendVAAClaim and read when building error text and
        /// the log row; one instance therefore tracks one claim at a time.
        /// </summary>
        private AlliedHealthClaimRequest _request;
        /// <summary>
        /// Parsed reply, set in ResponseMessageHandle before WriteTansLog reads its ClaimId and
        /// Status.
        /// </summary>
        private DVAClaimResponse _response;

        /// <summary>
        /// Passes null for the first two base arguments; only the location and device are supplied
        /// by this class.
        /// </summary>
        public AlliedHealthClaim(string locationId, int deviceId)
            : base(null, null, locationId, deviceId)
        {
        }


        public async Task<ResponseResult> SendVAAClaim(AlliedHealthClaimRequest request, MWSUrl url)
        {
            // Runs before the request is stored and sent, so any code it clears is already absent
            // from the serialized body.
            FixServiceTypeCodeValidation(request, url);

            _request = request;
            // First() needs at least one medical event; a null patient, membership or number
            // passes null to SanitiseMedicareNumber through the null-conditional chain.
            var dhs_subjectId = BaseFuncs.SanitiseMedicareNumber(request.VAAClaim.MedicalEvents.First().Patient?.VeteranMembership?.VeteranNumber);
            // request.Id is the correlation id made in the request's constructor; the same value
            // is later logged as @Hicclaim.
            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, url, request, request.Id).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds readable error text from a failed reply: overall severity, then each service
        /// message with optional patient details, then top-level fields and the HTTP status,
        /// trimmed at the end. A null response message gives an empty string.
        /// </summary>
        internal override async Task<string> ErrorMessageHandle(HttpResponseMessage responseMessage)
        {
            var responseMsg = new StringBuilder("");
            if (responseMessage != null)
            {
                var responseJson = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body that deserializes to null is replaced by an empty message, so every field
                // check below simply skips.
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
                        // Pulls the event id out of the reason, e.g. "Bad date. Error located in
                        // Medical Event 01, Service 02." splits on '.' into three parts. The
                        // second-to-last, " Error located in Medical Event 01, Service 02", is cut
                        // at its first comma and split on spaces, and the last word, "01", is the
                        // id.
                        if (sm.Reason.Contains("Error located in Medical Event"))
                        {
                            var messageSplit = sm.Reason.Split('.');
                            var errorLocations = messageSplit[messageSplit.Length - 2].Split(',');
                            errorLocations = errorLocations[0].Split(' ');
                            var id = errorLocations[errorLocations.Length - 1];

                            // Every event whose Id equals the parsed id adds a line with the
                            // patient's name, birth date and event date, so the user can find the
                            // failing invoice.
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
                // Added for every non-null response, after all parsed fields.
                responseMsg.AppendLine("Status: " + (int)responseMessage.StatusCode + " " + responseMessage.ReasonPhrase);
            }

            return responseMsg.ToString().Trim();
        }

        /// <summary>
        /// Only a Status exactly equal to "SUCCESS" counts as success. Any other value, including
        /// null or different casing, returns Success false with the raw JSON as ErrorText and
        /// writes no log row.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            _response = JsonConvert.DeserializeObject<DVAClaimResponse>(responseJson);

            var retContent = new ResponseResult();

            if (!string.IsNullOrEmpty(_response.Status) && _response.Status == "SUCCESS")
            {
                retContent.Success = true;
                var sb = new StringBuilder();
                // AnyMessage becomes a line "<ClaimId>,SUCCESS," followed by the log insert's
                // result; claim ABC with result 42 gives "ABC,SUCCESS," then "42".
                sb.AppendLine(_response.ClaimId + "," + _response.Status + ",");
                sb.Append(WriteTansLog());
                retContent.AnyMessage = sb.ToString();

                return retContent;
            }
            
            retContent.Success = false;
            retContent.ErrorText = responseJson;

            return retContent;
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
            // provider for both number and id.
            if (string.IsNullOrWhiteSpace(payeProviderno))
            {
                payeProviderno = srvProviderno;
                payeProviderId = srvProviderId;
            }
            // Service type code J or L logs the claim type as VAA; every other code, including
            // null, logs DVA.
            var currentClaimType = _request.VAAClaim.ServiceTypeCode == "J" || _request.VAAClaim.ServiceTypeCode == "L" ? "VAA" : "DVA";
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
                    BaseDB.Varchar("@Ctype", currentClaimType, 100, ParameterDirection.Input),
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
        /// Edits the request in place before it is sent. Only the VAAJ and VAAL URLs change
        /// anything; any other URL leaves the request untouched.
        /// </summary>
        internal override void FixServiceTypeCodeValidation(MWSRequestBase requestBase, MWSUrl mwsUrl)
        {
            // 1. SelfDeemedCode null if OverRide's Code
            var request = (AlliedHealthClaimRequest)requestBase;
            if (mwsUrl == MWSUrl.VAAJ)
            {
                foreach (var medicalEvent in request.VAAClaim.MedicalEvents)
                {
                    foreach (var service in medicalEvent.Services)
                    {
                        // Under VAAJ both SD and SS are cleared when the event has a referral
                        // override code; with no override they stay.
                        if (service.SelfDeemedCode == "SD" || service.SelfDeemedCode == "SS")
                        {
                            if (medicalEvent.ReferralOverrideCode != null)
                                service.SelfDeemedCode = null;
                        }
                    }
                }
            }
            else if (mwsUrl == MWSUrl.VAAL)
            {
                foreach (var medicalEvent in request.VAAClaim.MedicalEvents)
                {
                    foreach (var service in medicalEvent.Services)
                    {
                        // Under VAAL only SD is cleared, so an SS code is kept even when an
                        // override exists.
                        if (service.SelfDeemedCode == "SD")
                        {
                            if (medicalEvent.ReferralOverrideCode != null)
                                service.SelfDeemedCode = null;
                        }
                    }
                }
            }
        }
    }
}
