/*
 * Sends an interactive patient claim to MWS and records the outcome in the practice database.
 * SendPCIClaim picks the endpoint from the service type code, adjusts referral fields with
 * FixServiceTypeCodeValidation, stamps the lodgement time, chooses a correlation id and posts the
 * request. ResponseMessageHandle, the override that reads the reply JSON, builds the summary text
 * for the user; for the four Medicare outcome statuses it calls SetMWSTranslog. SetMWSTranslog and
 * SavePCIReport read the request, the response, the reply text and the correlation id from fields,
 * so they need SendPCIClaim and ResponseMessageHandle to have run first on the same instance.
 */
using quariria.easyclaim;
using quariria.helpers;
using quariria.helpers.Interfaces;
using quariria.hm;
using quariria.viewinterfaces;
using lanvevel;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Transactions;

namespace quariria.MedicareClaiming.MWS
{
    internal class PCIClaim : ClaimingFunctions
    {
        /// <summary>
        /// _request is set by SendPCIClaim. SetMWSTranslog and SavePCIReport read it, and they also
        /// read _response, so neither may run before a reply has been stored.
        /// </summary>
        private PatientClaimInteractiveRequest _request;
        private PatientClaimInteractiveResponse _response;
        /// <summary>
        /// Raw reply text, saved by SavePCIReport as the MWS response; it starts empty.
        /// </summary>
        private string _responseJson = "";
        /// <summary>
        /// Either reused from a recent pendable translog row or newly generated. It is sent with
        /// the request and stored as Hicclaim, which is the column the reuse lookup reads back.
        /// </summary>
        private string _correlationId = null;

        public PCIClaim(int? masterid, IDialog dialog, string locationId, int deviceId) : base(masterid, dialog, locationId, deviceId) { }

        public async Task<ResponseResult> SendPCIClaim(PatientClaimInteractiveRequest request)
        {
            try
            {
                // Service type "S" selects PCIS and "P" selects PCIP. Any other value, including
                // null, falls through to PCIG.
                var mwsUrl = request.PCIPatientClaimInteractive.ServiceTypeCode == "S" ? MWSUrl.PCIS : request.PCIPatientClaimInteractive.ServiceTypeCode == "P" ? MWSUrl.PCIP : MWSUrl.PCIG;

                // Must run before the request is sent, because it nulls or sets referral fields
                // and self-deemed codes on this same request object.
                FixServiceTypeCodeValidation(request, mwsUrl);

                // Local clock time; SetMWSTranslog later splits it into the date and time-of-day
                // columns.
                request.PCIPatientClaimInteractive.DateTimeOfLodgement = DateTime.Now;

                _request = request;

                // The subject id passed to SendRequest is the sanitised patient member number.
                var dhs_subjectId = BaseFuncs.SanitiseMedicareNumber(request.PCIPatientClaimInteractive.Patient.PatientMedicare.MemberNumber);

                //generating correlation id, unless a translogid exists to reuse
                //get the last PCI sent within the last hour and if the overall result is pendable reuse the correlation ID
                string hicclaim = "";
                DateTime? transdate = null;
                string claimStatus = "";
                @"SELECT TOP 1 hicclaim, transdate, claimstatus FROM dbo.[u_translog] WHERE [ctype] = 'PCI' AND  [vipclaim] like @vipclaim AND [sdd] = 0 AND [status] = 0 ORDER BY transdate DESC".Select(dr => {
                    // The query returns at most one row: the newest PCI translog for this account
                    // reference with sdd and status both 0. If no row matches, the three locals
                    // keep their empty or null defaults and a new id is generated below.
                    hicclaim = DatabaseExtensions.to<string>("hicclaim", dr);
                    transdate = DatabaseExtensions.to<DateTime?>("transdate", dr);
                    claimStatus = DatabaseExtensions.to<string>("claimstatus", dr);
                }, false, DatabaseExtensions.Varchar("@vipclaim", this._request.PCIPatientClaimInteractive.AccountReferenceId, 10, ParameterDirection.Input));
                // Reuse needs all three conditions: a stored correlation id, a transdate less than
                // an hour old, and the status MEDICARE_PENDABLE. Example: a pendable claim logged
                // at 10:15 is reused by a resend at 11:00 but not by one at 11:20.
                var flag = (!string.IsNullOrWhiteSpace(hicclaim) && transdate != null && transdate.Value.AddHours(1) > System.DateTime.Now
                    && claimStatus == "MEDICARE_PENDABLE");
                if (flag)
                {
                    // A resend within the hour goes out under the pendable claim's correlation id.
                    this._correlationId = hicclaim;
                }
                else
                {
                    // Otherwise a new id is built from the location id.
                    this._correlationId = BaseFunctions.GenerateCorrelationId(this.LocationId);
                }

                // After ConfigureAwait(false) the rest of the method can continue on any thread,
                // so this code must not rely on the caller's context.
                var httpResponse = await SendRequest(HttpMethod.Post, dhs_subjectId, mwsUrl, request, this._correlationId).ConfigureAwait(false);
                
                return await HandleResponse(httpResponse);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            // Kept for SavePCIReport, which stores it as the MWS response.
            _responseJson = responseJson;

            PatientClaimInteractiveResponse response = JsonConvert.DeserializeObject<PatientClaimInteractiveResponse>(responseJson);
            _response = response;
            
            //StringBuilder
            StringBuilder errorBuilder = new StringBuilder("");
            // The status line always comes first. Each line after it is added only when its data
            // is present, so a bare reply gives just this line.
            errorBuilder.AppendLine("Claim Status: " + response.Status);

            //Check ClaimAssessments for Errors
            if (response.PCIClaimAssessment != null) 
            {
                // An assessment-level error is printed as "code - text".
                if (response.PCIClaimAssessment.Error != null)
                {
                    errorBuilder.AppendLine("Claim Assessment Status: " + response.PCIClaimAssessment.Error.Code + " - " + response.PCIClaimAssessment.Error.Text);
                }
                //Check for Patient Info
                var mNumber = response.PCIClaimAssessment.RespPatient?.CurrentMembership?.MemberNumber;
                var refNumber = response.PCIClaimAssessment.RespPatient?.CurrentMembership?.MemberRefNumber;
                // Patient details are printed only when both the member number and the reference
                // number are non-blank.
                if (!string.IsNullOrWhiteSpace(mNumber) && !string.IsNullOrWhiteSpace(refNumber))
                {
                    errorBuilder.AppendLine("Patient Medicare Number: " + mNumber);
                    errorBuilder.AppendLine("Patient Medicare RefNumber: " + refNumber);
                }
                //Check for Claimant Info
                var claMedicareNumber = response.PCIClaimAssessment.RespClaimant?.CurrentMembership?.MemberNumber;
                var claRefNumber = response.PCIClaimAssessment.RespClaimant?.CurrentMembership?.MemberRefNumber;
                // Claimant lines need both claimant values present, and each must differ from the
                // patient's. Example: the same number with a different reference number prints
                // nothing.
                if ((!string.IsNullOrWhiteSpace(claMedicareNumber) && claMedicareNumber != mNumber)
                    && (!string.IsNullOrWhiteSpace(claRefNumber) && claRefNumber != refNumber))
                {
                    errorBuilder.AppendLine("Claimant Medicare Number: " + claMedicareNumber);
                    errorBuilder.AppendLine("Claimant Medicare RefNumber: " + claRefNumber);
                }

                //Check for Services in Medical Events that have a code in either Error or Assessment codes
                if (response.PCIClaimAssessment.RespMedicalEvents != null)
                {
                    // RespServices is iterated without a null check, so every medical event in the
                    // reply must carry a service array.
                    foreach(var responseMedicalEvent in response.PCIClaimAssessment.RespMedicalEvents)
                    {
                        foreach(var responseService in responseMedicalEvent.RespServices)
                        {
                            // Both codes are turned into text through ReturnCodes; the error code
                            // is null when the service has no error. A service is listed only when
                            // at least one of the two lookups returns non-blank text.
                            var assesmentErrorDetails = ReturnCodes.GetMedicareStatusCodeDetails(responseService.AssessmentCode);
                            var serviceErrorDetails = ReturnCodes.GetMedicareStatusCodeDetails(responseService.Error?.Code);

                            if (!string.IsNullOrWhiteSpace(assesmentErrorDetails) || !string.IsNullOrWhiteSpace(serviceErrorDetails))
                            {
                                errorBuilder.AppendLine("Service Item Number: " + responseService.ItemNumber);
                                if (!string.IsNullOrWhiteSpace(assesmentErrorDetails))
                                    errorBuilder.AppendLine("Assessment Code: " + assesmentErrorDetails);
                                if (!string.IsNullOrWhiteSpace(serviceErrorDetails))
                                    errorBuilder.AppendLine("Error: " + serviceErrorDetails);
                            }
                        }
                    }
                }
            }

            //Inform user if status is Pendable
            if(response.Status == "MEDICARE_PENDABLE")
            {
                // A blank line separates the pendable notice from the details above it.
                errorBuilder.AppendLine();
                errorBuilder.AppendLine("The claim has been marked as Pendable, adjustments may need to be made to the invoice to be accepted by Medicare.");
            }

            // The full reply is kept as AnyMessage whatever the status. ErrorText is the summary
            // with its trailing line break trimmed.
            Result.AnyMessage = responseJson;
            Result.ErrorText = errorBuilder.ToString().Trim();

            // Only these four statuses are treated as a processed claim: each is logged to the
            // translog and marked successful. Any other status leaves Success as it was and writes
            // nothing to the database.
            if(response.Status == "MEDICARE_ASSESSED" || response.Status == "MEDICARE_PENDABLE" || response.Status == "MEDICARE_PENDED" || response.Status == "MEDICARE_REJECTED")
            {
                SetMWSTranslog(Result.ErrorText);
                Result.Success = true;
            }

            return Result;
        }


        /// <summary>
        /// Writes one translog row for the claim, marks each transaction and debit item, and saves
        /// the report, all in one new transaction scope. A failure in any step therefore commits
        /// none of the writes. It reads _request, _correlationId and _response, so it needs a
        /// completed send and a handled reply.
        /// </summary>
        public void SetMWSTranslog(string notes)
        {
            // Covers a request that reaches here without SendPCIClaim having stamped the time.
            if (!_request.PCIPatientClaimInteractive.DateTimeOfLodgement.HasValue)
            {
                _request.PCIPatientClaimInteractive.DateTimeOfLodgement = DateTime.Now;
            }

            // Example: a lodgement at 14:05:30.12 gives its date at midnight for @Tdate and
            // "14:05:30.1200000" for @Ttime, because TimeSpan prints seven fractional digits when
            // any of them are non-zero.
            var date = _request.PCIPatientClaimInteractive.DateTimeOfLodgement.Value.Date;
            var timeOfLodgement = _request.PCIPatientClaimInteractive.DateTimeOfLodgement.Value.TimeOfDay.ToString();

            // New rows start unpaid, not same-day deleted and not processed. The sdd flag is what
            // SendPCIClaim's reuse lookup filters on and what PCISameDayDelete later sets to 1.
            byte paid = 0;
            byte sdd = 0;
            byte procd = 0;
            var hiclocation = this.LocationId;
            var errorMsg = notes;
            var username = lanvevel.DatabaseConnector.UserName;

            var vipClaim = this._request.PCIPatientClaimInteractive.AccountReferenceId;
            // Hicclaim holds the correlation id, and SendPCIClaim reads it back when reusing an id
            // for a pendable claim.
            var hicClaim = this._correlationId;
            var srvProviderNo = this._request.PCIPatientClaimInteractive.ServiceProvider.ProviderNumber;
            var srvProviderId = this._request.PCIPatientClaimInteractive.ServiceProvider.ProviderId;
            var payeeProvNo = this._request.PCIPatientClaimInteractive.PayeeProvider?.ProviderNumber;
            var payeeProviderId = this._request.PCIPatientClaimInteractive.PayeeProvider?.ProviderId;

            //payee is optional, if not set default to provider
            if (string.IsNullOrWhiteSpace(payeeProvNo)) {
                // When the payee is missing, both the payee number and the payee id come from the
                // service provider.
                payeeProvNo = srvProviderNo;
                payeeProviderId = srvProviderId;
            }

            var firstName = this._request.PCIPatientClaimInteractive.Patient.PatientIdentity.GivenName;
            var lastName = this._request.PCIPatientClaimInteractive.Patient.PatientIdentity.FamilyName;
            var medareNumber = this._request.PCIPatientClaimInteractive.Patient.PatientMedicare.MemberNumber;
            var refNumber = this._request.PCIPatientClaimInteractive.Patient.PatientMedicare.MemberRefNumber;
            var patientId = this._request.PCIPatientClaimInteractive.Patient.PatientId;
            var ctype = "PCI";

            using (var ts = DatabaseExtensions.NewTransaction(TransactionScopeOption.RequiresNew)) {

                // The scalar result is the new translog id, which is passed to SavePCIReport so
                // the report row can point at it; @mws is always 1 from this path.
                int? translogId = "dbo.MWSTranslogInsert".ExecuteScalar(
                    DatabaseExtensions.NewParameter("@Transdate", SqlDbType.DateTime, this._request.PCIPatientClaimInteractive.DateTimeOfLodgement, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Hicclaim", hicClaim, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Vipclaim", vipClaim, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Firstname", firstName, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Surname", lastName, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Medno", medareNumber, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Refno", refNumber, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Fk_patkey_masterid", SqlDbType.Int, patientId, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Srvprovno", srvProviderNo, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@SrvProviderId", SqlDbType.Int, srvProviderId, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Tdate", SqlDbType.Date, date, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Ttime", timeOfLodgement, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Ctype", ctype, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Paid", SqlDbType.TinyInt, paid, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Sdd", SqlDbType.TinyInt, sdd, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@Procd", SqlDbType.TinyInt, procd, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Payeprovno", payeeProvNo, 100, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@payeProviderid", SqlDbType.Int, payeeProviderId, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Notes", errorMsg, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@Hiclocation", hiclocation, 100, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@FundBrandId", "", -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@FundMembershipNum", "", -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@mws", SqlDbType.TinyInt, 1, -1, ParameterDirection.Input),
                    DatabaseExtensions.NewParameter("@fk_prodadevice_prodadeviceid", SqlDbType.Int, this.DeviceId, -1, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("@UserName", username, 50, ParameterDirection.Input),
                    DatabaseExtensions.Varchar("claimstatus", this._response.Status, 100, ParameterDirection.Input)
                    );

                // Builds a list in the form "id,id," with a trailing comma, which SavePCIReport
                // trims.
                string transactids = "";
                // Each event's transaction is marked as sent and tagged with the account reference
                // as hicolrefno. PCISameDayDelete matches on that hicolrefno to undo these flags.
                foreach (var medicalEvent in this._request.PCIPatientClaimInteractive.MedicalEvents)
                {
                    "UPDATE dbo.[u_transact] SET hicolsent = 1, easyclaim = 1, hicolrefno = @vipclaim, errormsg = @notes WHERE transactid =@transactId".Update(
                        DatabaseExtensions.Varchar("@vipclaim", vipClaim, 100, ParameterDirection.Input),
                        DatabaseExtensions.Varchar("@Notes", errorMsg, -1, ParameterDirection.Input),
                        DatabaseExtensions.NewParameter("@transactId", SqlDbType.Int, medicalEvent.TransactionId, -1, ParameterDirection.Input)
                    );
                    // An event without a TransactionId makes .Value throw here. The scope is then
                    // not completed, so nothing is committed.
                    transactids += medicalEvent.TransactionId.Value.ToString() + ",";

                    // Each service's debit item, and any item whose LinkedDebitItemId points to
                    // it, gets the service id and the medical event id as VoucherId.
                    foreach (var service in medicalEvent.Services)
                    {
                        "UPDATE dbo.[u_debtitem] SET serviceid =@serviceId, VoucherId=@voucherId WHERE debtitemid = @debtitemid OR [LinkedDebitItemId] = @debtitemid".Update(
                        DatabaseExtensions.Varchar("@serviceId", service.Id, 100, ParameterDirection.Input),
                        DatabaseExtensions.Varchar("@voucherId", medicalEvent.Id, 100, ParameterDirection.Input),
                        DatabaseExtensions.NewParameter("@debtitemid", SqlDbType.Int, service.DebitItemId, -1, ParameterDirection.Input)
                        );
                    }
                }

                // Runs inside the same scope, so the report row commits only together with the
                // translog row and the updates.
                SavePCIReport(transactids, translogId);
                // Without Complete, disposing the scope rolls back every write above.
                ts.Complete();

            }

        }

        /// <summary>
        /// Saves the request JSON, the reply text and the assessment error against the translog id
        /// through dbo.mwspcireportupdate.
        /// </summary>
        void SavePCIReport(string transactids, int? translogId) {

            var transdate = DateTime.Now;
            string username = DatabaseConnector.UserName;
            var patientid = this._request.PCIPatientClaimInteractive.Patient.PatientId;

            //make sure the transactids is correct
            if (string.IsNullOrWhiteSpace(transactids)) {
                foreach (var medicalEvent in this._request.PCIPatientClaimInteractive.MedicalEvents)
                {
                    transactids += medicalEvent.TransactionId.Value.ToString() + ",";
                }
            }

            // Null members are left out, and the text is indented for reading.
            var mwsReq = JsonConvert.SerializeObject(this._request, Formatting.Indented,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            // Errcode and Errdet are null when the reply has no assessment or no error. The ids go
            // in without the trailing comma; for example "12,15," becomes "12,15".
            var sqlresult = lanvevel.DatabaseExtensions.ExecuteScalar("dbo.mwspcireportupdate",
                DatabaseExtensions.Varchar("@Locationid", this.LocationId, 100, ParameterDirection.Input),
                DatabaseExtensions.Varchar("Claimstatus", this._response.Status, 100, ParameterDirection.Input),
                DatabaseExtensions.Varchar("@Errcode", this._response.PCIClaimAssessment?.Error?.Code, 100, ParameterDirection.Input),
                DatabaseExtensions.Varchar("@Errdet", this._response.PCIClaimAssessment?.Error?.Text, -1, ParameterDirection.Input),
                DatabaseExtensions.Varchar("@Transactids", transactids.TrimEnd(','), -1, ParameterDirection.Input),
                DatabaseExtensions.NewParameter("@Translogid", SqlDbType.Int, translogId, -1, ParameterDirection.Input),
                DatabaseExtensions.Varchar("@MWSRequest", mwsReq, -1, ParameterDirection.Input),
                DatabaseExtensions.Varchar("@MWSResponse", _responseJson, -1, ParameterDirection.Input),
                DatabaseExtensions.Varchar("@UserName", username, 50, ParameterDirection.Input)
            );
        }

        /// <summary>
        /// Changes the request in place so that referral data matches the endpoint. PCIG drops the
        /// referral, the override code and every self-deemed code. PCIS and PCIP clear or fill the
        /// override code depending on which services carry a self-deemed code.
        /// </summary>
        internal override void FixServiceTypeCodeValidation(MWSRequestBase requestBase, MWSUrl mwsUrl)
        {
            // The cast throws InvalidCastException for any other request type.
            var request = (PatientClaimInteractiveRequest)(requestBase);

            if (mwsUrl == MWSUrl.PCIG)
            {
                request.PCIPatientClaimInteractive.Referral = null;
                request.PCIPatientClaimInteractive.ReferralOverrideCode = null;
                foreach (var medicalEvent in request.PCIPatientClaimInteractive.MedicalEvents)
                {
                    foreach (var service in medicalEvent.Services)
                    {
                        service.SelfDeemedCode = null;
                    }
                }
            } else if (mwsUrl == MWSUrl.PCIS)
            {
                // A service coded "SD" or "SS" loses its code when an override code is already
                // present. Otherwise the flag records that the code must stay, so the override has
                // to be left empty.
                bool referralOverideCodeRequired = false;
                foreach (var medicalEvent in request.PCIPatientClaimInteractive.MedicalEvents)
                {
                    foreach (var service in medicalEvent.Services)
                    {
                        if (service.SelfDeemedCode == "SD" || service.SelfDeemedCode == "SS")
                        {
                            if (request.PCIPatientClaimInteractive.ReferralOverrideCode != null)
                                service.SelfDeemedCode = null;
                            else
                                referralOverideCodeRequired = true;
                        }
                    }
                }

                // With no referral and no such service, a missing override becomes "N". With such
                // a service, the override is cleared. Example: referral null, override null and
                // one "SD" service give flag true, so the override stays null and "SD" is kept. A
                // present referral with no flagged service changes nothing.
                if (request.PCIPatientClaimInteractive.Referral == null && !referralOverideCodeRequired)
                {
                    if (request.PCIPatientClaimInteractive.ReferralOverrideCode == null)
                        request.PCIPatientClaimInteractive.ReferralOverrideCode = "N";
                }
                else if (referralOverideCodeRequired)
                {
                    request.PCIPatientClaimInteractive.ReferralOverrideCode = null;
                }
            } else if (mwsUrl == MWSUrl.PCIP)
            {
                // Any non-null self-deemed code is removed when the referral type is "P" or an
                // override exists. Otherwise the flag is set.
                bool referralOverideCodeRequired = false;
                foreach (var medicalEvent in request.PCIPatientClaimInteractive.MedicalEvents)
                {
                    foreach (var service in medicalEvent.Services)
                    {
                        if (service.SelfDeemedCode != null)
                        {
                            if (request.PCIPatientClaimInteractive.Referral?.TypeCode == "P" || request.PCIPatientClaimInteractive.ReferralOverrideCode != null)
                                service.SelfDeemedCode = null;
                            else
                                referralOverideCodeRequired = true;
                        }
                    }
                }

                // Unlike PCIS, this branch also overwrites an existing override with "N". Example:
                // a referral of type "P", override null and a coded service lead to the code being
                // cleared and the flag staying false; because the referral is present and the
                // override is null, nothing more changes.
                if (!referralOverideCodeRequired && (request.PCIPatientClaimInteractive.Referral == null || request.PCIPatientClaimInteractive.ReferralOverrideCode != null))
                {
                    request.PCIPatientClaimInteractive.ReferralOverrideCode = "N";
                }
                else if (referralOverideCodeRequired)
                {
                    request.PCIPatientClaimInteractive.ReferralOverrideCode = null;
                }
            }
        }
    }
}
