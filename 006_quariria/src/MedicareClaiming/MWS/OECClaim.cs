/*
 * Sends an online eligibility check for one claim and records the outcome in the transaction log.
 * SendOECClaim stamps the request with the location, picks the patient identifier the chosen
 * service is keyed on, creates a correlation id and posts the request, then passes the reply to
 * HandleResponse. The overridden ResponseMessageHandle deserialises the reply, writes a log row
 * through a stored procedure, and turns the status into success or an error text. The request and
 * correlation id held in fields carry data from the send step to the logging step. A second send
 * on the same instance before the first reply is handled would overwrite them.
 */
using lanvevel;
using quariria.helpers;
using quariria.viewinterfaces;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace quariria.MedicareClaiming.MWS
{
    class OECClaim : ClaimingFunctions
    {
        /// <summary>
        /// _request and _correlationId are set by SendOECClaim and read by WriteTansLog. _response
        /// is set by ResponseMessageHandle before WriteTansLog reads its Status.
        /// </summary>
        OnlineEligibilityCheckRequest _request;
        OnlineEligibilityCheckResponse _response;
        string _correlationId = null;

        public OECClaim(string locationId, int deviceId) : base(null, null, locationId, deviceId) { }

        public async Task<ResponseResult> SendOECClaim(OnlineEligibilityCheckRequest request, MWSUrl mwsUrl)
        {
            // LocationId is [JsonIgnore] on the request, so this value is not serialised into the
            // body.
            request.LocationId = this.LocationId;
            _request = request;

            // Only ECF, compared by reference, is keyed on the health fund member number; every
            // other URL uses the Medicare number. The matching patient section must be non-null:
            // an ECF request without PatientHealthFund, or any other request without
            // PatientMedicare, throws NullReferenceException here.
            string dhs_subjectId = mwsUrl == MWSUrl.ECF ? BaseFuncs.SanitiseHealthFundNumber(request.OECClaim.Patient.PatientHealthFund.MemberNumber) : BaseFuncs.SanitiseMedicareNumber(request.OECClaim.Patient.PatientMedicare.MemberNumber);
            // Generated once per send and kept so that the log row can store it as @Hicclaim,
            // tying the row to this transmission.
            _correlationId = BaseFunctions.GenerateCorrelationId(this.LocationId);
            var response = await SendRequest(HttpMethod.Post, dhs_subjectId, mwsUrl, request, _correlationId).ConfigureAwait(false);

            return await HandleResponse(response).ConfigureAwait(false);
        }

        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            _response = Newtonsoft.Json.JsonConvert.DeserializeObject<OnlineEligibilityCheckResponse>(responseJson);
            // The log row is written before the status is examined, so every deserialised reply
            // produces a row, whatever its outcome.
            WriteTansLog();
            // Only these two statuses count as failure. Any other value, including a null Status,
            // is treated as success, and the raw JSON is handed back in AnyMessage for the caller
            // to parse.
            if (_response.Status == "MEDICARE_UNAVAILABLE" || _response.Status == "HEALTH_FUND_UNAVAILABLE")
            {
                this.Result.Success = false;
                // Error text layout: the overall status line, then a Medicare line, a blank line
                // and a health fund line, each status line added only when both its code and text
                // are non-blank. The final Trim drops the trailing blank line when the health fund
                // line is absent.
                StringBuilder text = new StringBuilder("");
                text.AppendLine("OEC Report Status: " + _response.Status);
                if (!string.IsNullOrWhiteSpace(_response.OECMedicareStatus?.ResponseStatus?.Code) && !string.IsNullOrWhiteSpace(_response.OECMedicareStatus?.ResponseStatus?.Text))
                    text.AppendLine("Medicare Status: " + _response.OECMedicareStatus.ResponseStatus.Code + " - " + _response.OECMedicareStatus.ResponseStatus.Text);
                text.AppendLine();
                if (!string.IsNullOrWhiteSpace(_response.OECHealthFundStatus?.ResponseStatus?.Code) && !string.IsNullOrWhiteSpace(_response.OECHealthFundStatus?.ResponseStatus?.Text))
                    text.AppendLine("Health Fund Status: " + _response.OECHealthFundStatus.ResponseStatus.Code + " - " + _response.OECHealthFundStatus.ResponseStatus.Text);
                this.Result.ErrorText = text.ToString().Trim();
            }
            else
            {
                this.Result.Success = true;
                this.Result.AnyMessage = responseJson;
            }

            return this.Result;
        }

        /// <summary>
        /// Write OEC TansLog
        /// </summary>
        private string WriteTansLog()
        {
            // One timestamp feeds @Transdate, @Tdate (date part) and @Ttime, so the three columns
            // always agree. Ttime is the TimeSpan text: hours, minutes and seconds, plus seven
            // fractional digits when the fraction is non-zero.
            var transdate = DateTime.Now;
            string notes = null;
            string ttime = transdate.TimeOfDay.ToString();
            byte paid = 0;
            byte sdd = 0;
            // Only MEDICARE_UNAVAILABLE is logged as not processed (0); HEALTH_FUND_UNAVAILABLE
            // and every other status log 1.
            byte procd = (_response.Status == "MEDICARE_UNAVAILABLE") ? (byte)0 : (byte)1;
            var username = DatabaseConnector.UserName;
            string vipclaim = _request.OECClaim.AccountReferenceId;
            string hicclaim = _correlationId;
            // Missing provider, Medicare or health fund sections become empty strings in text
            // columns and null in the integer ids. Patient.PatientIdentity, however, must be
            // present.
            string srvprovno = _request.OECClaim.PrincipalProvider?.ProviderNumber ?? "";
            int? srvProviderId = _request.OECClaim.PrincipalProvider?.ProviderId;
            string firstname = _request.OECClaim.Patient.PatientIdentity.GivenName;
            string surname = _request.OECClaim.Patient.PatientIdentity.FamilyName;
            string medNo = _request.OECClaim.Patient.PatientMedicare?.MemberNumber ?? "";
            string refNo = _request.OECClaim.Patient.PatientMedicare?.MemberRefNumber ?? "";
            int? patId = _request.OECClaim.Patient.PatientId;
            string fundBrandId = _request.OECClaim.Patient.PatientHealthFund?.Organisation ?? "";
            string fundMemNo = _request.OECClaim.Patient.PatientHealthFund?.MemberNumber ?? "";
            var claimtype = "OEC";

            // The servicing provider is also logged as payee, the paid and same-day-delete flags
            // are always 0, and @mws is fixed at 1.
            var parameters = new SqlParameter[]{
                    DatabaseExtensions.NewParameter("@Transdate", SqlDbType.DateTime, transdate, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Hicclaim", hicclaim, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Vipclaim", vipclaim, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Firstname", firstname, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Surname", surname, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Medno", medNo, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Refno", refNo, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Fk_patkey_masterid", SqlDbType.Int, patId, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Srvprovno", srvprovno, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@SrvProviderId", SqlDbType.Int, srvProviderId, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Tdate", SqlDbType.Date, transdate, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Ttime", ttime, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Ctype", claimtype, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Paid", SqlDbType.TinyInt, paid, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Sdd", SqlDbType.TinyInt, sdd, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Procd", SqlDbType.TinyInt, procd, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Payeprovno", srvprovno, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@payeProviderid", SqlDbType.Int, srvProviderId, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Notes", notes, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Hiclocation", LocationId, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@FundBrandId", fundBrandId, 10, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@FundMembershipNum", fundMemNo, 20, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@mws", SqlDbType.TinyInt, 1, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@fk_prodadevice_prodadeviceid", SqlDbType.Int, DeviceId, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@UserName", username, 50, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("claimstatus", _response.Status, 100, ParameterDirection.Input)
            };

            // Returns the inserted row's id as text; ResponseMessageHandle discards it.
            var id = DatabaseExtensions.ExecuteScalar("dbo.MWSTranslogInsert", parameters);

            return id.ToString();
        }
    }
}
