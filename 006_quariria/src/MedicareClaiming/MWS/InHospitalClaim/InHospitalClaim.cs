/*
 * Sends an in-hospital claim and records the outcome in the local database. SendInHospitalClaim
 * stores the request, builds a subject id from the fund member number and a new correlation id,
 * picks one of two endpoints from the facility type code, and posts through inherited helpers.
 * ResponseMessageHandle turns the reply JSON into an InHospitalClaimResponse and builds a status
 * summary. On SUCCESS it writes a transaction log row and marks the transaction and its debt
 * items. The three fields are per-call state: the handler reads the request and correlation id
 * left by the send, so one instance should carry one claim at a time.
 */
using quariria;
using quariria.helpers;
using quariria.MedicareClaiming;
using quariria.viewinterfaces;
using lanvevel;
using symebex.helpers;
using symebex.models;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// SendRequest, HandleResponse, Result and LocationId are not declared here and come from
    /// ClaimingFunctions.
    /// </summary>
    internal class InHospitalClaim : ClaimingFunctions
    {
        #region Properties & Construtor

        /// <summary>
        /// Set by SendInHospitalClaim and read by the response handler, the log writer and the
        /// update method. Each of them dereferences it, so they throw if no send came first.
        /// </summary>
        private InHospitalClaimRequest _request = null;
        /// <summary>
        /// Filled only by ResponseMessageHandle. WriteTansLog reads its Status for the claimstatus
        /// parameter, so the log can only be written after deserialisation.
        /// </summary>
        private InHospitalClaimResponse _response = null;
        private string _correlationId = "";

        /// <summary>
        /// Passes every argument straight to the base class and stores nothing here.
        /// </summary>
        public InHospitalClaim(int? masterid, IDialog dialog, string locationId, int deviceId)
            : base(masterid, dialog, locationId, deviceId) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// SendInHospitalClaim claim and manages the full outcome
        /// </summary>
        public async Task<ResponseResult> SendInHospitalClaim(InHospitalClaimRequest request)
        {
            try
            {
                _request = request;   //store local
                // The member number is sanitised before use as the subject id. A null Claim,
                // PatientSummary or FundMembership throws here, before any request goes out.
                string dhs_subjectId = BaseFuncs.SanitiseHealthFundNumber(request.Claim.PatientSummary.FundMembership.MemberNumber);

                // A fresh id for each call; WriteTansLog later records this same value.
                _correlationId = BaseFunctions.GenerateCorrelationId(LocationId);

                // IHCPR is the default. Only facility type codes "1" and "4" switch to IHCPU; any
                // other value, including null, keeps IHCPR.
                MWSUrl mwsUrl = MWSUrl.IHCPR;
                if (request.Claim.FacilityTypeCode == "1" || request.Claim.FacilityTypeCode == "4") mwsUrl = MWSUrl.IHCPU;

                // The inner await sends and yields the raw response, which HandleResponse then
                // processes. ConfigureAwait(false) lets that processing resume on a thread-pool
                // thread instead of the caller's context.
                return await HandleResponse(await SendRequest(HttpMethod.Post, dhs_subjectId, mwsUrl, request, _correlationId).ConfigureAwait(false));
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Override Methods
        /// <summary>
        /// Over riden function to read In Hospital Claim response message
        /// </summary>
        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            // Text that is not valid JSON throws here. A literal JSON null gives a null _response,
            // and the next use of Status then throws.
            _response = JsonConvert.DeserializeObject<InHospitalClaimResponse>(responseJson);

            System.Text.StringBuilder sb = new System.Text.StringBuilder("");
            sb.AppendLine("Claim Status: " + _response.Status);
            // Fund status is optional in the reply, so its line is added only when present. Its
            // ResponseStatus is read without a null check.
            if (_response.FundMembershipStatus != null)
            {
                sb.AppendLine("Fund Status: " + _response.FundMembershipStatus.ResponseStatus.Code + " - " + _response.FundMembershipStatus.ResponseStatus.Text);
            }

            // Only the exact, case-sensitive text SUCCESS counts. Any other status, including
            // null, takes the failure branch.
            if (_response.Status == "SUCCESS")
            {
                Result.Success = true;
                Result.AnyMessage = sb.ToString().Trim();
                // The log row is written before the debt items are updated. If
                // UpdateServiceDetails then throws, this row is not part of its RequiresNew scope
                // and is not rolled back by it. Database errors from either call propagate out of
                // this handler.
                WriteTansLog(Result.ErrorText);
                UpdateServiceDetails(Result.ErrorText, _request.Claim.Summary.AccountReferenceId);
            }

            else
            {
                // On failure the same summary goes into ErrorText and nothing is written to the
                // database.
                Result.Success = false;
                Result.ErrorText = sb.ToString().Trim();
            }
            return Result;
        }

        /// <summary>
        /// Inserts one row through dbo.MWSTranslogInsert, built from the stored request, the
        /// correlation id and the response status. It returns the scalar as text, or an empty
        /// string when that scalar is null.
        /// </summary>
        string WriteTansLog(string notes)
        {
            // One timestamp feeds three parameters: the full DateTime for @Transdate, the date
            // alone for @Tdate, and the TimeOfDay text for @Ttime. For example, 14:05:09.5 becomes
            // "14:05:09.5000000".
            DateTime transdate = DateTime.Now;
            string claim = notes;
            string ttime = transdate.TimeOfDay.ToString();
            // The paid, sdd and processed flags always start at 0 for a new row.
            byte paid = 0;
            byte sdd = 0;
            byte proc = 0;
            string username = DatabaseConnector.UserName;
            // The claim's account reference id is stored as @Vipclaim, next to the correlation id
            // as @Hicclaim.
            string vipclaim = _request.Claim.Summary.AccountReferenceId;
            string hicclaim = _correlationId;
            // ServiceProvider is read without a null check, unlike PayeeProvider, so every claim
            // logged here must have one.
            string srvprovno = _request.Claim.ServiceProvider.ProviderNumber;
            int? srvProviderId = _request.Claim.ServiceProvider.ProviderId;
            string payeprovno = _request.Claim.PayeeProvider?.ProviderNumber;
            int? payeProviderId = _request.Claim.PayeeProvider?.ProviderId;

            //incase payee provider en claim message is wrong or empty populate it with service provider
            if (string.IsNullOrWhiteSpace(payeprovno))
            {
                payeprovno = srvprovno;
                payeProviderId = srvProviderId;
            }

            // Every row from this class is tagged with claim type IHC.
            var ctype = "IHC";
            // @Medno and @Refno are always null and @mws is fixed at 1. Location and device come
            // from MWSHelper, not from the constructor arguments. Fund details use ?., so a
            // missing membership stores nulls instead of throwing.
            SqlParameter[] p ={
                                DatabaseExtensions.NewParameter("@Transdate", SqlDbType.DateTime, transdate),
                                DatabaseExtensions.Varchar("@Hicclaim", hicclaim, 100),
                                DatabaseExtensions.Varchar("@Vipclaim", vipclaim, 100),
                                DatabaseExtensions.Varchar("@Firstname", _request.Claim.PatientSummary.Patient.PatientIdentity?.GivenName, 100),
                                DatabaseExtensions.Varchar("@Surname", _request.Claim.PatientSummary.Patient.PatientIdentity?.FamilyName, 100),
                                DatabaseExtensions.Varchar("@Medno", null, 100),
                                DatabaseExtensions.Varchar("@Refno", null, 100),
                                DatabaseExtensions.NewParameter("@Fk_patkey_masterid", SqlDbType.Int, _request.Claim.PatientSummary.Patient?.PatientId),
                                DatabaseExtensions.Varchar("@Srvprovno", srvprovno, 100),
                                DatabaseExtensions.NewParameter("@SrvProviderId", SqlDbType.Int, srvProviderId),
                                DatabaseExtensions.NewParameter("@Tdate", SqlDbType.Date, transdate),
                                DatabaseExtensions.Varchar("@Ttime", ttime, 100),
                                DatabaseExtensions.Varchar("@Ctype", ctype, 100),
                                DatabaseExtensions.NewParameter("@Paid", SqlDbType.TinyInt, paid),
                                DatabaseExtensions.NewParameter("@Sdd", SqlDbType.TinyInt, sdd),
                                DatabaseExtensions.NewParameter("@Procd", SqlDbType.TinyInt, proc),
                                DatabaseExtensions.Varchar("@Payeprovno", payeprovno, 100),
                                DatabaseExtensions.NewParameter("@payeProviderid", SqlDbType.Int, payeProviderId),
                                DatabaseExtensions.Varchar("@Notes", claim, -1),
                                DatabaseExtensions.Varchar("@Hiclocation", MWSHelper.LocationId, 100),
                                DatabaseExtensions.Varchar("@FundBrandId", _request.Claim.PatientSummary.FundMembership?.Organisation, 10),
                                DatabaseExtensions.Varchar("@FundMembershipNum", _request.Claim.PatientSummary.FundMembership?.MemberNumber, 30),
                                DatabaseExtensions.NewParameter("@mws", SqlDbType.TinyInt, 1),
                                DatabaseExtensions.NewParameter("@fk_prodadevice_prodadeviceid", SqlDbType.Int, MWSHelper.DeviceId),
                                DatabaseExtensions.Varchar("@UserName", username, 50),
                                DatabaseExtensions.Varchar("claimstatus",_response.Status, 100)
                        };

            int? m = DatabaseExtensions.ExecuteScalar("dbo.MWSTranslogInsert", p);
            return m.ToString();
        }

        /// <summary>
        /// Inside one new transaction, updates the claim's transaction row with sent flags, the
        /// account reference and the notes. It then writes each service segment's ServiceCode onto
        /// the debt item named by that segment's ServiceId.
        /// </summary>
        void UpdateServiceDetails(string notes, string vipclaim)
        {
            // RequiresNew runs these updates in their own transaction. If any update throws, the
            // block is left without Complete and all of them roll back.
            using (TransactionScope s = DatabaseExtensions.NewTransaction(TransactionScopeOption.RequiresNew))
            {
                // The IN list covers the transaction row and the row named by its
                // fk_link_transactid. When that link is null the list becomes (@transactId, NULL),
                // which matches only the transaction row itself.
                DatabaseExtensions.Update("UPDATE dbo.[u_transact] SET hicolsent = 1, easyclaim = 1, hicolrefno = @vipclaim, errormsg = @notes WHERE transactid in (@transactId, (SELECT fk_link_transactid from dbo.u_transact where transactID = @transactId))",
                        DatabaseExtensions.Varchar("@vipclaim", vipclaim, 100),
                        DatabaseExtensions.Varchar("@Notes", notes, -1),
                        DatabaseExtensions.NewParameter("@transactId", SqlDbType.Int, _request.Claim.TransactionId)
                    );

                // Every segment collection is null-checked first; an empty array simply performs
                // no updates.
                if (_request.Claim.Principal != null)
                {
                    foreach (PrincipalServiceSegment item in _request.Claim.Principal)
                    {
                        // The same linked-row pattern applies to debt items: both the item and its
                        // LinkedDebitItemId get the code. ServiceId is JsonIgnore, a local key
                        // never sent in the claim. A null ServiceId makes the list all null, so no
                        // row changes.
                        DatabaseExtensions.Update("UPDATE dbo.u_debtitem SET serviceid = @code WHERE debtitemid IN (@id, (select LinkedDebitItemId from dbo.u_debtitem where debtitemID = @id))",
                           DatabaseExtensions.Varchar("@code", item.ServiceCode, 100),
                           DatabaseExtensions.NewParameter("@id", SqlDbType.Int, item.ServiceId));

                        // Multiple services nested under a principal service are updated with
                        // their own ids and codes.
                        if (item.MultipleService != null)
                            foreach (MultipleServiceSegment multi in item.MultipleService)
                            {
                                DatabaseExtensions.Update("UPDATE dbo.u_debtitem SET serviceid = @code WHERE debtitemid IN (@id, (select LinkedDebitItemId from dbo.u_debtitem where debtitemID = @id))",
                                   DatabaseExtensions.Varchar("@code", multi.ServiceCode, 100),
                                   DatabaseExtensions.NewParameter("@id", SqlDbType.Int, multi.ServiceId));
                            }
                    }
                }

                // SingleValueBenefit is one object, not an array, so it gets exactly one update.
                if (_request.Claim.SingleValueBenefit != null)
                {
                    DatabaseExtensions.Update("UPDATE dbo.u_debtitem SET serviceid = @code WHERE debtitemid IN (@id, (select LinkedDebitItemId from dbo.u_debtitem where debtitemID = @id))",
                           DatabaseExtensions.Varchar("@code", _request.Claim.SingleValueBenefit.ServiceCode, 100),
                           DatabaseExtensions.NewParameter("@id", SqlDbType.Int, _request.Claim.SingleValueBenefit.ServiceId));
                }

                // Accommodation and critical care lines both sit under AccommodationSummary and
                // are null-checked separately.
                if (_request.Claim.AccommodationSummary != null)
                {
                    if (_request.Claim.AccommodationSummary.Accommodation != null)
                    {
                        foreach (AccommodationDetailsSegment item in _request.Claim.AccommodationSummary.Accommodation)
                        {
                            DatabaseExtensions.Update("UPDATE dbo.u_debtitem SET serviceid = @code WHERE debtitemid IN (@id, (select LinkedDebitItemId from dbo.u_debtitem where debtitemID = @id))",
                               DatabaseExtensions.Varchar("@code", item.ServiceCode, 100),
                               DatabaseExtensions.NewParameter("@id", SqlDbType.Int, item.ServiceId));
                        }
                    }

                    if (_request.Claim.AccommodationSummary.CriticalCare != null)
                    {
                        foreach (CriticalCareSegment item in _request.Claim.AccommodationSummary.CriticalCare)
                        {
                            DatabaseExtensions.Update("UPDATE dbo.u_debtitem SET serviceid = @code WHERE debtitemid IN (@id, (select LinkedDebitItemId from dbo.u_debtitem where debtitemID = @id))",
                               DatabaseExtensions.Varchar("@code", item.ServiceCode, 100),
                               DatabaseExtensions.NewParameter("@id", SqlDbType.Int, item.ServiceId));
                        }
                    }
                }

                // Medical and miscellaneous lines follow the same per-item update.
                if (_request.Claim.Medical != null)
                {
                    foreach (MedicalServiceSegment item in _request.Claim.Medical)
                    {
                        DatabaseExtensions.Update("UPDATE dbo.u_debtitem SET serviceid = @code WHERE debtitemid IN (@id, (select LinkedDebitItemId from dbo.u_debtitem where debtitemID = @id))",
                           DatabaseExtensions.Varchar("@code", item.ServiceCode, 100),
                           DatabaseExtensions.NewParameter("@id", SqlDbType.Int, item.ServiceId));
                    }
                }

                if (_request.Claim.Miscellaneous != null)
                {
                    foreach (MiscellaneousServiceSegment item in _request.Claim.Miscellaneous)
                    {
                        DatabaseExtensions.Update("UPDATE dbo.u_debtitem SET serviceid = @code WHERE debtitemid IN (@id, (select LinkedDebitItemId from dbo.u_debtitem where debtitemID = @id))",
                           DatabaseExtensions.Varchar("@code", item.ServiceCode, 100),
                           DatabaseExtensions.NewParameter("@id", SqlDbType.Int, item.ServiceId));
                    }
                }

                // Without this call, every update above is rolled back when the scope is disposed.
                s.Complete();
            }
        }
        #endregion
    }
}
