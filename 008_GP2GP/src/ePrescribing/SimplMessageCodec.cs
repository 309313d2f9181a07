/*
 * Turns a PrescriptionDocument into outgoing XML messages in one of two formats, chosen by
 * messageType, and parses batches of incoming messages back into a PrescriptionDocument. In the
 * NZEPS format, plain WFScript metadata travels beside one WFItem per prescription item. Each
 * WFItem carries that item's CDA document, AES-encrypted with the 16-character encryptionKey and
 * Base64-encoded inside a CDATA node. The HIE format instead writes every field as a namespaced
 * element. Outgoing use is: set prescriptionDocument and encryptionKey, call
 * CreateOutgoingMessage, then read messages. Incoming use is: AddMessage for each message in the
 * batch, then ConsumeIncomingMessage, which replaces prescriptionDocument and appends reported
 * errors to errors; the static Create methods build small query, request and acknowledgement
 * documents that need no instance state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Collections;
using System.Linq;
using GP2GP.Utility;
using System.Globalization;

namespace ePrescribing
{
	/// <summary>
	/// State carries over between calls. The class never resets messages, errors or messageType, so
	/// a reused instance re-parses or keeps every message added earlier.
	/// </summary>
	public class SimplMessageCodec
	{
		/// <summary>
		/// Default namespace of every HIE element. The static HIE builders declare the same value
		/// locally because they cannot reach this instance field.
		/// </summary>
		private XNamespace xmlns_hie = "http://hie/exchange/1.0";
		/// <summary>
		/// Used for the xsi:nil attribute on HIE elements that have no value, and declared as the
		/// xsi prefix on the HIE message root.
		/// </summary>
		private XNamespace xsi_hie = "http://www.w3.org/2001/XMLSchema-instance";
		private XNamespace xsd_hie = "http://www.w3.org/2001/XMLSchema";
		/// <summary>
		/// Namespace of the ClinicalDocument root that PrescriptionDocument.Render produces; the
		/// CDA builders select the element with it.
		/// </summary>
		private XNamespace cdaNamespace = "urn:hl7-org:v3";

		// NZePS Specific
		public const string MESSAGE_TAG_NZEPS = "NZePSMessage";

		// HIE Specific
		public const string MESSAGE_TAG_HIE = "ePrescription";
		/// <summary>
		/// Both NZEPS constants hold the same root name, and the NZEPS request and acknowledgement
		/// builders both use REQUEST_TAG_NZEPS as their root.
		/// </summary>
		public const string REQUEST_TAG_NZEPS = "NZePSMessageCollection";
		public const string REQUEST_TAG_HIE = "ePrescriptionNotificationRequest";
		public const string ACK_TAG_NZEPS = "NZePSMessageCollection";
		public const string ACK_TAG_HIE = "ePrescriptionNotificationAck";
		/// <summary>
		/// The same formats are used for writing and for ParseExact on reading, so dates written by
		/// the HIE builders parse back with these patterns. Date-times keep whole seconds only.
		/// </summary>
		public const string HIE_DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss";
		public const string HIE_DATE_FORMAT = "yyyy-MM-dd";

		public PrescriptionDocument prescriptionDocument { get; set; }
		public List<string> messages { get; set; }
		/// <summary>
		/// Returns one shared ArrayList that is cleared and refilled from messages on every read. A
		/// reference a caller keeps changes on the next read, and edits made to it never reach
		/// messages.
		/// </summary>
		public ArrayList messagesArray {
			get
			{
				_messagesArray.Clear();
				_messagesArray.AddRange(this.messages);
				return _messagesArray;
			}
		}
		/// <summary>
		/// For NZEPS this must be exactly 16 characters. Its ASCII bytes become both the AES key
		/// and the IV, so 16 characters give a 128-bit key.
		/// </summary>
		public string encryptionKey { get; set; }
		/// <summary>
		/// Overwritten by WFScript_Builder with the latest prescriptionDate among the items each
		/// time an NZEPS message is built.
		/// </summary>
		internal DateTime prescriptionCreatedDate { get; set; }
		/// <summary>
		/// Base name for saved message files. If it is empty when a message is saved, it is set to
		/// a timestamp and kept, so later messages from the same codec share that base and differ
		/// only by a count suffix.
		/// </summary>
		public string messageID { get; set; }
		public string savedMessageFolder { get; set; }
		public string schemaLocation { get; set; }
		public bool saveUnencryptedCDA { get; set; }
		/// <summary>
		/// Receives "code : description" strings from operation results in incoming messages.
		/// Entries from every consumed message accumulate here.
		/// </summary>
		public List<string> errors { get; set; }
		private ArrayList _messagesArray = new ArrayList();
		private ArrayList _errorsArray = new ArrayList();
		/// <summary>
		/// Same refill-on-read behaviour as messagesArray, over the errors list.
		/// </summary>
		public ArrayList errorsArray {
			get
			{
				_errorsArray.Clear();
				_errorsArray.AddRange(this.errors);
				return _errorsArray;
			}
		}
		/// <summary>
		/// Starts as NZEPS. ValidateConsumeProperties can switch it to HIE from the content of the
		/// first incoming message, and nothing in the class switches it back.
		/// </summary>
		public MessageType messageType { get; set; }
		public string softwareName { get; set; }
		public string softwareVersion { get; set; }


		// NZePS Query Methods
		//1. CreateOutgoingMessage - Requires PrescriptionDocument - Adds the XML message to messages
		//2. ConsumeIncomingMessage - Requires a List of Strings (All messages in the Batch) - Updates PrescriptionDocument with the data in the Messages

		public SimplMessageCodec()
		{
			// With these defaults the codec is in NZEPS mode with an empty key, so both create and
			// consume throw "Invalid Encryption Key" until encryptionKey is set.
			encryptionKey = string.Empty;
			errors = new List<string>();
			prescriptionCreatedDate = DateTime.Now;
			messageID = String.Empty;
			messages = new List<string>();
			messageType = MessageType.NZEPS;
			savedMessageFolder = string.Empty;
			prescriptionDocument = new PrescriptionDocument();
			saveUnencryptedCDA = false;
			schemaLocation = string.Empty;
			softwareName = string.Empty;
			softwareVersion = "0";
		}

		#region New Message and Message Builders
		/// <summary>
		/// Validation runs first and throws before anything is changed. For an Update, the version
		/// bump happens after validation and before the message is built, so the message carries
		/// the new version; each call bumps it again.
		/// </summary>
		public void CreateOutgoingMessage()
		{
			ValidateCreateProperties();
			if (prescriptionDocument.functionType == FunctionType.Update)
			{
				UpdatePrescription();
			}
			// The builder may save the message to disk before this Add. The file name suffix
			// therefore uses the count of messages already present: the first message gets no
			// suffix and the second gets "_1".
			messages.Add(Message_Builder(prescriptionDocument).ToString());
		}

		/// <summary>
		/// Builds
		/// &lt;NZePSMessage&gt;&lt;WFScript&gt;&lt;SCID&gt;…&lt;/SCID&gt;&lt;/WFScript&gt;&lt;/NZePSMessage&gt;
		/// with no namespace.
		/// </summary>
		public static string CreateQuery(string SCID)
		{
			XDocument outMsg = null;
			if (string.IsNullOrEmpty(SCID))
			{
				throw new Exception("SCID empty - cannot create a Query");
			}
			outMsg = NZEPS_Query_Builder(SCID);
			return outMsg.ToString();
		}

		/// <summary>
		/// Zero is accepted; only a negative batch size is rejected. The value is written as text
		/// inside a total element.
		/// </summary>
		public static string CreateNotificationRequest(int batchSize)
		{
			XDocument outMsg = null;
			if (batchSize < 0)
			{
				throw new Exception("Batch Size than zero - cannot create a Request");
			}
			outMsg = NZEPS_Notification_Request_Builder(batchSize);
			return outMsg.ToString();
		}

		/// <summary>
		/// Produces the same document shape as CreateNotificationAcknowledgement: the NZEPS
		/// collection root holding a batchNumber element with the given text.
		/// </summary>
		public static string CreateBatchRequest(string batchNumber)
		{
			XDocument outMsg = null;
			if (string.IsNullOrEmpty(batchNumber))
			{
				throw new Exception("Batch Number empty - cannot create a Request");
			}
			outMsg = NZEPS_Notification_Ack_Builder(batchNumber);
			return outMsg.ToString();
		}

		public static string CreateNotificationAcknowledgement(string batchToken)
		{
			XDocument outMsg = null;
			if (string.IsNullOrEmpty(batchToken))
			{
				throw new Exception("Batch Token empty - cannot create an Acknowledgement");
			}
			outMsg = NZEPS_Notification_Ack_Builder(batchToken);
			return outMsg.ToString();
		}

		/// <summary>
		/// seq is optional. When it is null or empty, only SCID is sent; otherwise the query also
		/// names that item sequence under Items/Item/Sequence.
		/// </summary>
		public static string CreateQueryHIE(string SCID, string seq)
		{
			XDocument outMsg = null;
			if (string.IsNullOrEmpty(SCID))
			{
				throw new Exception("SCID empty - cannot create a Query");
			}
			outMsg = HIE_Query_Builder(SCID, seq);
			return outMsg.ToString();
		}

		public static string CreateNotificationRequestHIE(int batchSize)
		{
			XDocument outMsg = null;
			if (batchSize < 0)
			{
				throw new Exception("Batch Size than zero - cannot create a Request");
			}
			outMsg = HIE_Notification_Request_Builder(batchSize);
			return outMsg.ToString();
		}

		public static string CreateNotificationAcknowledgementHIE(string batchToken)
		{
			XDocument outMsg = null;
			if (string.IsNullOrEmpty(batchToken))
			{
				throw new Exception("Batch Token empty - cannot create an Acknowledgement");
			}
			outMsg = HIE_Notification_Ack_Builder(batchToken);
			return outMsg.ToString();
		}

		/// <summary>
		/// Every message is parsed with the format decided once from the first message. Each parse
		/// replaces prescriptionDocument, so after a batch it reflects the last message, while
		/// errors gather from all of them. Any parse exception stops the loop and leaves earlier
		/// results in place.
		/// </summary>
		public void ConsumeIncomingMessage()
		{
			ValidateConsumeProperties();
			foreach (string msg in messages)
			{
				if (messageType == MessageType.HIE)
				{
					Parse_HIE_Message(msg);
				}
				else
				{
					Parse_NZEPS_Message(msg);
				}
			}
		}

		public void AddMessage(string message)
		{
			messages.Add(message);
		}

		/// <summary>
		/// The parent fields are copied before the increment, so the related document records the
		/// pre-update version. For example, version 2 becomes parent version 2 and current version
		/// 3. documentDate moves to the current time.
		/// </summary>
		private void UpdatePrescription()
		{
			prescriptionDocument._relatedDocument._parentDocumentId = prescriptionDocument.id;
			prescriptionDocument._relatedDocument._parentDocumentSCID = prescriptionDocument.SCID;
			prescriptionDocument._relatedDocument._parentDocumentVersionNumber = prescriptionDocument.versionNumber;
			prescriptionDocument._versionNumber += 1;
			prescriptionDocument.documentDate = DateTime.Now;
		}

		/// <summary>
		/// Writes the built message to savedMessageFolder, named from messageID plus a count
		/// suffix. It refuses to overwrite an existing file.
		/// </summary>
		private void SaveMessageToFile(PrescriptionDocument pDoc, XDocument doc)
		{
			if (string.IsNullOrEmpty(messageID))
			{
				messageID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
			}
			// Example: with messageID "M" and two messages already added, the name is "M_2.xml";
			// with none added, it is "M.xml".
			string msgCount = messages.Count > 0 ? "_" + messages.Count.ToString() : string.Empty;
			string fileSRC = messageID + msgCount + ".xml";
			// A backslash is added only when the folder lacks one, so "out" and "out\" both give
			// "out\M.xml".
			string fpth = savedMessageFolder + (savedMessageFolder.EndsWith("\\") ? string.Empty : "\\") + fileSRC;
			if (File.Exists(fpth))
			{
				throw new Exception("Cannot Save Message - Outgoing Message File supplied already exists");
			}
			// This branch ignores doc and always builds an NZEPS-shaped document, even in HIE
			// mode. It holds WFScript, WFItems with freshly encrypted per-item CDATA (so new GUIDs
			// from CDA_Builder), and the whole document's ClinicalDocument in plain XML.
			if (saveUnencryptedCDA == true)
			{
				// unencrypted
				XDocument msg = new XDocument(
						  new XDeclaration("1.0", "utf-8", "no"),
						  new XElement(MESSAGE_TAG_NZEPS,
							  WFScript_Builder(pDoc),
							  WFItems_Builder(pDoc),
							  CDA_UnencryptedBuilder(pDoc)
								));
				msg.Save(fpth);
			}
			else
			{
				doc.Save(fpth);
			}
		}

		/// <summary>
		/// Checks run in a fixed order, and the first failure throws. The key is checked only in
		/// NZEPS mode. ValidateAll fills allErrors and schemaErrors, and business errors are
		/// reported ahead of schema errors. The folder is checked only when one is given.
		/// </summary>
		private void ValidateCreateProperties()
		{
			if (messageType == MessageType.NZEPS)
			{
				if (string.IsNullOrEmpty(encryptionKey) || encryptionKey.Length != 16)
				{
					throw new Exception("Invalid Encryption Key");
				}
			}
			if (prescriptionDocument == null)
			{
				throw new Exception("No Clinical Document");
			}
			if (string.IsNullOrEmpty(prescriptionDocument.SCID))
			{
				throw new Exception("Must supply a SCID");
			}
			prescriptionDocument.ValidateAll(schemaLocation);
			if (prescriptionDocument.allErrors.Count > 0)
			{
				throw new Exception("Clinical Document fails Business Validation");
			}
			if (prescriptionDocument.schemaErrors.Count > 0)
			{
				throw new Exception("Clinical Document fails CDA Schema Validation");
			}
			if (!string.IsNullOrEmpty(savedMessageFolder) && !Directory.Exists(savedMessageFolder))
			{
				throw new Exception("Outgoing Message Folder: name supplied does not exist");
			}
			// After sorting by sequenceNumber, the numbers must run 1, 2, 3… with no gaps or
			// duplicates. For example, {2,1,3} passes; {1,3} fails at 3 ("should be 2"); {1,1}
			// fails on the second 1.
			int ct = 0;
			foreach (PrescriptionItem pri in (from item in prescriptionDocument.prescription.items orderby item.sequenceNumber select item))
			{
				ct ++;
				if (pri.sequenceNumber != ct)
				{
					throw new Exception("Incorrect Item Sequence Number " + pri.sequenceNumber.ToString() + " : should be " + ct.ToString());
				}
			}

		}

		/// <summary>
		/// Rejects an empty batch before the format is detected. Detection is a plain substring
		/// test on the first message only, so any first message containing "&lt;ePrescription",
		/// including the notification request and acknowledgement roots, switches the codec to HIE.
		/// </summary>
		private void ValidateConsumeProperties()
		{
			if (messages.Count < 1)
			{
				throw new Exception("No Messages to process");
			}
			if (messages[0].IndexOf("<ePrescription") >= 0)
			{
				messageType = MessageType.HIE;
			}
			// The key check happens after detection, so an HIE batch needs no key even though the
			// codec started in NZEPS mode.
			if (messageType == MessageType.NZEPS)
			{
				if (string.IsNullOrEmpty(encryptionKey) || encryptionKey.Length != 16)
				{
					throw new Exception("Invalid Encryption Key");
				}
			}
		}
		#endregion

		#region Dual Message Type Methods - Main Logic - determines Interchange Type
		/// <summary>
		/// Single switch point between the two outgoing formats. Both builders also save to disk
		/// when savedMessageFolder is set.
		/// </summary>
		private XDocument Message_Builder(PrescriptionDocument pDoc)
		{
			return messageType == MessageType.HIE ? HIE_Message_Builder(pDoc) : NZEPS_Message_Builder(pDoc);
		}
		#endregion

		#region HIS Message logic
		/// <summary>
		/// Example with seq "2":
		/// &lt;ePrescription&gt;&lt;SCID&gt;S&lt;/SCID&gt;&lt;Items&gt;&lt;Item&gt;&lt;Sequence&gt;2&lt;/Sequence&gt;&lt;/Item&gt;&lt;/Items&gt;&lt;/ePrescription&gt;
		/// in the HIE namespace.
		/// </summary>
		private static XDocument HIE_Query_Builder(string SCID, string seq)
		{
			XDocument iMessage = null;
			XNamespace xmlns_hie = "http://hie/exchange/1.0";
			if (string.IsNullOrEmpty(seq))
			{
				iMessage = new XDocument(
						new XDeclaration("1.0", "utf-8", "no"),
						new XElement(xmlns_hie + MESSAGE_TAG_HIE,
							new XAttribute("xmlns", xmlns_hie),
							new XElement(xmlns_hie + "SCID", SCID)));
			}
			else
			{
				iMessage = new XDocument(
						new XDeclaration("1.0", "utf-8", "no"),
						new XElement(xmlns_hie + MESSAGE_TAG_HIE,
							new XAttribute("xmlns", xmlns_hie),
							new XElement(xmlns_hie + "SCID", SCID),
							new XElement(xmlns_hie + "Items",
								new XElement(xmlns_hie + "Item",
									new XElement(xmlns_hie + "Sequence", seq)))));
			}
			return iMessage;
		}

		/// <summary>
		/// Same shape as the NZEPS request but namespaced: ePrescriptionNotificationRequest with a
		/// BatchSize element.
		/// </summary>
		private static XDocument HIE_Notification_Request_Builder(int batchSize)
		{
			XDocument iMessage = null;
			XNamespace xmlns_hie = "http://hie/exchange/1.0";
			iMessage = new XDocument(new XDeclaration("1.0", "utf-8", "no"),
			  new XElement(xmlns_hie + REQUEST_TAG_HIE,
				new XAttribute("xmlns", xmlns_hie),
				new XElement(xmlns_hie + "BatchSize", batchSize.ToString())));
			return iMessage;
		}

		/// <summary>
		/// The token is passed through as text in NotificationBatchToken; emptiness was checked by
		/// the caller.
		/// </summary>
		private static XDocument HIE_Notification_Ack_Builder(string batchToken)
		{
			XDocument iMessage = null;
			XNamespace xmlns_hie = "http://hie/exchange/1.0";
			iMessage = new XDocument(new XDeclaration("1.0", "utf-8", "no"),
			  new XElement(xmlns_hie + ACK_TAG_HIE,
				new XAttribute("xmlns", xmlns_hie),
				new XElement(xmlns_hie + "NotificationBatchToken", batchToken)));
			return iMessage;
		}

		/// <summary>
		/// Element order here is the order of the HIE message. Optional strings go through
		/// HIE_RenderStringElement, so empty values become xsi:nil elements rather than empty text.
		/// OriginalGUID is always written as nil.
		/// </summary>
		private XDocument HIE_Message_Builder(PrescriptionDocument pDoc)
		{
			XDocument iMessage = new XDocument(
						  new XDeclaration("1.0", "utf-8", "no"),
						  new XElement(xmlns_hie + MESSAGE_TAG_HIE,
							new XAttribute("xmlns", xmlns_hie),
							new XAttribute(XNamespace.Xmlns + "xsi", xsi_hie),
							new XAttribute(XNamespace.Xmlns + "xsd", xsd_hie),
							new XElement(xmlns_hie + "SCID", pDoc.SCID),
							new XElement(xmlns_hie + "GUID", pDoc.id),
							HIE_RenderStringElement("OriginalSCID", pDoc.originalSCID),
							HIE_RenderStringElement("OriginalGUID", string.Empty),
							new XElement(xmlns_hie + "NotificationConsentFlag", pDoc.notificationConsent == true ? "true" : "false"),
							new XElement(xmlns_hie + "Status", pDoc.statusType.ToString()),
							HIE_RenderStringElement("PrescriberToNotify", pDoc.prescriberToNotify),
							HIE_Items_Builder(pDoc), //contains at least one item
							new XElement(xmlns_hie + "SourceType", pDoc.sourceType.ToString()),
							HIE_ConsolidatedSCIDS_Builder(pDoc.consolidatedSCID)
						  )
				);
			if (!string.IsNullOrEmpty(savedMessageFolder))
			{
				// Passes the prescriptionDocument field rather than pDoc. The two are the same
				// object when called from CreateOutgoingMessage; the field matters only for the
				// unencrypted save branch.
				SaveMessageToFile(prescriptionDocument, iMessage);
			}
			return iMessage;
		}

		/// <summary>
		/// HIE carries a single value. An empty list gives &lt;ConsolidatedSCIDs
		/// xsi:nil="true"/&gt;; otherwise only the first SCID is written, while the NZEPS WFScript
		/// lists all of them.
		/// </summary>
		private XElement HIE_ConsolidatedSCIDS_Builder(List<string> consolidatedSCIDs)
		{
			XElement ConsolidatedSCIDsTag = null;
			if (consolidatedSCIDs.Count < 1)
			{
				ConsolidatedSCIDsTag = new XElement(xmlns_hie + "ConsolidatedSCIDs", new XAttribute(xsi_hie + "nil", true));
			}
			else
			{
				ConsolidatedSCIDsTag = new XElement(xmlns_hie + "ConsolidatedSCIDs", consolidatedSCIDs[0]);
			}
			return ConsolidatedSCIDsTag;
		}

		/// <summary>
		/// Items keep the list order of prescription.items. Unlike WFItems_Builder, they are not
		/// sorted by sequenceNumber.
		/// </summary>
		private XElement HIE_Items_Builder(PrescriptionDocument pDoc)
		{
			XElement ItemsTag = new XElement(xmlns_hie + "Items", from pItem in pDoc.prescription.items
																  select HIE_Item_Builder(pDoc, pItem));
			return ItemsTag;
		}

		/// <summary>
		/// Sequence and OriginalSequence both carry the current sequenceNumber. Tags, UpdatedBy and
		/// UpdatedDate are always nil because they are passed empty strings.
		/// </summary>
		private XElement HIE_Item_Builder(PrescriptionDocument pDoc, PrescriptionItem item)
		{
			XElement itemTag = new XElement(xmlns_hie + "Item",
				new XElement(xmlns_hie + "Sequence", item.sequenceNumber),
				new XElement(xmlns_hie + "OriginalSequence", item.sequenceNumber),
				new XElement(xmlns_hie + "State", item.itemStatus.ToString()),
				HIE_Content_Builder(pDoc, item),
				HIE_RenderStringElement("Tags", string.Empty), //(): public String, optional
				HIE_RenderStringElement("UpdatedBy", string.Empty), //(): public String, optional
				HIE_RenderStringElement("UpdatedDate", string.Empty), //(): public Date, optional
				new XElement(xmlns_hie + "PatientViewConsentFlag", item.patientViewConsent == true ? "true" : "false"));
			return itemTag;
		}

		/// <summary>
		/// Builders that return null (Pharmacy and DispensedItem with no dispenses, and
		/// LastDispensedItem) add nothing, because LINQ to XML skips null content.
		/// </summary>
		private XElement HIE_Content_Builder(PrescriptionDocument pDoc, PrescriptionItem item)
		{
			XElement contentTag = new XElement(xmlns_hie + "Content",
				HIE_Patient_Builder(pDoc, item),
				HIE_Clinician_Builder(item),
				HIE_PrescribedItem_Builder(item),
				HIE_Pharmacy_Builder(item),
				HIE_DispensedItem_Builder(item),
				HIE_LastDispensedItem_Builder(item)
			);
			return contentTag;
		}

		/// <summary>
		/// Only the first address of type "H" is used. Its lines are folded into two fields.
		/// Example: lines ["L1","L2"] with no suburb give Address1 "L1" and Address2 "L2". With
		/// suburb "S", they give Address1 "L1, L2" and Address2 "S". A third line or later is
		/// dropped.
		/// </summary>
		private XElement HIE_Patient_Builder(PrescriptionDocument pDoc, PrescriptionItem item)
		{
			Patient pat = pDoc.patient;
			string pad1 = string.Empty, psub = string.Empty, pcit = string.Empty, ppos = string.Empty;
			foreach (GP2GP.Utility.Address addr in pat.addresses)
			{
				if (addr.type == "H")
				{
					psub = string.IsNullOrEmpty(addr.suburb) ? string.Empty : addr.suburb;
					pcit = string.IsNullOrEmpty(addr.city) ? string.Empty : addr.city;
					ppos = string.IsNullOrEmpty(addr.postcode) ? string.Empty : addr.postcode;
					int al = 0;
					foreach (string addrline in addr.addressLines)
					{
						if (al == 0) pad1 = addrline;
						else if (al == 1)
						{
							if (string.IsNullOrEmpty(psub))
							{
								psub = addrline;
							}
							else pad1 = pad1 + ", " + addrline;
						}
						al += 1;
					}
					break;
				}
			}
			string ph1 = string.Empty, ph2 = string.Empty, pmail = string.Empty;
			// An entry starting with "mailto:" is taken as the email whatever its type. Otherwise
			// type "HP" fills the phone and "MC" the mobile. A later matching entry overwrites an
			// earlier one, and the scheme prefix is stripped.
			foreach (GP2GP.Utility.Tel tele in pat.telecoms)
			{
				if (tele.value.StartsWith("mailto:"))
				{
					pmail = tele.value.Replace("mailto:", "");
				}
				else if (tele.type == "HP")
				{
					ph1 = tele.value.Replace("tel:", "");
				}
				else if (tele.type == "MC")
				{
					ph2 = tele.value.Replace("tel:", "");
				}
			}
			// PatientAddress2 holds the suburb and PatientSuburb holds the city; Parse_HIE_Patient
			// maps them back the same way. The birth date is written as yyyy-MM-dd, and the
			// unfilled elements are written empty.
			XElement patientTag = new XElement(xmlns_hie + "Patient",
				new XElement(xmlns_hie + "PatientUniqueID"),
				new XElement(xmlns_hie + "NHINumber", pat.nhi),
				new XElement(xmlns_hie + "PatientFamilyName", pat.name.lastName),
				new XElement(xmlns_hie + "PatientFirstName", pat.name.firstName),
				new XElement(xmlns_hie + "PatientAliasFamilyName"),
				new XElement(xmlns_hie + "PatientAliasFirstName"),
				new XElement(xmlns_hie + "PatientTitle", pat.name.prefix),
				new XElement(xmlns_hie + "PatientAddress1", pad1),
				new XElement(xmlns_hie + "PatientAddress2", psub),
				new XElement(xmlns_hie + "PatientSuburb", pcit),
				new XElement(xmlns_hie + "PatientPostcode", ppos),
				new XElement(xmlns_hie + "PatientState"), //Optional, but required in imported schema XSD
				new XElement(xmlns_hie + "PatientSex", pat.gender),
				new XElement(xmlns_hie + "PatientPhoneNumber", ph1),
				new XElement(xmlns_hie + "PatientMobileNumber", ph2),
				new XElement(xmlns_hie + "PatientEmail", pmail),
				new XElement(xmlns_hie + "CSC"),
				new XElement(xmlns_hie + "HighUsersCard"),
				new XElement(xmlns_hie + "ExemptionCard"),
				new XElement(xmlns_hie + "PatientBirthdate", pat.dob.ToString(HIE_DATE_FORMAT)),
				new XElement(xmlns_hie + "PatientNumber")
			);
			return patientTag;
		}

		/// <summary>
		/// Uses only the first organisation address, whatever its type, because the loop breaks
		/// after one pass. The lines are folded as in HIE_Patient_Builder.
		/// </summary>
		private XElement HIE_Clinician_Builder(PrescriptionItem item)
		{
			ePrescribing.AssignedPerformer ap = item.prescriber;
			string padd1 = string.Empty, psub = string.Empty, pcit = string.Empty, ppos = string.Empty;
			foreach (GP2GP.Utility.Address addr in ap.organisationAddresses)
			{
				psub = string.IsNullOrEmpty(addr.suburb) ? string.Empty : addr.suburb;
				pcit = string.IsNullOrEmpty(addr.city) ? string.Empty : addr.city;
				ppos = string.IsNullOrEmpty(addr.postcode) ? string.Empty : addr.postcode;
				int al = 0;
				foreach (string addrline in addr.addressLines)
				{
					if (al == 0) padd1 = addrline;
					else if (al == 1)
					{
						if (string.IsNullOrEmpty(psub))
						{
							psub = addrline;
						}
						else padd1 = padd1 + ", " + addrline;
					}
					al += 1;
				}
				break;
			}
			string ph1 = string.Empty, ph2 = string.Empty, phem = string.Empty, pfax = string.Empty;
			// Mapping: "mailto:" becomes PracticeEmail, "fax:" becomes DoctorFaxNumber, type "WP"
			// becomes DoctorPhoneNumber and type "MC" becomes DoctorMobileNumber.
			// Parse_HIE_Clinician writes telecoms back with these same prefixes and types.
			foreach (GP2GP.Utility.Tel tele in ap.organisationTelecoms)
			{
				if (tele.value.StartsWith("mailto:"))
				{
					phem = tele.value.Replace("mailto:", "");
				}
				else if (tele.value.StartsWith("fax:"))
				{
					pfax = tele.value.Replace("fax:", "");
				}
				else if (tele.type == "WP")
				{
					ph1 = tele.value.Replace("tel:", "");
				}
				else if (tele.type == "MC")
				{
					ph2 = tele.value.Replace("tel:", "");
				}
			}
			// DoctorEmail is always written empty, and RuralDoctor and DoctorType are fixed values
			// rather than taken from the prescriber.
			XElement clinicianTag = new XElement(xmlns_hie + "Clinician",
				new XElement(xmlns_hie + "DoctorPrescriberNumber", ap.id.extension),
				new XElement(xmlns_hie + "DoctorFirstName", ap.name.firstName),
				new XElement(xmlns_hie + "DoctorFamilyName", ap.name.lastName),
				new XElement(xmlns_hie + "DoctorPracticeID", ap.organisationID.extension),
				new XElement(xmlns_hie + "DoctorMobileNumber", ph2),
				new XElement(xmlns_hie + "DoctorEmail"),
				new XElement(xmlns_hie + "PracticeName", ap.organisationName),
				new XElement(xmlns_hie + "PracticeAddress1", padd1),
				new XElement(xmlns_hie + "PracticeAddress2", psub),
				new XElement(xmlns_hie + "PracticeSuburb", pcit),
				new XElement(xmlns_hie + "PracticePostcode", ppos),
				new XElement(xmlns_hie + "PracticeState"), //Optional, but required in imported schema XSD
				new XElement(xmlns_hie + "PracticeEmail", phem),
				new XElement(xmlns_hie + "DoctorPhoneNumber", ph1),
				new XElement(xmlns_hie + "DoctorFaxNumber", pfax),
				new XElement(xmlns_hie + "PrescribingSystemUsed"),
				new XElement(xmlns_hie + "GroupPANID"),
				new XElement(xmlns_hie + "RuralDoctor", "false"),
				new XElement(xmlns_hie + "DoctorType", "MC")
			);
			return clinicianTag;
		}

		/// <summary>
		/// The generic name always comes from item.code.displayName. Its code is used only when the
		/// code system matches the one this file pairs with ULM codes. Any exception while reading
		/// the code leaves both strings empty.
		/// </summary>
		private XElement HIE_PrescribedItem_Builder(PrescriptionItem item)
		{
			string genName = string.Empty, genULM = string.Empty;
			try
			{
				genName = item.code.displayName;
				if (item.code.codeSystem == "2.16.840.1.113883.2.18.26")
				{
					genULM = item.code.code;
				}
			}
			catch
			{ }
			string tradeName = string.Empty, tradeULM = string.Empty;
			try
			{
				// The loop leaves tradeName and tradeULM from the first translation in that code
				// system. If there is none, tradeName is the last translation's displayName and
				// tradeULM stays empty.
				foreach (GP2GP.Utility.Code code in item.code.translations)
				{
					tradeName = code.displayName;
					if (code.codeSystem == "2.16.840.1.113883.2.18.26")
					{
						tradeName = code.displayName;
						tradeULM = code.code;
						break;
					}
				}
			}
			catch
			{ }
			// BrandSubstitutionNotAllowed is the negation of brandSubstitutionOk, and the parser
			// negates it back. Dates use the date-time format here, but the date-only format in
			// the dispensed item.
			XElement pitem = new XElement(xmlns_hie + "PrescribedItem",
				new XElement(xmlns_hie + "PrescriptionDate", item.prescriptionDate.ToString(HIE_DATE_TIME_FORMAT)),
				new XElement(xmlns_hie + "ItemUniqueID", item.id.root),
				new XElement(xmlns_hie + "ItemTradeName", tradeName),
				new XElement(xmlns_hie + "ItemGenericName", genName),
				new XElement(xmlns_hie + "ItemForm", item.supply.unit),
				new XElement(xmlns_hie + "ItemStrength"),
				new XElement(xmlns_hie + "UseGenericName", item.useGenericName == true ? "true" : "false"),
				new XElement(xmlns_hie + "BrandSubstitutionNotAllowed", item.brandSubstitutionOk == true ? "false" : "true"),
				new XElement(xmlns_hie + "ULMCode", tradeULM),
				new XElement(xmlns_hie + "GenericULMCode", genULM),
				new XElement(xmlns_hie + "Quantity", item.supply.quantity.ToString()),
				new XElement(xmlns_hie + "UnusualQtyFlag", item.unusualQuantity == true ? "true" : "false"),
				new XElement(xmlns_hie + "ItemBarcode", item.barcode),
				new XElement(xmlns_hie + "RouteAdministration", item.routeCode.display),
				new XElement(xmlns_hie + "NumberOfRepeatsAuthorised", item.repeatNumber.ToString()),
				new XElement(xmlns_hie + "ScriptCategory", item.category),
				new XElement(xmlns_hie + "PatientInstructions", item.patientInstructions),
				new XElement(xmlns_hie + "RepeatIntervals", item.repeatInterval.ToString()),
				new XElement(xmlns_hie + "DoctorNotes", item.prescribersComment),
				new XElement(xmlns_hie + "ReasonForPrescribing", item.prescribingReason),
				new XElement(xmlns_hie + "IsExtemp", item.isExtemporaneous == true ? "true" : "false"),
				new XElement(xmlns_hie + "ExtemporaneousDescription", item.extemporaneousDescription),
				new XElement(xmlns_hie + "PrivatePrescription", item.privateItem == true ? "true" : "false"),
				new XElement(xmlns_hie + "Endorsements", from endorse in item.endorsements select HIE_Endorsement_Builder(endorse)),
				new XElement(xmlns_hie + "TotalPeriodOfSupply", item.supplyPeriod)
			);
			return pitem;
		}

		/// <summary>
		/// Written only when the item has dispenses. Details come from the last one, at index
		/// dispenseTotal - 1, so dispenses must hold at least dispenseTotal entries.
		/// </summary>
		private XElement HIE_Pharmacy_Builder(PrescriptionItem item)
		{
			XElement ph = null;
			if (item.dispenseTotal > 0)
			{
				ePrescribing.Dispense lastDispense = item.dispenses[item.dispenseTotal - 1];
				ePrescribing.AssignedPerformer phar = lastDispense.dispenser;
				string padd1 = string.Empty, psub = string.Empty, pcit = string.Empty, ppos = string.Empty;
				foreach (GP2GP.Utility.Address addr in phar.organisationAddresses)
				{
					psub = string.IsNullOrEmpty(addr.suburb) ? string.Empty : addr.suburb;
					pcit = string.IsNullOrEmpty(addr.city) ? string.Empty : addr.city;
					ppos = string.IsNullOrEmpty(addr.postcode) ? string.Empty : addr.postcode;
					int al = 0;
					foreach (string addrline in addr.addressLines)
					{
						if (al == 0) padd1 = addrline;
						else if (al == 1)
						{
							if (string.IsNullOrEmpty(psub))
							{
								psub = addrline;
							}
							else padd1 = padd1 + ", " + addrline;
						}
						al += 1;
					}
					break;
				}
				string ph1 = string.Empty, ph2 = string.Empty, pem = string.Empty, pfax = string.Empty;
				// Telecom mapping matches the clinician builder: mailto becomes PharmacyEmail and
				// type WP becomes PharmacyPhoneNumber. fax and MC values are read but not written
				// to any element.
				foreach (GP2GP.Utility.Tel tele in phar.organisationTelecoms)
				{
					if (tele.value.StartsWith("mailto:"))
					{
						pem = tele.value.Replace("mailto:", "");
					}
					else if (tele.value.StartsWith("fax:"))
					{
						pfax = tele.value.Replace("fax:", "");
					}
					else if (tele.type == "WP")
					{
						ph1 = tele.value.Replace("tel:", "");
					}
					else if (tele.type == "MC")
					{
						ph2 = tele.value.Replace("tel:", "");
					}
				}
				ph = new XElement(xmlns_hie + "Pharmacy",
					new XElement(xmlns_hie + "PharmacyApprovalNumber", lastDispense.pharmacyApprovalNoOriginal),
					new XElement(xmlns_hie + "PharmacyName", phar.organisationName),
					new XElement(xmlns_hie + "PharmacistFamilyName", phar.name.lastName),
					new XElement(xmlns_hie + "PharmacistFirstName", phar.name.firstName),
					new XElement(xmlns_hie + "PharmacyPhoneNumber", ph1),
					new XElement(xmlns_hie + "PharmacyAddress1", padd1),
					new XElement(xmlns_hie + "PharmacyAddress2", psub),
					new XElement(xmlns_hie + "PharmacySuburb", pcit),
					new XElement(xmlns_hie + "PharmacyPostcode", ppos),
					new XElement(xmlns_hie + "PharmacyState"), //Optional, but required in imported schema XSD
					new XElement(xmlns_hie + "PharmacyEmail", pem),
					new XElement(xmlns_hie + "DispensingSystemUsed")
				);
			}
			return ph;
		}

		/// <summary>
		/// Describes the same last dispense as the Pharmacy element. Generic and trade names and
		/// codes are chosen by the same rules as for the prescribed item, but read from the
		/// dispense's code.
		/// </summary>
		private XElement HIE_DispensedItem_Builder(PrescriptionItem item)
		{
			XElement unit = null;
			if (item.dispenseTotal > 0)
			{
				ePrescribing.Dispense disp = item.dispenses[item.dispenseTotal - 1];
				string genName = string.Empty, genULM = string.Empty;
				try
				{
					genName = disp.code.displayName;
					if (disp.code.codeSystem == "2.16.840.1.113883.2.18.26")
					{
						genULM = disp.code.code;
					}
				}
				catch
				{ }
				string tradeName = string.Empty, tradeULM = string.Empty;
				try
				{
					foreach (GP2GP.Utility.Code code in disp.code.translations)
					{
						tradeName = code.displayName;
						if (code.codeSystem == "2.16.840.1.113883.2.18.26")
						{
							tradeName = code.displayName;
							tradeULM = code.code;
							break;
						}
					}
				}
				catch
				{ }
				// OriginalScriptNumber and LocalScriptNumber come from the item, not the dispense,
				// and the parser maps them back onto the item. PickedUpDate is nil when the
				// dispense has no pickup date.
				unit = new XElement(xmlns_hie + "DispensedItem",
					new XElement(xmlns_hie + "DispenseDate", disp.dispenseDate.ToString(HIE_DATE_FORMAT)),
					new XElement(xmlns_hie + "SupplyNumber", disp.supplyNumber.ToString()),
					new XElement(xmlns_hie + "OriginalScriptNumber", item.originalSCID),
					new XElement(xmlns_hie + "LocalScriptNumber", item.id.root),
					new XElement(xmlns_hie + "OriginalPharmacyApprovalNumber", disp.pharmacyApprovalNoOriginal),
					new XElement(xmlns_hie + "DispensedItemUniqueID", disp.id.root),
					new XElement(xmlns_hie + "DispensedItemTradeName", tradeName),
					new XElement(xmlns_hie + "DispensedItemGenericName", genName),
					new XElement(xmlns_hie + "DispensedItemForm", disp.supply.unit),
					new XElement(xmlns_hie + "DispensedItemStrength"),
					new XElement(xmlns_hie + "DispensedItemDescription", disp.code.displayName),
					new XElement(xmlns_hie + "DispensedQuantity", disp.supply.quantity.ToString()),
					new XElement(xmlns_hie + "ItemStatus", item.itemStatus.ToString()),
					new XElement(xmlns_hie + "PharmacistInitials", disp.dataEntererInitials),
					new XElement(xmlns_hie + "ScriptCategory", disp.category),
					new XElement(xmlns_hie + "PharmacyNotes", disp.pharmacyNotes),
					new XElement(xmlns_hie + "ULMCode", tradeULM),
					new XElement(xmlns_hie + "GenericULMCode", genULM),
					new XElement(xmlns_hie + "ItemBarcode", disp.barcode),
					new XElement(xmlns_hie + "PatientInstructions", disp.patientInstructions),
					new XElement(xmlns_hie + "IsExtemp", disp.isExtemporaneous == true ? "true" : "false"),
					new XElement(xmlns_hie + "ExtemporaneousDescription", disp.extemporaneousDescription),
					HIE_RenderDateElement("PickedUpDate", disp.pickupDate),
					new XElement(xmlns_hie + "DispensedEndorsements", from endorse in disp.endorsements select HIE_Endorsement_Builder(endorse))
				);
			}
			return unit;
		}

		private XElement HIE_LastDispensedItem_Builder(PrescriptionItem item)
		{
			return null;
		}

		/// <summary>
		/// The expiry is always formatted, so DateTime.MinValue, which the parser stores for an
		/// unreadable expiry, is written as "0001-01-01".
		/// </summary>
		private XElement HIE_Endorsement_Builder(ePrescribing.Endorsement end)
		{
			XElement unit = new XElement(xmlns_hie + "Endorsement",
				new XElement(xmlns_hie + "EndorsementType", end.type),
				new XElement(xmlns_hie + "EndorsementIdentifer", end.identifier),
				new XElement(xmlns_hie + "EndorsementExpiry", end.expiryDate.ToString(HIE_DATE_FORMAT))
			);
			return unit;
		}

		/// <summary>
		/// Example: ("OriginalSCID", "") gives &lt;OriginalSCID xsi:nil="true"/&gt;, and
		/// ("OriginalSCID", "X") gives &lt;OriginalSCID&gt;X&lt;/OriginalSCID&gt;.
		/// </summary>
		private XElement HIE_RenderStringElement(string elementName, string elementValue)
		{

			XElement element = null;
			if (string.IsNullOrEmpty(elementValue))
			{
				element = new XElement(xmlns_hie + elementName, new XAttribute(xsi_hie + "nil", true));
			}
			else
			{
				element = new XElement(xmlns_hie + elementName, elementValue);
			}
			return element;
		}

		/// <summary>
		/// DateTime.MinValue serves as "no date" and is written as nil. Parse_HIE_DispensedItem
		/// turns an unparseable PickedUpDate back into MinValue.
		/// </summary>
		private XElement HIE_RenderDateElement(string elementName, DateTime elementValue)
		{
			XElement element = null;
			if (elementValue == DateTime.MinValue)
			{
				element = new XElement(xmlns_hie + elementName, new XAttribute(xsi_hie + "nil", true));
			}
			else
			{
				element = new XElement(xmlns_hie + elementName, elementValue.ToString(HIE_DATE_FORMAT));
			}
			return element;
		}
		#endregion

		#region NZePS HL7STore Message logic
		/// <summary>
		/// NZEPS elements carry no namespace, unlike the HIE builders.
		/// </summary>
		private static XDocument NZEPS_Query_Builder(string SCID)
		{
			XDocument iMessage = new XDocument(
						  new XDeclaration("1.0", "utf-8", "no"),
							new XElement(MESSAGE_TAG_NZEPS,
								new XElement("WFScript",
									new XElement("SCID", SCID)))
						);
			return iMessage;
		}

		/// <summary>
		/// Produces
		/// &lt;NZePSMessageCollection&gt;&lt;total&gt;n&lt;/total&gt;&lt;/NZePSMessageCollection&gt;.
		/// </summary>
		private static XDocument NZEPS_Notification_Request_Builder(int batchSize)
		{
			XDocument iMessage = null;
			iMessage = new XDocument(new XDeclaration("1.0", "utf-8", "no"),
			  new XElement(REQUEST_TAG_NZEPS,
			  new XElement("total", batchSize.ToString())));
			return iMessage;
		}

		/// <summary>
		/// Shares its root with the request and differs only by the batchNumber child.
		/// </summary>
		private static XDocument NZEPS_Notification_Ack_Builder(string batchNumber)
		{
			XDocument iMessage = null;
			iMessage = new XDocument(new XDeclaration("1.0", "utf-8", "no"),
			  new XElement(REQUEST_TAG_NZEPS,
			  new XElement("batchNumber", batchNumber)));
			return iMessage;
		}

		/// <summary>
		/// The message holds only WFScript metadata and the encrypted WFItems. The plain CDA
		/// appears only in a file saved with saveUnencryptedCDA.
		/// </summary>
		private XDocument NZEPS_Message_Builder(PrescriptionDocument pDoc)
		{
			XDocument iMessage = new XDocument(
						  new XDeclaration("1.0", "utf-8", "no"),
						  new XElement(MESSAGE_TAG_NZEPS,
							WFScript_Builder(pDoc),
							WFItems_Builder(pDoc)
						  )
						);
			if (!string.IsNullOrEmpty(savedMessageFolder))
			{
				SaveMessageToFile(prescriptionDocument, iMessage);
			}
			return iMessage;
		}

		private XElement WFScript_Builder(PrescriptionDocument pDoc)
		{
			// Max throws when the document has no items. Validation does not stop an empty list,
			// so an empty prescription fails here. The result is stored in prescriptionCreatedDate
			// and written to the minute, as yyyyMMddHHmm.
			prescriptionCreatedDate = (from pItem in pDoc.prescription.items select pItem.prescriptionDate).Max();
			// Every consolidated SCID is written as its own SCID child. Parse_NZEPS_MetaDataValues
			// reads them back from consolidatedSCIDS/SCID.
			XElement script = new XElement("WFScript",
											new XElement("SCID", pDoc.SCID),
											new XElement("GUID", pDoc.id),
											new XElement("createdDate", prescriptionCreatedDate.ToString("yyyyMMddHHmm")),
											new XElement("originalSCID", pDoc.originalSCID),
											new XElement("notificationConsent", (pDoc.notificationConsent == true) ? "true" : "false"),
											new XElement("status", pDoc.statusType.ToString()),
											new XElement("prescriberToNotify", pDoc.prescriberToNotify),
											new XElement("sourceType", pDoc.sourceType.ToString()),
											new XElement("consolidatedSCIDS", from cscid in pDoc.consolidatedSCID
																			  select new XElement("SCID", cscid)),
											new XElement("batchNumber", pDoc.batchNo));
			return script;
		}

		/// <summary>
		/// Items are sorted by sequenceNumber here. Their order in the message therefore matches
		/// the 1..n check made during validation.
		/// </summary>
		private XElement WFItems_Builder(PrescriptionDocument pDoc)
		{
			XElement iItems = new XElement("WFItems",
									   from pItem in (from pi in pDoc.prescription.items orderby pi.sequenceNumber select pi)
									   select WFItem_Builder(pDoc, pItem));
			return iItems;
		}

		/// <summary>
		/// Sequence and originalSequence both take the current sequenceNumber. A null tags element
		/// is omitted from the WFItem.
		/// </summary>
		private XElement WFItem_Builder(PrescriptionDocument pDoc, PrescriptionItem pItem)
		{
			XElement wfItem = new XElement("WFItem",
										new XElement("sequence", pItem.sequenceNumber),
										new XElement("originalSequence", pItem.sequenceNumber),
										new XElement("state", pItem.itemStatus.ToString()),
										WFItem_TagBuilder(pDoc),
										CDA_Builder(pDoc, pItem)
				);
			return wfItem;
		}

		/// <summary>
		/// Returns null unless softwareName is set. A codec with a name adds two tags; for a
		/// dispenser source their codes are "DispensingSystemName" and "DispensingSystemVersion",
		/// and otherwise "PrescribingSystemName" and "PrescribingSystemVersion".
		/// </summary>
		private XElement WFItem_TagBuilder(PrescriptionDocument pDoc)
		{
			XElement tags = null;
			List<XElement> itemTags = new List<XElement>();
			if (!string.IsNullOrEmpty(softwareName))
			{
				string SystemName = pDoc.sourceType == SourceType.dispenser
										? "Dispensing"
										: "Prescribing";
				itemTags.Add(new XElement("tag",
										new XElement("code", SystemName + "SystemName"),
										new XElement("value", softwareName)));
				itemTags.Add(new XElement("tag",
										new XElement("code", SystemName + "SystemVersion"),
										new XElement("value", softwareVersion)));
			}
			if (itemTags.Count > 0)
			{
				tags = new XElement("tags");
				foreach (XElement aTag in itemTags)
				{
					tags.Add(aTag);
				}
			}
			return tags;
		}

		/// <summary>
		/// Renders the whole document and builds a second PrescriptionDocument from that XML. That
		/// object is then cut down to this one item and given item-specific ids before being
		/// rendered again.
		/// </summary>
		private XCData CDA_Builder(PrescriptionDocument pDoc, PrescriptionItem pItem)
		{
			//Copy PDA and delete all except this item.
			PrescriptionDocument pIbuild = new PrescriptionDocument(pDoc.Render().Root);
			pIbuild.prescription._items.Clear();
			pIbuild.prescription.AddItem(pItem);

			//Amend Id, versionNo as they are item-specific
			pIbuild.id = Guid.NewGuid().ToString();
			// Example: SCID "X" with item sequence 3 becomes "X-3". Parse_NZEPS_Message reads the
			// sequence number back from the text after the last "-". Each item also gets a new
			// random GUID.
			pIbuild.SCID = pIbuild.SCID + "-" + pItem.sequenceNumber.ToString();
			// The parent SCID is suffixed only for versions above 1, where UpdatePrescription has
			// filled in a parent document.
			if (pIbuild.versionNumber > 1)
			{
				pIbuild._relatedDocument._parentDocumentSCID = pIbuild._relatedDocument._parentDocumentSCID + "-" + pItem.sequenceNumber.ToString();
			}

			// Only the ClinicalDocument element is encrypted, as its XML string. The Base64
			// ciphertext goes out as CDATA, and GetCdaFromCdata reverses both steps.
			XDocument cda = pIbuild.Render();
			XElement cdaElement = cda.Element(cdaNamespace + "ClinicalDocument");

			// 16-byte AES key from the encryption key
			var encryptKeyIVstring = Encoding.ASCII.GetBytes(encryptionKey);
			// use it for both KEY and IV
			string encrypt = EncryptDataAES(cdaElement.ToString(), encryptKeyIVstring, encryptKeyIVstring);

			return new XCData(encrypt);
		}

		/// <summary>
		/// Unlike CDA_Builder, this renders the whole document with all items and its own id and
		/// SCID, and returns it without encryption.
		/// </summary>
		private XElement CDA_UnencryptedBuilder(PrescriptionDocument pDoc)
		{
			XDocument cda = pDoc.Render();
			XElement cdaElement = cda.Element(cdaNamespace + "ClinicalDocument");
			return cdaElement;
		}
		#endregion

		#region HIE Parse Message Details
		/// <summary>
		/// XDocument.Parse throws on malformed XML. The exception passes out of
		/// ConsumeIncomingMessage unchanged.
		/// </summary>
		private void Parse_HIE_Message(string message)
		{
			XDocument sMessage = XDocument.Parse(message);
			prescriptionDocument = Parse_HIE_Root(sMessage);
		}

		/// <summary>
		/// Children of the root are matched by upper-cased local name, so their namespace and case
		/// do not matter. An unknown Status falls back to Valid, but an unknown SourceType throws,
		/// because Enum.Parse here is case-sensitive and has no fallback.
		/// </summary>
		private PrescriptionDocument Parse_HIE_Root(XDocument HIEMessage)
		{
			PrescriptionDocument pda = new PrescriptionDocument();
			foreach (var rootElement in HIEMessage.Root.Elements())
			{
				switch (rootElement.Name.LocalName.ToUpper())
				{
					case "SCID":
						pda.SCID = rootElement.Value;
						break;
					case "GUID":
						pda.id = rootElement.Value;
						break;
					case "CREATEDDATE":
						// rendered automatically
						break;
					case "ORIGINALSCID":
						pda.originalSCID = rootElement.Value;
						break;
					case "ORIGINALGUID":
						break;
					case "NOTIFICATIONCONSENTFLAG":
						pda.notificationConsent = rootElement.Value.ToUpper() == "TRUE";
						break;
					case "STATUS":
						try { pda.statusType = (StatusType)Enum.Parse(typeof(StatusType), rootElement.Value); }
						catch { pda.statusType = StatusType.Valid; }
						break;
					case "PRESCRIBERTONOTIFY":
						pda.prescriberToNotify = rootElement.Value;
						break;
					case "SOURCETYPE":
						pda.sourceType = (SourceType)Enum.Parse(typeof(SourceType), rootElement.Value);
						break;
					case "CONSOLIDATEDSCIDS":
						// Adds the value of every descendant element. Text placed directly inside
						// ConsolidatedSCIDs, with no child elements, adds nothing.
						foreach (var rootnode in rootElement.Descendants())
						{
							pda.consolidatedSCID.Add(rootnode.Value);
						}
						break;
					case "OPERATIONRESULT":
						// Each ErrorList found anywhere under OperationResult is handed to
						// Parse_HIE_Errors, which appends to errors.
						foreach (var opnode in rootElement.Descendants())
						{
							if (opnode.Name.LocalName.ToUpper() == "ERRORLIST")
							{
								Parse_HIE_Errors(opnode);
							}
						}
						break;
					// Each Item element becomes one PrescriptionItem, appended in document order.
					// Its Patient element replaces pda.patient, so with several items the patient
					// from the last item is kept.
					case "ITEMS":
						foreach (var itemNode in rootElement.Elements())
						{
							if (itemNode.Name.LocalName.ToUpper() == "ITEM")
							{
								pda = Parse_HIE_Item(pda, itemNode);
							}
						}
						break;
					default:
						break;
				}
			}
			//Author  - take from MostRecent Dispense if available or Prescriber from first item
			pda.author = new AuthoringPerson();
			pda.author.date = pda.documentDate;
			// Assumes at least one Item was parsed. Author and custodian start from the first
			// item's prescriber.
			pda.author.id = pda.prescription.items[0].prescriber.id;
			pda.author.name = pda.prescription.items[0].prescriber.name;
			//Custodian     - take from MostRecent Dispense if available or Prescriber from first item
			pda.custodian = new GP2GP.Custodian();
			pda.custodian.custodianName = pda.prescription.items[0].prescriber.organisationName;
			pda.custodian.id.root = "2.16.840.1.113883.2.18.3";  //must be supplied by XSD
			// For a dispenser source, the first item that has dispenses overrides author and
			// custodian with the dispenser of its last dispense.
			if (pda.sourceType == SourceType.dispenser)
			{
				foreach (PrescriptionItem pitem in pda.prescription.items)
				{
					if (pitem.dispenseTotal > 0)
					{
						ePrescribing.Dispense lastDispense = pitem.dispenses[pitem.dispenseTotal - 1];
						pda.author.id = lastDispense.dispenser.id;
						pda.author.name = lastDispense.dispenser.name;
						pda.custodian.custodianName = lastDispense.dispenser.organisationName;
						break;
					}
				}
			}
			return pda;
		}

		/// <summary>
		/// Each OperationError yields one entry built from its Code and Description descendants.
		/// For example, Code "E1" and Description "Bad" give "E1 : Bad". An OperationError with
		/// neither adds nothing.
		/// </summary>
		private void Parse_HIE_Errors(XElement xOpRes)
		{
			foreach (var errorNode in xOpRes.Descendants())
			{
				string msg = string.Empty;
				if (errorNode.Name.LocalName.ToUpper() == "OPERATIONERROR")
				{
					foreach (var opnode in errorNode.Descendants())
					{
						if (opnode.Name.LocalName.ToUpper() == "CODE")
						{
							msg += opnode.Value + " : ";
						}
						else if (opnode.Name.LocalName.ToUpper() == "DESCRIPTION")
						{
							msg += opnode.Value;
						}
					}
				}
				if (!string.IsNullOrEmpty(msg))
				{
					this.errors.Add(msg);
				}
			}
		}

		/// <summary>
		/// Fields are read in document order. The Pharmacy and DispensedItem parsers index the
		/// item's last dispense, which exists only if a State naming a dispensed or inactive status
		/// came before Content.
		/// </summary>
		private PrescriptionDocument Parse_HIE_Item(PrescriptionDocument pda, XElement xItem)
		{
			PrescriptionItem pInitem = new PrescriptionItem();
			foreach (var itemElement in xItem.Elements())
			{
				switch (itemElement.Name.LocalName.ToUpper())
				{
					case "SEQUENCE":
						// Int32.Parse throws on empty or non-numeric text, and the exception ends
						// the whole consume.
						pInitem.sequenceNumber = Int32.Parse(itemElement.Value);
						break;
					case "ORIGINALSEQUENCE":
						break;
					case "STATE":
						try
						{
							// An unrecognised state becomes Active. Active gets no placeholder
							// dispense.
							pInitem.itemStatus = (ItemStatus)Enum.Parse(typeof(ItemStatus), itemElement.Value);
						}
						catch
						{
							pInitem.itemStatus = ItemStatus.Active;
						}
						// Dispensed or inactive items get a dummy dispense that the pharmacy and dispensed item data is read into
						if (pInitem.itemStatus == ItemStatus.DispensingComplete || pInitem.itemStatus == ItemStatus.RepeatsRemaining || pInitem.itemStatus == ItemStatus.Inactive)
						{
							Dispense ndisp = new Dispense();
							pInitem._dispenses.Add(ndisp);
						}
						break;
					case "SESSIONKEY":
						break;
					case "TAGS":
						break;
					case "UPDATEDBY":
						break;
					case "UPDATEDDATE":
						break;
					case "PATIENTVIEWCONSENTFLAG":
						pInitem.patientViewConsent = itemElement.Value.ToUpper() == "TRUE";
						break;
					case "CONTENT":
						foreach (var contentelement in itemElement.Elements())
						{
							switch (contentelement.Name.LocalName.ToUpper())
							{
								case "PATIENT":
									pda = Parse_HIE_Patient(pda, contentelement);
									break;
								case "CLINICIAN":
									pInitem = Parse_HIE_Clinician(pInitem, contentelement);
									break;
								case "PRESCRIBEDITEM":
									pInitem = Parse_HIE_PrescribedItem(pInitem, contentelement);
									break;
								case "PHARMACY":
									pInitem = Parse_HIE_Pharmacy(pInitem, contentelement);
									break;
								case "DISPENSEDITEM":
									pInitem = Parse_HIE_DispensedItem(pInitem, contentelement);
									break;
							}
						}
						break;
					default:
						break;
				}
			}
			// Added only after all children are read, so the item enters the prescription
			// complete.
			pda.prescription.AddItem(pInitem);
			return pda;
		}

		/// <summary>
		/// Builds a new Patient and one home ("H") address each time. The mapping mirrors
		/// HIE_Patient_Builder: Address1 becomes an address line, Address2 the suburb and
		/// PatientSuburb the city.
		/// </summary>
		private PrescriptionDocument Parse_HIE_Patient(PrescriptionDocument pda, XElement xPatient)
		{
			pda.patient = new Patient();
			GP2GP.Utility.Address pdaPAddr = new GP2GP.Utility.Address();
			pdaPAddr.type = "H";
			foreach (var patElement in xPatient.Elements())
			{
				switch (patElement.Name.LocalName.ToUpper())
				{
					// PatientUniqueID and NHINumber both set nhi, so whichever comes later wins.
					// In messages from HIE_Patient_Builder, the empty PatientUniqueID comes first,
					// so NHINumber is kept.
					case "PATIENTUNIQUEID":
						pda.patient.nhi = patElement.Value;
						break;
					case "NHINUMBER":
						pda.patient.nhi = patElement.Value;
						break;
					case "PATIENTFAMILYNAME":
						pda.patient.name.lastName = patElement.Value;
						break;
					case "PATIENTFIRSTNAME":
						pda.patient.name.firstName = patElement.Value;
						break;
					case "PATIENTALIASFAMILYNAME":
						break;
					case "PATIENTALIASFIRSTNAME":
						break;
					case "PATIENTTITLE":
						pda.patient.name.prefix = patElement.Value;
						break;
					case "PATIENTADDRESS1":
						pdaPAddr.AddAddressLine(patElement.Value);
						break;
					case "PATIENTADDRESS2":
						pdaPAddr.suburb = patElement.Value;
						break;
					case "PATIENTSUBURB":
						pdaPAddr.city = patElement.Value;
						break;
					case "PATIENTPOSTCODE":
						pdaPAddr.postcode = patElement.Value;
						break;
					case "PATIENTSTATE":
						break;
					case "PATIENTSEX":
						pda.patient.gender = patElement.Value;
						break;
					case "PATIENTPHONENUMBER":
						if (!string.IsNullOrEmpty(patElement.Value))
						{
							// Telecoms are stored with the prefixes and types that
							// HIE_Patient_Builder looks for: "tel:" with HP for the phone, "tel:"
							// with MC for the mobile, and "mailto:" for the email.
							pda.patient.addTelecom(new GP2GP.Utility.Tel {value = "tel:" + patElement.Value, type = "HP"});
						}
						break;
					case "PATIENTMOBILENUMBER":
						if (!string.IsNullOrEmpty(patElement.Value))
						{
							pda.patient.addTelecom(new GP2GP.Utility.Tel { value = "tel:" + patElement.Value, type = "MC" });
						}
						break;
					case "PATIENTEMAIL":
						if (!string.IsNullOrEmpty(patElement.Value))
						{
							pda.patient.addTelecom(new GP2GP.Utility.Tel { value = "mailto:" + patElement.Value, type = "H" });
						}
						break;
					case "CSC":
						break;
					case "HIGHUSERSCARD":
						break;
					case "EXEMPTIONCARD":
						break;
					case "PATIENTBIRTHDATE":
						// 2008-02-09
						pda.patient.dob = DateTime.ParseExact(patElement.Value, HIE_DATE_FORMAT, new CultureInfo("en-US"), System.Globalization.DateTimeStyles.None);
						break;
					case "PATIENTNUMBER":
						break;
					default:
						break;
				}
			}
			pda.patient.addAddress(pdaPAddr);
			return pda;
		}

		/// <summary>
		/// Replaces the item's prescriber and collects the practice address under type "WP".
		/// Telecoms are re-encoded so that HIE_Clinician_Builder maps each one back to the same
		/// element.
		/// </summary>
		private PrescriptionItem Parse_HIE_Clinician(PrescriptionItem pItem, XElement xClinician)
		{
			pItem.prescriber = new AssignedPerformer();
			GP2GP.Utility.Address pdaPAddr = new GP2GP.Utility.Address();
			pdaPAddr.type = "WP";
			foreach (var opElement in xClinician.Elements())
			{
				switch (opElement.Name.LocalName.ToUpper())
				{
					case "DOCTORPRESCRIBERNUMBER":
						// The prescriber number becomes the id extension under a fixed root. The
						// practice id gets the same root, but only when it is non-empty.
						pItem.prescriber.id.root = "2.16.840.1.113883.2.18.3";
						pItem.prescriber.id.extension = opElement.Value;
						break;
					case "DOCTORFIRSTNAME":
						pItem.prescriber.name.firstName = opElement.Value;
						break;
					case "DOCTORFAMILYNAME":
						pItem.prescriber.name.lastName = opElement.Value;
						break;
					case "DOCTORPRACTICEID":
						if (!string.IsNullOrEmpty(opElement.Value))
						{
							pItem.prescriber.organisationID.root = "2.16.840.1.113883.2.18.3";
							pItem.prescriber.organisationID.extension = opElement.Value;
						}
						break;
					case "DOCTORMOBILENUMBER":
						if (!string.IsNullOrEmpty(opElement.Value))
						{
							pItem.prescriber.AddOrganisationTelecom(new GP2GP.Utility.Tel { value = "tel:" + opElement.Value, type = "MC" });
						}
						break;
					case "DOCTOREMAIL":
						break;
					case "PRACTICENAME":
						pItem.prescriber.organisationName = opElement.Value;
						break;
					case "PRACTICEADDRESS1":
						pdaPAddr.AddAddressLine(opElement.Value);
						break;
					case "PRACTICEADDRESS2":
						pdaPAddr.suburb = opElement.Value;
						break;
					case "PRACTICESUBURB":
						pdaPAddr.city = opElement.Value;
						break;
					case "PRACTICEPOSTCODE":
						pdaPAddr.postcode = opElement.Value;
						break;
					case "PRACTICESTATE":
						break;
					case "PRACTICEEMAIL":
						if (!string.IsNullOrEmpty(opElement.Value))
						{
							pItem.prescriber.AddOrganisationTelecom(new GP2GP.Utility.Tel { value = "mailto:" + opElement.Value, type = "WP" });
						}
						break;
					case "DOCTORPHONENUMBER":
						if (!string.IsNullOrEmpty(opElement.Value))
						{
							pItem.prescriber.AddOrganisationTelecom(new GP2GP.Utility.Tel { value = "tel:" + opElement.Value, type = "WP" });
						}
						break;
					case "DOCTORFAXNUMBER":
						if (!string.IsNullOrEmpty(opElement.Value))
						{
							pItem.prescriber.AddOrganisationTelecom(new GP2GP.Utility.Tel { value = "fax:" + opElement.Value, type = "WP" });
						}
						break;
					case "PRESCRIBINGSYSTEMUSED":
						break;
					case "GROUPPANID":
						break;
					case "RURALDOCTOR":
						break;
					case "DOCTORTYPE":
						break;
					default:
						break;
				}
			}
			pItem.prescriber.AddOrganisationAddress(pdaPAddr);
			return pItem;
		}

		/// <summary>
		/// The names and codes are collected in locals. The code object is rebuilt after every
		/// element, so the final code reflects all names and codes seen. Each rebuild creates a new
		/// Code, so at most one translation survives.
		/// </summary>
		private PrescriptionItem Parse_HIE_PrescribedItem(PrescriptionItem pItem, XElement xPrescribedItem)
		{
			string displayName = string.Empty;
			string engCode = string.Empty;
			string tenDisplay = string.Empty;
			string tenCode = string.Empty;
			string qual = string.Empty;
			foreach (var piElement in xPrescribedItem.Elements())
			{
				switch (piElement.Name.LocalName.ToUpper())
				{
					case "PRESCRIPTIONDATE":
						pItem.prescriptionDate = DateTime.ParseExact(piElement.Value, HIE_DATE_TIME_FORMAT, new CultureInfo("en-US"), System.Globalization.DateTimeStyles.None);
						break;
					case "ITEMUNIQUEID":
						pItem.id.root = piElement.Value;
						break;
					case "ITEMTRADENAME":
						tenDisplay = piElement.Value;
						break;
					case "ITEMGENERICNAME":
						displayName = piElement.Value;
						break;
					case "ITEMFORM":
						pItem.supply.unit = piElement.Value;
						break;
					case "ITEMSTRENGTH":
						break;
					case "USEGENERICNAME":
						pItem.useGenericName = piElement.Value.ToUpper() == "TRUE";
						break;
					case "BRANDSUBSTITUTIONNOTALLOWED":
						pItem.brandSubstitutionOk = piElement.Value.ToUpper() != "TRUE";
						break;
					case "ULMCODE":
						tenCode = piElement.Value;
						break;
					case "GENERICULMCODE":
						engCode = piElement.Value;
						break;
					case "QUANTITY":
						// float.Parse and Int32.Parse use the current culture and throw on empty
						// text, which ends the consume.
						pItem.supply.quantity = float.Parse(piElement.Value);
						break;
					case "UNUSUALQTYFLAG":
						pItem.unusualQuantity = piElement.Value.ToUpper() == "TRUE";
						break;
					case "ITEMBARCODE":
						pItem.barcode = piElement.Value;
						break;
					case "ROUTEADMINISTRATION":
						qual = piElement.Value;
						break;
					case "NUMBEROFREPEATSAUTHORISED":
						pItem.repeatNumber = Int32.Parse(piElement.Value);
						break;
					case "SCRIPTCATEGORY":
						pItem.category = piElement.Value;
						break;
					case "PATIENTINSTRUCTIONS":
						pItem.patientInstructions = piElement.Value;
						break;
					case "REPEATINTERVALS":
						pItem.repeatInterval = Int32.Parse(piElement.Value);
						break;
					case "DOCTORNOTES":
						pItem.prescribersComment = piElement.Value;
						break;
					case "REASONFORPRESCRIBING":
						pItem.prescribingReason = piElement.Value;
						break;
					case "ISEXTEMP":
						break;
					case "EXTEMPORANEOUSDESCRIPTION":
						pItem.extemporaneousDescription = piElement.Value;
						break;
					case "PRIVATEPRESCRIPTION":
						pItem.privateItem = piElement.Value.ToUpper() == "TRUE";
						break;
					case "ENDORSEMENTS":
						// Each child of Endorsements becomes one Endorsement. An unparseable
						// expiry is stored as DateTime.MinValue rather than failing.
						foreach (XElement endorsement in piElement.Elements())
						{
							ePrescribing.Endorsement pEnd = new ePrescribing.Endorsement();
							foreach (XElement item in endorsement.Elements())
							{
								if (item.Name.LocalName.ToUpper() == "ENDORSEMENTTYPE")
								{
									pEnd.type = item.Value;
								}
								else if (item.Name.LocalName.ToUpper() == "ENDORSEMENTIDENTIFER")
								{
									pEnd.identifier = item.Value;
								}
								else if (item.Name.LocalName.ToUpper() == "ENDORSEMENTEXPIRY")
								{
									try
									{
										pEnd.expiryDate = DateTime.ParseExact(item.Value, HIE_DATE_FORMAT, new CultureInfo("en-US"), System.Globalization.DateTimeStyles.None);
									}
									catch
									{ pEnd.expiryDate = DateTime.MinValue; }
								}
							}
							pItem.AddEndorsement(pEnd);
						}
						break;
					case "TOTALPERIODOFSUPPLY":
						pItem.supplyPeriod = piElement.Value;
						break;
					default:
						break;
				}
				// Example: generic name "A" with generic code "1" gives code "1", display "A" in
				// the fixed code system. A name without a code keeps only originalText "A". No
				// generic name gives nullFlavor "NA".
				if (!string.IsNullOrEmpty(displayName))
				{
					if (!string.IsNullOrEmpty(engCode))
					{
						pItem.code = new GP2GP.Utility.Code { code = engCode, codeSystem = "2.16.840.1.113883.2.18.26", displayName = displayName };
					}
					else
					{
						pItem.code = new GP2GP.Utility.Code { originalText = displayName };
					}
				}
				else
				{
					pItem.code = new GP2GP.Utility.Code { nullFlavor = "NA" };
				}
				// The trade name becomes a translation, coded only when a ULMCode was also read.
				if (!string.IsNullOrEmpty(tenDisplay))
				{
					if (!string.IsNullOrEmpty(tenCode))
					{
						pItem.code.AddTranslation(new GP2GP.Utility.Code { code = tenCode, displayName = tenDisplay, codeSystem = "2.16.840.1.113883.2.18.26" });
					}
					else
					{
						pItem.code.AddTranslation(new GP2GP.Utility.Code { originalText = tenDisplay });
					}
				}
				pItem.routeCode.originalText = qual;
			}
			return pItem;
		}

		/// <summary>
		/// Fills the last dispense on the item, so it needs the placeholder dispense created while
		/// reading State; with no dispenses, the index is -1 and the lookup fails.
		/// </summary>
		private PrescriptionItem Parse_HIE_Pharmacy(PrescriptionItem pItem, XElement xPharmacy)
		{
			GP2GP.Utility.Address pdaPAddr = new GP2GP.Utility.Address();
			pdaPAddr.type = "WP";
			ePrescribing.Dispense currdisp = pItem.dispenses[pItem.dispenseTotal - 1];
			foreach (var pharmElement in xPharmacy.Elements())
			{
				switch (pharmElement.Name.LocalName.ToUpper())
				{
					case "PHARMACYAPPROVALNUMBER":
						currdisp.pharmacyApprovalNoOriginal = pharmElement.Value;
						break;
					case "PHARMACYNAME":
						currdisp.dispenser.organisationName = pharmElement.Value;
						break;
					case "PHARMACISTFAMILYNAME":
						currdisp.dispenser.name.lastName = pharmElement.Value;
						break;
					case "PHARMACISTFIRSTNAME":
						currdisp.dispenser.name.firstName = pharmElement.Value;
						break;
					case "PHARMACYPHONENUMBER":
						if (!string.IsNullOrEmpty(pharmElement.Value))
						{
							// The pharmacy phone is stored with type "MC".
							currdisp.dispenser.AddOrganisationTelecom(new GP2GP.Utility.Tel { value = "tel:" + pharmElement.Value, type = "MC" });
						}
						break;
					case "PHARMACYADDRESS1":
						pdaPAddr.AddAddressLine(pharmElement.Value);
						break;
					case "PHARMACYADDRESS2":
						pdaPAddr.suburb = pharmElement.Value;
						break;
					case "PHARMACYSUBURB":
						pdaPAddr.city = pharmElement.Value;
						break;
					case "PHARMACYPOSTCODE":
						pdaPAddr.postcode = pharmElement.Value;
						break;
					case "PHARMACYSTATE":
						break;
					case "PHARMACYEMAIL":
						if (!string.IsNullOrEmpty(pharmElement.Value))
						{
							currdisp.dispenser.AddOrganisationTelecom(new GP2GP.Utility.Tel { value = "mailto:" + pharmElement.Value, type = "WP" });
						}
						break;
					case "DISPENSINGSYSTEMUSED":
						break;
					default:
						break;
				}
			}
			currdisp.dispenser.AddOrganisationAddress(pdaPAddr);
			return pItem;
		}

		/// <summary>
		/// Reads into the same last dispense as the Pharmacy parser. Name and code handling repeats
		/// Parse_HIE_PrescribedItem, but targets the dispense's code.
		/// </summary>
		private PrescriptionItem Parse_HIE_DispensedItem(PrescriptionItem pItem, XElement xDispensedItem)
		{
			string displayName = string.Empty;
			string engCode = string.Empty;
			string tenDisplay = string.Empty;
			string tenCode = string.Empty;
			ePrescribing.Dispense currdisp = pItem.dispenses[pItem.dispenseTotal - 1]; //hopefully there is a last
			foreach (var pdElement in xDispensedItem.Elements())
			{
				switch (pdElement.Name.LocalName.ToUpper())
				{
					case "DISPENSEDATE":
						// DispenseDate must be yyyy-MM-dd, while PickedUpDate falls back to
						// MinValue when unreadable.
						currdisp.dispenseDate = DateTime.ParseExact(pdElement.Value, HIE_DATE_FORMAT, new CultureInfo("en-US"), System.Globalization.DateTimeStyles.None);
						break;
					case "SUPPLYNUMBER":
						currdisp.supplyNumber = Int32.Parse(pdElement.Value);
						break;
					case "ORIGINALSCRIPTNUMBER":
						pItem.originalSCID = pdElement.Value;
						break;
					case "LOCALSCRIPTNUMBER":
						pItem.id.root = pdElement.Value;
						break;
					case "ORIGINALPHARMACYAPPROVALNUMBER":
						currdisp.pharmacyApprovalNoOriginal = pdElement.Value;
						break;
					case "DISPENSEDITEMUNIQUEID":
						currdisp.id.root = pdElement.Value;
						break;
					case "DISPENSEDITEMTRADENAME":
						tenDisplay = pdElement.Value;
						break;
					case "DISPENSEDITEMGENERICNAME":
						displayName = pdElement.Value;
						break;
					case "DISPENSEDITEMFORM":
						currdisp.supply.unit = pdElement.Value;
						break;
					case "DISPENSEDITEMSTRENGTH":
						break;
					case "DISPENSEDITEMDESCRIPTION":
						break;
					case "DISPENSEDQUANTITY":
						currdisp.supply.quantity = float.Parse(pdElement.Value);
						break;
					case "ITEMSTATUS":
						break;
					case "PHARMACISTINITIALS":
						break;
					case "SCRIPTCATEGORY":
						currdisp.category = pdElement.Value;
						break;
					case "PHARMACYNOTES":
						currdisp.pharmacyNotes = pdElement.Value;
						break;
					case "ULMCODE":
						tenCode = pdElement.Value;
						break;
					case "GENERICULMCODE":
						engCode = pdElement.Value;
						break;
					case "ITEMBARCODE":
						currdisp.barcode = pdElement.Value;
						break;
					case "PATIENTINSTRUCTIONS":
						currdisp.patientInstructions = pdElement.Value;
						break;
					case "ISEXTEMP":
						break;
					case "EXTEMPORANEOUSDESCRIPTION":
						currdisp.extemporaneousDescription = pdElement.Value;
						break;
					case "PICKEDUPDATE":
						try { currdisp.pickupDate = DateTime.ParseExact(pdElement.Value, HIE_DATE_FORMAT, new CultureInfo("en-US"), System.Globalization.DateTimeStyles.None); }
						catch { currdisp.pickupDate = DateTime.MinValue; }
						break;
					case "DISPENSEDENDORSEMENTS":
						foreach (XElement endorsement in pdElement.Elements())
						{
							ePrescribing.Endorsement pEnd = new ePrescribing.Endorsement();
							foreach (XElement item in endorsement.Elements())
							{
								if (item.Name.LocalName.ToUpper() == "ENDORSEMENTTYPE")
								{
									pEnd.type = item.Value;
								}
								else if (item.Name.LocalName.ToUpper() == "ENDORSEMENTIDENTIFER")
								{
									pEnd.identifier = item.Value;
								}
								else if (item.Name.LocalName.ToUpper() == "ENDORSEMENTEXPIRY")
								{
									try
									{
										pEnd.expiryDate = DateTime.ParseExact(item.Value, HIE_DATE_FORMAT, new CultureInfo("en-US"), System.Globalization.DateTimeStyles.None);
									}
									catch
									{ pEnd.expiryDate = DateTime.MinValue; }
								}
							}
							currdisp.AddEndorsement(pEnd);
						}
						break;
					default:
						break;
				}
				if (!string.IsNullOrEmpty(displayName))
				{
					if (!string.IsNullOrEmpty(engCode))
					{
						currdisp.code = new GP2GP.Utility.Code { code = engCode, codeSystem = "2.16.840.1.113883.2.18.26", displayName = displayName };
					}
					else
					{
						currdisp.code = new GP2GP.Utility.Code { originalText = displayName };
					}
				}
				else
				{
					currdisp.code = new GP2GP.Utility.Code { nullFlavor = "NA" };
				}
				if (!string.IsNullOrEmpty(tenDisplay))
				{
					if (!string.IsNullOrEmpty(tenCode))
					{
						currdisp.code.AddTranslation(new GP2GP.Utility.Code { code = tenCode, displayName = tenDisplay, codeSystem = "2.16.840.1.113883.2.18.26" });
					}
					else
					{
						currdisp.code.AddTranslation(new GP2GP.Utility.Code { originalText = tenDisplay });
					}
				}
			}
			return pItem;
		}
		#endregion

		#region NZePS Parse Message Details
		/// <summary>
		/// Every CDATA node in the message is decrypted into its own single-item document. Any
		/// failure, including finding no CDATA at all, is rethrown as a generic message naming the
		/// SCID; only a decryption error keeps its own message.
		/// </summary>
		private void Parse_NZEPS_Message(string message)
		{
			XDocument sMessage = XDocument.Parse(message);
			string errorWhole = "Message does not contain a Prescription Document";
			string SCID;
			try
			{
				// The SCID is read only to make the error text more specific. A missing element is
				// ignored here.
				SCID = sMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("SCID").Value;
				if (!string.IsNullOrEmpty(SCID))
				{
					errorWhole += "...for SCID " + SCID;
				}
			}
			catch
			{ }
			List<PrescriptionDocument> itemPDocs = new List<PrescriptionDocument>();
			try
			{
				IEnumerable<XCData> q1 = from dnode in sMessage.DescendantNodes().OfType<XCData>()
										 select dnode;
				foreach (var aCData in q1)
				{
					itemPDocs.Add(GetCdaFromCdata(aCData.Value));
				}
				// Exception for 0 items
				if (itemPDocs.Count < 1)
				{
					throw new Exception();
				}
			}
			catch (Exception ex)
			{
				if (ex.Message.StartsWith("Decryption Error"))
				{
					errorWhole = ex.Message;
				}
				throw new Exception(errorWhole);
			}
			//Build main PDA object
			prescriptionDocument = new PrescriptionDocument(itemPDocs[0].Render().Root);
			prescriptionDocument.prescription._items.Clear();
			//for each CDATA Node, create a prescription
			foreach (var itemPDoc in itemPDocs)
			{
				// The sequence number is the text after the last "-" of the item SCID: "X-3" gives
				// 3. An SCID with no "-" is parsed whole, and non-numeric text throws.
				string str = itemPDoc.SCID.Substring(itemPDoc.SCID.LastIndexOf("-") + 1);
				itemPDoc.prescription.items[0].sequenceNumber = Int32.Parse(str);
				prescriptionDocument.prescription.AddItem(itemPDoc.prescription.items[0]);
			}
			// Runs last, so WFScript values override the header fields that came from the first
			// item's CDA.
			Parse_NZEPS_MetaDataValues(sMessage);
		}

		/// <summary>
		/// Reverses CDA_Builder. Base64 and AES failures are wrapped with the "Decryption Error"
		/// prefix that Parse_NZEPS_Message checks for, but an XML parse failure after decryption is
		/// not wrapped.
		/// </summary>
		private PrescriptionDocument GetCdaFromCdata(string xCdataValue)
		{
			string str = string.Empty;
			try
			{
				//16-byte key from the encryption key, used as KEY and IV
				var validationKeyIVstring = Encoding.ASCII.GetBytes(encryptionKey);
				str = DecryptDataAES(xCdataValue, validationKeyIVstring, validationKeyIVstring);
			}
			catch (Exception ex)
			{
				throw new Exception("Decryption Error - please check that you are using the Correct Key: " + ex.Message);
			}
			XDocument xDoc = XDocument.Parse(str);
			PrescriptionDocument tryPd = new PrescriptionDocument(xDoc.Root);
			return tryPd;
		}

		/// <summary>
		/// Each field is read in its own try block. A missing element throws
		/// NullReferenceException, which is swallowed, so the value from the CDA stays.
		/// </summary>
		private void Parse_NZEPS_MetaDataValues(XDocument xSimplMessage)
		{
			//GUID
			string gval;
			try
			{
				gval = xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("GUID").Value;
				prescriptionDocument.id = gval;
			}
			catch
			{
			}
			//SCID
			try
			{
				gval = xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("SCID").Value;
				prescriptionDocument.SCID = gval;
			}
			catch
			{
			}
			//status
			try
			{
				gval = xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("status").Value;
				// An empty status is treated as "None" before the enum parse. Any other unknown
				// value is swallowed, leaving the earlier statusType.
				gval = string.IsNullOrEmpty(gval) ? "None" : gval;
				prescriptionDocument.statusType = (StatusType)Enum.Parse(typeof(StatusType), gval);
			}
			catch
			{ }
			//notificationConsent
			try
			{
				gval = xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("notificationConsent").Value;
				prescriptionDocument.notificationConsent = gval.ToUpper() == "TRUE";
			}
			catch
			{ }
			//prescriberToNotify
			try
			{
				gval = xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("prescriberToNotify").Value;
				prescriptionDocument.prescriberToNotify = gval;
			}
			catch
			{ }
			//sourceType
			try
			{
				gval = xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("sourceType").Value;
				prescriptionDocument.sourceType = (SourceType)Enum.Parse(typeof(SourceType), gval);
			}
			catch
			{ }
			//consolidatedSCID
			try
			{
				// Consolidated SCIDs are appended to any that the first item's CDA already
				// supplied.
				IEnumerable<XElement> q1 = from xsc in xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Descendants("consolidatedSCIDS").Elements("SCID")
										   select xsc;
				foreach (var xcsc in q1)
				{
					prescriptionDocument.consolidatedSCID.Add(xcsc.Value);
				}
			}
			catch
			{ }
			//batchNo
			try
			{
				gval = xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Element("batchNumber").Value;
				prescriptionDocument.batchNo = gval;
			}
			catch
			{ }
			//Errors
			try
			{
				// Each errors element under operationResult adds "code : description". If either
				// child is missing, the exception skips the remaining errors.
				IEnumerable<XElement> q1 = from xsc in xSimplMessage.Element(MESSAGE_TAG_NZEPS).Element("WFScript").Descendants("operationResult").Descendants("errors")
										   select xsc;
				foreach (var aErr in q1)
				{
					errors.Add(aErr.Element("code").Value + " : " + aErr.Element("description").Value);
				}
			}
			catch
			{ }
		}
		#endregion

		#region Raw Encryption/Decryption
		/// <summary>
		/// AesCryptoServiceProvider defaults to CBC mode with PKCS7 padding; the key size follows
		/// the 16-byte key. The plaintext is copied through the CryptoStream in 100-byte chunks.
		/// </summary>
		private static string EncryptDataAES(string cdaText, byte[] desKey, byte[] desIV)
		{
			// Use UTF8 encoding to transform the plainText into a Byte array.
			byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(cdaText);
			var memStreamMessageText = new MemoryStream(plainTextBytes);
			// Create a MemoryStream that is going to accept the
			// encrypted bytes 
			MemoryStream memStreamEncryptedData = new MemoryStream();
			var cryptoProvider = new AesCryptoServiceProvider();
			memStreamEncryptedData.SetLength(0);
			var messageDataBuffer = new Byte[100];
			var position = memStreamEncryptedData.Position;
			var msgLength = memStreamMessageText.Length;
			int bytesread;

			var encryptStreamIn = new CryptoStream(memStreamEncryptedData, cryptoProvider.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);
			// Create Crypto Stream that transforms a stream using the encryption
			while (position < msgLength)
			{
				bytesread = memStreamMessageText.Read(messageDataBuffer, 0, 100);
				encryptStreamIn.Write(messageDataBuffer, 0, bytesread);
				position += bytesread;
			}
			// Writes the final padded block and must come before the buffer is read. For example,
			// 100 input bytes pad to 112 bytes and become 152 Base64 characters, while exactly 16
			// bytes pad to 32.
			encryptStreamIn.FlushFinalBlock();
			memStreamEncryptedData.Position = 0;

			//Return the encrypted buffer
			string retVal = Convert.ToBase64String(memStreamEncryptedData.ToArray());
			//close off the streams
			encryptStreamIn.Close();
			memStreamEncryptedData.Close();
			memStreamMessageText.Close();
			return retVal;
		}

		/// <summary>
		/// The exact reverse of EncryptDataAES with the same key and IV. FromBase64String throws on
		/// text that is not Base64, and GetCdaFromCdata wraps that exception.
		/// </summary>
		private static string DecryptDataAES(string cdataText, byte[] desKey, byte[] desIV)
		{
			// Transform the Base64 cdataText into a Byte array.
			byte[] byteCDataText = Convert.FromBase64String(cdataText);
			var memStreamMessageText = new MemoryStream(byteCDataText);
			// Create a MemoryStream that is going to accept the
			// decrypted bytes 
			MemoryStream memStreamDecryptedData = new MemoryStream();
			var cryptoProvider = new AesCryptoServiceProvider();
			memStreamDecryptedData.SetLength(0);
			var memStreamDecrDataBuffer = new Byte[100];
			var position = memStreamDecryptedData.Position;
			var msgLength = memStreamMessageText.Length;
			int bytesread;

			var decryptStreamOut = new CryptoStream(memStreamDecryptedData, cryptoProvider.CreateDecryptor(desKey, desIV), CryptoStreamMode.Write);
			// Create Crypto Stream that transforms a stream using the decryption
			while (position < msgLength)
			{
				bytesread = memStreamMessageText.Read(memStreamDecrDataBuffer, 0, 100);
				decryptStreamOut.Write(memStreamDecrDataBuffer, 0, bytesread);
				position += bytesread;
			}
			// Checks and removes the padding of the last block, so the returned text has the same
			// length as the UTF-8 text that was encrypted.
			decryptStreamOut.FlushFinalBlock();
			memStreamDecryptedData.Position = 0;

			//Return the decrypted buffer
			byte[] decryptedByteData = memStreamDecryptedData.ToArray();
			string retVal = Encoding.UTF8.GetString(decryptedByteData);
			//close off the streams
			decryptStreamOut.Close();
			memStreamDecryptedData.Close();
			memStreamMessageText.Close();
			return retVal;
		}
		#endregion
	}
}
