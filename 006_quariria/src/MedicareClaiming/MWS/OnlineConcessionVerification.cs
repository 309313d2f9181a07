/*
 * Builds and sends an online concession verification for a patient's Medicare card and interprets
 * the reply. GetOCVRequest assembles the request from identity and Medicare fields, and
 * SendOCVRequest posts it keyed on the Medicare number. ResponseMessageHandle combines the
 * Medicare and concession statuses into one success flag and message. When the reply carries a
 * current given name or card details, it asks the user through the injected dialog whether to copy
 * them onto the patient record. The wire request and response types are declared at the end.
 */
using quariria.helpers;
using quariria.viewinterfaces;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace quariria.MedicareClaiming.MWS
{
    class OnlineConcessionVerification : ClaimingFunctions
    {
        public OnlineConcessionVerification(int? masterid, IDialog dialog) : base(masterid: masterid, dialog: dialog) { }

        /// <summary>
        /// A null service date stays null; otherwise it is sent as year-month-day, with a
        /// four-digit year and two-digit month and day.
        /// </summary>
        public OnlineConcessionVerificationRequest GetOCVRequest(DateTime? requestDate, string givenName, string familyName, DateTime? birthdate, string medicareNo, string medicareRefNo)
        {
            var request = new OnlineConcessionVerificationRequest
            {
                DateOfService = requestDate == null ? null : requestDate.Value.ToString("yyyy-MM-dd"),
                Patient = GetOCVPatient(givenName, familyName, birthdate, medicareNo, medicareRefNo)
            };

            return request;
        }

        /// <summary>
        /// Only identity and Medicare details are filled; the health fund and known-as arguments
        /// are passed as null.
        /// </summary>
        private ClaimPatient GetOCVPatient(string givenName, string familyName, DateTime? birthdate, string medicareNo, string medicareRefNo)
        {
            var identity = BaseFuncs.GetIdentity(givenName: givenName, familyName: familyName, birthdate: birthdate);
            var medicare = BaseFuncs.GetMedicare(medicareNo, medicareRefNo);

            return BaseFuncs.GetClaimPatient(identity, medicare, null, null);
        }

        public async Task<ResponseResult> SendOCVRequest(OnlineConcessionVerificationRequest pvRequest)
        {
            var mwsUrl = MWSUrl.OCV;
            // Hyphens are removed so that a formatted card number is sent without separators. When
            // there is no Medicare section, the subject id is an empty string.
            string dhs_subjectId = (pvRequest.Patient.PatientMedicare?.MemberNumber ?? "").Replace("-", "");
            // No correlation id is supplied. ConfigureAwait(true) resumes on the captured context,
            // which matters because response handling in this class can open a Yes/No dialog.
            HttpResponseMessage response = await SendRequest(HttpMethod.Post, dhs_subjectId, mwsUrl, pvRequest, "").ConfigureAwait(true);

            return await HandleResponse(response);
        }

        internal override ResponseResult ResponseMessageHandle(string responseJson)
        {
            var pv_responese = JsonConvert.DeserializeObject<OnlineConcessionVerificationResponse>(responseJson);
            var text = new StringBuilder("");
            string newCardRefNumber = "";
            string newCardNumber = "";
            string newFirstName = "";
            // A body that deserialises to null, such as the literal null, raises an exception
            // instead of producing a result.
            if (pv_responese == null)
            {
                throw new Exception("OnlineConcessionVerificationResponse is Null");
            }

            // Result.Success is set here only when both the Medicare code and text are non-blank,
            // and "0" is the only success code. On success the status line becomes AnyMessage;
            // otherwise it starts the error text.
            if (pv_responese.MedicareResponseStatus?.ResponseStatus != null)
            {
                if (!string.IsNullOrWhiteSpace(pv_responese.MedicareResponseStatus.ResponseStatus.Code)
                    && !string.IsNullOrWhiteSpace(pv_responese.MedicareResponseStatus.ResponseStatus.Text))
                {
                    Result.Success = !string.IsNullOrWhiteSpace(pv_responese.MedicareResponseStatus.ResponseStatus.Code) && pv_responese.MedicareResponseStatus.ResponseStatus.Code == "0";
                    var mwsMsg = "Medicare Status: " + pv_responese.MedicareResponseStatus.ResponseStatus.Code + " - " + pv_responese.MedicareResponseStatus.ResponseStatus.Text;
                    if (Result.Success)
                    {
                        Result.AnyMessage = mwsMsg;
                    }
                    else
                    {
                        text.AppendLine(mwsMsg);
                    }
                }
                // Current membership and member details are read whenever the Medicare status
                // block exists, even when its code or text is blank.
                newCardNumber = pv_responese.MedicareResponseStatus.CurrentMembership?.MemberNumber ?? "";
                newCardRefNumber = pv_responese.MedicareResponseStatus.CurrentMembership?.MemberRefNumber ?? "";
                newFirstName = pv_responese.MedicareResponseStatus.CurrentMember?.GivenName ?? "";
            }
            if (pv_responese.ConcessionStatus?.ResponseStatus != null)
            {
                if (!string.IsNullOrWhiteSpace(pv_responese.ConcessionStatus.ResponseStatus.Code)
                    && !string.IsNullOrWhiteSpace(pv_responese.ConcessionStatus.ResponseStatus.Text))
                {
                    bool cs_success = !string.IsNullOrWhiteSpace(pv_responese.ConcessionStatus.ResponseStatus.Code) && pv_responese.ConcessionStatus.ResponseStatus.Code == "0";
                    var mwsMsg = "Concession Status: " + pv_responese.ConcessionStatus.ResponseStatus.Code + " - " + pv_responese.ConcessionStatus.ResponseStatus.Text;
                    // The concession status can only turn success into failure, never the reverse.
                    // For example, a Medicare code "0" with any other concession code gives
                    // Success false, with AnyMessage holding the Medicare line and ErrorText the
                    // concession line.
                    if (this.Result.Success) this.Result.Success = cs_success;

                    if (this.Result.Success)
                    {
                        this.Result.AnyMessage = string.IsNullOrWhiteSpace(this.Result.AnyMessage) ? mwsMsg : this.Result.AnyMessage + Environment.NewLine + mwsMsg;
                    }
                    else
                    {
                        // A blank line separates the concession line from an earlier Medicare
                        // line; none is added when the builder is still empty.
                        if (!string.IsNullOrWhiteSpace(text.ToString().Trim())) text.AppendLine();
                        text.AppendLine(mwsMsg);
                    }
                }
            }
            // Set now so that ErrorText holds only the status lines when no current details came
            // back; the branch below replaces it.
            Result.ErrorText = text.ToString().Trim();
            // Entered when any of the returned given name, card number or card reference is
            // non-blank, whether or not the checks succeeded.
            if (!(string.IsNullOrWhiteSpace(newFirstName) && string.IsNullOrWhiteSpace(newCardNumber)) || !string.IsNullOrWhiteSpace(newCardRefNumber))
            {
                text.AppendLine();
                if (!string.IsNullOrWhiteSpace(newFirstName))
                {
                    text.AppendLine("First name : " + newFirstName);
                }
                if (!string.IsNullOrWhiteSpace(newCardNumber))
                {
                    text.AppendLine("Medicare card No : " + newCardNumber);
                }
                if (!string.IsNullOrWhiteSpace(newCardRefNumber))
                {
                    text.AppendLine("Medicare card ref No : " + newCardRefNumber);
                }

                // errText keeps the status lines plus the returned details but not the question,
                // and becomes ErrorText whichever answer is chosen. For example, a successful
                // check that returns only a new given name leaves ErrorText as "First name : "
                // followed by that name.
                string errText = text.ToString().Trim();
                text.AppendLine();
                text.AppendLine("Do you wish to change patient details?");
                if (Dialog.YesNo(text.ToString().Trim(), "Update patient details"))
                {
                    // The family name and veteran fields are passed empty so that only the first
                    // name and Medicare details are changed.
                    UpdatePatientDetailsWithVerificationDetails("", newFirstName, newCardNumber, newCardRefNumber, "", "");
                    // Either answer overwrites AnyMessage, replacing any status line stored above.
                    Result.AnyMessage = "Updated";
                }
                else
                {
                    Result.AnyMessage = "Not Updated";
                }
                Result.ErrorText = errText;
            }

            return Result;
        }


    }

    #region Request/Response Classes

    /// <summary>
    /// Adds the patient and dateOfService JSON members to whatever MWSRequestBase contributes.
    /// </summary>
    [JsonObject(Title = "patientVerificationRequest")]
    public class OnlineConcessionVerificationRequest : MWSRequestBase
    {
        [JsonProperty("patient")]
        public ClaimPatient Patient { get; set; }

        [JsonProperty("dateOfService")]
        public string DateOfService { get; set; }

        public OnlineConcessionVerificationRequest() { }


    }

    /// <summary>
    /// Only the medicareStatus and concessionStatus members are mapped from the reply JSON.
    /// </summary>
    public class OnlineConcessionVerificationResponse : HttpResponseMessage
    {
        [JsonProperty("medicareStatus")]
        public MedicareStatus MedicareResponseStatus { get; set; }

        [JsonProperty("concessionStatus")]
        public ConcessionStatus ConcessionStatus { get; set; }

        public OnlineConcessionVerificationResponse() : base() { }
    }

    #endregion
}
