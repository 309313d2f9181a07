/*
 * Converts between discharge summary documents and pipe-delimited HL7 v2 referral messages held in
 * files. To send, callers set the EDI accounts, the order numbers and Cda, then call
 * CreateOutgoingTestMessage. It assembles MSH, PID, RF1, two PRD segments, an optional PDF order
 * group, and an ORC/OBR/OBX group whose OBX carries the rendered CDA inside a MIME package, then
 * writes all of it to a new file. To receive, ConsumeIncomingMessage reads a file, checks its MSH
 * and rebuilds the document from that OBX. CreateResponseMessage answers a received file with an
 * acknowledgement. Properties carry state between calls, including the message ID and file name.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using MimeHandler;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge {
	public class DischargeMessageCodec {
		internal const string HL7_NEW_LINE = "\r";
		internal const string HL7_FIELD_SEPARATOR = "|";
		internal const string HL7_COMP_SEPARATOR = "^";
		internal const string HL7_REPETITION_SEPARATOR = "~";
		internal const string HL7_ESCAPE_CHAR = @"\";
		internal const string HL7_SUB_COMP_SEPARATOR = "&";
        internal const string HL7_VERSION = "2.4^NZL^1.0";
        /// <summary>
        /// Escape written in place of each CRLF inside the MIME text so the package stays within
        /// one segment: segments end with a bare CR, and the reader splits on any line break.
        /// </summary>
        internal const string HL7_CRLF = @"\X0D0A\";
		internal const string EDS_APPLICATION = "EDS";
		internal const string EDS_SECURITY = "PKI";
		/// <summary>
		/// Incoming messages are checked only on the first component, REF; the response type
		/// differs from this one only in its third component.
		/// </summary>
		internal const string EDS_MESSAGE_TYPE_DISCHARGE = "REF^I12^REF_I12";
		internal const string EDS_MESSAGE_TYPE_RESPONSE = "REF^I12^RRI_I12";
		internal const string EDS_ORDER_CONTROL = "IN";
		internal const string EDS_FACILITY_CODE = "HF";
		internal const string EDS_VALUE_TYPE = "ED";
		internal const string EDS_VALUE_DATA_TYPE = "multipart";
		internal const string EDS_VALUE_DATA_SUBTYPE = "-hl7-cda-level-one";
		internal const string EDS_VALUE_DATA_ENCODING = "A";
		/// <summary>
		/// This code, description and system form OBX-3 of the CDA observation, and incoming OBX
		/// segments are matched on them component by component.
		/// </summary>
		internal const string EDS_ID_CODE = "18761-7";
		internal const string EDS_ID_DESC = "Transfer Summarisation Note";
		internal const string EDS_ID_SYSTEM = "LN";
		internal const string EDS_ACKNOWLEDGE_ALWAYS = "AL";
		internal const string EDS_ACKNOWLEDGE_NEVER = "NE";
		internal const string EDS_DECLINE_CODE = "DNOS";
		internal const string EDS_DECLINE_CODE_SYSTEM = "HL70336";
		internal const string EDS_TYPE_DISCHARGE = "DIS";
		internal const string EDS_TYPE_STATUS_UPDATE = "SRP^Status Update";

        /// <summary>
        /// A single list reused by errorsArray on every read.
        /// </summary>
        ArrayList _errorsArray = new ArrayList();

        private DischargeDocument cda;
        public DischargeDocument Cda {
            get { return this.cda; }
            set { this.cda = value; }
        }

        private string senderEDI;
        public string SenderEDI {
            get { return this.senderEDI; }
            set { this.senderEDI = value; }
        }

        private string receiverEDI;
        public string ReceiverEDI {
            get { return this.receiverEDI; }
            set { this.receiverEDI = value; }
        }

        private string fillerOrderNo;
        public string FillerOrderNo {
            get { return this.fillerOrderNo; }
            set { this.fillerOrderNo = value; }
        }

        private string placerOrderNo;
        public string PlacerOrderNo {
            get { return this.placerOrderNo; }
            set { this.placerOrderNo = value; }
        }

        private string messageID;
        public string MessageID {
            get { return this.messageID; }
            set { this.messageID = value; }
        }

        private string messageFileName;
        public string MessageFileName {
            get { return this.messageFileName; }
            set { this.messageFileName = value; }
        }

        private string outgoingMessageFolder;
        public string OutgoingMessageFolder {
            get { return this.outgoingMessageFolder; }
            set { this.outgoingMessageFolder = value; }
        }

        private string processingType;
        public string ProcessingType {
            get { return this.processingType; }
            set { this.processingType = value; }
        }

        private string messageStatus;
        public string MessageStatus {
            get { return this.messageStatus; }
            set { this.messageStatus = value; }
        }

        private string schemaLocation;
        public string SchemaLocation {
            get { return this.schemaLocation; }
            set { this.schemaLocation = value; }
        }

        private List<string> errors;
        public List<string> Errors {
            get { return this.errors; }
            set { this.errors = value; }
        }

        /// <summary>
        /// Clears and refills the same ArrayList on each read, so an instance returned earlier
        /// changes too; it holds a copy of Errors as of the latest read.
        /// </summary>
        public ArrayList errorsArray {
            get {
                _errorsArray.Clear();
                _errorsArray.AddRange(Errors);
                return _errorsArray;
            }
        }

        private byte[] pdfContents;
        public byte[] PdfContents {
            get { return this.pdfContents; }
            set { this.pdfContents = value; }
        }

        /// <summary>
        /// Defaults are processing type P and result status F. A null PdfContents means no PDF
        /// order group is written. SenderEDI, ReceiverEDI and the order numbers start null and must
        /// be set before creating a message.
        /// </summary>
        public DischargeMessageCodec() {
            Errors = new List<string>();
            Cda = new DischargeDocument();
            ProcessingType = "P";
            MessageStatus = "F";
            SchemaLocation = string.Empty;
            PdfContents = null;
        }

        /// <summary>
        /// Builds and writes the outgoing message and returns its ID. Cda must already hold the
        /// patient, referring provider and admission details, because the segment builders
        /// dereference them directly.
        /// </summary>
        public string CreateOutgoingTestMessage(string messageFolder) {
            OutgoingMessageFolder = messageFolder;
            // The ID is a timestamp down to milliseconds. The ID and MessageFileName stay on the
            // instance, so a second call reuses both and is rejected by the existing-file check
            // unless they are reset.
            if (String.IsNullOrEmpty(MessageID)) { // generate a message ID
                MessageID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            }
            if (String.IsNullOrEmpty(MessageFileName)) { // use the pre-generated message ID
                MessageFileName = MessageID + ".hl7";
            }

            // Runs after the ID and file name are settled, because the existing-file check needs
            // the final file name.
            ValidateCreateProperties();

            var hl7Message = new StringBuilder();

            hl7Message.Append(MSH_Builder()).Append(HL7_NEW_LINE);
            hl7Message.Append(PID_Builder()).Append(HL7_NEW_LINE);
            hl7Message.Append(RF1_Builder()).Append(HL7_NEW_LINE);
            hl7Message.Append(PRD_RP_Builder()).Append(HL7_NEW_LINE);
            hl7Message.Append(PRD_RT_Builder()).Append(HL7_NEW_LINE);
            // The PDF group ends each of its segments with a CR itself and is empty when
            // PdfContents is null, so no separator follows it; it sits before the CDA's
            // ORC/OBR/OBX group.
            hl7Message.Append(PDF_Wrapper());
            hl7Message.Append(ORC_Builder()).Append(HL7_NEW_LINE);
            hl7Message.Append(OBR_Builder()).Append(HL7_NEW_LINE);
            hl7Message.Append(OBX_Builder()).Append(HL7_NEW_LINE);
            hl7Message.Append(PV1_Builder()).Append(HL7_NEW_LINE);

            // setup the full path and write the message to a file
            string fullName = OutgoingMessageFolder + (OutgoingMessageFolder.EndsWith(@"\") ? String.Empty : @"\") + MessageFileName;
            // Segments are joined by a bare CR, and a trailing CR follows PV1; WriteAllText would
            // overwrite, but validation has already refused an existing file.
            System.IO.File.WriteAllText(fullName, hl7Message.ToString());

            return MessageID;
        }

        /// <summary>
        /// Answers a received message file with an acknowledgement written to responseFolder and
        /// returns the response ID. MessageFileName first holds the incoming path for validation
        /// and is later replaced by the response's own file name.
        /// </summary>
        public string CreateResponseMessage(string messageFile, string responseFolder, bool accepted, string declineReason) {
            MessageFileName = messageFile;
            OutgoingMessageFolder = responseFolder;
            if (String.IsNullOrEmpty(MessageID)) { // generate a message ID
                MessageID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            }

            ValidateConsumeProperties();

            List<string> messageLines = FileToFormattedMessage(messageFile);

            ValidateMessage(messageLines);

            StringBuilder hl7Response = new StringBuilder();

            // The response is derived from the original: MSH and MSA come from its header, RF1 is
            // rebuilt, and the PRD and PID segments are copied unchanged. A segment the original
            // lacks becomes an empty line.
            hl7Response.Append(MSH_Response_Builder(messageLines[0])).Append(HL7_NEW_LINE);
            hl7Response.Append(MSA_Builder(accepted, messageLines[0])).Append(HL7_NEW_LINE);
            hl7Response.Append(RF1_Response_Builder(GetSegmentFromMessage(messageLines, "RF1|"), accepted, declineReason)).Append(HL7_NEW_LINE);
            hl7Response.Append(GetSegmentFromMessage(messageLines, "PRD|RP")).Append(HL7_NEW_LINE);
            hl7Response.Append(GetSegmentFromMessage(messageLines, "PRD|RT")).Append(HL7_NEW_LINE);
            hl7Response.Append(GetSegmentFromMessage(messageLines, "PID|")).Append(HL7_NEW_LINE);

            // No existing-file check is made here, unlike for outgoing messages, so a file with
            // the same name is overwritten.
            MessageFileName = MessageID + ".hl7";
            string fullName = OutgoingMessageFolder + (OutgoingMessageFolder.EndsWith(@"\") ? String.Empty : @"\") + MessageFileName;
            System.IO.File.WriteAllText(fullName, hl7Response.ToString());

            return MessageID;
        }

        /// <summary>
        /// Exposes the MIME packaging used for the OBX value, including the CRLF escaping, without
        /// building a message.
        /// </summary>
        public static string GetMimePackage(DischargeDocument dd) {
            return CreateMimeData(dd);
        }

        /// <summary>
        /// Reads an incoming file and replaces Cda with the document decoded from its summary OBX.
        /// It throws if the file is absent, is not of type REF, or has no such OBX.
        /// </summary>
        public DischargeDocument ConsumeIncomingMessage(string messageFile) {
            MessageFileName = messageFile;

            ValidateConsumeProperties();

            List<string> messageLines = FileToFormattedMessage(messageFile);

            ValidateMessage(messageLines);

            string edsOBX = FindObxWithEdsCda(messageLines);

            if (String.IsNullOrEmpty(edsOBX)) {
                throw new Exception("No E-Discharge Summary CDA found in this message");
            }

            Cda = GetCdaFromMessage(edsOBX);

            return Cda;
        }

        /// <summary>
        /// Checks the required properties in order and throws on the first one missing. It also
        /// requires the folder to exist and the target file not to, so creating a message never
        /// replaces an existing file.
        /// </summary>
        private void ValidateCreateProperties() {
            if(String.IsNullOrEmpty(SenderEDI)) {
                throw new Exception("No Sender EDI Account Number");
            }
            if(String.IsNullOrEmpty(ReceiverEDI)) {
                throw new Exception("No Receiver EDI Account Number");
            }
            if(String.IsNullOrEmpty(PlacerOrderNo)) {
                throw new Exception("No Placer Order No");
            }
            if(String.IsNullOrEmpty(FillerOrderNo)) {
                throw new Exception("No Filler Order No");
            }
            if(String.IsNullOrEmpty(ProcessingType)) {
                throw new Exception("No Processing Type");
            }
            if(String.IsNullOrEmpty(MessageStatus)) {
                throw new Exception("No Message Status");
            }
            if(String.IsNullOrEmpty(OutgoingMessageFolder)) {
                throw new Exception("No Outgoing Message Folder name supplied");
            }
            if(!System.IO.Directory.Exists(OutgoingMessageFolder)) {
                throw new Exception("Outgoing Message Folder name supplied does not exist");
            }
            if (String.IsNullOrEmpty(MessageFileName)) {
                throw new Exception("No Outgoing Message File name supplied");
            }
            // Same path rule as the writers: a backslash is added only when the folder name lacks
            // a trailing one.
            string msgFileName = OutgoingMessageFolder + (OutgoingMessageFolder.EndsWith(@"\") ? String.Empty : @"\") + MessageFileName;

            if (System.IO.File.Exists(msgFileName)) {
                throw new Exception("Outgoing Message File supplied already exists");
            }
        }

        /// <summary>
        /// MessageFileName is used here as a full path, not joined to a folder.
        /// </summary>
        private void ValidateConsumeProperties() {
            if (String.IsNullOrEmpty(MessageFileName)) {
                throw new Exception("No Incoming Message File name supplied");
            }
            if (!System.IO.File.Exists(MessageFileName)) {
                throw new Exception("Incoming Message File name supplied does not exist");
            }
        }

        /// <summary>
        /// MSH-9 component 0 must equal REF. An empty list, which FileToFormattedMessage returns
        /// for an unreadable file, makes messageLines[0] throw ArgumentOutOfRangeException before
        /// either check.
        /// </summary>
        private void ValidateMessage(List<string> messageLines) {
            if (!messageLines[0].StartsWith("MSH|")) {
                throw new Exception("Invalid Message - missing MSH segment");
            }
            // check the MSH to see if the message has a valid eDischarge type
            if (GetComponentFromSegment(messageLines[0], 9, 0) != EDS_MESSAGE_TYPE_DISCHARGE.Split(new char[] { '^' })[0]) {
                throw new Exception("Not a RSD Message Type");
            }
        }

        /// <summary>
        /// Field positions count MSH-1 as the separator itself: MSH-3 empty, MSH-4 sender, MSH-5
        /// EDS, MSH-6 receiver, MSH-7 timestamp to the second, MSH-8 PKI, MSH-9 type, MSH-10
        /// MessageID, MSH-11 processing type, MSH-12 version, and MSH-15 and MSH-16 both AL.
        /// </summary>
        private string MSH_Builder() {
            StringBuilder sb = new StringBuilder("MSH");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(@"^~\&");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(SenderEDI);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_APPLICATION);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(ReceiverEDI);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(DateTime.Now.ToString("yyyyMMddHHmmss"));
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_SECURITY);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_MESSAGE_TYPE_DISCHARGE);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(MessageID);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(ProcessingType);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_VERSION);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_ACKNOWLEDGE_ALWAYS);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_ACKNOWLEDGE_ALWAYS);
            return sb.ToString();
        }

        /// <summary>
        /// Moves the original's MSH-6 into MSH-4 and its MSH-4 into MSH-6, so the receiver becomes
        /// the sender. MSH-3, MSH-5 and MSH-8 stay empty, and MSH-16 is NE instead of AL.
        /// </summary>
        private string MSH_Response_Builder(string originalMsh) {
            StringBuilder sb = new StringBuilder("MSH");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(@"^~\&");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(GetComponentFromSegment(originalMsh, 6, 0));
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(GetComponentFromSegment(originalMsh, 4, 0));
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(DateTime.Now.ToString("yyyyMMddHHmmss"));
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_MESSAGE_TYPE_RESPONSE);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(MessageID);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(ProcessingType);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_VERSION);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_ACKNOWLEDGE_ALWAYS);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_ACKNOWLEDGE_NEVER);
            return sb.ToString();
        }

        /// <summary>
        /// MSA-1 is AA or AR according to the accepted flag; MSA-2 echoes the original MSH-10,
        /// which is the incoming message ID.
        /// </summary>
        private string MSA_Builder(bool accepted, string originalMsh) {
            string ackCode = accepted ? "AA" : "AR";
            string originalMsgID = GetComponentFromSegment(originalMsh, 10, 0);

            StringBuilder sb = new StringBuilder("MSA");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(ackCode);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(originalMsgID);
            return sb.ToString();
        }

        /// <summary>
        /// Fills PID-1 with 1, PID-3 with the NHI, PID-5 as last^first^, PID-7 with the birth date,
        /// PID-8 with the upper-cased gender and PID-10 with a fixed value; every other field stays
        /// empty.
        /// </summary>
        private string PID_Builder() {
            StringBuilder sb = new StringBuilder("PID");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("1");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.patient.nhi);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.patient.name.lastName + HL7_COMP_SEPARATOR + Cda.patient.name.firstName + HL7_COMP_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.patient.dob.ToString("yyyyMMdd"));
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.patient.gender.ToUpper());
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("99");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        /// <summary>
        /// RF1-1 is A, RF1-3 is DIS and RF1-6 is a fixed value, which RF1_Response_Builder later
        /// echoes back from the received message.
        /// </summary>
        private string RF1_Builder() {
            StringBuilder sb = new StringBuilder("RF1");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("A");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_TYPE_DISCHARGE);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("3809255");
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the status-update RF1: RF1-1 is A or R, RF1-3 is SRP^Status Update, RF1-6 is
        /// copied from the original RF1, and RF1-10 holds the decline text only when declined.
        /// Example: declined with reason X gives RF1|R||SRP^Status Update|||&lt;original
        /// RF1-6&gt;||||DNOS^X^HL70336|.
        /// </summary>
        private string RF1_Response_Builder(string originalRf1, bool accepted, string declineReason) {
            string tpUpdateInd = accepted ? "A" : "R";
            string origDocEventControl = GetComponentFromSegment(originalRf1, 6, 0);
            string declineText = "DNOS^" + declineReason + "^HL70336";
            string declComments = accepted ? String.Empty : declineText;

            StringBuilder sb = new StringBuilder("RF1");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(tpUpdateInd);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_TYPE_STATUS_UPDATE);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(origDocEventControl);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(declComments);
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        /// <summary>
        /// The referring provider's name goes in PRD-2 as last^first and its id extension in PRD-7.
        /// </summary>
        private string PRD_RP_Builder() {
            StringBuilder sb = new StringBuilder("PRD");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("RP"); // Referring Provider / Specialist
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.referringProvider.name.lastName + HL7_COMP_SEPARATOR + Cda.referringProvider.name.firstName);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.referringProvider.id.extension);
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as PRD_RP_Builder, filled from the admission's clinician responsible; the
        /// response copies this segment by its PRD|RT prefix.
        /// </summary>
        private string PRD_RT_Builder() {
            StringBuilder sb = new StringBuilder("PRD");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("RT"); // Clinician Responsible
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.admissionDetails.clinicianResponsible.name.lastName + HL7_COMP_SEPARATOR + Cda.admissionDetails.clinicianResponsible.name.firstName);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.admissionDetails.clinicianResponsible.id.extension);
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        private string PV1_Builder() {
            StringBuilder sb = new StringBuilder("PV1");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("I"); // Encounter type., I = Inpatient, O = Outpatient, A = Accident and Emergency | ED | Urgent Care
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.admissionDetails.encounterID.root); 
            return sb.ToString();
        }

        /// <summary>
        /// ORC-1 is IN, ORC-2 and ORC-3 hold the placer and filler order numbers, and ORC-12 holds
        /// the referring provider as id^last^first.
        /// </summary>
        private string ORC_Builder() {
            StringBuilder sb = new StringBuilder("ORC");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_ORDER_CONTROL);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(PlacerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(FillerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(Cda.referringProvider.id.extension + HL7_COMP_SEPARATOR + Cda.referringProvider.name.lastName + HL7_COMP_SEPARATOR + Cda.referringProvider.name.firstName);
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        /// <summary>
        /// Writes OBR-2 to OBR-4 directly, then the loop writes fields 5 to 47. At iteration i the
        /// builder stands at the start of field i, so a value appended there lands in OBR-i. A
        /// separator follows every field but the last, which leaves OBR-47 as the final field.
        /// OBR-7 and OBR-22 both get today's date without a time.
        /// </summary>
        private string OBR_Builder() {
            StringBuilder sb = new StringBuilder("OBR");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(PlacerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(FillerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_ID_CODE + HL7_COMP_SEPARATOR + EDS_ID_DESC + HL7_COMP_SEPARATOR + EDS_ID_SYSTEM);
            sb.Append(HL7_FIELD_SEPARATOR);
            for (int i = 5; i < 48; i++) {
                if(i==7) { // Observation Date/Time
                    sb.Append(DateTime.Now.ToString("yyyyMMdd")); 
                }
                if(i==16) { // Ordering Provider 
                    sb.Append(Cda.referringProvider.id.extension + HL7_COMP_SEPARATOR + Cda.referringProvider.name.lastName + HL7_COMP_SEPARATOR + Cda.referringProvider.name.firstName);
                }
                if (i == 22) { // Results Reported Date/Time, yyyyMMdd
                    sb.Append(DateTime.Now.ToString("yyyyMMdd"));
                }
                if (i == 25) { // Result Status, F=Final Result, P=Preliminary Result, D=Updated
                    sb.Append(MessageStatus);
                }
                if (i == 46) { // Placer Field 1, Placer Order Number
                    sb.Append(Cda.referringProvider.id.extension + HL7_COMP_SEPARATOR + HL7_COMP_SEPARATOR + EDS_FACILITY_CODE);
                }
                if (i == 47) { // Placer Field 2, Admitting facility
                    sb.Append(Cda.admissionDetails.healthcareFacility.code + HL7_COMP_SEPARATOR + HL7_COMP_SEPARATOR + EDS_FACILITY_CODE);
                }
                if (i < 47) {
                    sb.Append(HL7_FIELD_SEPARATOR);
                }
            }
            return sb.ToString();
        }
        
       /// <summary>
       /// OBX-2 set to ED and OBX-3 set to the summary identifier mark this as the segment
       /// FindObxWithEdsCda looks for; OBX-5 holds the MIME package and OBX-11 holds MessageStatus.
       /// </summary>
       private string OBX_Builder() {
            String value = GetObservationValue();

            StringBuilder sb = new StringBuilder("OBX");        //  0
            sb.Append(HL7_FIELD_SEPARATOR);                     //  1 Set ID
            sb.Append(HL7_FIELD_SEPARATOR);                     //  2 Value Type, ED = Encapsulated Data
            sb.Append(EDS_VALUE_TYPE);
            sb.Append(HL7_FIELD_SEPARATOR);                     //  3 Observation Identifier
            sb.Append(EDS_ID_CODE + HL7_COMP_SEPARATOR + EDS_ID_DESC + HL7_COMP_SEPARATOR + EDS_ID_SYSTEM);
            sb.Append(HL7_FIELD_SEPARATOR);                     //  4 Observation Sub-Id
            sb.Append(HL7_FIELD_SEPARATOR);                     //  5 Observation Value
            sb.Append(value);
            sb.Append(HL7_FIELD_SEPARATOR);                     //  6 Units
            sb.Append(HL7_FIELD_SEPARATOR);                     //  7 Reference Range
            sb.Append(HL7_FIELD_SEPARATOR);                     //  8 Abnormal Flags
            sb.Append(HL7_FIELD_SEPARATOR);                     //  9 Probability
            sb.Append(HL7_FIELD_SEPARATOR);                     // 10 Nature Of Abnormal Test
            sb.Append(HL7_FIELD_SEPARATOR);                     // 11 Result Status, Hl7 0085
            sb.Append(MessageStatus);
            return sb.ToString();
        }
        
        /// <summary>
        /// Base64-encodes PdfContents into OBX-5 as ^^^Base64^data, so component 3 names the
        /// encoding and component 4 holds the data. Its OBX-3 differs from the CDA identifier, so
        /// the reader skips this OBX. It is called only through PDF_Wrapper, which checks
        /// PdfContents for null first.
        /// </summary>
        private string OBX_PDF_Builder() {
            StringBuilder sb = new StringBuilder("OBX");
            string strEncodedPDF = Convert.ToBase64String(PdfContents);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(EDS_VALUE_TYPE);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append("PDF" + HL7_COMP_SEPARATOR + "Display Format In PDF" + HL7_COMP_SEPARATOR + "99NZATF");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_COMP_SEPARATOR.ToString().PadRight(3, HL7_COMP_SEPARATOR[0]) + "Base64" + HL7_COMP_SEPARATOR + strEncodedPDF); // 5
            sb.Append(HL7_FIELD_SEPARATOR); 
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(MessageStatus);
            return sb.ToString();
        }
        
        /// <summary>
        /// Returns an ORC, OBR and PDF OBX group, each ending in a CR, or an empty string when
        /// there is no PDF. The ORC and OBR here are the same as those of the CDA group.
        /// </summary>
        private string PDF_Wrapper() {
            StringBuilder sb = new StringBuilder();
            if (PdfContents != null) {
                sb.Append(ORC_Builder()).Append(HL7_NEW_LINE);
                sb.Append(OBR_Builder()).Append(HL7_NEW_LINE);
                sb.Append(OBX_PDF_Builder()).Append(HL7_NEW_LINE);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Forms the ED value ^multipart^-hl7-cda-level-one^A^&lt;mime&gt;: component 0 empty, 1
        /// the type, 2 the subtype, 3 the encoding and 4 the data. Component 4 is the one
        /// GetCdaFromMessage reads back.
        /// </summary>
        private string GetObservationValue() {
            StringBuilder sb = new StringBuilder();
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(EDS_VALUE_DATA_TYPE);
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(EDS_VALUE_DATA_SUBTYPE);
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(EDS_VALUE_DATA_ENCODING);
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(CreateMimeData(Cda));
            return sb.ToString();
        }
        
        /// <summary>
        /// Packs the rendered document as the only child of a multipart/mixed MIME entity, as
        /// Base64-encoded text/xml. Every CRLF in the MIME text is then replaced with the HL7
        /// escape so the package cannot end the segment.
        /// </summary>
        private static string CreateMimeData(DischargeDocument dd) {
            Mime m = new Mime();
            m.MainEntity.ContentType = MediaType_enum.multipart_mixed;
            MimeEntity mEntity = m.MainEntity.ChildEntities.Add();
            mEntity.ContentTransferEncoding = ContentTransferEncoding_enum.Base64;
            mEntity.ContentType = MediaType_enum.text_xml;
            mEntity.DataText = dd.Render().ToString();
            string cda = m.ToStringData().Replace("\r\n", DischargeMessageCodec.HL7_CRLF);
            return cda;
        }

        /// <summary>
        /// ReadLine splits on CR, LF or CRLF, so CR-terminated segments and CRLF files both come
        /// back as one segment per entry, and blank lines are dropped. Any read failure is
        /// swallowed and yields an empty list.
        /// </summary>
        private List<string> FileToFormattedMessage(string fileName) {

            List<string> lines = new List<string>();
            try {
                string line;
                string originalContent = string.Empty;
                using (StreamReader sr = new StreamReader(fileName)) {
                    while ((line = sr.ReadLine()) != null) {
                        originalContent = originalContent + line + '\n';
                    }
                }
                string[] originalLines = originalContent.Split(new char[] { '\n' });
                for (int j = 0; j < originalLines.Length; j++) {
                    string tmp = originalLines[j];
                    if (!string.IsNullOrEmpty(tmp)) {
                        lines.Add(tmp);
                    }
                }
            } catch {/*do nothing*/}
            return lines;
        }

        /// <summary>
        /// Returns the first line starting with the prefix, or an empty string when none does. The
        /// prefixes include the separator or the role, as in PRD|RP versus PRD|RT, so similar
        /// segments are told apart.
        /// </summary>
        private string GetSegmentFromMessage(List<string> messageLines, string segmentPrefix) {
            string line = string.Empty;
            foreach (string value in messageLines) {
                if (value.StartsWith(segmentPrefix)) {
                    line = value;
                    break;
                }
            }
            return line;
        }

        /// <summary>
        /// Field numbers follow HL7, but for MSH they are lowered by one because the first
        /// separator is itself MSH-1 and is consumed by the split. Example: in
        /// MSH|^~\&amp;||S|EDS|R|..., field 4 maps to parts[3], which is S. A field without ^ comes
        /// back whole for component 0 and empty for higher components. A field number past the end
        /// returns an empty string.
        /// </summary>
        private string GetComponentFromSegment(string segment, int FieldNo, int compNo) {
            string component = string.Empty;
            char fieldSeparator = '|';
            char compSeparator = '^';
            if (segment.StartsWith("MSH|")) {
                FieldNo = FieldNo - 1;
            }
            try {
                string[] parts = segment.Split(fieldSeparator);
                component = parts[FieldNo];
                if (component.Contains(compSeparator)) {
                    string[] compParts = component.Split(compSeparator);
                    component = compParts[compNo];
                }
                else if (compNo > 0) {
                    component = string.Empty;
                }
            } catch {/*do nothing - return empty string*/}
            return component;
        }

        /// <summary>
        /// Returns the first OBX whose OBX-2 is ED and whose OBX-3 components are the summary code,
        /// description and coding system, or an empty string if none matches. The PDF OBX fails the
        /// OBX-3 test.
        /// </summary>
        private string FindObxWithEdsCda(List<string> messageLines) {
            string line = string.Empty;
            foreach (string value in messageLines) {
                if (value.StartsWith("OBX|")) {
                    if(GetComponentFromSegment(value, 2, 0) == EDS_VALUE_TYPE && 
                        GetComponentFromSegment(value, 3, 0) == EDS_ID_CODE &&
                        GetComponentFromSegment(value, 3, 1) == EDS_ID_DESC &&
                        GetComponentFromSegment(value, 3, 2) == EDS_ID_SYSTEM) {
                        line = value;
                        break;
                    }
                }
            }
            return line;
        }

        /// <summary>
        /// Reverses CreateMimeData: it takes component 4 of OBX-5, restores the line breaks, parses
        /// the MIME bytes as UTF-8, and builds the document from the XML text of the first child
        /// entity.
        /// </summary>
        private DischargeDocument GetCdaFromMessage(string obx) {
            string value = GetComponentFromSegment(obx, 5, 4);
            string value2 = value.Replace(HL7_CRLF, Environment.NewLine); // decipher from MIME message
            byte[] mimeBytes = System.Text.Encoding.UTF8.GetBytes(value2);
            Mime m = MimeHandler.Mime.Parse(mimeBytes);
            string cda = m.MainEntity.ChildEntities[0].DataText;
            XDocument doc = XDocument.Parse(cda);
            DischargeDocument dd = new DischargeDocument(doc.Root);
            return dd;
        }
    }
}
