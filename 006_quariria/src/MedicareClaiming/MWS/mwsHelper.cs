/*
 * Gives the rest of the program one static entry point for Medicare Web Services work: patient,
 * veteran and concession verification, claims, and bulk bill and DVA reports. Most send methods
 * create a short-lived worker object in a using block, let it build or take the request, await its
 * send with ConfigureAwait(false), and dispose it only after the response arrives. The status and
 * retrieve report senders instead create their worker without a using block. Claim senders that
 * need a site and device read the shared static LocationId and DeviceId at call time, so these
 * must be assigned before such calls. Several senders choose the endpoint from a one-letter
 * service type code. The remaining members convert amounts to and from whole cents, load the
 * illness codes valid on a date, and write a log row through a stored procedure.
 */
using quariria.helpers;
using lanvevel.logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace quariria.MedicareClaiming.MWS
{
    public static class MWSHelper
    {
        /// <summary>
        /// Shared by every caller and passed into the PCI, allied health, DVA assist, OEC and
        /// in-hospital claim workers; it stays 0 until assigned.
        /// </summary>
        public static int DeviceId = 0;
        /// <summary>
        /// Passed alongside DeviceId to the same workers; it is null until assigned.
        /// </summary>
        public static string LocationId;

        /// <summary>
        /// Forwards its arguments unchanged to PatientVerification, along with the master id and
        /// dialog. This variant sends both Medicare and health fund details, while the PVM and PVF
        /// variants below send only the Medicare fields or only the health fund fields.
        /// </summary>
        public static async Task<ResponseResult> DoOPVVerification(int masterid, DateTime? requestDate, string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string medicareNo, string medicareRefNo, string healthFundNo, string healthFundOrg, string knowAsGivenName, string kownAsFamilyName, viewinterfaces.IDialog dialog, string healthFundMemRefNo)
        {
            // The using block closes only after the awaited send completes or throws, so the
            // worker stays alive for the whole request and is disposed on both paths.
            using (PatientVerification pv = new PatientVerification(masterid, dialog))
            {
                return await pv.SendOPVRequest(requestDate, givenName, familyName, sex, birthdate, middleName, medicareNo, medicareRefNo, healthFundNo, healthFundOrg, knowAsGivenName, kownAsFamilyName,healthFundMemRefNo).ConfigureAwait(false);
            }
        }
        public static async Task<ResponseResult> DoPVMVerification(int masterid, DateTime? requestDate, string givenName, string familyName, string sex, DateTime? birthdate, string medicareNo, string medicareRefNo, viewinterfaces.IDialog dialog)
        {
            using (PatientVerification pv = new PatientVerification(masterid, dialog))
            {
                return await pv.SendPVMRequest(requestDate, givenName, familyName, sex, birthdate, medicareNo, medicareRefNo).ConfigureAwait(false);
            }
        }
        public static async Task<ResponseResult> DoPVFVerification(int masterid, DateTime? requestDate, string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string healthFundNo, string healthFundOrg, string knowAsGivenName, string kownAsFamilyName, viewinterfaces.IDialog dialog, string healthFundMemRefNo)
        {
            using (PatientVerification pv = new PatientVerification(masterid, dialog))
            {
                return await pv.SendPVFRequest(requestDate, givenName, familyName, sex, birthdate, middleName, healthFundNo, healthFundOrg, knowAsGivenName, kownAsFamilyName,healthFundMemRefNo).ConfigureAwait(false);
            }
        }
        public static async Task<ResponseResult> DoVeteranVerification(int masterid, string givenName, string familyName, string sex, DateTime? birthdate, string middleName, string locality, string postcode, string veteranNumber, string entitlementCode, viewinterfaces.IDialog dialog)
        {
            // entitlementCode is given both to the worker's constructor and to the request builder
            // below.
            using (VeteranVerification vv = new VeteranVerification(masterid, dialog, entitlementCode))
            {
                // The same worker instance builds the request and then sends it.
                VeteranVerificationRequest request = vv.GetVeteranVerificationRequest(givenName, familyName, sex, birthdate, middleName, locality, postcode, veteranNumber, entitlementCode);
                return await vv.SendOVVRequest(request).ConfigureAwait(false);
            }
        }
        public static async Task<ResponseResult> DoOnlineConcessionVerification(int masterid, DateTime? requestDate, string givenName, string familyName, DateTime? birthdate, string medicareNo, string medicareRefNo, viewinterfaces.IDialog dialog)
        {
            using (OnlineConcessionVerification ocv = new OnlineConcessionVerification(masterid, dialog))
            {
                // As with veteran verification, the worker builds the request itself before
                // sending it.
                OnlineConcessionVerificationRequest request = ocv.GetOCVRequest(requestDate, givenName, familyName, birthdate, medicareNo, medicareRefNo);
                return await ocv.SendOCVRequest(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns a dollar amount into the whole-cents text that MWS requests carry, for example
        /// 12.50 becomes "1250".
        /// </summary>
        public static string GetMWSAmount(decimal? amount)
        {
            int multiUnit = 100;
            string mwsAmount = null;
            // Null, zero and negative amounts all give null rather than "0", so the caller
            // receives no amount at all.
            if (amount != null && amount > 0)
                mwsAmount = Convert.ToInt32(amount * multiUnit).ToString();

            return mwsAmount;
        }

        /// <summary>
        /// masterid may be null here, unlike the verification calls, and is passed to the worker as
        /// is.
        /// </summary>
        public static async Task<ResponseResult> RunGetPaticipants(int? masterid, viewinterfaces.IDialog dialog)
        {
            using (GetParticipants getPanticipant = new GetParticipants(masterid, dialog))
            {
                GetParticipantsRequest request = getPanticipant.GetParticipantsRequect();
                return await getPanticipant.SendGetParticipantsRequect(request).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> SendPCIClaim(PatientClaimInteractiveRequest request)
        {
            // The first two constructor arguments are null here, unlike the verification workers,
            // which get a master id and dialog; site and device come from the shared statics.
            using (PCIClaim pciClaim = new PCIClaim(null, null, LocationId, DeviceId))
            {
                return await pciClaim.SendPCIClaim(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Parses response text into T for DateTime, DateTime? and decimal only; blank or
        /// whitespace text yields default(T).
        /// </summary>
        public static T ConvertString<T>(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return default(T);

            try
            {
                // Both DateTime and DateTime? take this branch, because boxing the DateTime and
                // unboxing to T works for either. Convert.ToDateTime uses the current culture and
                // throws FormatException on text it cannot read, which the catch below rethrows.
                if (typeof(T) == typeof(DateTime) || typeof(T) == typeof(DateTime?))
                {
                    DateTime result = Convert.ToDateTime(value);
                    return (T)(object)result;
                }
                else if (typeof(T) == typeof(decimal))
                {
                    // Reads the text as an integer count of cents and moves the decimal point two
                    // places left, e.g. "1250" becomes 12.50 and "5" is padded to "005" and
                    // becomes 0.05. Text already holding a decimal point is shifted as well, so
                    // "12.50" yields 0.125. Text that fails to parse falls through to default(T).
                    decimal convertedAmount;
                    if (decimal.TryParse(value, out convertedAmount))
                    {
                        string test = convertedAmount.ToString().PadLeft(3, '0');
                        if (test.Contains("."))
                            convertedAmount = convertedAmount / 100;
                        else
                        {
                            // Puts the point before the last two digits; the padding above leaves
                            // at least three characters, so the insert index is never below 1.
                            test = test.Insert(test.Length - 2, ".");

                            convertedAmount = Convert.ToDecimal(test);
                        }

                        return (T)(object)convertedAmount;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reached for any other T, including decimal? and int, and for decimal text that fails
            // to parse.
            return default(T);
        }

        #region bulkbill 

        /// <summary>
        /// MWS variants look a report up by transaction id, which is set on the request and also
        /// passed to the send call, while claim id and lodgement date stay null.
        /// </summary>
        public static async Task<ResponseResult> RunSendMWSBulkBillProcessReport(string providerNumber, string transactId)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, transactId, null, null);
                return await bbr.SendMWSBulkBillProcessReportRequest(request, transactId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// DBS variants leave the transaction id null and pass the claim id and lodgement date
        /// instead, both optional and null by default.
        /// </summary>
        public static async Task<ResponseResult> RunSendDBSBulkBillProcessReport(string providerNumber, string claimId = null, DateTime? lodgementDate = null)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, null, claimId, lodgementDate);
                return await bbr.SendDBSBulkBillProcessReportRequest(request).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> RunSendMWSBulkBillPaymentReport(string providerNumber, string transactId)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, transactId, null, null);
                return await bbr.SendMWSBulkBillPaymentReportRequest(request, transactId).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> RunSendDBSBulkBillPaymentReport(string providerNumber, string claimId = null, DateTime? lodgementDate = null)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, null, claimId, lodgementDate);
                return await bbr.SendDBSBulkBillPaymentReportRequest(request).ConfigureAwait(false);
            }
        }

        #endregion

        #region dva 

        /// <summary>
        /// Builds the same request shapes as the bulk bill region, with the same BulkBillReport
        /// worker and request type; only the send method differs.
        /// </summary>
        public static async Task<ResponseResult> RunSendMWSDVAProcessReport(string providerNumber, string transactId)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, transactId, null, null);
                return await bbr.SendMWSDVAProcessReportRequest(request, transactId).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> RunSendDBSDVAProcessReport(string providerNumber, string claimId = null, DateTime? lodgementDate = null)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, null, claimId, lodgementDate);
                return await bbr.SendDBSDVAProcessReportRequest(request).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> RunSendMWSDVAPaymentReport(string providerNumber, string transactId)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, transactId, null, null);
                return await bbr.SendMWSDVAPaymentReportRequest(request, transactId).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> RunSendDBSDVAPaymentReport(string providerNumber, string claimId = null, DateTime? lodgementDate = null)
        {
            using (BulkBillReport bbr = new BulkBillReport())
            {
                BulkBillReportRequest request = bbr.GetBulkBillReportRequest(providerNumber, null, claimId, lodgementDate);
                return await bbr.SendDBSDVAPaymentReportRequest(request).ConfigureAwait(false);
            }
        }
        #endregion

        // METHOD TO SEND BBS/MMS/DBS BULK BILL  
        public static async Task<ResponseResult> SendBBSClaim(BulkBillStoreForwardRequest request)
        {
            // A null BulkBillStoreForwardClaim throws NullReferenceException here, before any
            // worker is created.
            string serviceType = request.BulkBillStoreForwardClaim.ServiceTypeCode;

            MWSUrl url = GetBBSUrl(serviceType);
            using (BBSClaim mmsClaim = new BBSClaim())
            {
                return await mmsClaim.SendBBSClaim(request, url).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Maps the service type to an endpoint code before the lookup: "O" gives "BBGW", "S" gives
        /// "BBSW" and "P" gives "BBPW". Any other value, including null, keeps the initial code.
        /// </summary>
        private static MWSUrl GetBBSUrl(string serviceType)
        {
            string mwsCode = "";
            switch (serviceType)
            {
                case "O":
                    mwsCode = "BBGW";
                    break;
                case "S":
                    mwsCode = "BBSW";
                    break;
                case "P":
                    mwsCode = "BBPW";
                    break;
            }
            return MWSUrl.GetByCode(mwsCode);
        }
        // METHOD TO SEND IMC CLAIM 
        public static async Task<ResponseResult> SendIMCClaim(IMCClaimRequest request, MWSUrl mwsUrl)
        {
            // The caller chooses the endpoint; no service type mapping happens here.
            using (IMCClaim imcClaim = new IMCClaim())
            {
                return await imcClaim.SendIMCClaim(request, mwsUrl).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> SendSDDRequest(SameDayDeleteRequest request)
        {
            // This worker takes no location or device, unlike the claim senders.
            using (PCISameDayDelete pciSDD = new PCISameDayDelete())
            {
                return await pciSDD.SendSameDayDeleteRequest(request).ConfigureAwait(false);
            }
        }

        // METHOD TO SEND VAA CLAIM 
        public static async Task<ResponseResult> SendVAAClaim(AlliedHealthClaimRequest request)
        {
            // Uses the same service type routing as SendDVAAssistClaim below, both through
            // GetVAAUrl.
            string serviceType = request.VAAClaim.ServiceTypeCode;
            MWSUrl url = GetVAAUrl(serviceType);
            using (AlliedHealthClaim vaaClaim = new AlliedHealthClaim(LocationId, DeviceId))
            {
                return await vaaClaim.SendVAAClaim(request, url).ConfigureAwait(false);
            }
        }

        public static async Task<ResponseResult> SendDVAAssistClaim(AlliedHealthClaimRequest request)
        {
            string serviceType = request.VAAClaim.ServiceTypeCode;
            MWSUrl url = GetVAAUrl(serviceType);
            using (DVAAssistClaim dvaAssist = new DVAAssistClaim(LocationId, DeviceId))
            {
                return await dvaAssist.SendDVAAssistClaim(request, url).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Covers nine service types, each mapped to a fixed MWSUrl member. Any other value,
        /// including null, returns null, and that null is handed to the claim worker unchanged.
        /// </summary>
        private static MWSUrl GetVAAUrl(string serviceType)
        {
            MWSUrl vaaUrl = null;
            switch (serviceType)
            {
                case "O":
                    vaaUrl = MWSUrl.DVAG;
                    break;
                case "S":
                    vaaUrl = MWSUrl.DVAS;
                    break;
                case "P":
                    vaaUrl = MWSUrl.DVAP;
                    break;
                case "F":
                    vaaUrl = MWSUrl.VAAF;
                    break;
                case "G":
                    vaaUrl = MWSUrl.VAAG;
                    break;
                case "L":
                    vaaUrl = MWSUrl.VAAL;
                    break;
                case "I":
                    vaaUrl = MWSUrl.VAAI;
                    break;
                case "J":
                    vaaUrl = MWSUrl.VAAJ;
                    break;
                case "K":
                    vaaUrl = MWSUrl.VAAK;
                    break;
            }
            return vaaUrl;
        }

        // METHOD TO SEND OEC CLAIM 
        public static async Task<ResponseResult> SendOECClaim(OnlineEligibilityCheckRequest request)
        {
            // The endpoint code is the claim's TypeCode with "W" appended, so a TypeCode of "X"
            // looks up "XW" and a null TypeCode gives just "W".
            string mwsCode = request.OECClaim.TypeCode + "W";
            MWSUrl url = MWSUrl.GetByCode(mwsCode);
            using (OECClaim oecClaim = new OECClaim(LocationId, DeviceId))
            {
                return await oecClaim.SendOECClaim(request, url).ConfigureAwait(false);
            }
        }

        // METHOD TO SEND STS REPORT 
        public static async Task<ResponseResult> SendStatusReportRequest(StatusReportRequest request)
        {
            // A new report object is created for each call and is not wrapped in a using block,
            // unlike the claim senders.
            STSReport mwsSTSClaim = new STSReport();
            return await mwsSTSClaim.SendStatusReportRequest(request).ConfigureAwait(false);
        }


        // METHOD TO SEND RETRIEVE REPORT 
        public static async Task<ResponseResult> SendRetrieveReportRequest(RetrieveReportRequest request, MWSUrl mwsUrl)
        {
            // As with IMC claims, the caller supplies the endpoint.
            RetrieveReport mwsRTVClaim = new RetrieveReport();
            return await mwsRTVClaim.SendRetrieveReportRequest(request, mwsUrl).ConfigureAwait(false);
        }


        // METHOD TO SEND IHC CLAIM 
        public static async Task<ResponseResult> SendIHCClaim(InHospitalClaim.InHospitalClaimRequest request)
        {
            // Built the same way as the PCI claim worker: two nulls, then the shared location and
            // device.
            using (InHospitalClaim.InHospitalClaim ihcClaim = new InHospitalClaim.InHospitalClaim(null, null, LocationId, DeviceId))
            {
                return await ihcClaim.SendInHospitalClaim(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// One row of the r_eclipseIllness table. CodeName joins the code and name with a space, so
        /// Code 12 and Name "abc" give "12 abc".
        /// </summary>
        public class EclipseIllness
        {
            public int EclipseIllnessId { get; set; }
            public int Code { get; set; }
            public string Name { get; set; }
            public string CodeName { get; set; }
        }

        /// <summary>
        /// Returns the illness codes in force on the given date, ordered by Code, or an empty list
        /// when no row matches.
        /// </summary>
        public static List<EclipseIllness> LoadEclipseInjuries(DateTime? date)
        {
            List<EclipseIllness> EclipseIllnessList = new List<EclipseIllness>();

            if (date == null)
            {
                // DateTime.Now keeps the time of day, so a row whose EndDate is today at midnight
                // already fails the EndDate > @date test.
                date = DateTime.Now;
            }

            // A null StartDate is treated as the day before the date and a null EndDate as the day
            // after, so open-ended rows match every date. Both bounds are exclusive.
            string sql = "SELECT [eclipseIllnessId] , [Code], [NAME] FROM [dbo].[r_eclipseIllness] WHERE CASE WHEN [StartDate] is null THEN @date-1 ELSE [StartDate] END < @date AND CASE WHEN [EndDate] is null THEN @date + 1 ELSE [EndDate] END > @date Order by [Code] ";

            // The callback runs once for each returned row and appends it to the list declared
            // above.
            lanvevel.DatabaseExtensions.Select(sql, r =>
            {
                EclipseIllness illness = new EclipseIllness
                {
                    EclipseIllnessId = lanvevel.DatabaseExtensions.to<int>("eclipseIllnessId", r),
                    Code = lanvevel.DatabaseExtensions.to<int>("Code", r),
                    Name = lanvevel.DatabaseExtensions.to<string>("Name", r),
                    CodeName = lanvevel.DatabaseExtensions.to<int>("Code", r).ToString() + " " + lanvevel.DatabaseExtensions.to<string>("Name", r)
                };
                EclipseIllnessList.Add(illness);
            }, true, new SqlParameter[] { lanvevel.DatabaseExtensions.NewParameter("@date", SqlDbType.DateTime, date, -1, ParameterDirection.Input) });

            return EclipseIllnessList;
        }

        public static void CreateMwsLog(DateTime transmissionTime, string correlationId, string uri, string mwsHeader, string mwsRequest, string mwsResponseStatus, string mwsResponse)
        {
            lanvevel.DatabaseExtensions.ExecuteScalar("[dbo].[MwsLogInsert]", new SqlParameter[]
            {
                lanvevel.DatabaseExtensions.NewParameter("@transdate", SqlDbType.DateTime, transmissionTime, -1, ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@hiclcaim", correlationId, -1, ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@uri", uri, -1, ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@mwsHeader", mwsHeader, -1, ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@mwsRequest", mwsRequest, -1, ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@mwsResponseStatus", mwsResponseStatus, -1, ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@mwsResponse", mwsResponse, -1, ParameterDirection.Input),
                lanvevel.DatabaseExtensions.Varchar("@UserName", lanvevel.DatabaseConnector.UserName, 40, ParameterDirection.Input)
            });
        }
    }
}
