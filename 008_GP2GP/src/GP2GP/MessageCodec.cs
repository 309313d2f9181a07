/*
 * Builds GP2GP HL7 v2.4 messages that carry a CDA clinical document, and reads them back. On the
 * outgoing path, CreateOutgoingMessage validates the instance properties and the CDA, joins MSH,
 * PID, ORC, OBR and OBX segments with carriage returns, and writes them to a file. The OBX value
 * holds a multipart MIME package: its first part is the CDA XML, gzip-compressed when CompressCDA
 * is set, and the later parts are the document's external attachments. EncryptOutgoingMessage can
 * then write an AES-encrypted "ENC_" copy of that file. On the incoming path, the file is
 * decrypted when a key is given, split into lines and checked segment by segment, and a
 * ClinicalDocument is rebuilt from the fifth line with attachment bytes matched back by content
 * ID. Reading decides on decompression from CompressCDA alone, so the flag must be set the same
 * way the sender set it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using MimeHandler;


namespace GP2GP
{
    /// <summary>
    /// Holds both the message header values and the CDA on one instance, so one object is
    /// configured and then used for a single create or consume call. State such as MessageID and
    /// MessageFileName carries over between calls.
    /// </summary>
    public class MessageCodec
    {
        #region Static Declarations
        // HL7 and GP2GP Constants
        internal const string HL7_NEW_LINE = "\r";
        internal const string HL7_FIELD_SEPARATOR = "|";
        internal const string HL7_COMP_SEPARATOR = "^";
        internal const string HL7_REPETITION_SEPARATOR = "~";
        /// <summary>
        /// A single backslash. Together with the three characters before it, this forms the four
        /// encoding characters written right after "MSH|".
        /// </summary>
        internal const string HL7_ESCAPE_CHAR = "\\";
        internal const string HL7_SUB_COMP_SEPARATOR = "&";
        
        internal const string HL7_VERSION = "2.4";
        /// <summary>
        /// HL7 hex escape for a CR LF pair. Every CRLF in the MIME text is replaced with this
        /// before it goes into OBX-5, so the package stays on one segment line. GetCdaFromMessage
        /// turns it back into Environment.NewLine.
        /// </summary>
        internal const string HL7_CRLF = "\\X0D0A\\";
        internal const string GP2GP_APPLICATION = "GP2GP";
        internal const string GP2GP_SECURITY = "PKI";
        /// <summary>
        /// Read back by ValidateMessage, which only checks the first component "ZGP" of split index
        /// 8. For MSH, that index is HL7 field MSH-9, because the field separator itself is MSH-1.
        /// </summary>
        internal const string GP2GP_MESSAGE_TYPE = "ZGP^R01^ZGP_R01";
        internal const string GP2GP_ORDER_CONTROL = "IN";
        internal const string GP2GP_FACILITY_CODE = "HF";
        internal const string GP2GP_VALUE_TYPE = "ED";
        internal const string GP2GP_VALUE_DATA_TYPE = "multipart";
        internal const string GP2GP_VALUE_DATA_SUBTYPE = "-hl7-cda-level-one";
        internal const string GP2GP_VALUE_DATA_ENCODING = "A";
        /// <summary>
        /// These three values make up OBX-3 and are checked component by component on reading.
        /// OBR_Builder and OBX_Builder write the same triple as a literal string, so both must be
        /// kept in step with these constants.
        /// </summary>
        internal const string GP2GP_ID_CODE = "34133-9";
        internal const string GP2GP_ID_DESC = "Summarisation of episode note";
        internal const string GP2GP_ID_SYSTEM = "LN";
        /// <summary>
        /// An outgoing encrypted file is named by putting this prefix in front of the source file
        /// name. On reading, the plain file name comes from removing every occurrence of the prefix
        /// from the whole path, e.g. C:\in\ENC_123.hl7 becomes C:\in\123.hl7.
        /// </summary>
        internal const string GP2GP_ENCRYPTED_FILE_PREFIX = "ENC_";
        #endregion

        #region Properties

        ClinicalDocument cda;
        string senderEDI;
        string receiverEDI;
        string fillerOrderNo;
        string placerOrderNo;
        string messageID;
        string messageFileName;
        string outgoingMessageFolder;
        string processingType;
        string messageStatus;
        string schemaLocation;
        /// <summary>
        /// When true, the CDA part of the MIME package is gzip bytes (application/x-gzip) rather
        /// than XML text. The same flag tells GetCdaFromMessage to decompress.
        /// </summary>
        bool compressCDA;
        List<string> errors;

        public ClinicalDocument Cda
        {
            get { return cda; }
            set { cda = value; }
        }

        public string SenderEDI
        {
            get { return senderEDI; }
            set { senderEDI = value; }
        }

        public string ReceiverEDI
        {
            get { return receiverEDI; }
            set { receiverEDI = value; }
        }

        public string FillerOrderNo
        {
            get { return fillerOrderNo; }
            set { fillerOrderNo = value; }
        }

        public string PlacerOrderNo
        {
            get { return placerOrderNo; }
            set { placerOrderNo = value; }
        }

        public string MessageID
        {
            get { return messageID; }
            set { messageID = value; }
        }

        public string MessageFileName
        {
            get { return messageFileName; }
            set { messageFileName = value; }
        }

        public string OutgoingMessageFolder
        {
            get { return outgoingMessageFolder; }
            set { outgoingMessageFolder = value; }
        }

        public string ProcessingType
        {
            get { return processingType; }
            set { processingType = value; }
        }

        public string MessageStatus
        {
            get { return messageStatus; }
            set { messageStatus = value; }
        }

        public string SchemaLocation
        {
            get { return schemaLocation; }
            set { schemaLocation = value; }
        }

        internal bool CompressCDA
        {
            get { return compressCDA; }
            set { compressCDA = value; }
        }

        public List<string> Errors
        {
            get { return errors; }
            set { errors = value; }
        }

        ArrayList _errorsArray = new ArrayList();
        /// <summary>
        /// Each get clears and refills the same ArrayList from Errors. A reference taken earlier
        /// therefore changes to match the latest read, and it throws if Errors has been set to
        /// null.
        /// </summary>
        public ArrayList errorsArray
        {
            get { _errorsArray.Clear(); _errorsArray.AddRange(Errors); return _errorsArray; }
        }
	
        #endregion

        #region Public Methods
        /// <summary>
        /// The defaults "P" and "F" pass the non-empty checks in ValidateCreateProperties.
        /// ProcessingType is written to the last-but-one MSH field, and MessageStatus to OBR-25 and
        /// OBX-11.
        /// </summary>
        public MessageCodec()
        {
            Errors = new List<string>();
            Cda = new ClinicalDocument();
            ProcessingType = "P";
            MessageStatus = "F";
            SchemaLocation = String.Empty;
            CompressCDA = false;
        }

        /// <summary>
        /// Creates the HL7 message from the CDA, saves it in the messageFileName in the messageFolder
        /// </summary>
        /// <returns>Exception if no clinical document specified</returns>
        /// <returns>Exception if no Sender EDI Account Specified</returns>
        /// <returns>Exception if no Receiver EDI Account Specified</returns>
        /// <returns>Exception if no Placer Order No Specified</returns>
        /// <returns>Exception if no Filler Order No Specified</returns>
        /// <returns>Exception if no Processing Type Specified</returns>
        /// <returns>Exception if no Message Status Specified</returns>
        /// <returns>Exception if no Outgoing Message Folder specified</returns>
        /// <returns>Exception if Outgoing Message Folder specified does not exist</returns>
        /// <returns>Exception if no Outgoing Message Filename specified</returns>
        /// <returns>Exception if Outgoing Message Filename specified already exists</returns>
        /// <returns>Exception if Clinical Document fails Business Validation</returns>
        /// <returns>Exception if Clinical Document fails Schema Validation</returns>
        /// <returns>Exception if Patient NHI missing</returns>
        /// <returns>Exception if Patient First Name missing</returns>
        /// <returns>Exception if Patient Last Name missing</returns>
        /// <returns>Exception if Patient Gender missing</returns>
        /// <returns>Exception if Ordering Provider first name missing</returns>
        /// <returns>Exception if Ordering Provider last name missing</returns>
        /// <returns>Exception if Ordering Provider Number missing</returns>
        /// <returns>Exception if Ordering Provider Facility Code missing</returns>
        /// <returns>Exception if Sending Provider Facility Code missing</returns>
        /// <returns>MessageID</returns>
        public string CreateOutgoingMessage(string messageFolder)
        {
            // Set before validation, because ValidateCreateProperties and ZipCda both build paths
            // from this property.
            OutgoingMessageFolder = messageFolder;

            // The default ID is a 17-digit local timestamp from year down to millisecond. Because
            // it is stored on the instance, later calls reuse it unless MessageID is cleared.
            if (String.IsNullOrEmpty(MessageID))
            {
                MessageID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            }

            // The file name defaults to the ID plus ".hl7". Like the ID, it stays set, so a second
            // call on the same instance finds the file already there and throws in validation.
            if (String.IsNullOrEmpty(MessageFileName))
            {
                MessageFileName = MessageID + ".hl7";
            }

            // Throws on the first failed check, before anything is written. The only file writes
            // that come later are ZipCda's temporary files and the message itself.
            ValidateCreateProperties();

            // Segment order must stay MSH, PID, ORC, OBR, OBX, because ValidateMessage checks each
            // segment by its line position when the file is read back.
            StringBuilder sbMessage = new StringBuilder();
            sbMessage.Append(MSH_Builder()).Append(HL7_NEW_LINE); ;
            sbMessage.Append(PID_Builder()).Append(HL7_NEW_LINE);
            sbMessage.Append(ORC_Builder()).Append(HL7_NEW_LINE);
            sbMessage.Append(OBR_Builder()).Append(HL7_NEW_LINE);
            sbMessage.Append(OBX_Builder()).Append(HL7_NEW_LINE);

            // Joins folder and file name with a backslash, adding one only when the folder does
            // not already end in one. Validation used the same rule to check that this exact path
            // does not yet exist.
            string targetFile = OutgoingMessageFolder + (OutgoingMessageFolder.EndsWith("\\") ? String.Empty : "\\") + MessageFileName;
            File.WriteAllText(targetFile, sbMessage.ToString());

            return MessageID;
        }

        /// <summary>
        /// Returns true or throws; there is no false path. The key must be exactly 16 characters.
        /// Its ASCII bytes, with non-ASCII characters becoming '?', give a 16-byte AES-128 key, and
        /// the same bytes are passed as the IV, so DecryptDataAES must be given the same string.
        /// </summary>
        public bool EncryptOutgoingMessage(string sourceMessageFileName, string encryptionKey, string encryptedMessageFolder, bool removeOriginalFile)
        {
            bool rtn = true;
            if (!File.Exists(sourceMessageFileName))
            {
                throw new Exception("Cannot find file " + sourceMessageFileName);
            }
            // The prefix test looks only at the file name, not the folder, so files under a folder
            // whose name starts with "ENC_" can still be encrypted.
            if(Path.GetFileName(sourceMessageFileName).StartsWith(GP2GP_ENCRYPTED_FILE_PREFIX))
            {
                throw new Exception("File already encrypted");
            }
            if (String.IsNullOrEmpty(encryptionKey) || encryptionKey.Length != 16)
            {
                throw new Exception("Invalid Encryption Key");
            }

            // With no target folder given, the encrypted copy goes beside the source, e.g.
            // C:\out\123.hl7 gives C:\out\ENC_123.hl7.
            string targetFolder = String.IsNullOrEmpty(encryptedMessageFolder) ? Path.GetDirectoryName(sourceMessageFileName) : encryptedMessageFolder;
            string encryptedFilename = GP2GP_ENCRYPTED_FILE_PREFIX + Path.GetFileName(sourceMessageFileName);
            string destFilename = targetFolder + (targetFolder.EndsWith("\\") ? String.Empty : "\\") + encryptedFilename;
            byte[] keyBytes = Encoding.ASCII.GetBytes(encryptionKey);
            EncryptDataAES(sourceMessageFileName, destFilename, keyBytes, keyBytes);

            // A failed delete is ignored. The encrypted copy has already been fully written and
            // closed at this point, so the method still returns true.
            if (removeOriginalFile)
            {
                try
                {
                    File.Delete(sourceMessageFileName);
                }
                catch
                {
                }
            }

            return rtn;
        }

        public ClinicalDocument ConsumeIncomingMessage(string messageFile)
        {
            // Here MessageFileName holds the full path given by the caller, not just a file name
            // as on the create path.
            MessageFileName = messageFile;

            ValidateConsumeProperties();

            // Any read error gives an empty list, which ValidateMessage then rejects as "Invalid
            // Message" because it has fewer than five lines.
            List<string> HL7Lines = FileToFormattedMessage(messageFile);
            ValidateMessage(HL7Lines);

            // Index 4 is the OBX line that ValidateMessage has just checked. Lines after the fifth
            // are ignored.
            Cda = GetCdaFromMessage(HL7Lines[4]);

            return Cda;
        }

        /// <summary>
        /// Decrypts to a plain file beside the encrypted one and leaves that file in place after
        /// parsing. An existing file with that name is overwritten, because the output stream is
        /// truncated.
        /// </summary>
        public ClinicalDocument ConsumeIncomingMessage(string messageFile, string encryptionKey)
        {
            if (!Path.GetFileName(messageFile).StartsWith(GP2GP_ENCRYPTED_FILE_PREFIX))
            {
                throw new Exception("This is not an Encrypted File");
            }
            if (String.IsNullOrEmpty(encryptionKey) || encryptionKey.Length != 16)
            {
                throw new Exception("Invalid Encryption Key");
            }

            string normalFilename = messageFile.Replace(GP2GP_ENCRYPTED_FILE_PREFIX, "");
            byte[] keyBytes = Encoding.ASCII.GetBytes(encryptionKey);
            DecryptDataAES(messageFile, normalFilename, keyBytes, keyBytes);

            return ConsumeIncomingMessage(normalFilename);
        }

        /// <summary>
        /// Same behaviour as the two-argument ConsumeIncomingMessage, under a name that states
        /// encryption.
        /// </summary>
        public ClinicalDocument ConsumeIncomingEncryptedMessage(string messageFile, string encryptionKey)
        {
            return ConsumeIncomingMessage(messageFile, encryptionKey);
        }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// The order of checks decides which message the caller sees first. Header values come
        /// first, then the folder and file, then the CDA's own validation, then the fields that the
        /// segment builders read directly. A CDA with both business and schema errors reports only
        /// the business failure.
        /// </summary>
        private void ValidateCreateProperties()
        {
            // Clinical Document checks
            if (Cda == null)
            {
                throw new Exception("No Clinical Document");
            }
            if (String.IsNullOrEmpty(SenderEDI))
            {
                throw new Exception("No Sender EDI Account Number");
            }
            if (String.IsNullOrEmpty(ReceiverEDI))
            {
                throw new Exception("No Receiver EDI Account Number");
            }
            if (String.IsNullOrEmpty(PlacerOrderNo))
            {
                throw new Exception("No Placer Order No");
            }
            if (String.IsNullOrEmpty(FillerOrderNo))
            {
                throw new Exception("No Filler Order No");
            }
            if (String.IsNullOrEmpty(ProcessingType))
            {
                throw new Exception("No Processing Type");
            }
            if (String.IsNullOrEmpty(MessageStatus))
            {
                throw new Exception("No Message Status");
            }

            // Outgoing Message Folder checks
            if (String.IsNullOrEmpty(OutgoingMessageFolder))
            {
                throw new Exception("No Outgoing Message Folder name supplied");
            }
            if (!Directory.Exists(OutgoingMessageFolder))
            {
                throw new Exception("Outgoing Message Folder name supplied does not exist");
            }

            // Outgoing Message File checks
            if (String.IsNullOrEmpty(MessageFileName))
            {
                throw new Exception("No Outgoing Message File name supplied");
            }
            // This path must be built the same way as in CreateOutgoingMessage, so that the
            // existence check matches the file that will be written.
            string target = OutgoingMessageFolder + (OutgoingMessageFolder.EndsWith("\\") ? String.Empty : "\\") + MessageFileName;
            if (File.Exists(target))
            {
                throw new Exception("Outgoing Message File supplied already exists");
            }

            // Business errors and schema errors are both read from the CDA after this call, with
            // SchemaLocation passed through as given; the default is String.Empty.
            Cda.ValidateAll(this.SchemaLocation);
            if (Cda.allErrors.Count > 0)
            {
                throw new Exception("Clinical Document fails Business Validation");
            }
            if (Cda.schemaErrors.Count > 0)
            {
                throw new Exception("Clinical Document fails CDA Schema Validation");
            }
            // These fields are read without further checks by PID_Builder, ORC_Builder and
            // OBR_Builder. Gender must be non-empty here because PID_Builder calls ToUpper on it.
            if (String.IsNullOrEmpty(Cda.recordTarget.nhi))
            {
                throw new Exception("Patient NHI missing");
            }
            if (String.IsNullOrEmpty(Cda.recordTarget.name.fname))
            {
                throw new Exception("Patient first name missing");
            }
            if (String.IsNullOrEmpty(Cda.recordTarget.name.lname))
            {
                throw new Exception("Patient last name missing");
            }
            if (String.IsNullOrEmpty(Cda.recordTarget.gender))
            {
                throw new Exception("Patient gender missing");
            }
            if (String.IsNullOrEmpty(Cda.informationRecipient.id.extension))
            {
                throw new Exception("Ordering Provider Number missing");
            }
            if (String.IsNullOrEmpty(Cda.informationRecipient.name.fname))
            {
                throw new Exception("Ordering Provider first name missing");
            }
            if (String.IsNullOrEmpty(Cda.informationRecipient.name.lname))
            {
                throw new Exception("Ordering Provider last name missing");
            }
            if (String.IsNullOrEmpty(Cda.informationRecipient.organisationId.extension))
            {
                throw new Exception("Ordering Provider Facility Code missing");
            }
            if (String.IsNullOrEmpty(Cda.author.organisationId.extension))
            {
                throw new Exception("Sending Provider Facility Code missing");
            }
        }

        private void ValidateConsumeProperties()
        {
            // Incoming Message File checks
            if (String.IsNullOrEmpty(MessageFileName))
            {
                throw new Exception("No Incoming Message File name supplied");
            }
            if (!File.Exists(MessageFileName))
            {
                throw new Exception("Incoming Message File name supplied does not exist");
            }
        }

        /// <summary>
        /// The checks are purely by position: the first five lines must start with the five segment
        /// IDs in creation order. More than five lines are accepted.
        /// </summary>
        private void ValidateMessage(List<string> messageLines)
        {
            if (messageLines.Count < 5)
            {
                throw new Exception("Invalid Message");
            }
            if (!messageLines[0].StartsWith("MSH|"))
            {
                throw new Exception("Invalid Message - missing MSH segment");
            }
            if (!messageLines[1].StartsWith("PID|"))
            {
                throw new Exception("Invalid Message - missing PID segment");
            }
            if (!messageLines[2].StartsWith("ORC|"))
            {
                throw new Exception("Invalid Message - missing ORC segment");
            }
            if (!messageLines[3].StartsWith("OBR|"))
            {
                throw new Exception("Invalid Message - missing OBR segment");
            }
            if (!messageLines[4].StartsWith("OBX|"))
            {
                throw new Exception("Invalid Message - missing OBX segment");
            }

            // check message type
            if (GetComponentFromSegment(messageLines[0], 8, 0) != "ZGP")
            {
                throw new Exception("Not a GP2GP Message Type");
            }

            // check obx value types
            if (GetComponentFromSegment(messageLines[4], 2, 0) != GP2GP_VALUE_TYPE)
            {
                throw new Exception("Incorrect OBX Value Type");
            }
            if (GetComponentFromSegment(messageLines[4], 3, 0) != GP2GP_ID_CODE)
            {
                throw new Exception("Incorrect OBX Code");
            }
            if (GetComponentFromSegment(messageLines[4], 3, 1) != GP2GP_ID_DESC)
            {
                throw new Exception("Incorrect OBX Code Description");
            }
            if (GetComponentFromSegment(messageLines[4], 3, 2) != GP2GP_ID_SYSTEM)
            {
                throw new Exception("Incorrect OBX Code System");
            }
        }

        /// <summary>
        /// Produces, in order, MSH-1 to MSH-12: the separator, the encoding characters, the sending
        /// application, the sender EDI, "GP2GP", the receiver EDI, the local time to the second,
        /// "PKI", the message type, the message ID, the processing type and the version.
        /// </summary>
        private string MSH_Builder()
            {
              StringBuilder sb = new StringBuilder("MSH");
              sb.Append(HL7_FIELD_SEPARATOR).Append(HL7_COMP_SEPARATOR + HL7_REPETITION_SEPARATOR + HL7_ESCAPE_CHAR + HL7_SUB_COMP_SEPARATOR);
              // The sending application is the software name and version from the CDA author,
              // joined by a space.
              sb.Append(HL7_FIELD_SEPARATOR).Append(Cda.author.softwareName + " " + Cda.author.softwareVersion);
              sb.Append(HL7_FIELD_SEPARATOR).Append(SenderEDI);
              sb.Append(HL7_FIELD_SEPARATOR).Append(GP2GP_APPLICATION);
              sb.Append(HL7_FIELD_SEPARATOR).Append(ReceiverEDI);
              sb.Append(HL7_FIELD_SEPARATOR).Append(System.DateTime.Now.ToString("yyyyMMddHHmmss"));
              sb.Append(HL7_FIELD_SEPARATOR).Append(GP2GP_SECURITY);
              sb.Append(HL7_FIELD_SEPARATOR).Append(GP2GP_MESSAGE_TYPE);
              sb.Append(HL7_FIELD_SEPARATOR).Append(MessageID);
              sb.Append(HL7_FIELD_SEPARATOR).Append(ProcessingType);
              sb.Append(HL7_FIELD_SEPARATOR).Append(HL7_VERSION);
              return sb.ToString();
            }

        /// <summary>
        /// Fills PID-1 with set ID "1", PID-3 with NHI, PID-5 with family^given^, PID-7 with the
        /// yyyyMMdd birth date, PID-8 with upper-cased gender and PID-10 with "99". The other
        /// fields up to PID-14 are left empty.
        /// </summary>
        private string PID_Builder()
        {
            StringBuilder sb = new StringBuilder("PID");
            sb.Append(HL7_FIELD_SEPARATOR).Append("1");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(Cda.recordTarget.nhi);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(Cda.recordTarget.name.lname + "^" + Cda.recordTarget.name.fname + "^");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(Cda.recordTarget.dob.ToString("yyyyMMdd"));
            sb.Append(HL7_FIELD_SEPARATOR).Append(Cda.recordTarget.gender.ToUpper());
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append("99");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        /// <summary>
        /// Fills ORC-1 "IN", ORC-2 placer and ORC-3 filler. Eight empty fields follow, then ORC-12
        /// as provider number^family^given, then an empty ORC-13.
        /// </summary>
        private string ORC_Builder()
        {
            StringBuilder sb = new StringBuilder("ORC");
            sb.Append(HL7_FIELD_SEPARATOR).Append(GP2GP_ORDER_CONTROL);
            sb.Append(HL7_FIELD_SEPARATOR).Append(PlacerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR).Append(FillerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(Cda.informationRecipient.id.extension + "^"
                          + Cda.informationRecipient.name.lname + "^"
                          + Cda.informationRecipient.name.fname);
            sb.Append(HL7_FIELD_SEPARATOR);
            return sb.ToString();
        }

        /// <summary>
        /// Writes OBR-1 to OBR-4 directly. The loop then fills fields 5 to 47, appending a field's
        /// content before its trailing separator, so the text added at index i lands in OBR-i.
        /// </summary>
        private string OBR_Builder()
        {
            StringBuilder sb = new StringBuilder("OBR");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(PlacerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR).Append(FillerOrderNo);
            sb.Append(HL7_FIELD_SEPARATOR).Append("34133-9^Summarisation of episode note^LN");
            sb.Append(HL7_FIELD_SEPARATOR);

            // Each pass first adds the content for field i, if any, then a separator. The
            // separator is left off after 47, so the segment ends on the OBR-47 value with no
            // trailing '|'.
            for (int i = 5; i < 48; i++)     // OBR 5 onwards
            {
              // OBR 7
              if (i == 7) sb.Append(DateTime.Now.ToString("yyyyMMdd"));
              // OBR 16
              if (i == 16) sb.Append(Cda.informationRecipient.id.extension
                                      + "^" + Cda.informationRecipient.name.lname
                                      + "^" + Cda.informationRecipient.name.fname);
              // OBR 22
              if (i == 22) sb.Append(DateTime.Now.ToString("yyyyMMdd"));
              // OBR 25
              if (i == 25) sb.Append(MessageStatus);
              // OBR 46
              if (i == 46) sb.Append(Cda.informationRecipient.organisationId.extension + "^^" + GP2GP_FACILITY_CODE);
              // OBR 47  // Report Distribution List
              if (i == 47) sb.Append(Cda.author.organisationId.extension + "^^" + GP2GP_FACILITY_CODE);

              // Add field seperator
              if (i < 47) sb.Append(HL7_FIELD_SEPARATOR);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes an empty OBX-1, "ED" in OBX-2, the code triple in OBX-3, an empty OBX-4, the MIME
        /// value in OBX-5, five empty fields, and the status in OBX-11.
        /// </summary>
        private string OBX_Builder()
        {
            StringBuilder sb = new StringBuilder("OBX");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(GP2GP_VALUE_TYPE);
            sb.Append(HL7_FIELD_SEPARATOR).Append("34133-9^Summarisation of episode note^LN");
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(GetObservationValue());
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR);
            sb.Append(HL7_FIELD_SEPARATOR).Append(MessageStatus);
            return sb.ToString();
        }

        /// <summary>
        /// Renders the CDA, packages it with every external document, and formats it as an ED
        /// value. The leading '^' leaves component 0 empty, so the components are ["", multipart,
        /// -hl7-cda-level-one, A, package]. This puts the package at component 4, which is where
        /// GetCdaFromMessage reads it.
        /// </summary>
        private string GetObservationValue()
        {
            string cdaString = Cda.Render().ToString();
            Mime mimePackage = CreatePackage(cdaString);

            // Attachments are added after the CDA part, so the CDA always stays child 0 of the
            // package.
            foreach (ExternalDocument attach in Cda.correspondence.externalDocuments)
            {
                mimePackage = AddAttachment(mimePackage, attach);
            }

            // CRLFs are escaped so the whole package fits on the OBX line. A raw CR or LF would be
            // read back as a line break and split the segment.
            string mimePackageString = mimePackage.ToStringData().Replace("\r\n", HL7_CRLF);

            StringBuilder sb = new StringBuilder();
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(GP2GP_VALUE_DATA_TYPE);
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(GP2GP_VALUE_DATA_SUBTYPE);
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(GP2GP_VALUE_DATA_ENCODING);
            sb.Append(HL7_COMP_SEPARATOR);
            sb.Append(mimePackageString);

            return sb.ToString();
        }

        /// <summary>
        /// The CDA part is base64 either way. Its content type (gzip or XML) records which form was
        /// chosen, but the reader relies on CompressCDA rather than on this type.
        /// </summary>
        private Mime CreatePackage(string cdaString)
        {
            Mime mimePackage = new Mime();
            mimePackage.MainEntity.ContentType = MediaType_enum.Multipart_Mixed;

            MimeEntity cda = mimePackage.MainEntity.ChildEntities.Add();
            cda.ContentTransferEncoding = ContentTransferEncoding_enum.Base64;

            if (CompressCDA)
            {
                cda.ContentType = MediaType_enum.Application_XGZip;
                cda.Data = ZipCda(cdaString);
            }
            else
            {
                cda.ContentType = MediaType_enum.Text_XML;
                cda.DataText = cdaString;
            }
            return mimePackage;
        }

        /// <summary>
        /// Compresses through two temporary files in the outgoing folder, e.g. 123.hl7 gives
        /// 123.xml and then 123.xml.gz, and returns the gzip bytes. It needs OutgoingMessageFolder
        /// set, which CreateOutgoingMessage does before building. Both temporary files are deleted
        /// afterwards, and delete failures are ignored.
        /// </summary>
        private byte[] ZipCda(string cdaString)
        {
            byte[] rtn;

            string filename = OutgoingMessageFolder + (OutgoingMessageFolder.EndsWith("\\") ? String.Empty : "\\") + this.MessageFileName.Replace(".hl7", ".xml");
            string zippedFilename = filename + ".gz";

            File.WriteAllText(filename, cdaString);
            using (FileStream originalFileStream = File.OpenRead(filename))
            {
                using (FileStream compressedFileStream = File.Create(zippedFilename))
                {
                    // The GZipStream is closed before the file stream and before ReadAllBytes. Its
                    // close writes the final compressed block and the gzip trailer, so reading
                    // earlier would give incomplete data.
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                    {
                        byte[] buf = new byte[4096];
                        int count = 0;

                        while ((count = originalFileStream.Read(buf, 0, buf.Length)) != 0)
                        {
                            compressionStream.Write(buf, 0, count);
                        }
                    }
                }
            }
            rtn = File.ReadAllBytes(zippedFilename);
            try
            {
                File.Delete(filename);
            }
            catch
            { }
            try
            {
                File.Delete(zippedFilename);
            }
            catch
            { }
            return rtn;
        }

        /// <summary>
        /// Mutates and returns the same package. The ContentID is taken from the external
        /// document's id root, and GetCdaFromMessage matches on exactly that value to put the bytes
        /// back.
        /// </summary>
        private Mime AddAttachment(Mime mimePackage, ExternalDocument attach)
        {
            MimeEntity attachment = mimePackage.MainEntity.ChildEntities.Add();
            attachment.ContentType = attach.mimeType;
            attachment.ContentDisposition = ContentDisposition_enum.Attachment;
            attachment.ContentTransferEncoding = ContentTransferEncoding_enum.Base64;
            attachment.ContentDisposition_FileName = attach.fileName;
            attachment.ContentID = attach.id.root;
            attachment.Data = attach.contents;
            return mimePackage;
        }

        /// <summary>
        /// ReadLine splits on CR, LF or CRLF, so the CR-terminated segments written by
        /// CreateOutgoingMessage come back one per entry. Blank lines are dropped, so a trailing
        /// terminator or an empty line between segments does not shift the positions that
        /// ValidateMessage checks.
        /// </summary>
        private List<string> FileToFormattedMessage(string fileName)
        {
            List<string> formattedMessage = new List<string>();
            try
            {
                string fileContents = String.Empty;
                string fileLine;
                using (StreamReader sr = new StreamReader(fileName))
                {
                    while ((fileLine = sr.ReadLine()) != null)
                    {
                        fileContents += fileLine + "\n";
                    }
                }
                // fileContents is now a single string
                string[] messageLines = fileContents.Split('\n');
                foreach (string line in messageLines)
                {
                        if (!String.IsNullOrEmpty(line))
                            formattedMessage.Add(line);
                }
            }
            catch
            {
                // Returns a List object with no lines if an exception occurs
            }

            return formattedMessage;
        }

        /// <summary>
        /// Returns a component of a field in a segment
        /// </summary>
        private string GetComponentFromSegment(string segment, int FieldNo, int compNo)
        {
            // Splits the segment on '|' to pick the field. If the field contains '^', the chosen
            // component is returned. A field without '^' is returned whole for component 0 and as
            // empty for any higher component. A field index out of range or a null segment gives
            // String.Empty. A component index out of range leaves value holding the whole field,
            // because the exception comes after that assignment.
            string value = String.Empty;
            char SEG_DELIMITER = '|';
            char COMP_DELIMITER = '^';
            try
            {
                string[] segments = segment.Split(SEG_DELIMITER);
                value = segments[FieldNo];
                if (value.Contains(COMP_DELIMITER))
                {
                    string[] components = value.Split(COMP_DELIMITER);
                    value = components[compNo];
                }
                else if (compNo > 0)
                {
                    value = String.Empty;
                }
            }
            catch 
            {
                // Returns String.Empty if an exception occurs
            }
            return value;
        }

        private ClinicalDocument GetCdaFromMessage(string obx)
        {

            // Component 4 of OBX-5 is the escaped MIME package placed there by
            // GetObservationValue.
            string messageText = GetComponentFromSegment(obx, 5, 4).ToString();
            // The CRLF escape is restored as Environment.NewLine before parsing, so the MIME
            // header and part boundaries become separate lines again.
            string messageConverted = messageText.Replace(HL7_CRLF, System.Environment.NewLine);
            byte[] messageBytes = Encoding.UTF8.GetBytes(messageConverted);
            Mime mimePackage = Mime.Parse(messageBytes);
            string cdaString = String.Empty;
            // The choice depends only on this instance's CompressCDA. The flag must therefore be
            // set before consuming a message whose CDA was compressed.
            if (CompressCDA)
            {
                cdaString = UnzipCda(mimePackage.MainEntity.ChildEntities[0].Data);
            }
            else
            {
                cdaString = mimePackage.MainEntity.ChildEntities[0].DataText;
            }
            XDocument xmlDoc = XDocument.Parse(cdaString);
            // The document is built from the XML root alone. Attachment contents are then filled
            // in from the MIME parts below.
            ClinicalDocument clinicalDocument = new ClinicalDocument(xmlDoc.Root);

            // Only parts that have data are used. A part's bytes go to every external document
            // whose related entry root or own id root equals the part's ContentID, so one part can
            // fill several documents. Documents with no matching part keep whatever contents the
            // constructor gave them.
            foreach (MimeEntity mimeEntity in mimePackage.Attachments)
            {
                if (mimeEntity.Data != null)
                {
                    foreach (ExternalDocument externalDocument in clinicalDocument.correspondence.externalDocuments)
                    {
                        if ((externalDocument.relatedEntryID != null && externalDocument.relatedEntryID.root == mimeEntity.ContentID)
                           || externalDocument.id.root == mimeEntity.ContentID)
                            externalDocument.contents = mimeEntity.Data;
                    }
                }
            }
            return clinicalDocument;
        }

        /// <summary>
        /// Decompresses fully into memory, rewinds to the start, and reads the result as text.
        /// StreamReader uses UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        private string UnzipCda(byte[] cdaBytes)
        {
            string rtn = String.Empty;
            MemoryStream originalFileStream = new MemoryStream(cdaBytes);
            MemoryStream compressedFileStream = new MemoryStream();
            using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
            {
                byte[] buf = new byte[4096];
                int count = 0;

                while ((count = decompressionStream.Read(buf, 0, buf.Length)) != 0)
                {
                    compressedFileStream.Write(buf, 0, count);
                }
                compressedFileStream.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(compressedFileStream);
                rtn = reader.ReadToEnd();
            }

            return rtn;
        }

        /// <summary>
        /// Uses AES with the provider's default CBC mode and PKCS7 padding. The output is the input
        /// length rounded up to the next multiple of 16, e.g. 1000 bytes give 1008 and 1024 give
        /// 1040. OpenOrCreate followed by SetLength(0) overwrites any existing target.
        /// </summary>
        private static void EncryptDataAES(String inName, String outName, byte[] desKey, byte[] desIV)
        {
            //Create the file streams to handle the input and output files.
            FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read);
            FileStream fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write);
            fout.SetLength(0);

            //Create variables to help with read and write.
            byte[] bin = new byte[100]; //This is intermediate storage for the encryption.
            long rdlen = 0;              //This is the total number of bytes read.
            long totlen = fin.Length;    //This is the total length of the input file.
            int len;                     //This is the number of bytes to be written at a time.

            AesCryptoServiceProvider AES = new AesCryptoServiceProvider();

            CryptoStream encStream = new CryptoStream(fout, AES.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);

            //Read from the input file, then encrypt and write to the output file.
            while (rdlen < totlen)
            {
                len = fin.Read(bin, 0, 100);
                encStream.Write(bin, 0, len);
                rdlen = rdlen + len;
            }

            // Closing the CryptoStream writes the final padded block and also closes fout. The
            // later fout.Close has no further effect.
            encStream.Close();
            fout.Close();
            fin.Close();
        }

        /// <summary>
        /// Mirrors EncryptDataAES with a decryptor, so the key and IV must be the same bytes used
        /// to encrypt. The padding is checked and removed when the stream closes. A wrong key
        /// usually shows up there as a CryptographicException, after part of the output file has
        /// already been written.
        /// </summary>
        private static void DecryptDataAES(String inName, String outName, byte[] desKey, byte[] desIV)
        {
            //Create the file streams to handle the input and output files.
            FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read);
            FileStream fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write);
            fout.SetLength(0);

            //Create variables to help with read and write.
            byte[] bin = new byte[100]; //This is intermediate storage for the decryption.
            long rdlen = 0;              //This is the total number of bytes read.
            long totlen = fin.Length;    //This is the total length of the input file.
            int len;                     //This is the number of bytes to be written at a time.

            AesCryptoServiceProvider AES = new AesCryptoServiceProvider();

            CryptoStream encStream = new CryptoStream(fout, AES.CreateDecryptor(desKey, desIV), CryptoStreamMode.Write);

            //Read from the input file, then decrypt and write to the output file.
            while (rdlen < totlen)
            {
                len = fin.Read(bin, 0, 100);
                encStream.Write(bin, 0, len);
                rdlen = rdlen + len;
            }

            // Closing here flushes the last decrypted block, after the padding check. Until this
            // runs, the plain file is shorter than the original message.
            encStream.Close();
            fout.Close();
            fin.Close();
        }
        #endregion
    }
}
