/*
 * Base for Medicare web service operations built on MedicareHttpClient. A subclass supplies
 * ResponseMessageHandle to turn a successful JSON body into a ResponseResult. HandleResponse sends
 * each HttpResponseMessage either to that parser or to ErrorMessageHandle, which flattens an error
 * body into readable lines. The outcome is kept in the shared Result field, which starts as a
 * failure with empty text and is replaced or updated on each response.
 * UpdatePatientDetailsWithVerificationDetails writes verified patient details back through a
 * stored procedure keyed by MasterId.
 */
using quariria.helpers;
using quariria.MedicareAustralia.Models;
using quariria.MedicareClaiming.Base;
using quariria.model;
using static quariria.PRODA.HttpService;
using quariria.viewinterfaces;
using lanvevel;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static quariria.helpers.StringExtensions;

namespace quariria.MedicareClaiming.MWS
{
    internal abstract class ClaimingFunctions : MedicareHttpClient
    {
        internal readonly IDialog Dialog;
        internal readonly int? MasterId;
        /// <summary>
        /// HandleResponse replaces this with the subclass's result on success, but on failure it
        /// only sets Success and ErrorText on the existing object.
        /// </summary>
        internal ResponseResult Result;

        /// <summary>
        /// Set only by the four-argument constructor; the two-argument one leaves this null and
        /// DeviceId at 0.
        /// </summary>
        internal readonly string LocationId;
        internal readonly int DeviceId;

        /// <summary>
        /// Subclasses parse a success body here, and the value they return becomes Result.
        /// </summary>
        internal abstract ResponseResult ResponseMessageHandle(string responseJson);
        internal BaseFunctions BaseFuncs { get; }
        /// <summary>
        /// Base functions initailize the dialog/masterId
        /// </summary>
        /// <param name="masterid"></param>
        /// <param name="dialog"></param>

        protected ClaimingFunctions(int? masterid, IDialog dialog)
        {
            this.Dialog = dialog;
            this.MasterId = masterid;
            this.Result = new ResponseResult(false, "");
            this.BaseFuncs = new BaseFunctions.Default();
        }
        /// <summary>
        /// Chains to the two-argument constructor first, so Dialog, MasterId, Result and BaseFuncs
        /// are set before the location and device.
        /// </summary>
        protected ClaimingFunctions(int? masterid, IDialog dialog, string locationId, int deviceId) : this(masterid, dialog)
        {
            LocationId = locationId;
            DeviceId = deviceId;
        }

        internal string Payload { get; }

        /// <summary>
        /// By default every input passes; subclasses override this to add their own checks.
        /// </summary>
        internal virtual bool Validate()
        {
            return true;
        }

        /// <summary>
        /// A null response sets Result.Success to false and then throws, so the caller gets an
        /// exception instead of a result.
        /// </summary>
        internal async Task<ResponseResult> HandleResponse(HttpResponseMessage pvResponse)
        {
            if (pvResponse != null)
            {
                if (pvResponse.IsSuccessStatusCode == true)
                {
                    string json = await pvResponse.Content.ReadAsStringAsync().ConfigureAwait(true);
                    Result = ResponseMessageHandle(json);
                }
                else
                {
                    // Failure keeps the existing Result object and overwrites only its flag and
                    // text. For example, a 400 response leaves Success false and ErrorText holding
                    // the formatted error body.
                    Result.Success = false;
                    string errorMessage = await ErrorMessageHandle(pvResponse).ConfigureAwait(false);
                    Result.ErrorText = errorMessage;
                }
            }
            else
            {
                Result.Success = false;
                throw new Exception("HttpResponseMessage is Null");
            }

            return Result;
        }

        /// <summary>
        /// Builds the error text line by line from the body deserialized as ResponseServiceMessage.
        /// A null response, or a body that deserializes to null (such as an empty one), yields an
        /// empty string.
        /// </summary>
        internal virtual async Task<string> ErrorMessageHandle(HttpResponseMessage responseMessage)
        {
            StringBuilder responseMsg = new StringBuilder("");
            if (responseMessage != null)
            {
                string json = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

                ResponseServiceMessage errorMessage = JsonConvert.DeserializeObject<ResponseServiceMessage>(json);

                if (errorMessage != null)
                {
                    // A 500 status puts the support line first, ahead of the status line.
                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    {
                        responseMsg.AppendLine("Contact Medicare directly for support");
                    }
                    // Casting StatusCode gives the numeric code, so a bad request reads "Status:
                    // 400 Bad Request".
                    responseMsg.AppendLine("Status: " + (int)responseMessage.StatusCode + " " + responseMessage.ReasonPhrase);

                    if (!string.IsNullOrWhiteSpace(errorMessage.HighestSeverity))
                    {
                        responseMsg.AppendLine("HighestSeverity:" + errorMessage.HighestSeverity);
                    }

                    if (errorMessage.ServiceErrorMessage != null)
                    {
                        // Each service message adds only its non-blank fields and is followed by a
                        // blank line that separates it from the next entry.
                        foreach (ServiceMessage message in errorMessage.ServiceErrorMessage)
                        {
                            if (!string.IsNullOrWhiteSpace(message.Code))
                                responseMsg.AppendLine("Code: " + message.Code);
                            if (!string.IsNullOrWhiteSpace(message.Reason))
                                responseMsg.AppendLine("Reason: " + message.Reason);
                            if (!string.IsNullOrWhiteSpace(message.Severity))
                                responseMsg.AppendLine("Severity: " + message.Severity);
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
                }
            }
            // Trim drops the trailing newline left by the last AppendLine.
            return responseMsg.ToString().Trim();
        }

        /// <summary>
        /// Passes MasterId to the stored procedure as the patient id. Both names go through
        /// ProperCase before storage, while the Medicare and DVA values are sent as received. The
        /// scalar result is discarded.
        /// </summary>
        internal void UpdatePatientDetailsWithVerificationDetails(string familyName, string givenName,
            string medicareNum, string medicareRefnum, string dvaNum, string dvaColor)
        {
            DatabaseExtensions.ExecuteScalar("dbo.UpdatePatientWithMWSPatientVerification"
                , DatabaseExtensions.NewParameter("@patientid", SqlDbType.Int, MasterId, -1, ParameterDirection.Input)
                , DatabaseExtensions.Varchar("@familyName", familyName.ProperCase(), -1, ParameterDirection.Input)
                , DatabaseExtensions.Varchar("@givenName", givenName.ProperCase(), -1, ParameterDirection.Input)
                , DatabaseExtensions.Varchar("@medicareno", medicareNum, -1, ParameterDirection.Input)
                , DatabaseExtensions.Varchar("@medicareRefno", medicareRefnum, -1, ParameterDirection.Input)
                , DatabaseExtensions.Varchar("@veteranNumber", dvaNum, -1, ParameterDirection.Input)
                , DatabaseExtensions.Varchar("@dvaColor", dvaColor, -1, ParameterDirection.Input)
            );
        }

        /// <summary>
        /// Empty by default; a subclass may override it to act on the request and URL.
        /// </summary>
        internal virtual void FixServiceTypeCodeValidation(MWSRequestBase requestBase, MWSUrl mwsUrl) { }


    }
}
