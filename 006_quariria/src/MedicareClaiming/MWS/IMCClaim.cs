/*
 * Submits an in-patient medical claim to MWS and records the outcome. SendIMCClaim first
 * normalises referral and self-deemed fields in place, then keeps the request and a new
 * correlation id in fields. It then posts the request under the patient's Medicare number and
 * hands the reply to the inherited HandleResponse. The overridden ResponseMessageHandle parses the
 * reply, builds a readable summary and, for accepted statuses, calls SetMWSTranslog. That method
 * reads the stored request, response and correlation id, so it depends on SendIMCClaim and the
 * parse having run first on the same instance.
 */
using quariria.helpers;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using lanvevel;
using quariria.viewinterfaces;
using System.Data.SqlClient;
using System.Data;
using System.Transactions;

namespace quariria.MedicareClaiming.MWS
{
    class IMCClaim : ClaimingFunctions
    {
        /// <summary>
        /// The request as sent, after normalisation; SetMWSTranslog reads patient, provider and
        /// event details from it.
        /// </summary>
        IMCClaimRequest _request;
        /// <summary>
        /// The parsed reply; its Status is written to the translog as claimstatus.
        /// </summary>
        InPatientMedicalClaimResponse _response;
        string _responseJson = "";
        /// <summary>
        /// Set only for statuses other than SUCCESS. This and the two error fields are only ever
        /// assigned, never reset, so they keep earlier values across calls on the same instance.
        /// </summary>
        string _accountReferenceId = "";
        string _errCode = "";
        string _errDet = "";
        string _correlationId = "";

        public IMCClaim(int? masterid = null, IDialog dialog = null) : base(masterid, dialog)
        {
        }

        /// <summary>
        /// Requires Patient.PatientMedicare to be set, since its member number is read without a
        /// null check.
        /// </summary>
        public async Task<ResponseResult> SendIMCClaim(IMCClaimRequest request, MWSUrl mwsUrl)
        {
            // Runs before the request is stored and sent, so the posted body and the translog both
            // see the normalised fields.
            FixServiceTypeCodeValidation(request, mwsUrl);
            _request = request;
            // A blank or hyphen-only Medicare number gives a null subject id.
            string dhs_subjectId = BaseFuncs.SanitiseMedicareNumber(request.InPatMedClaim.Patient.PatientMedicare.MemberNumber);

            _correlationId = BaseFunctions.GenerateCorrelationId(MWSHelper.LocationId);

            return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, mwsUrl, request, _correlationId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns the reply into a multi-line summary in ErrorText and keeps the raw JSON in
        /// AnyMessage. Success is set only when the status is accepted and the translog write has
        /// finished, so if that write throws, Success stays unset.
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            _responseJson = responseJson;
            var response = JsonConvert.DeserializeObject<InPatientMedicalClaimResponse>(responseJson);
            _response = response;
            var sb = new StringBuilder("");

            if (response != null)
            {
                sb.AppendLine("Claim Assessment Status: " + response.Status).AppendLine();
                // For any status other than SUCCESS, the account reference is kept and listed,
                // together with the fund status when one is present; ClaimSummary is read without
                // a null check.
                if(response.Status != "SUCCESS")
                {
                     _accountReferenceId = response.ClaimSummary.AccountReferenceId;
                    sb.AppendLine("Account Reference Id: " + response.ClaimSummary.AccountReferenceId);
                    if (response.FundMembershipStatus != null)
                    {
                        sb.AppendLine("Healthfund Status: " + response.FundMembershipStatus.ResponseStatus?.Code + ": " + response.FundMembershipStatus.ResponseStatus?.Text);
                    }
                    sb.AppendLine();
                }
                // The Medicare status code and text are kept separately in _errCode and _errDet
                // and also appended to the summary.
                if (!string.IsNullOrWhiteSpace(response.MembershipStatus?.ResponseStatus?.Code))
                {
                    _errCode = response.MembershipStatus.ResponseStatus.Code;
                    sb.AppendLine("Medicare Status Code: " + response.MembershipStatus.ResponseStatus.Code);
                }
                if (!string.IsNullOrWhiteSpace(response.MembershipStatus?.ResponseStatus?.Text))
                {
                    _errDet = response.MembershipStatus.ResponseStatus.Text;
                    sb.AppendLine("Medicare Status Text: " + response.MembershipStatus.ResponseStatus.Text);
                }
                // These lines report the current membership number, reference number and given
                // name whenever the reply contains them.
                if (!string.IsNullOrWhiteSpace(response.MembershipStatus?.CurrentMembership?.MemberNumber))
                {
                    sb.AppendLine("Medicare Status Code: This differs to the value sent. " + response.MembershipStatus.CurrentMembership.MemberNumber);
                }
                if (!string.IsNullOrWhiteSpace(response.MembershipStatus?.CurrentMembership?.MemberRefNumber))
                {
                    sb.AppendLine("Medicare Status Code: This differs to the value sent. " + response.MembershipStatus?.CurrentMembership?.MemberRefNumber);
                }
                if (!string.IsNullOrWhiteSpace(response.MembershipStatus?.CurrentMember?.GivenName))
                {
                    sb.AppendLine("Medicare Status Code: This differs to the value sent. " + response.MembershipStatus.CurrentMember.GivenName);
                }                
            }
            Result.AnyMessage = responseJson;
            // Trim removes the trailing blank lines that the AppendLine calls leave.
            Result.ErrorText = sb.ToString().Trim();
            // This is a substring test on one space-separated string, so a status counts as
            // accepted when its text occurs anywhere in that list.
            if ("SUCCESS RECEIVED MEDICARE_VERIFIED HEALTH_FUND_VERIFIED".Contains(response.Status))
            {
                SetMWSTranslog(Result.ErrorText);
                Result.Success = true;
            }
            return Result;
        }
        /// <summary>
        /// Inserts one translog row, then marks each medical event's transaction row and each
        /// service's debit items as sent. The RequiresNew scope makes these writes commit together,
        /// apart from any surrounding transaction; a throw before Complete rolls them all back when
        /// the scope is disposed.
        /// </summary>
        public void SetMWSTranslog(string notes)
        {
            var dtime = DateTime.Now;
            // TimeSpan's default text, such as 14:05:09.1234567, is stored as the time; dtime is
            // reused for both the date-time and the date parameters.
            string ttime = dtime.TimeOfDay.ToString();

            string user = DatabaseConnector.UserName;
            using (TransactionScope scope = DatabaseExtensions.NewTransaction(TransactionScopeOption.RequiresNew))
            {
                // The provider number and id come from the first medical event, so the claim must
                // have at least one. The payee provider number also comes from that event, but the
                // payee provider id comes from PrincipalProvider. Paid, Sdd and Procd are written
                // as 0 and mws as 1, and @Notes receives the claim type code.
                int? mwsTranslogId = DatabaseExtensions.ExecuteScalar("dbo.MWSTranslogInsert",
                    DatabaseExtensions.NewParameter("@Transdate", SqlDbType.DateTime, dtime),
                    DatabaseExtensions.Varchar("@Hicclaim", _correlationId),
                    DatabaseExtensions.Varchar("@Vipclaim", _request.InPatMedClaim.AccountReferenceId),
                    DatabaseExtensions.Varchar("@Firstname", _request.InPatMedClaim.Patient.PatientIdentity.GivenName),
                    DatabaseExtensions.Varchar("@Surname", _request.InPatMedClaim.Patient.PatientIdentity.FamilyName),
                    DatabaseExtensions.Varchar("@Medno", _request.InPatMedClaim.Patient.PatientMedicare.MemberNumber),
                    DatabaseExtensions.Varchar("@Refno", _request.InPatMedClaim.Patient.PatientMedicare.MemberRefNumber),
                    DatabaseExtensions.NewParameter("@Fk_patkey_masterid", SqlDbType.Int, _request.InPatMedClaim.Patient.PatientId),
                    DatabaseExtensions.Varchar("@Srvprovno", _request.InPatMedClaim.MedicalEvents[0].ServiceProvider.ProviderNumber),
                    DatabaseExtensions.NewParameter("@SrvProviderId", SqlDbType.Int, _request.InPatMedClaim.MedicalEvents[0].ServiceProvider.ProviderId),
                    DatabaseExtensions.NewParameter("@Tdate", SqlDbType.Date, dtime),
                    DatabaseExtensions.Varchar("@Ttime", ttime),
                    DatabaseExtensions.Varchar("@Ctype", "IMC"),

                    DatabaseExtensions.NewParameter("@Paid", SqlDbType.TinyInt, 0),
                    DatabaseExtensions.NewParameter("@Sdd", SqlDbType.TinyInt, 0),
                    DatabaseExtensions.NewParameter("@Procd", SqlDbType.TinyInt, 0),
                    DatabaseExtensions.Varchar("@Payeprovno", _request.InPatMedClaim.MedicalEvents[0].ServiceProvider.ProviderNumber),
                    DatabaseExtensions.NewParameter("@payeProviderid", SqlDbType.Int, _request.InPatMedClaim.PrincipalProvider.ProviderId),

                    DatabaseExtensions.Varchar("@Notes", _request.InPatMedClaim.ClaimTypeCode, -1),
                    DatabaseExtensions.Varchar("@Hiclocation", MWSHelper.LocationId),
                    DatabaseExtensions.Varchar("@FundBrandId", _request.InPatMedClaim.Patient.PatientHealthFund.Organisation, -1),
                    DatabaseExtensions.Varchar("@FundMembershipNum", _request.InPatMedClaim.Patient.PatientHealthFund.MemberNumber, -1),
                    DatabaseExtensions.NewParameter("@mws", SqlDbType.TinyInt, 1),
                    DatabaseExtensions.NewParameter("@fk_prodadevice_prodadeviceid", SqlDbType.Int, MWSHelper.DeviceId),
                    DatabaseExtensions.Varchar("@UserName", user, 50),
                    DatabaseExtensions.Varchar("claimstatus", _response.Status));
                //update transaction
                foreach (var me in _request.InPatMedClaim.MedicalEvents)
                {
                    // Every event's transaction row is flagged as sent and given the account
                    // reference id, and the reply summary passed in as notes is stored as its
                    // error message.
                    DatabaseExtensions.Update("UPDATE dbo.[u_transact] SET hicolsent = 1, easyclaim = 1, hicolrefno = @vipclaim, errormsg = @errorMsg WHERE transactid =@transactId",
                        DatabaseExtensions.Varchar("@vipclaim", _request.InPatMedClaim.AccountReferenceId),
                        DatabaseExtensions.Varchar("@errorMsg", notes, -1),
                        DatabaseExtensions.NewParameter("@transactId", SqlDbType.Int, me.TransactionId));
                    //update debitItem
                    foreach (var s in me.Services)
                    {
                        // The match on LinkedDebitItemId as well as debtitemid gives linked debit
                        // items the same service id, with the event id stored as their voucher.
                        DatabaseExtensions.Update("UPDATE dbo.[u_debtitem] SET serviceid = @serviceId, VoucherId = @voucherId WHERE debtitemid = @debtitemid OR [LinkedDebitItemId] = @debtitemid",
                        DatabaseExtensions.Varchar("@serviceId", s.Id),
                        DatabaseExtensions.Varchar("@voucherId", me.Id),
                        DatabaseExtensions.NewParameter("@debtitemid", SqlDbType.Int, s.DebitItemId));
                    }
                }
                // Without this call, disposing the scope would roll back the insert and all the
                // updates.
                scope.Complete();
            }
        }

        /// <summary>
        /// Adjusts referral fields on every event according to the claim's service type code; codes
        /// other than O, S and P leave the request unchanged.
        /// </summary>
        internal override void FixServiceTypeCodeValidation(MWSRequestBase requestBase, MWSUrl mwsUrl)
        {
            // The direct cast throws InvalidCastException if any other request type is passed.
            var request = (IMCClaimRequest)requestBase;
            var claim = request.InPatMedClaim;
            //sort referal, selfdef and serviceType validations
            if (claim.ServiceTypeCode == "O")
            {
                foreach (var evt in claim.MedicalEvents)
                {
                    evt.Referral = null;
                    evt.ReferralOverrideCode = null;
                    foreach (var s in evt.Services)
                        s.SelfDeemedCode = null;
                }
            }
            else if (claim.ServiceTypeCode == "S")
            {
                // selfDef is reset for each event, so a self-deemed service affects only its own
                // event.
                foreach (var evt in claim.MedicalEvents)
                {
                    // Within an event, an existing override code clears every service's
                    // self-deemed code; otherwise an SD or SS code marks the event self-deemed.
                    // For example, with no referral, no override and services [SD], selfDef
                    // becomes true and the override stays null. With services [null], the override
                    // becomes "N".
                    var selfDef = false;
                    foreach (var s in evt.Services)
                    {
                        if (evt.ReferralOverrideCode != null)
                            s.SelfDeemedCode = null;
                        else
                        {
                            if (s.SelfDeemedCode == "SD" || s.SelfDeemedCode == "SS")
                                selfDef = true;
                        }
                    }
                    if (evt.Referral == null && !selfDef && evt.ReferralOverrideCode == null)
                        evt.ReferralOverrideCode = "N";
                    else
                    {
                        if (selfDef)
                            evt.ReferralOverrideCode = null;
                    }
                }
            }
            else if (claim.ServiceTypeCode == "P")
            {
                // For service type P, any SD service removes its event's referral, and every
                // event's override code is cleared.
                foreach (var evt in claim.MedicalEvents)
                {
                    foreach (var s in evt.Services)
                    {
                        if (s.SelfDeemedCode == "SD")
                            evt.Referral = null;
                    }
                    evt.ReferralOverrideCode = null;
                }
            }
        }
    }
}
