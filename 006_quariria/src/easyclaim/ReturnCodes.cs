/*
 * Turns status codes from an online claiming interface into readable text, using three static
 * lookup tables and three formatting helpers. Two tables are keyed by integer return or reason
 * code, and one is keyed by string so that codes that are not numbers can be found as well. Each
 * table is built the first time its property is read, and the same dictionary object is returned
 * on every later read. A helper takes a raw code string, gives a fixed text for exactly "0", looks
 * the code up in a specific table and then falls back to the general integer table. It then joins
 * the code and the text with " - " and trims that separator off again when no text was found.
 */
using System;
using System.Collections.Generic;

namespace quariria.easyclaim {
	/// <summary>
	/// Every member is static, so the three tables are shared by all callers in the process and no
	/// instance is ever needed. The class holds no other state than the three backing fields, and
	/// each of them starts as null.
	/// </summary>
	public class ReturnCodes {
		/// <summary>
		/// Stays null until ErrorMessages is first read; the getter treats null as the signal that
		/// the table has not been built yet. Nothing in this class sets it back to null, so once it
		/// is assigned the same dictionary is kept from then on.
		/// </summary>
		private static Dictionary<int, string> _errorMessages;

		/// <summary>
		/// Builds the general return-code table on first access and hands back the same Dictionary
		/// object on every later read. Because the reference is shared, a caller that adds or
		/// removes entries through it changes what all three formatting helpers see from then on.
		/// Keys are integers, so a code held as a string must first be parsed, as the helpers below
		/// do with int.TryParse, before it can be looked up here.
		/// </summary>
		public static Dictionary<int, string> ErrorMessages {
			get {
				// A null field is the only test for whether the table still needs to be filled;
				// when it already holds a dictionary, the long run of Add calls is skipped and the
				// existing table is returned at once.
				if (_errorMessages == null) {
					// The new dictionary is stored in the field before any entry is added.
					// Dictionary.Add throws ArgumentException when the key is already present, so
					// adding an entry whose key already appears further up or down in this getter
					// would stop the first read part way. Because the field is already set, later
					// reads would then skip the fill and return the partly built table. Texts may
					// repeat freely; only keys must be unique.
					_errorMessages = new Dictionary<int, string>();
					/*
					 * API DLL Error messages
					 */
					_errorMessages.Add(0, "The task has been completed successfully.");
					// Codes 1001 to 1019 belong to the interface-loading and configuration band.
					// There is no 1009 entry, so GetFundStatusCodeDetails("1009") gets null from
					// TryGetValue, builds "1009 - " and trims it to just "1009". The same
					// bare-code result comes back for any other code that has no entry.
					_errorMessages.Add(1001, "Unable to load /connect to Java Virtual Machine.");
					_errorMessages.Add(1002, "Unable to unload Medicare Online Claiming.");
					// Worked through the Medicare helper: GetMedicareStatusCodeDetails("1003")
					// parses 1003, misses MedicareReasonCodes, whose highest key is 732, then
					// finds this entry and returns "1003 - Medicare Online Claiming is not
					// operational." because the trailing full stop is not one of the characters
					// TrimEnd removes.
					_errorMessages.Add(1003, "Medicare Online Claiming is not operational.");
					_errorMessages.Add(1004, "A session could not be established.");
					_errorMessages.Add(1005, "No session matching the provided session ID currently exists.");
					_errorMessages.Add(1006, "PKI login failure.");
					_errorMessages.Add(1007, "Transmission failure.");
					// Codes 1008 and 1010 report that a load or a session already exists, the
					// opposite case of 1003 and 1005. The table holds no severity or category
					// field, so whether a code counts as a failure, a warning or a no-op can only
					// be judged by its number or its text at the caller's side.
					_errorMessages.Add(1008, "Medicare Online Claiming already operational");
					_errorMessages.Add(1010, "Medicare Online Claiming session already exists");
					_errorMessages.Add(1011, "Unable to find Java Virtual machine library");
					_errorMessages.Add(1012, "The CLASSPATH environment variable cannot be found");
					_errorMessages.Add(1013, "Unable to locate the base Java Classes");
					_errorMessages.Add(1014, "Unable to locate the EasyclaimAPI class");
					_errorMessages.Add(1015, "Create Cryptostore failure");
					_errorMessages.Add(1016, "Config file not found, cannot be opened or file type incorrect. Check path.");
					_errorMessages.Add(1017, "Config file already loaded. No action taken");
					_errorMessages.Add(1018, "Config parameters does not exist or not defined for this DLL version");
					// The text here contains a double space and a parenthesis; it is returned
					// exactly as written, because the helpers only append it after the code and
					// trim hyphens and spaces at the very end of the combined string, never inside
					// it.
					_errorMessages.Add(1019, "Config parameter cannot be set as Medicare  Online Claiming already operational (ie. loadEasyclaim already called)");									
					// The 17xx band runs from 1701 to 1728 and does not continue the 10xx
					// numbering. Codes 1706 to 1710 have no entry, so each of them resolves to the
					// bare code in every helper.
					_errorMessages.Add(1701, "Sql failure");
					_errorMessages.Add(1702, "XML to JAVA classes conversion failure");
					_errorMessages.Add(1703, "Client Adaptor session does not exist");
					_errorMessages.Add(1704, "Desecure failure");
					_errorMessages.Add(1705, "Secure failure");
					_errorMessages.Add(1711, "Unexpected protocol exception");
					_errorMessages.Add(1712, "HTTP server error");
					_errorMessages.Add(1713, "Protocol error");
					_errorMessages.Add(1714, "Error occurred attempting to load logic pack");
					_errorMessages.Add(1715, "The added content was created with a LogicPack with a different major and minor version therefore it cannot be loaded");
					// Codes 1716 and 1727 describe work in progress or a response that has
					// arrived, not a failure, yet they sit in the same table as the errors. A
					// caller that treats every code other than zero as an error would also report
					// these two as errors.
					_errorMessages.Add(1716, "Request received, process in progress");
					_errorMessages.Add(1717, "No logic packs have been loaded");
					_errorMessages.Add(1718, "No further reports exist in session");
					_errorMessages.Add(1719, "No unloadable content exists in session");
					_errorMessages.Add(1720, "Unknown content type OR problem with configuration preventing ContentInfo lookup");
					_errorMessages.Add(1721, "Development mode not supported by this ContentInfo OR retrieval of dev content failed");
					// The text says that repeating the signing call should succeed. Nothing in
					// this class retries anything; it only maps the number to this sentence, so
					// any retry has to be made by whoever receives the code.
					_errorMessages.Add(1722, "Intermittent problem signing using the HCI token. Repeating the function call should be successful");
					// Texts 1723 and 1724 are long multi-sentence strings. The helpers do not
					// shorten or wrap them, so the string returned for these codes is the code, "
					// - ", and the full text, which can be much longer than one display line.
					_errorMessages.Add(1723, "The receiver has rejected this asynchronous response and will not accept it at any future time. The sender should take whatever action is appropriate to reverse the transaction that generated the response.");
					_errorMessages.Add(1724, "The receiver is unable to accept this asynchronous response at this time - the sender should attempt to deliver the response at a later time");
					_errorMessages.Add(1725, "Inconsistent search criteria has been set");
					_errorMessages.Add(1726, "The Business Process Manager has been unable to accept the claim request due to an unknown error");
					_errorMessages.Add(1727, "Response received");
					_errorMessages.Add(1728, "An undetermined error has occurred processing the request in the BPM");
					// Codes 1997 to 1999 are catch-all codes for unsupported calls and for
					// undefined errors in the native and Java layers. They are ordinary keys here;
					// a lookup for any of them returns its text like any other entry.
					_errorMessages.Add(1997, "An attempt to call an unsupported function was made");
					_errorMessages.Add(1998, "An undefined error has been detected in C DLL");
					_errorMessages.Add(1999, "An undefined error has been detected in Java API");
					// From 2001 upward the codes cover claim-building state and data validation.
					// GetDVAStatusCodeDetails("2001") first misses DVAReasonCodes, whose numeric
					// keys stop at "759", then int.TryParse turns the input into 2001 and this
					// entry supplies the text.
					_errorMessages.Add(2001, "A claim is in progress and cannot be modified");
					_errorMessages.Add(2002, "Missing or invalid transmission content type");
					_errorMessages.Add(2003, "No transmission exists");
					_errorMessages.Add(2004, "The element name supplied is not valid or does not apply to the current function");
					_errorMessages.Add(2005, "No authorised claim exists within the specified session");
					// Codes 2006, 2012 and 2013 each say that one object must be finished or
					// cleared before another can be created. This table only records the wording;
					// the ordering rule itself is enforced by whatever produced the code, not by
					// anything in this class.
					_errorMessages.Add(2006, "A claim or request already exists. Another claim or request cannot be created until the current claim or request is cancelled or completed.");
					_errorMessages.Add(2007, "The transmission is empty i.e. the transmission does not contain any content");
					_errorMessages.Add(2008, "No business object currently exists for the supplied Session ID");
					_errorMessages.Add(2009, "The condition name supplied is not valid");
					_errorMessages.Add(2010, "The claim type is not valid");
					_errorMessages.Add(2011, "The information being set is inconsistent with the information currently set for this claim");
					_errorMessages.Add(2012, "Transmission in progress. The requested action cannot be done until the current transmission is sent or cancelled.");
					_errorMessages.Add(2013, "A report is in use. The existing report must be cleared before a claim or transmission can be created.");
					_errorMessages.Add(2014, "The current claim has already been processed (submitted or accepted). Get details then clear the claim");
					_errorMessages.Add(2015, "No voucher exists within the session for the supplied VoucherSeqNum");
					_errorMessages.Add(2016, "No service exists in the claim for the supplied service ID");
					_errorMessages.Add(2017, "The Payee Provider specified is the same as the Servicing Provider");
					// Long texts such as 2018 span several clauses and end with a full stop, so
					// TrimEnd leaves them intact; it only removes hyphens and spaces, and only at
					// the end of the string.
					_errorMessages.Add(2018, "Data validation, cross field validations or unacceptable errors have been detected and not corrected OR data has been changed and not validated before submission. Correct any errors and resubmit.");
					_errorMessages.Add(2019, "An object with the supplied object ID already exists");
					_errorMessages.Add(2020, "Invalid file path type");
					_errorMessages.Add(2021, "Invalid directory or directory not found");
					_errorMessages.Add(2022, "The report name supplied is not valid");
					_errorMessages.Add(2023, "The report is not available yet or is no longer available for retrieval");
					_errorMessages.Add(2024, "A voucher with the quoted sequence number already exists in the claim/session");
					_errorMessages.Add(2025, "The maximum number of child business objects for the parent business object type has been reached");
					_errorMessages.Add(2026, "An out of sequence function call has occurred");
					_errorMessages.Add(2027, "The report does not exist for the given selection criteria");
					_errorMessages.Add(2028, "The requested clear would have removed the last voucher from the claim. The claim requires at least one voucher to be present.");
					_errorMessages.Add(2029, "This function does not apply to the current report");
					_errorMessages.Add(2030, "The data element being set is inconsistent with other data elements already set OR a data element has been set and a related conditionally required data element has not been set.");
					_errorMessages.Add(2031, "The claim contains an unacceptable error that must be corrected prior to submission/storage");
					_errorMessages.Add(2032, "The maximum number of services allowable for the voucher has been reached");
					_errorMessages.Add(2033, "The maximum number of services allowable for the claim has been reached");
					// Code 2034 names an OutputBuffer that is too small. The string returned by
					// the helpers here is a managed string with no fixed size, so its length does
					// not depend on any buffer size.
					_errorMessages.Add(2034, "The OutputBuffer allocated is too small for the data being retrieved");
					_errorMessages.Add(2035, "The function requested is inconsistent with the current state of processing");
					_errorMessages.Add(2036, "The current claim must be completed (submitted, accepted or authorised and stored) or cancelled");
					// The voucher numbering rule in this text, starting at 01 and rising by one,
					// is not checked by this class; the entry only maps code 2037 to the sentence.
					_errorMessages.Add(2037, "An error was detected with the voucher sequencing. The sequence numbers must begin with 01 and increment by one as each voucher is added.");
					_errorMessages.Add(2038, "The referral/request type is inconsistent with the service type set for this claim");
					_errorMessages.Add(2039, "Invalid service ID");
					_errorMessages.Add(2040, "The claim or request data received by the Client Adaptor from the client system is incomplete or missing");
					_errorMessages.Add(2041, "Record Sequence Number is invalid");
					// Codes 2042 to 2049 have no entries; numbering resumes at 2050. A lookup for
					// "2045" in any helper yields "2045" alone after the empty " - " suffix is
					// trimmed.
					_errorMessages.Add(2050, "Unable to map specified PathOfObject to an existing business object");
					_errorMessages.Add(2051, "The position of the business object in the hierarchy of business object types is invalid");
					_errorMessages.Add(2052, "This method is not supported by the type of content you are creating");
					_errorMessages.Add(2053, "Patient contribution amount must be less than total charge");
					_errorMessages.Add(2054, "Date of service is inconsistent with other dates set");
					_errorMessages.Add(2055, "Patient contribution amount should not be set when the account is fully paid");
					_errorMessages.Add(2056, "The supplied discharge date must not be earlier than the admission date");
					_errorMessages.Add(2057, "Instances of admission date, discharge date, care plan issue date or clinical condition treated reason date cannot be earlier than date of birth.");
					_errorMessages.Add(2058, "Expected high level object missing");
					_errorMessages.Add(2059, "The part number must be less than or equal to the part total");
					// Code 2060 stands for missing text for a code. In this class a missing text
					// shows differently: the helpers return the code by itself, without any
					// message, when no table has the key.
					_errorMessages.Add(2060, "Text for requested return code not found. Either the Medicare CA ErrorList.properties file not found or is out of date.");
					// Codes 2061 to 2063 are absent; from 2064 the texts name segments that must
					// be supplied, and from 2067 fields that must be present or well formed.
					_errorMessages.Add(2064, "A CID segment must be supplied");
					_errorMessages.Add(2065, "A PAT segment must be supplied");
					_errorMessages.Add(2066, "An EPD segment must be supplied");
					_errorMessages.Add(2067, "Number of Palliative Care Days must be supplied");
					_errorMessages.Add(2068, "Where one of the conditional data elements is set then all conditional data elements in the MOR segment must be set");
					_errorMessages.Add(2069, "Required HCP data not present");
					_errorMessages.Add(2070, "The only special character allowed in ANSNAPId is a hyphen.");
					_errorMessages.Add(2071, "If PatientClassificationCode=PS then TotalPsychiatricCareDays must be set");
					// Texts from 2072 to 2099 quote field formats such as NNNNN, NNNNNNNNN and
					// DDMMYYYY. They are plain text here; no placeholder in them is filled in or
					// formatted when the helpers build their result.
					_errorMessages.Add(2072, "TotalPsychiatricCareDays must be in the format NNNNN");
					_errorMessages.Add(2073, "PalliativeCareDays must be in the format NNNN");
					_errorMessages.Add(2074, "NumberOfQualifiedDaysForNewBorns must be in the format NNNNN");
					_errorMessages.Add(2075, "NonCertifiedDaysOfStay must be in the format NNNNN");
					_errorMessages.Add(2076, "NumberOfHours must be in the format NNNNN");
					_errorMessages.Add(2077, "MultiDisciplinary RehabPlanDate must be in the format DDMMYYYY");
					_errorMessages.Add(2078, "DischargePlanDate must be in the format DDMMYYYY");
					_errorMessages.Add(2079, "TotalDaysPaid must be in the format NNNN");
					_errorMessages.Add(2080, "AccommodationBenefit must be in the format NNNNNNNNN");
					_errorMessages.Add(2081, "TheatreBenefit must be in the format NNNNNNNNN");
					_errorMessages.Add(2082, "LabourWardBenefit must be in the format NNNNNNNNN");
					_errorMessages.Add(2083, "IntensiveCareUnitBenefit must be in the format NNNNNNNNN");
					_errorMessages.Add(2084, "ProsthesisBenefit must be in the format NNNNNNNNN");
					_errorMessages.Add(2085, "PharmacyBenefit must be in the format NNNNNNNNN");
					_errorMessages.Add(2086, "BundledBenefits must be in the format NNNNNNNNN");
					_errorMessages.Add(2087, "OtherBenefits must be in the format NNNNNNNNN");
					_errorMessages.Add(2088, "FrontEndDeductible must be in the format NNNNNNNNN");
					_errorMessages.Add(2089, "AncillaryCoverStatus must be in the format A or N");
					_errorMessages.Add(2090, "AncillaryCharges must be in the format NNNNNNNNN");
					_errorMessages.Add(2091, "AncillaryBenefits must be in the format NNNNNNNNN");
					_errorMessages.Add(2092, "HospitalInTheHomecareBenefits must be in the format NNNNNNNNN");
					_errorMessages.Add(2093, "SpecialCareNurseryBenefits must be in the format NNNNNNNNN");
					_errorMessages.Add(2094, "CoronaryCareUnitBenefits must be in the format NNNNNNNNN");
					_errorMessages.Add(2095, "TotalProstheticItemBenefit must be in the format NNNNNNNNN");
					_errorMessages.Add(2096, "ProductCode must be in the format AAAAAAAA");
					_errorMessages.Add(2097, "HospitalContractStatus must be in the format A or N");
					_errorMessages.Add(2098, "PersonIdentifier must not contain any special characters");
					_errorMessages.Add(2099, "MedicalPaymentType must only be one numeric character");
					// Code 2999 is the generic Client Adaptor error. Codes 2100 to 2998 have no
					// entries, so they resolve to the bare code rather than to this text; no
					// range-based fallback exists in the helpers.
					_errorMessages.Add(2999, "An error has been detected whilst executing a function within the Client Adaptor");
					/*
					 * Transmission return codes
					 */
					_errorMessages.Add(3001, "Communication error. Check that you have a current internet session. For further assistance contact the Medicare eBusiness Service Centre.");
					// The transmission band starts with 3001 just above and runs to 3045, with
					// 3999 as its generic code. GetMedicareStatusCodeDetails("3002") misses
					// MedicareReasonCodes, finds this entry and returns "3002 - The response from
					// the central site was not received within the permitted response time."
					_errorMessages.Add(3002, "The response from the central site was not received within the permitted response time.");
					_errorMessages.Add(3003, "The Medicare server is not operational. Try again later. If the problem persists, contact the Medicare eBusiness Service Centre.");
					_errorMessages.Add(3004, "The request cannot be dealt with at this time because real-time processing is not available or the system is down. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3005, "The message format received by the Client Adaptor was not valid (PKI)");
					_errorMessages.Add(3006, "The message could not be decrypted. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3007, "The Client Adaptor could not decrypt the return message. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3008, "The sending Location could not be identified at the Client Adaptor");
					// Several transmission texts such as this one end with advice to contact a
					// service centre. The helpers return that advice as part of the text; they add
					// nothing and remove nothing except a trailing separator when no text is
					// found.
					_errorMessages.Add(3009, "The Medicare signing certificate could not be found in the JKS. If problem persists contact the Medicare eBusiness Service Centre.");
					_errorMessages.Add(3010, "The data has been corrupted in transmission");
					_errorMessages.Add(3011, "The transmission received at the Client Adaptor was not encrypted.");
					_errorMessages.Add(3012, "The message received at the Client Adaptor was not signed. Messages should be signed by the sending Location.");
					_errorMessages.Add(3013, "The signing Location is unknown. For further assistance contact the Medicare eBusiness Service Centre.");
					_errorMessages.Add(3014, "The internal message format is invalid. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3015, "The response could not be secured. Contact the Medicare  eBusiness Service Centre for further assistance.");
					// The text itself ends with a bracketed note, but the entry is still present,
					// so code 3016 resolves to the full sentence including that note. Keeping or
					// dropping the key changes lookup results; changing the note only changes the
					// wording.
					_errorMessages.Add(3016, "The supplied location ID does not match the HCL. For further assistance contact the Medicare eBusiness Service Centre. [No longer used]");
					_errorMessages.Add(3017, "The transmission date is not the current date. Check the system date set in the transmitting computer.");
					_errorMessages.Add(3018, "Data content of the message received by the Client Adaptor is unrecognisable");
					_errorMessages.Add(3019, "Data content of the message received by the Client Adaptor is missing or exceeds the maximum allowable size");
					_errorMessages.Add(3020, "The message format received at the Server was not valid (PKI). Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3021, "The sending Location could not be identified at the Server. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3022, "The data arriving at the Server has been corrupted in transmission. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3023, "The transmission arriving at the Server was not encrypted");
					_errorMessages.Add(3024, "The message arriving at the Server was not signed");
					// Some codes in this band distinguish the same problem at the Client Adaptor
					// and at the Server, for example 3010 and 3022 for corrupted data. They are
					// separate keys with separate texts, so a caller gets different strings for
					// them even where the meaning overlaps.
					_errorMessages.Add(3025, "The internal format of the message arriving at the Server is invalid. Possible cause: non standard characters in a patient's name. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3026, "Data content is unrecognisable at the Server. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3027, "Data content of the message arriving at the Server is missing or exceeds the maximum allowable size");
					// Codes 3028 to 3032 describe HTTP outcomes as table entries. This class does
					// no HTTP work; the mapping from response to code is done elsewhere, and here
					// the number only selects the text.
					_errorMessages.Add(3028, "HTTP 1.0 response code 202 returned");
					_errorMessages.Add(3029, "HTTP redirection attempted");
					_errorMessages.Add(3030, "HTTP client error");
					_errorMessages.Add(3031, "The server cannot fulfil this request");
					_errorMessages.Add(3032, "Bad Gateway encountered");
					_errorMessages.Add(3033, "Duplicate Claim IDs. More than two (2) claims have been submitted with the same Claim ID. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3034, "An invalid object ID has been supplied");
					_errorMessages.Add(3035, "The type of claim being transmitted or received cannot be identified");
					_errorMessages.Add(3036, "The sending Location's details failed validation against the Registration File. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(3037, "The sending Individual's details failed validation against the Registration File. Contact the Medicare eBusiness Service Centre for further assistance.");
					// Code 3038 names session elements that hold proxy details. The helpers never
					// read those elements; they only return this sentence for the code.
					_errorMessages.Add(3038, "Authentication failed at proxy server. Session element AuthProxyName contains proxy name at which failure occurred. Set AuthProxyUserId and AuthProxyPasswd to provide authentication at the proxy.");
					_errorMessages.Add(3039, "An error occurred during transmission to Medicare. It is unknown whether the claim was processed. Contact the Medicare eBusiness Service Centre.");
					_errorMessages.Add(3040, "Health Fund system unavailable");
					_errorMessages.Add(3041, "Test transmissions are not supported for this business function at this time");
					_errorMessages.Add(3042, "Health Fund cannot accept this claim. Please contact the Health Fund for assistance.");
					_errorMessages.Add(3043, "The TransactionId of the submitted ERA has previously been received by the HUB");
					// There is no 3044 entry, so "3044" resolves to just "3044". The band jumps
					// from 3043 to 3045 and then to 3999.
					_errorMessages.Add(3045, "Health Fund cannot accept this transmission at this time. Please assign a new unique transaction Id and resubmit");
					// Code 3999 closes the transmission band. Codes 3046 to 3998 are absent and do
					// not fall back to this generic text.
					_errorMessages.Add(3999, "An undefined error was detected either preparing the transmission, during transmission or at the Medicare central site");
					/*
					 * Registration Return Codes
					 */
					_errorMessages.Add(5001, "The quoted Individual Certificate RA number is registered to another individual");
					// Registration codes run from 5001, added just above, to 5011 with no gaps.
					// GetFundStatusCodeDetails("5003") parses 5003 and returns "5003 -
					// Professional Number Stem(s) must be supplied".
					_errorMessages.Add(5002, "One or more of the Professional Number Stems quoted is registered to another individual");
					_errorMessages.Add(5003, "Professional Number Stem(s) must be supplied");
					_errorMessages.Add(5004, "Action type must be supplied");
					_errorMessages.Add(5005, "Subscription ID must be supplied");
					_errorMessages.Add(5006, "Valid state code must be supplied");
					_errorMessages.Add(5007, "The subscription ID supplied is not registered.");
					_errorMessages.Add(5008, "The Registration already exists");
					_errorMessages.Add(5009, "Name required. At least one of surname or first name must be supplied.");
					_errorMessages.Add(5010, "The subscription ID supplied has been identified as in-active");
					// The text of 5011 contains a double space and a parenthesised version tag;
					// both are returned unchanged, because the helpers touch only the trailing
					// characters of the combined string.
					_errorMessages.Add(5011, "Update request received where existing record has old subscriber version (V1R0) .  Need to be a insert request.");
                    /*
					 * Fund Return Codes
					 */
                    _errorMessages.Add(5201, "Duplicate claim at Health Fund");
                    // Codes 5201 and 5202 are the only entries in the 52xx band; 5203 and above
                    // resolve to the bare code.
                    _errorMessages.Add(5202, "The Health Fund system has reached capacity");
                    /*
					 * Successful Processing Return Codes
					 */
                    _errorMessages.Add(8001, "No more claims exist within the report");
					// The 8xxx block is added before the 7xxx block that follows it. A Dictionary
					// lookup does not depend on insertion order, so moving whole blocks around
					// does not change any result, provided no key is added twice.
					_errorMessages.Add(8002, "No more rows exist within the report");
					// Worked through the fund helper: GetFundStatusCodeDetails("8003") parses
					// 8003, finds this entry and returns "8003 - Patient is currently ineligible
					// for Medicare. This status can be confirmed for today only." The helper has
					// no date logic; "today only" is part of the text.
					_errorMessages.Add(8003, "Patient is currently ineligible for Medicare. This status can be confirmed for today only.");
					_errorMessages.Add(8004, "The report requested contains too much data to be returned. Try more specific selection criteria");
					_errorMessages.Add(8005, "The individual has been matched using the submitted data however differences were identified. Please check the information returned and update your records.");
					// The text for 8006 announces its own removal, but the key is present, so code
					// 8006 still resolves to the whole sentence, including that remark.
					_errorMessages.Add(8006, "Claim accepted however Medicare patient validation outstanding. - This return code will be deleted [LW]");
					_errorMessages.Add(8007, "Membership matched. Please ask patient to contact the Fund");
					_errorMessages.Add(8008, "Membership matched but provider must contact the Fund");
					_errorMessages.Add(8009, "The name supplied for this individual differs from that held by Medicare. This individual only has one name. Please check the name and update your records.");
					_errorMessages.Add(8010, "The request has not been completed within the allocated time frame");
					_errorMessages.Add(8011, "The report contains header information only");
					_errorMessages.Add(8012, "Details for a POTENTIAL match with DVA records have been returned. Please check this information with the Veteran and, if correct, update your records");
					_errorMessages.Add(8013, "Veteran identification confirmed however their card type could not be determined. Please contact DVA.");
					// Code 8014 is the last entry in the 8xxx band; 8015 and above have no entries
					// and come back as bare codes.
					_errorMessages.Add(8014, "Claim accepted for processing. Updated information has been supplied");
					/*
					 * Fund specific Return codes
					 */
					_errorMessages.Add(7001, "Service Rate must be supplied.");
					// Fund-specific codes run from 7001, added just above, to 7101. These numbers
					// sit below the 8xxx block in value even though they are added after it.
					_errorMessages.Add(7002, "The Hospital Indicator must be set.");
					_errorMessages.Add(7003, "Pre-Existing Ailment (PEA) Indicator must be supplied.");
					_errorMessages.Add(7004, "The Funds' Universal Patient Identifier (UPI) must be supplied.");
					_errorMessages.Add(7005, "A Voucher Id is missing and must be supplied.");
					_errorMessages.Add(7006, "A ServiceId is missing and must be supplied.");
					_errorMessages.Add(7007, "Co-payment description must be set.");
					_errorMessages.Add(7008, "Excess amount description must be supplied.");
					_errorMessages.Add(7009, "Claim assessment code required.");
					_errorMessages.Add(7010, "Service Assessment Code must be supplied.");
					_errorMessages.Add(7011, "Element Name must be supplied.");
					// Several texts in this band, such as 7012, 7029 and 7030, state numeric
					// limits like 50 services or 80 vouchers. None of those limits is checked
					// here; they exist only as wording tied to the code.
					_errorMessages.Add(7012, "Inpatient Medical Claims can process up to 50 services within one claim. Please divide the services appropriately and re-submit.");
					_errorMessages.Add(7013, "Provider is not registered at the transmitting Location for IHC DVA");
					_errorMessages.Add(7014, "Service Code or Item Number for IHC DVA cannot be more than 5 characters");
					_errorMessages.Add(7015, "Accommodation Total must equal sum of Accommodation Charge amounts for IHC DVA");
					_errorMessages.Add(7016, "Accommodation Total Days must equal sum of Accommodation Item Days for IHC DVA");
					_errorMessages.Add(7017, "Accommodation Total Leave Days must equal all Leave Period Leave Days (IHC DVA)");
					_errorMessages.Add(7018, "Service or Item From Date cannot precede Accomm Summary From Date (IHC DVA)");
					_errorMessages.Add(7019, "Service or Item To Date cannot be later than Accom Summary To Date (IHC DVA)");
					_errorMessages.Add(7020, "Please split the Item into parts with less than 99 days (IHC DVA)");
					_errorMessages.Add(7021, "Total Amount must equal sum of Principle and Multiple Service Amounts (IHC DVA)");
					_errorMessages.Add(7022, "Certificate cannot span calendar years. Split into calendar years (IHC DVA)");
					_errorMessages.Add(7023, "Item cannot span calendar years. Split into separate calendar years (IHC DVA)");
					_errorMessages.Add(7024, "IHC DVA does not support Adjustments Items");
					_errorMessages.Add(7025, "Service or Item Charge Amounts over $99999.99 are not supported by IHC DVA.");
					_errorMessages.Add(7026, "DVA file number does not have a Gold or White card and may not be eligible for services. Please verify file number and resubmit claim.");
					_errorMessages.Add(7027, "Public Hospitals can only claim prosthesis charges at this time.");
					_errorMessages.Add(7028, "Name does not match registered name for File Number.");
					_errorMessages.Add(7029, "IHC DVA does not support over 400 services or vouchers in a transmission");
					_errorMessages.Add(7030, "IHC DVA can't have over 80 vouchers in a transmission. Split claim and resubmit.");
					// Code 7031 includes a contact number in its text. The helpers pass it through
					// as part of the message; nothing in this class reads or dials it.
					_errorMessages.Add(7031, "Transmitting Location not registered for DVA. Contact eBusiness 1800 700 199");
					_errorMessages.Add(7032, "The Total Charge cannot include non Hospital Charges for IHC DVA");
					_errorMessages.Add(7033, "Invalid Provider Number for IHC DVA");
					_errorMessages.Add(7034, "IHC DVA claims are not accepted from Public Hospitals at present.");
					_errorMessages.Add(7035, "Patient gender must be Male or Female for IHC DVA.");
					_errorMessages.Add(7036, "Service or Item From Date for IHC DVA cannot be later than the Date of Lodgement");
					_errorMessages.Add(7037, "Claim Certified Ind missing (this may apply  where certification details are implicitly set as part of a business object)");
					_errorMessages.Add(7038, "ClaimCertifiedDate and ClaimCertifiedInd are missing.");
					_errorMessages.Add(7039, "ADLTransferMobilityInd is missing or invalid value has been set.");
					_errorMessages.Add(7040, "AcceptedDisabilityText is missing");
					_errorMessages.Add(7041, "ReferralIssueDate is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7042, "ReferralOverrideTypeCde is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7043, "ReferringProviderNum is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7044, "RequestIssueDate is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7045, "RequestOverrideTypeCde is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7046, "RequestingProviderNum is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7047, "HospitalInd is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7048, "ReferralIssueDate is prior to patient date of birth");
					_errorMessages.Add(7049, "ReferralIssueDate is after the date of service");
					_errorMessages.Add(7050, "RequestIssueDate is prior to patient date of birth");
					_errorMessages.Add(7051, "ReferralOverrideTypeCde must be set or referral details must be set");
					_errorMessages.Add(7052, "ReferralPeriod is inconsistent with the ServiceTypeCde and/or other data elements set");
					// Codes 7053 and 7054 are absent; after 7052 the list resumes at 7055, so
					// "7053" resolves to the bare code.
					_errorMessages.Add(7055, "TreatmentLocationCde is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7056, "CollectionDateTime is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7057, "AccessionDateTime is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7058, "AccessionDateTime is earlier than RequestIssueDate");
					_errorMessages.Add(7059, "ADLToiletingContinenceInd is missing or invalid value has been set.");
					_errorMessages.Add(7060, "AfterCareOverrideInd cannot be set when ServiceTypeCode is set as Pathology, Diagnostic or Radiotherapy");
					_errorMessages.Add(7061, "DuplicateServiceOverrideInd is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7062, "EquipmentId is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7063, "FieldQuantity is inconsistent with the ServiceTypeCde and/or other data elements set");
					// Codes 7064 and 7071 to 7079 all concern DistanceKms and the KM item. Each
					// condition has its own key, so a caller can tell them apart by number even
					// though the texts overlap.
					_errorMessages.Add(7064, "ItemNum must be set to KM where DistanceKms is set");
					_errorMessages.Add(7065, "LSPNum is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7066, "MultipleProcedureOverrideInd is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7067, "NoOfPatientsSeen is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7068, "Rule3ExemptInd is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7069, "S4b3ExemptInd is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7070, "SCPId is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7071, "DistanceKms is missing");
					_errorMessages.Add(7072, "DistanceKms is set more than once within the voucher");
					_errorMessages.Add(7073, "DistanceKms is set where no other service exists within the voucher");
					_errorMessages.Add(7074, "DistanceKms is set and the date of service is not consistent with another service item present in the same voucher");
					_errorMessages.Add(7075, "DistanceKms is set with ChargeAmount");
					_errorMessages.Add(7076, "ItemNum = KM and ChargeAmount has been set");
					_errorMessages.Add(7077, "ItemNum = KM, DistanceKms and ChargeAmount have all been set");
					_errorMessages.Add(7078, "ItemNum is set to KM or OT80 but DistanceKms has not been set.");
					_errorMessages.Add(7079, "DistanceKms is set and ItemNum = KM has not been set");
					_errorMessages.Add(7080, "NumberOfServices is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(7081, "ADLPersonalHygieneInd is missing or invalid value has been set.");
					_errorMessages.Add(7082, "NumberOfServices is not a valid value");
					// Codes 7083 to 7086 are absent; numbering resumes at 7087. Codes 7089 to 7092
					// are absent as well, so the next entry after 7088 is 7093.
					_errorMessages.Add(7087, "ADLEatingInd is missing or invalid value has been set.");
					_errorMessages.Add(7088, "ADLCognitiveBehaviouralInd is missing or invalid value has been set.");
					_errorMessages.Add(7093, "NoOfPatientsSeen is not a valid value for TreatmentLocationCde");
					_errorMessages.Add(7094, "RequestIssueDate a future date");
					_errorMessages.Add(7095, "DateOfService is an invalid value");
					_errorMessages.Add(7096, "ADLTool is missing or invalid value has been set.");
					_errorMessages.Add(7097, "LivesAloneInd is missing or invalid value has been set.");
					_errorMessages.Add(7098, "CarerInd is missing or invalid value has been set.");
					_errorMessages.Add(7099, "BreakInEpisodeOfCare is missing or invalid value has been set.");
					_errorMessages.Add(7100, "RestrictiveOverrideCde can only be set when ClaimTypeCde is set to PC");
					// Code 7101 ends the 7xxx block; 7102 to 7999 have no entries.
					_errorMessages.Add(7101, "A minimum of 3 data elements is required for a search to be conducted.");

					/*
					 * Medicare specific (processing) Return codes
					 */

					_errorMessages.Add(9001, "The Location is not authorised to undertake Online Claiming transactions. The transmission has been rejected. Contact the Medicare eBusiness Service Centre for further assistance.");
					// Processing codes from Medicare run from 9001, added just above, to 9036 with
					// no gaps. A Medicare lookup of "9004" misses the reason table and returns
					// "9004 - Only test transmissions are acceptable from this location at this
					// time. Contact the Medicare eBusiness Service Centre for further assistance."
					_errorMessages.Add(9002, "The individual signing the claim or making the request is not authorised to undertake Online Claiming transactions. The claim has been rejected. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(9003, "The provider is identified as inactive for Online Claiming purposes. Contact the PKI Customer Service Centre for assistance.");
					_errorMessages.Add(9004, "Only test transmissions are acceptable from this location at this time. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(9005, "The signature (HCI) is not that of the Servicing Provider");
					_errorMessages.Add(9006, "The Provider is not authorised to participate in Online Claiming. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(9007, "The Location is not authorised to undertake the function on the date of transmission. The transmission has been rejected. Contact the Medicare eBusiness Service Centre for further assistance.");
					_errorMessages.Add(9008, "Claims from this provider must be signed using their Individual Certificate");
					_errorMessages.Add(9009, "This transaction type is not permitted from this type of client");
					_errorMessages.Add(9010, "The software product used to create the transaction is not certified for this function. Contact the Medicare eBusiness Service Centre for further assistance");
					_errorMessages.Add(9011, "Billing Agent is not recognised as belonging to the transmitting Location");
					_errorMessages.Add(9012, "The intended recipient is unable to accept this content type at this time");
					_errorMessages.Add(9013, "Hospitals can only submit eligibility checks relating to their hospital");
					_errorMessages.Add(9014, "The requestor is identified as a Billing Agent. Billing Agents can only submit eligibility checks using their Billing Agent identifier.");
					_errorMessages.Add(9015, "StartDateBreakInEpisode is missing or invalid value has been set.");
					// Codes 9015 to 9030 describe rules about break-in-episode dates and visit
					// counts. The rules live only in these strings; this class validates no dates
					// or counts.
					_errorMessages.Add(9016, "StartDateBreakInEpisode cannot be set where BreakInEpisodeOfCare is set to 4 or 5.");
					_errorMessages.Add(9017, "EndDateBreakInEpisode must be set where BreakInEpisodeOfCare is set to 1, 2 or 3.");
					_errorMessages.Add(9018, "EndDateBreakInEpisode is missing or invalid value has been set.");
					_errorMessages.Add(9019, "NumberOfCNCVisits is missing or invalid value has been set.");
					_errorMessages.Add(9020, "NumberOfRNVisits is missing or invalid value has been set.");
					_errorMessages.Add(9021, "NumberOfENVisits is missing or invalid value has been set.");
					_errorMessages.Add(9022, "NumberOfNSSVisits is missing or invalid value has been set.");
					_errorMessages.Add(9023, "NumberOfCNCHours is missing or invalid value has been set.");
					_errorMessages.Add(9024, "NumberOfRNHours is missing or invalid value has been set.");
					_errorMessages.Add(9025, "NumberOfENHours is missing or invalid value has been set.");
					_errorMessages.Add(9026, "NumberOfNSSHours is missing or invalid value has been set.");
					_errorMessages.Add(9027, "Community Nursing Minimum Data Set elements cannot be set unless ServiceTypeCde is set to F");
					_errorMessages.Add(9028, "StartDateBreakInEpisode must be before or equal to EndDateBreakInEpisode.");
					_errorMessages.Add(9029, "ClaimCertifiedInd must be set to Y to submit the claim");
					_errorMessages.Add(9030, "EndDateBreakInEpisode cannot be set where BreakInEpisodeOfCare is set to 4 or 5");
					// Codes 9031 to 9036 concern payment mode and financial institution fields.
					// Each is a separate key, so the ordering of these lines has no effect on
					// lookups.
					_errorMessages.Add(9031, "PaymentMode cannot be set when AccountPaidInd = N.");
					_errorMessages.Add(9032, "FinancialInstitutionId supplied is not currently registered with Medicare.");
					_errorMessages.Add(9033, "FinancialInstitutionId must be set, and can only be set, where PaymentMode is equal to EFTPOS.");
					_errorMessages.Add(9034, "PaymentMode is not a valid value.");
					_errorMessages.Add(9035, "FinancialInstitutionId is not a valid value or format.");
					_errorMessages.Add(9036, "PaymentMode cannot be set where EFT details are supplied.");

					/*
					 * Security errors
					 */

					_errorMessages.Add(9101, "Invalid Passphrase. The Passphrase entered does not match the passphrase for this Location certificate.");
					// Security codes run from 9101, added just above, to 9127 with no gaps; the
					// table holds only their texts and does no certificate or passphrase handling
					// itself.
					_errorMessages.Add(9102, "The Location Certificate (HCL) has expired. Contact the Registration Authority.");
					_errorMessages.Add(9103, "The token relating to the individual certificate could not be found");
					_errorMessages.Add(9104, "The Individual Certificate (HCI) has expired");
					_errorMessages.Add(9105, "Invalid certificate type. The certificate type is either location or individual");
					_errorMessages.Add(9106, "Could not change passphrase. Ensure original passphrase entered is correct, the new passphrase differs from the old passphrase and that the new passphrase conforms to passphrase requirements.");
					_errorMessages.Add(9107, "The private keys specified could not be imported. Please check the input filenames. If the problem persists call the Medicare eBusiness Service Centre");
					_errorMessages.Add(9108, "The Medicare Public Certificates could not be imported. Please check the input filenames. If the problem persists call the Medicare eBusiness Service Centre.");
					_errorMessages.Add(9109, "One or more of the specified files could not be accessed. Please ensure the filenames are correct, and you have read access to them");
					_errorMessages.Add(9110, "Could not create one or more destination files.  Please ensure you have write access to the destination directory and sufficient space available");
					// The 9111 text describes two different situations under one code. The table
					// can hold only one string per key, so both cases return the same sentence and
					// the caller cannot tell them apart from the text alone.
					_errorMessages.Add(9111, "If createCryptoStore - a JKS already exists in the nominated folder. Otherwise a problem has been encountered using PKI services. Repeating the function call should be successful");
					_errorMessages.Add(9112, "Location signing Certificate not found in the PSI Store.");
					_errorMessages.Add(9113, "Individual signature not required");
					_errorMessages.Add(9114, "Individual signature is optional");
					_errorMessages.Add(9115, "The Location Certificate used has been revoked by the Registration Authority. Please contact the PKI Customer Service Centre");
					_errorMessages.Add(9116, "The Location Certificate used differs from the Certificate recorded for this Location. Contact the Medicare eBusiness Service Centre for assistance.");
					_errorMessages.Add(9117, "The Location Certificate used cannot be used for the requested function. Contact the Medicare eBusiness Service Centre for assistance.");
					_errorMessages.Add(9118, "The Location has been identified as inactive. Contact the Medicare eBusiness Service Centre for assistance.");
					// The text of 9119 is the same as that of 9003. Distinct keys may share a text
					// without trouble; only a key repeated in an Add call would throw and halt the
					// fill.
					_errorMessages.Add(9119, "The provider is identified as inactive for Online Claiming purposes. Contact the PKI Customer Service Centre for assistance.");
					_errorMessages.Add(9120, "The Individual Certificate used has been revoked by the Registration Authority. Contact PKI Customer Service Centre for assistance.");
					_errorMessages.Add(9121, "Desecure failure at Medicare. Contact the PKI Customer Service Centre for assistance");
					_errorMessages.Add(9122, "Location Id missing from transmission");
					_errorMessages.Add(9123, "The HCL Certificate used to sign the transmission is not the Certificate currently registered against the Location Id");
					_errorMessages.Add(9124, "Unable to determine the Location Id from the submitted data. Please contact the Medicare eBusiness Service Centre for assistance.");
					_errorMessages.Add(9125, "Cannot register Location based on transaction type");
					_errorMessages.Add(9126, "No current Location Certificate exists in the nominated PSI Store");
					_errorMessages.Add(9127, "Requested Location Encryption Certificate not found in the PSI Store.");

					/*
					 * Element Data validation
					 */
					_errorMessages.Add(9128, "MultipleProcedureOverrideInd is an invalid value");
					// Element validation codes start with 9128, added just above, and run to 9147,
					// with 9143 absent.
					_errorMessages.Add(9129, "NoOfPatientsSeen is not a valid value");
					_errorMessages.Add(9130, "NumberOfPatientsSeen cannot be set when MultipleProcedureOverrideInd is set");
					_errorMessages.Add(9131, "NoOfPatientsSeen is not a valid value if the RequestOverrideTypeCde is set");
					_errorMessages.Add(9132, "Rule3ExemptInd is an invalid value");
					_errorMessages.Add(9133, "S4b3ExemptInd/S4B3ExemptInd is an invalid value");
					_errorMessages.Add(9134, "SCPId is an invalid value");
					_errorMessages.Add(9135, "ServiceId is an invalid value");
					_errorMessages.Add(9136, "TimeOfService is an invalid value");
					_errorMessages.Add(9137, "DateOfService is a date in the future");
					// The text of 9138 matches that of 7058. Both keys return the same sentence,
					// prefixed with their own code number, so the returned strings still differ.
					_errorMessages.Add(9138, "AccessionDateTime is earlier than RequestIssueDate");
					_errorMessages.Add(9139, "CollectionDateTime is later than RequestIssueDate");
					_errorMessages.Add(9140, "SelfDeemedCde is an invalid value");
					_errorMessages.Add(9141, "SelfDeemedCde is inconsistent with the ServiceTypeCde and/or other data elements set");
					_errorMessages.Add(9142, "The value in the Restrictive Override Code is invalid, please check and resubmit your claim.");
					_errorMessages.Add(9144, "TimeOfService must be set if either DuplicateServiceOverrideInd or MultipleProcedureOverrideInd or both are set to Y");
					_errorMessages.Add(9145, "DistanceKMS is inconsistent with ServiceTypeCde and/or can't be set with MultipleProcedureOverrideInd, DuplicateServiceOverrideInd, Rule3ExemptInd, S4B3ExemptInd, TimeOfService, SCPId, CollectionDateTime,AccessionDateTime, FieldQuantity,LSPNum,EquipmentId");
					_errorMessages.Add(9146, "Authorisation is missing");
					_errorMessages.Add(9147, "Distance KMs cannot be set when TreatmentLocationCde is set to R");
					// Code 9193 is added after 9147, out of numeric order. Because dictionary
					// lookup ignores insertion order, its position here has no effect on results.
					_errorMessages.Add(9193, "CollectionDateTime is earlier than RequestIssueDate");
					
					
					// General data-item validation codes in the 92xx band start here and run to
					// 9299, with gaps such as 9213, 9216, 9232, 9235, 9238 to 9243 and others.
					// Every gap resolves to the bare code.
					_errorMessages.Add(9201, "Invalid format for data item");
					_errorMessages.Add(9202, "Invalid value for data item. The data element does not comply with the values permitted or has failed a check digit check.");
					// Texts 9203, 9209 and 9210 name time windows such as six months, twelve
					// months and two years. This class does no date arithmetic; the windows appear
					// only as wording.
					_errorMessages.Add(9203, "Date of service must be no more than six (6) months in the past");
					_errorMessages.Add(9204, "Date in future. The date supplied must not be in the future");
					_errorMessages.Add(9205, "Requested data item is empty.");
					_errorMessages.Add(9206, "Date must be in the future. The date supplied is expected to be a future date");
					_errorMessages.Add(9207, "An item cannot be self deemed or substituted when a referral or request override has been set");
					_errorMessages.Add(9208, "Date supplied too old");
					_errorMessages.Add(9209, "Date supplied is greater than 12 months in the future");
					_errorMessages.Add(9210, "Date of service must be no more than two years in the past");
					_errorMessages.Add(9211, "Future date-time. Date-time cannot be in the future");
					_errorMessages.Add(9212, "ServiceId is not set");
					_errorMessages.Add(9214, "Transaction Id not a valid value");
					_errorMessages.Add(9215, "Authorisation date is an invalid value (this may apply where Authorisation date is explicitly set)");
					_errorMessages.Add(9217, "Authorisation date is a date in the future");
					_errorMessages.Add(9218, "Authorisation date more than 2 years past");
					_errorMessages.Add(9219, "VeteranFileNum is a mandatory field and must be provided");
					_errorMessages.Add(9220, "Payee Provider Number is not a valid value");
					_errorMessages.Add(9221, "Claim Certified Ind not a valid value (this may apply where Authorisation date explicitly set)");
					_errorMessages.Add(9222, "Claim Certified date is an invalid format. (this may apply where Authorisation date explicitly set)");
					_errorMessages.Add(9223, "Claim Certified date is an invalid value (this may apply where Authorisation date explicitly set)");
					_errorMessages.Add(9224, "Claim Certified date must not be a future date (this may apply where Authorisation date explicitly set)");
					_errorMessages.Add(9225, "Claim Certified date more than 2 years past");
					_errorMessages.Add(9226, "PatientDateOfBirth more than 130 years ago");
					_errorMessages.Add(9227, "PatientDateOfBirth is later than Date of Service");
					_errorMessages.Add(9228, "AcceptedDisabilityInd is an invalid value");
					_errorMessages.Add(9229, "AcceptedDisabilityText set but AcceptedDisabilityInd not set to Y");
					_errorMessages.Add(9230, "AcceptedDisabilityText is an invalid value");
					_errorMessages.Add(9231, "PatientAddressLocality is an invalid value");
					_errorMessages.Add(9233, "PatientAliasFamilyName is an invalid value");
					_errorMessages.Add(9234, "PatientAliasFirstName is an invalid value");
					_errorMessages.Add(9236, "PatientFamilyName is an invalid value");
					_errorMessages.Add(9237, "PatientFirstName is an invalid value");
					// The text of 9244 is the same as that of 9231, and 9279 repeats 9246, 9280
					// repeats 9248, and 9283 repeats 9253. These are separate keys, so all of them
					// load and each returns its own code as the prefix.
					_errorMessages.Add(9244, "PatientAddressLocality is an invalid value");
					_errorMessages.Add(9245, "PatientAddressPostcode is an invalid value");
					_errorMessages.Add(9246, "PatientDateOfBirth is an invalid value");
					_errorMessages.Add(9247, "PatientGender is an invalid value");
					_errorMessages.Add(9248, "ReferralIssueDate is an invalid value");
					_errorMessages.Add(9249, "ReferralPeriodTypeCde is an invalid value");
					_errorMessages.Add(9250, "ReferralOverrideTypeCde is an invalid value");
					_errorMessages.Add(9251, "ReferringProviderNum is an invalid value");
					_errorMessages.Add(9252, "RequestingProviderNum is an invalid value");
					_errorMessages.Add(9253, "RequestIssueDate is an invalid value");
					_errorMessages.Add(9254, "RequestOverrideTypeCde is an invalid value");
					_errorMessages.Add(9255, "ServiceTypeCde is an invalid value");
					_errorMessages.Add(9256, "ServicingProviderNum is an invalid value");
					_errorMessages.Add(9257, "HospitalInd is an invalid value");
					_errorMessages.Add(9258, "VeteranFileNum is an invalid value");
					_errorMessages.Add(9259, "VoucherId is an invalid value");
					_errorMessages.Add(9260, "PatientDateOfBirth in the future");
					_errorMessages.Add(9263, "ReferralPeriod is an invalid value");
					_errorMessages.Add(9270, "HospitalInd is not a valid value for TreatmentLocationCde");
					_errorMessages.Add(9271, "TreatmentLocationCde is an invalid value");
					_errorMessages.Add(9273, "AccessionDateTime is a future date-time");
					_errorMessages.Add(9274, "CollectionDateTime is a date-time in the future.");
					_errorMessages.Add(9275, "AccessionDateTime is an invalid value");
					_errorMessages.Add(9277, "AfterCareOverrideInd is an invalid value");
					_errorMessages.Add(9278, "ChargeAmount cannot be set where DistanceKms is set");
					_errorMessages.Add(9279, "PatientDateOfBirth is an invalid value");
					_errorMessages.Add(9280, "ReferralIssueDate is an invalid value");
					_errorMessages.Add(9283, "RequestIssueDate is an invalid value");
					_errorMessages.Add(9286, "TimeOfService is an invalid value");
					_errorMessages.Add(9288, "ServiceText is an invalid value");
					_errorMessages.Add(9290, "AccountReferenceNum is an invalid value");
					_errorMessages.Add(9291, "ChargeAmount is an invalid value");
					_errorMessages.Add(9292, "CollectionDateTime is an invalid value");
					_errorMessages.Add(9293, "DateOfService is an invalid value");
					_errorMessages.Add(9294, "DistanceKms is an invalid value");
					_errorMessages.Add(9295, "DuplicateServiceOverrideInd is an invalid value");
					_errorMessages.Add(9296, "EquipmentId is an invalid value");
					_errorMessages.Add(9297, "FieldQuantity is an invalid value");
					_errorMessages.Add(9298, "ItemNum is an invalid value");
					// Code 9299 ends the 92xx band. The next block starts at 9301 with
					// business-rule codes.
					_errorMessages.Add(9299, "LSPNum is an invalid value");
					
					/*
					 * Business rule errors
					 */
					_errorMessages.Add(9301, "Patient's Medicare card number must be supplied");
					// Business-rule codes run from 9301, added just above, to 9500, with gaps such
					// as 9334, 9344, 9377 and 9481. Codes in the gaps resolve to the bare code.
					_errorMessages.Add(9302, "Patient's reference number must be supplied");
					_errorMessages.Add(9303, "Patient's first name must be supplied");
					_errorMessages.Add(9304, "Patient's family name must be supplied");
					_errorMessages.Add(9305, "Servicing Practitioner's Provider Number must be supplied");
					_errorMessages.Add(9306, "Date of service must be supplied");
					_errorMessages.Add(9307, "An item number must be supplied for each service");
					_errorMessages.Add(9308, "Referring Practitioner's Provider Number must be supplied");
					_errorMessages.Add(9309, "Referral issue date must be supplied, and must be prior to, or the same as, the date of the medical service, cannot be before the date of birth, nor after the referral start date");
					_errorMessages.Add(9310, "Requesting Practitioner's Provider Number must be supplied");
					_errorMessages.Add(9311, "Request issue date must be supplied, and must be prior to, or the same as, the date of the medical service and cannot be before the date of birth");
					// Text 9312 states an all-or-nothing rule over five claimant fields. This
					// table only records the rule's wording; no field is checked here.
					_errorMessages.Add(9312, "Claimant first name, family name, date of birth, claimant Medicare card number and reference number must be supplied. If any one data element is supplied, then all five (5) must be supplied.");
					_errorMessages.Add(9313, "Patient/Claimant address line 1 must be supplied or all claimant address elements removed.");
					_errorMessages.Add(9314, "Patient/Claimant locality must be supplied or all claimant address elements removed");
					_errorMessages.Add(9315, "Patient/Claimant postcode must be supplied or all claimant address elements removed");
					_errorMessages.Add(9316, "The Referring/Requesting Provider cannot be the Servicing or Principal Provider");
					_errorMessages.Add(9317, "Account payment status required. Must be paid or unpaid.");
					_errorMessages.Add(9318, "Non standard referral has been set without the referral period");
					_errorMessages.Add(9319, "Date of lodgement not supplied");
					_errorMessages.Add(9320, "Time of lodgement not supplied");
					_errorMessages.Add(9321, "Location ID not supplied");
					_errorMessages.Add(9322, "Referral period details must be supplied");
					_errorMessages.Add(9323, "Incomplete banking details. BSB code, account number and account name must all be supplied.");
					_errorMessages.Add(9324, "Claim ID not supplied or invalid");
					_errorMessages.Add(9325, "Service type not supplied");
					_errorMessages.Add(9326, "At least one voucher must be included in the claim");
					_errorMessages.Add(9327, "Claim type must be consistent with the transmission type set by the createTransmission function");
					_errorMessages.Add(9328, "The maximum number of contents allowable in this transmission has been reached");
					_errorMessages.Add(9329, "The data element being set is not relevant to this claim type");
					_errorMessages.Add(9330, "The data appears to be other than a stored patient claim");
					_errorMessages.Add(9331, "The data appears to be other than a stored bulk bill claim.");
					_errorMessages.Add(9332, "Voucher must contain at least one (1) service");
					_errorMessages.Add(9333, "Assignment/submission authorisation not supplied");
					_errorMessages.Add(9335, "Bank account details supplied for unpaid claim");
					_errorMessages.Add(9336, "Hospital details must be supplied in the text field");
					_errorMessages.Add(9337, "At least one service in the voucher must have a non zero charge amount");
					_errorMessages.Add(9338, "A required charge amount has not been supplied or is inconsistent with other data supplied.");
					_errorMessages.Add(9339, "Transmission date missing or invalid");
					_errorMessages.Add(9340, "Transmission time missing or invalid");
					_errorMessages.Add(9341, "More information required. Either text must be keyed against a service or a time supplied for the voucher.");
					_errorMessages.Add(9342, "The Payee Practitioner supplied is the same as the Servicing Provider. If both are the same, only one of the Servicing Provider should be completed");
					_errorMessages.Add(9343, "Veterans File Number/patient details incomplete");
					_errorMessages.Add(9345, "Patient's Date of Birth not supplied");
					_errorMessages.Add(9346, "Patient's gender not supplied");
					_errorMessages.Add(9347, "Request type code must be set when a request exists");
					_errorMessages.Add(9348, "Batch Identifier missing or invalid");
					_errorMessages.Add(9349, "Immunisation Date invalid or missing");
					_errorMessages.Add(9350, "Next Due Date for immunisation invalid or missing");
					_errorMessages.Add(9351, "Medicare Card Issue Number missing or invalid");
					_errorMessages.Add(9352, "Provider Child ID missing or invalid");
					_errorMessages.Add(9353, "Information Provider Number missing or invalid");
					_errorMessages.Add(9354, "ATSI Indicator missing");
					_errorMessages.Add(9355, "Contact phone number missing or invalid");
					_errorMessages.Add(9356, "Vaccine code missing or invalid");
					_errorMessages.Add(9357, "Vaccine dose missing or invalid");
					_errorMessages.Add(9358, "Clinic Code missing or invalid");
					_errorMessages.Add(9359, "Vaccine Batch Number missing or invalid");
					_errorMessages.Add(9360, "HepB Birth Dose Flag invalid or missing");
					_errorMessages.Add(9361, "Encounter details do not contain an allowable combination of the minimum required fields");
					_errorMessages.Add(9362, "The encounter must contain at least one (1) episode");
					_errorMessages.Add(9363, "Encounter already contains equivalent antigen(s)");
					_errorMessages.Add(9364, "Patient information provided is insufficient");
					_errorMessages.Add(9365, "Referral period or referral date to must be supplied");
					_errorMessages.Add(9366, "Referral Date From must be supplied");
					_errorMessages.Add(9367, "Referral Date From is later than Referral Date To");
					_errorMessages.Add(9368, "Hep B Birth Dose Date is prior to Patient's Birth Date or prior to 1 January 1996");
					_errorMessages.Add(9369, "The patient Fund membership number must be supplied");
					_errorMessages.Add(9370, "The Fund brand Id must be supplied");
					_errorMessages.Add(9371, "OPV type must be supplied");
					_errorMessages.Add(9372, "The claim type for the claim must be supplied");
					_errorMessages.Add(9373, "Discharge date supplied therefore admission date must also be supplied");
					_errorMessages.Add(9374, "Both product name and version must be supplied");
					_errorMessages.Add(9375, "All vouchers within the claim must have the same service type code");
					_errorMessages.Add(9376, "Facility Id or Treatment Location Provider Number must be supplied");
					_errorMessages.Add(9378, "Claim Type has been identified as an Agreement, the Facility Identifier must also be supplied");
					_errorMessages.Add(9379, "Claim Type has been identified as an Agreement, Informed Financial Consent must also have been identified as being verbally given or supplied in writing for the patient or indicated as not obtained");
					_errorMessages.Add(9380, "Claim Type has been identified as a Gap Cover scheme, Informed Financial Consent must also be identified as being supplied in writing for the patient or indicated as not obtained");
					_errorMessages.Add(9381, "Claim Type has been identified as a Gap Cover Scheme, Financial Interest Disclosure must have been given");
					_errorMessages.Add(9382, "Conflicting selection criteria supplied. When TransactionId supplied no other criteria can be supplied.");
					_errorMessages.Add(9383, "If either ReceivedFromDateTime or ReceivedToDateTime set both must be set");
					_errorMessages.Add(9384, "ReceivedFromDateTime must be prior or equal to ReceivedToDateTime");
					_errorMessages.Add(9385, "RequestContentType must be supplied");
					// Codes 9382 to 9388 describe search criteria rules, including a 31-day limit
					// in 9386. The limit is not computed here; it is fixed text returned for the
					// code.
					_errorMessages.Add(9386, "Maximum request period cannot exceed 31 days");
					_errorMessages.Add(9387, "Request must specify either one or more transaction Ids or a received date time range");
					_errorMessages.Add(9388, "Request must specify one or more Transaction Ids");
					_errorMessages.Add(9389, "The account reference Id must be supplied");
					_errorMessages.Add(9390, "The Billing Agent Id must be supplied");
					_errorMessages.Add(9391, "Payer name, payment run date, payment reference, deposit amount, payee Location Id, part number and part total must be supplied");
					_errorMessages.Add(9392, "Benefit amount, Date of lodgement and Account Reference Id must be supplied for each claim");
					_errorMessages.Add(9393, "The Transaction Id must be supplied for each claim where the claim channel code is SB3 or SB4");
					_errorMessages.Add(9394, "The number of items exceeds the maximum allowable for this content type");
					_errorMessages.Add(9395, "Fund claim explanation code must be supplied as the claim has been rejected by the Fund");
					_errorMessages.Add(9396, "Incomplete data in outbound transmission");
					_errorMessages.Add(9397, "Principal Provider Number must be supplied");
					_errorMessages.Add(9398, "OEC type must be supplied");
					_errorMessages.Add(9399, "Accident indicator must be supplied");
					_errorMessages.Add(9400, "Length of stay must be supplied and cannot exceed the number of days from the date of admission to date of discharge inclusive.");
					_errorMessages.Add(9401, "Presenting Illness Code must be supplied.");
					_errorMessages.Add(9402, "Same day indicator / code must be supplied.");
					_errorMessages.Add(9403, "Admission date must be supplied");
					_errorMessages.Add(9404, "Date of admission and date of discharge must be consistent for all vouchers");
					_errorMessages.Add(9405, "FundReferenceId must be supplied");
					_errorMessages.Add(9406, "Table name, description and scale must be supplied");
					_errorMessages.Add(9407, "The financial status of the member must be supplied");
                    // From here the lines are indented with spaces rather than tabs. This does not
                    // change behaviour; each line is still a separate Add on the same dictionary.
                    _errorMessages.Add(9408, "Benefit must be supplied for each service");
                    _errorMessages.Add(9409, "Fund explanation code and explanation text must be supplied");
                    _errorMessages.Add(9410, "If service explanation code or service explanation text is supplied both must be supplied");
                    _errorMessages.Add(9411, "The compensation claim indicator must be consistent across all vouchers within the claim");
                    _errorMessages.Add(9412, "Collection date time and accession date time must be supplied for all services in the voucher where S4B3 exemption is indicated against any service in the voucher");
                    _errorMessages.Add(9413, "Collection date time must be prior to accession. Date of service must be on or after the date of accession. Collection date must be on or after date of birth and the date of the request.");
                    _errorMessages.Add(9414, "If collection date time or accession date time is present both must be present");
                    _errorMessages.Add(9415, "Date of service cannot be prior to the accident date");
                    _errorMessages.Add(9416, "The service must have been rendered in hospital where S4B3 exemption is indicated against the service");
                    _errorMessages.Add(9417, "Service must have been requested, self deemed or a request override set");
                    // The missing space after the comma in this call does not matter to the
                    // compiler; the entry loads like the others.
                    _errorMessages.Add(9418,"Payee Provider Number must be supplied");
                    _errorMessages.Add(9419, "Both the concomitant provider number and role must be set. The concomitant provider can only undertake a single role and cannot be the servicing provider.");
                    _errorMessages.Add(9420, "The Servicing provider must be the same for all vouchers within the claim");
                    _errorMessages.Add(9421, "Benefit assignment authorisation details must be supplied or are incomplete");
                    _errorMessages.Add(9422, "Clinical condition information missing or incomplete");
                    _errorMessages.Add(9423, "Clinical indicators, request/referral details and/or results and related information is missing or incomplete");
                    _errorMessages.Add(9424, "Health Care Plan details (type, issue date) incomplete");
                    _errorMessages.Add(9425, "Dates of service within the voucher must be consistent");
                    _errorMessages.Add(9426, "Check KMs.  Only one km entry permitted per voucher and the voucher must contain another item with the same Date of Service.");
                    _errorMessages.Add(9427, "Service start date must be on or after the patient's date of birth and on or before the date of service and service end date.");
                    _errorMessages.Add(9428, "The service end date must be on or after the date of service and the service start date and supplied where number of services is greater than one.");
                    _errorMessages.Add(9429, "When duplicate service override requested or  supporting details supplied both must be present");
                    _errorMessages.Add(9430, "When multiple procedure override requested or  supporting details supplied both must be present");
                    _errorMessages.Add(9431, "The original procedure date must be on or after the patient's date of birth and on or before the date of service");
                    _errorMessages.Add(9432, "Item Start Date Time must be supplied. It must be on or after the patient's Date of Birth and the Date of Service, and prior to the Item End Date Time.");
                    _errorMessages.Add(9433, "Item End Date Time must be supplied. It must be on or after the Date of Service, and after Item Start Date Time.");
                    _errorMessages.Add(9434, "Time in future. The date and time supplied must not be in the future.");
                    _errorMessages.Add(9435, "Time of service must be set against all items within the voucher if set against any item within the voucher, except where DistanceKms is set");
                    _errorMessages.Add(9436, "Anaesthetic type code must be supplied");
                    _errorMessages.Add(9437, "When AfterCareOverrideInd or AfterCareExplanationText present both must be present. Both may be present when AfterCareApportionedPercentage or AfterCareProviderNum present");
                    _errorMessages.Add(9438, "Aftercare provider number required and must not be the same as the servicing provider.");
                    _errorMessages.Add(9439, "Either the service has been flagged as having been self deemed or the reason for the service being self deemed has been supplied. If one is present both must be present.");
                    _errorMessages.Add(9440, "The appliance order date must be greater than or equal to the patient's date of birth and equal to or less than the date of service and delivery date. Supporting details must be supplied where an appliance has been ordered.");
                    _errorMessages.Add(9441, "When intensive care override requested or  supporting details supplied both must be present");
                    _errorMessages.Add(9442, "A service cannot be substituted without request details also being present");
                    _errorMessages.Add(9443, "Original procedure details (date, item number and supporting details) are missing or incomplete");
                    _errorMessages.Add(9444, "Anatomical details (region and description) are missing or incomplete");
                    _errorMessages.Add(9445, "Where item is set to KM or the distance travelled is stated, both must be present without a charge amount");
                    _errorMessages.Add(9446, "Fund Payee Id must be consistent across all vouchers.");
                    _errorMessages.Add(9447, "A Segment Identifier is missing or invalid");
                    _errorMessages.Add(9448, "A TFR segment must be supplied");
                    _errorMessages.Add(9449, "ACS segment must be supplied and can only be supplied, if any of ACD, CCG or LPD segments are also supplied");
                    _errorMessages.Add(9450, "Leave period must be supplied when the leave days indicated in the Accommodation Summary is greater than 0");
                    _errorMessages.Add(9451, "A PSG segment must be supplied");
                    _errorMessages.Add(9452, "An MSG segment must be supplied");
                    _errorMessages.Add(9453, "A DMG or PSG segment must be supplied");
                    _errorMessages.Add(9454, "A DMG segment must be supplied");
                    _errorMessages.Add(9455, "A MED segment must be supplied");
                    _errorMessages.Add(9456, "Urgency code must be supplied");
                    _errorMessages.Add(9457, "Compensation code must be supplied");
                    _errorMessages.Add(9458, "Contiguous claim code must be supplied");
                    _errorMessages.Add(9459, "Facility Type Code must be supplied");
                    _errorMessages.Add(9460, "Transaction Id of claim to be adjusted must be supplied.");
                    _errorMessages.Add(9461, "Patients’ Medical record number must be supplied");
                    _errorMessages.Add(9462, "Patient Admission Weight can only be set if the patient is less than 365 days old.");
                    _errorMessages.Add(9463, "Accommodation status must be supplied");
                    _errorMessages.Add(9464, "Facility Contract Status Code must be supplied.");
                    _errorMessages.Add(9465, "Episode Id must be supplied");
                    _errorMessages.Add(9466, "Episode Type Code must be supplied");
                    _errorMessages.Add(9467, "Patient Classification Code must be supplied");
                    _errorMessages.Add(9468, "Referral Source Code must be supplied");
                    _errorMessages.Add(9469, "Charge Raised Code must be supplied");
                    _errorMessages.Add(9470, "Service Code must be supplied");
                    _errorMessages.Add(9471, "Service Code Type Code must be supplied");
                    _errorMessages.Add(9472, "From Date is either missing or after To Date");
                    _errorMessages.Add(9473, "ANB segments must contain Baby Date of Birth, Family Name, First Name, Gender and Number.");
                    _errorMessages.Add(9474, "Transfer Code must be supplied");
                    _errorMessages.Add(9475, "Accommodation Day must be supplied");
                    _errorMessages.Add(9476, "To Date must be supplied");
                    _errorMessages.Add(9477, "Number Of Days must be supplied");
                    _errorMessages.Add(9478, "Leave Days must be supplied");
                    _errorMessages.Add(9479, "An ACD Segment must contain Bed Level Add On Indicator and Bed Level Code");
                    _errorMessages.Add(9480, "Day Rate must be supplied");
                    _errorMessages.Add(9482, "A CCG segment must contain a Critical Care Type Code and Critical Care Add On Indicator must be set.");
                    _errorMessages.Add(9483, "Service Time must be set for all PSG segments with the same Date of Service.");
                    _errorMessages.Add(9484, "A TRG segment must contain Distance Kms, Transport Hours Minutes, From Locality, To Locality, Start Time and Transport TypeCode.");
                    _errorMessages.Add(9485, "An MIG segment must contain both a Service Quantity and Service Rate.");
                    _errorMessages.Add(9486, "Principal Diagnosis must be supplied");
                    _errorMessages.Add(9487, "Ventilation Hours Minutes must be supplied");
                    // Text 9488 states limits of 49 diagnoses and 50 procedures; these numbers
                    // appear only in the sentence and are not enforced anywhere in this class.
                    _errorMessages.Add(9488, "Only 49 additional diagnoses and 50 procedures can be set within a DMG segment.");
                    _errorMessages.Add(9489, "Casemix Code Type Code must be supplied");
                    _errorMessages.Add(9490, "Issue Date must be supplied");
                    _errorMessages.Add(9491, "Certificate Type Code must be supplied");
                    _errorMessages.Add(9492, "Text must be supplied");
                    _errorMessages.Add(9493, "Either CertifyingProviderNum or CertifyingProviderName must be supplied");
                    _errorMessages.Add(9494, "Admission time must be supplied.");
                    _errorMessages.Add(9495, "Previous Transaction Id and Previous Account Reference cannot be set when Claim Channel Code is SB3 or SB4.");
                    _errorMessages.Add(9496, "Benefit Amount cannot be negative when Claim Channel Code is SB3 or SB4.");
                    _errorMessages.Add(9497, "Either Presenting Illness Item Number or Presenting Illness Code must be set, but not both.");
                    _errorMessages.Add(9498, "Cannot submit fully paid accounts for this claim type.");
                    _errorMessages.Add(9499, "Service Quantity must be supplied.");
                    // The text of 9500 differs from 9462 only by a missing space before "days".
                    // They are distinct keys, so both load, and each code gets its own version of
                    // the sentence.
                    _errorMessages.Add(9500, "Patient Admission Weight can only be set if the patient is less than 365days old.");
                    // Codes 9501 to 9504 report that reports or rows are available, not errors.
                    // They share this table with failure codes, so a caller that needs to tell
                    // them apart has to go by the number.
                    _errorMessages.Add(9501, "A submission response report is available");
                    _errorMessages.Add(9502, "Multiple reports are included in the response");
                    _errorMessages.Add(9503, "More reports meeting the criteria are available for retrieval");
                    _errorMessages.Add(9504, "More rows for this report are available for retrieval");
                    // The 96xx and 97xx bands hold assessment and eligibility outcomes.
                    // GetMedicareStatusCodeDetails("9617") misses the reason table, finds this
                    // table's entry and returns "9617 - The referral has expired".
                    _errorMessages.Add(9601, "Claim successfully transmitted and pended for further assessment by a Customer Support Officer. Claimant will be advised of outcome by mail.");
                    _errorMessages.Add(9602, "This claim cannot be lodged through this channel.\u00A0 Please submit the claim via an alternative Medicare claiming channel.");
                    _errorMessages.Add(9603, "Check location. The location entered for the address is invalid.");
                    _errorMessages.Add(9604, "Check bank account name. The name supplied is not a valid account name.");
                    _errorMessages.Add(9605, "Another Medicare Card may have been issued to the patient or the details you entered do not match those held by Medicare. Please update your records and resubmit the claim.");
                    _errorMessages.Add(9606, "Another Medicare Card may have been issued to the claimant or the details you entered do not match those held by Medicare. Please update your records and resubmit the claim.");
                    _errorMessages.Add(9607, "This item is only claimable via Bulk Bill");
                    _errorMessages.Add(9608, "The service requires confirmation that an operative procedure from groups 03 - 09 has been performed subsequent to the attendance.");
                    _errorMessages.Add(9609, "Time (duration) required for the item");
                    _errorMessages.Add(9610, "Equipment number required");
                    _errorMessages.Add(9611, "Check item. The item claimed is either unknown or invalid at the date of service. Eg Misc, incorrect alpha included");
                    _errorMessages.Add(9612, "This service is normally only performed in a hospital");
                    _errorMessages.Add(9613, "This service cannot be performed in hospital");
                    _errorMessages.Add(9614, "Check bank account number");
                    _errorMessages.Add(9615, "An error has been detected with the address");
                    _errorMessages.Add(9616, "The BSB supplied is invalid, unknown or cannot be used for Medicare payments");
                    _errorMessages.Add(9617, "The referral has expired");
                    _errorMessages.Add(9618, "Either an amount has not been entered in the charge field or an invalid amount has been entered.");
                    _errorMessages.Add(9619, "Check postcode and locality. This is not a recognised combination OR a PO Box type locality has been entered.");
                    _errorMessages.Add(9620, "The radiotherapy service performed is not payable using the equipment number");
                    _errorMessages.Add(9621, "The pathology, diagnostic imaging or specialist service cannot be self determined or the Practitioner cannot self deem");
                    _errorMessages.Add(9622, "The attendance item must contain the number of patients seen");
                    _errorMessages.Add(9623, "Payee Provider cannot be used with an assistant surgeon item (51300 or 51303) or an assistant anaesthetist item (17500)");
                    _errorMessages.Add(9624, "A subsequent consultation has been keyed and the date of service is after the referral expiry date");
                    _errorMessages.Add(9625, "Claimant address needs to be updated with Medicare,  Issue account/receipt for the claimant to submit via an alternative Medicare claiming channel.");
                    _errorMessages.Add(9626, "The patient is or was covered under the Reciprocal Health Care Agreement");
                    _errorMessages.Add(9627, "Check date of service");
                    _errorMessages.Add(9628, "Referral or request required");
                    _errorMessages.Add(9629, "Check item and patient");
                    _errorMessages.Add(9630, "Please check the request or referral details");
                    _errorMessages.Add(9631, "Check if service self deemed");
                    // Several texts in this band tell the caller to resubmit with a different
                    // indicator or via another channel. The class makes no such decision; it only
                    // supplies the wording for the code.
                    _errorMessages.Add(9632, "Duplicate of service already paid.  If not duplicate resubmit with appropriate indication.");
                    _errorMessages.Add(9633, "A new Medicare card has been issued. Please update your records and ask the patient to use the new card number for any future claims.");
                    _errorMessages.Add(9634, "A new Medicare card has been issued. Please update your records and ask the claimant to use the new card number for any future claims.");
                    _errorMessages.Add(9635, "Check Servicing Provider.  May not be able to provide the service for this item at date of service");
                    _errorMessages.Add(9636, "Check Payee Provider");
                    _errorMessages.Add(9637, "More information is required. Service text or other information is required to support this service.");
                    _errorMessages.Add(9638, "Claimant details required. Patient or quoted claimant is a minor.");
                    _errorMessages.Add(9639, "PO Boxes are not an acceptable address type for this claiming method.");
                    _errorMessages.Add(9640, "The benefit assessed for this claim exceeds the review threshold. While no assessing errors have been detected, the claim needs to be reviewed by a Medicare operator.");
                    _errorMessages.Add(9641, "A restrictive condition exists");
                    _errorMessages.Add(9642, "DVA Pathology not supported in this release.");
                    _errorMessages.Add(9643, "Check claimant name");
                    _errorMessages.Add(9644, "Mix of in hospital and out of hospital services are not permitted");
                    _errorMessages.Add(9645, "The claim identified for deletion has a status other than Paid Same Day");
                    _errorMessages.Add(9646, "The claim could not be located by Medicare.");
                    _errorMessages.Add(9647, "The claim has already been deleted by Medicare.");
                    _errorMessages.Add(9648, "The Reason Code for requesting Same Day Delete is missing or invalid");
                    _errorMessages.Add(9649, "Patient's eligibility cannot be determined");
                    _errorMessages.Add(9650, "The card number and/or  patient details submitted did not match Medicare checks. Please verify the details and resubmit with additional information if available.");
                    _errorMessages.Add(9651, "The transmission Id supplied is not valid");
                    _errorMessages.Add(9652, "Enter either all address details or no address details for the claimant");
                    _errorMessages.Add(9653, "Multiple claims have been identified at the Medicare Central Site matching this deletion request. Please contact the Medicare eBusiness Service Centre to delete the correct claim.");
                    _errorMessages.Add(9654, "Mixed LSPNs within a voucher are not allowed");
                    _errorMessages.Add(9655, "An LSPN is required");
                    _errorMessages.Add(9656, "LSPN invalid");
                    _errorMessages.Add(9657, "LSPN not recognised");
                    _errorMessages.Add(9658, "LSPN not valid at date of service");
                    _errorMessages.Add(9659, "SCP Invalid");
                    _errorMessages.Add(9660, "This item cannot be used as a substituted service");
                    _errorMessages.Add(9661, "This provider cannot substitute services");
                    _errorMessages.Add(9662, "Provider must contact Fund");
                    _errorMessages.Add(9663, "Check Fund and Membership Card details");
                    // Long guidance texts such as 9664 are returned in full. Nothing in the
                    // helpers shortens a message, so display code must be ready for strings of
                    // this length.
                    _errorMessages.Add(9664, "Check Patient details. If correct, check Fund and Membership Card. If correct, the name known to the Fund may differ from that held by Medicare OR Patient Unique Identifier has not been supplied (if applicable to Fund).");
                    _errorMessages.Add(9665, "Cannot uniquely identify the Patient from the information supplied.");
                    _errorMessages.Add(9666, "Patient must contact Fund");
                    _errorMessages.Add(9667, "Health Fund Membership cover suspended or cancelled");
                    _errorMessages.Add(9668, "Medical claims are not covered for this patient. Patient must contact Fund");
                    _errorMessages.Add(9669, "Patient is ceased or pending cessation");
                    _errorMessages.Add(9670, "Claim type identified cannot be submitted through this channel at this time. Please submit claim through another channel.");
                    _errorMessages.Add(9671, "The Health Fund identified does not currently accept transmissions through this channel");
                    _errorMessages.Add(9672, "Your Fund information is out of date. Please update your Fund list and resubmit.");
                    _errorMessages.Add(9673, "Fund registration record is incomplete or needs correction. Please contact the Medicare eBusiness Service Centre for assistance.");
                    _errorMessages.Add(9674, "Fund patient validation not undertaken as the Medicare validation was unsuccessful");
                    _errorMessages.Add(9675, "Current Medicare card has expired. Patient must contact Medicare as claims using this Medicare card may be rejected.");
                    _errorMessages.Add(9676, "The equipment required for this service is not registered for the LSPN provided");
                    _errorMessages.Add(9677, "The equipment used for this service has exceeded the required equipment age");
                    _errorMessages.Add(9678, "The service is not payable as an appropriate associated service is not present");
                    _errorMessages.Add(9679, "The content type specified does not match the actual type of the specified Transaction Id");
                    _errorMessages.Add(9680, "Claim assessment code is invalid for this claim");
                    _errorMessages.Add(9681, "Provider not in eligible area (incorrect RRMA, SSD or State)");
                    _errorMessages.Add(9682, "Medicare cannot assess the request due to a system limitation.  Please contact the Medicare eBusiness service centre to discuss.");
                    _errorMessages.Add(9683, "Medicare cannot assess this request due to a system limitation. Please check patient details and then contact the Medicare eBusiness Service Centre should assistance be required.");
                    _errorMessages.Add(9684, "The unique patient identifier supplied was not valid for this membership. Check the patients fund membership card for the correct patient identifier.");
                    _errorMessages.Add(9685, "A concessional entitlement has not been found for this patient");
                    _errorMessages.Add(9686, "Baby not known at Fund.");
                    _errorMessages.Add(9687, "EFT details are not registered at this fund for this provider or Facility. Fund must be contacted before further claims are submitted.");
                    _errorMessages.Add(9688, "An Admission / Discharge Date can only be supplied for services flagged as being performed in a Hospital.");
                    _errorMessages.Add(9689, "Services relating to the specified Service Type Code can only be submitted for a single patient per claim / request.");
                    _errorMessages.Add(9690, "Only Medicare can handle MBS items and Medicare can only handle MBS items.");
                    _errorMessages.Add(9691, "Only the Fund Assessment Code should be returned when the assessment is flagged as Complete.");
                    _errorMessages.Add(9692, "An Item Number must be supplied for every MBS service.");
                    // Code 9693 is absent, and so is 9697 further down; both resolve to the bare
                    // code.
                    _errorMessages.Add(9694, "The referral period type must be identified.");
                    _errorMessages.Add(9695, "Fund does not perform OEC with prosthetics or miscellaneous items at this time.");
                    _errorMessages.Add(9696, "For IMC, set both ClaimId and ClaimChannelCde. For IHC or OVS, set neither.");
                    _errorMessages.Add(9698, "Service is possible aftercare, check the account and resubmit with a valid indicator if not normal aftercare");
                    _errorMessages.Add(9699, "Item not covered for this patient at this date of service");
                    _errorMessages.Add(9700, "An incorrect item number appears to have been used/amount claimed does not match item number");
                    _errorMessages.Add(9701, "The maximum number of services for this item have been paid, if this service is not a duplicate please resend with correct item numbers as per MBS");
                    _errorMessages.Add(9702, "A base item has not been entered or should be entered first.  Please re-submit claim with correct sequence.");
                    _errorMessages.Add(9703, "Item number used can not be claimed for this Provider. Check details of service and re-submit with appropriate item.");
                    _errorMessages.Add(9704, "This service appears to have been previously claimed.  Please contact Medicare if you wish to discuss.");
                    // Text 9705 is one of the longest in the table and ends with the word
                    // "reasons" without a full stop; the helpers still return it whole, since
                    // TrimEnd removes only hyphens and spaces.
                    _errorMessages.Add(9705, "In some instances where two or more services are performed together, they are claimable under one item number. Please check the MBS for correct item and re-submit. If exceptional circumstances exist, please issue account/receipt notating reasons");
                    _errorMessages.Add(9706, "This item requires a specific notation of the relevant condition.  Please check the MBS and resubmit via an alternative Medicare claiming channel.");
                    _errorMessages.Add(9707, "This claim needs to be referred to a Medicare Customer Services Officer for further assessment. Please issue claimant with an account/receipt to claim via an alternative Medicare claiming channel.");
                    _errorMessages.Add(9708, "Equipment number entered does not appear to be registered with Medicare, correct details and re-submit or contact Medicare.");
                    _errorMessages.Add(9709, "An age restriction applies to this item.  Please check the MBS to verify item specifics.");
                    _errorMessages.Add(9710, "This item number has specific restrictions that cannot be overridden. Benefit not payable for this service.");
                    _errorMessages.Add(9711, "This claim requires further assessment by a Medicare Customer Services Officer.  Please issue claimant with an account/receipt to claim via an alternative Medicare claiming channel.");
                    _errorMessages.Add(9712, "The item number claimed and an override code used cannot be used together.  Please resubmit the claim or contact Medicare for assistance.");
					// Numbering jumps from 9712 to 9723; the codes between have no entries. The
					// entries from here on are indented with tabs again, which has no effect.
					_errorMessages.Add(9723, "ToothNum is an invalid value.");
					_errorMessages.Add(9725, "UpperLowerJaw is an invalid value.");
					_errorMessages.Add(9728, "NumberofTeeth is an invalid value.");
					_errorMessages.Add(9742, "SecondDeviceIdentifier is an invalid value.");
					_errorMessages.Add(9743, "SecondDeviceIdentifier is missing.");
					_errorMessages.Add(9744, "OpticalScript is an invalid value.");
					_errorMessages.Add(9745, "OpticalScript is missing");
					_errorMessages.Add(9754, "ReferralPeriodTypeCde is inconsistent with the ServiceTypeCde and or/other data elements set.");
					_errorMessages.Add(9755, "AdmissionDate must be greater than or equal to the PatientDateOfBirth.");
					_errorMessages.Add(9756, "DischargeDate must be greater than or equal to the AdmissionDate.");
					_errorMessages.Add(9757, "AdmissionDate not set.");
					_errorMessages.Add(9759, "TimeDuration is missing.");
					_errorMessages.Add(9761, "TimeDuration is an invalid value.");
					_errorMessages.Add(9762, "AdmissionDate must be a valid date.");
					_errorMessages.Add(9763, "DischargeDate must be a valid date.");
					_errorMessages.Add(9764, "DischargeDate must be greater than or equal to the PatientDateOfBirth.");
					_errorMessages.Add(9765, "Site Not Accredited for this service");
					_errorMessages.Add(9766, "TimeOfService must be set if either DuplicateServiceOverrideInd and / or MultipleProcedureOverrideInd and / or Rule3ExemptInd are set to Y.");
					_errorMessages.Add(9767, "Claim Certified date is an invalid value.");
					_errorMessages.Add(9769, "VoucherId is missing.");
					_errorMessages.Add(9770, "PatientSecondInitial is an invalid value");
					_errorMessages.Add(9771, "ChargeAmount cannot be set where ServiceTypeCde = F.");
					_errorMessages.Add(9772, "ReferralOverrideTypeCde cannot be present where ServiceTypeCde is set to F or K.");
					_errorMessages.Add(9773, "ChargeAmount cannot be claimed for item number OT80.");
					_errorMessages.Add(9774, "Item number OT80 cannot be claim if the distance travelled is less than 50km radius from their normal place of business.");
					_errorMessages.Add(9775, "The Transaction Id is invalid.");
					// Text 9776 states a limit of 500 transactions. The limit is not checked by
					// this class; it is only the text for the code.
					_errorMessages.Add(9776, "Maximum number of Transactions cannot exceed 500.");
					_errorMessages.Add(9777, "A duplicate Transaction Id. has been received.");
					_errorMessages.Add(9778, "ReferringProviderNum and ReferralIssueDate must both be set when ServiceTypeCde is set to F (Community Nursing) or K (Clinical Psych)");
					_errorMessages.Add(9780, "Assessment Data fields supplied in error");
					// Code 9999 is the highest key in the table. Codes 9780 to 9998 that have no
					// entry do not fall back to this generic text; any missing key resolves to the
					// bare code.
					_errorMessages.Add(9999, "An indeterminate error has been detected");


				}
				// Returns the shared instance whether it was just filled or built on an earlier
				// read. Callers get the live dictionary, not a copy.
				return _errorMessages;
			}
		}

		/// <summary>
		/// Backing field for MedicareReasonCodes; null until the first read of that property, which
		/// is the only place it is assigned.
		/// </summary>
		private static Dictionary<int, string> _medicareReasonCodes;
		/// <summary>
		/// Builds the assessment reason-code table on first access and returns the same instance
		/// after that. Keys run from 101 to 732. Only GetMedicareStatusCodeDetails consults this
		/// table, and it does so before falling back to ErrorMessages.
		/// </summary>
		public static Dictionary<int, string> MedicareReasonCodes {
			get {
				// A null field triggers the one-time fill; once set, later reads skip straight to
				// the return.
				if (_medicareReasonCodes == null) {
					// As with the other tables, the field is assigned before the entries are
					// added, so a repeated key would throw from Add part way and leave later reads
					// with a partly filled table. The keys here must stay unique.
					_medicareReasonCodes = new Dictionary<int, string>();
					/*
					 * Medicare reason codes
					 */
					_medicareReasonCodes.Add(101, "More details of service required to assess benefit");
					// Worked example: GetMedicareStatusCodeDetails("102") parses 102, finds this
					// entry, and returns "102 - No amount charged is shown on account/receipt".
					// Because ErrorMessages has no key between 1 and 1000, the fallback never
					// competes with these codes.
					_medicareReasonCodes.Add(102, "No amount charged is shown on account/receipt");
					_medicareReasonCodes.Add(103, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(104, "Balance of benefit due to claimant");
					_medicareReasonCodes.Add(105, "Benefit paid to provider as requested");
					_medicareReasonCodes.Add(106, "Servicing provider unable to be identified");
					_medicareReasonCodes.Add(107, "Benefit paid on item number other than that claimed");
					_medicareReasonCodes.Add(108, "Benefit is not payable for the service claimed");
					_medicareReasonCodes.Add(111, "No benefit payable - claims/s over 2 years old");
					// Codes in this table are not contiguous; for example 109, 110, 112 and 114
					// are absent. Such a code misses here, also misses ErrorMessages, and
					// GetMedicareStatusCodeDetails("109") returns just "109".
					_medicareReasonCodes.Add(113, "Total charge shown on account apportioned over all items");
					_medicareReasonCodes.Add(115, "Benefit recommended for this item");
					_medicareReasonCodes.Add(117, "Benefit not recommended for this item");
					_medicareReasonCodes.Add(120, "Age restriction applies to this item");
					_medicareReasonCodes.Add(122, "Associated referral/request line not required");
					_medicareReasonCodes.Add(123, "Benefit paid on radiology item other than service claimed");
					_medicareReasonCodes.Add(124, "Item is restricted to persons of opposite sex to patient");
					_medicareReasonCodes.Add(125, "Not payable without associated operation/anaesthetic item");
					_medicareReasonCodes.Add(126, "Service is not payable without radiology service");
					_medicareReasonCodes.Add(127, "Maximum number of additional fields already paid");
					_medicareReasonCodes.Add(128, "Benefit paid on associated fracture/amputation item");
					_medicareReasonCodes.Add(129, "Service is not payable without the base item/s");
					// Codes 103, 130, 142, 155, 166, 194, 195, 234, 236 and 237 all share the same
					// text. That is allowed because the keys differ; the returned strings still
					// differ by their code prefix, such as "130 - Letter of explanation is being
					// sent separately".
					_medicareReasonCodes.Add(130, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(131, "Date of service not supplied/invalid");
					_medicareReasonCodes.Add(134, "Single course of treatment paid as subsequent attendance");
					_medicareReasonCodes.Add(135, "Provider not a consultant physician - specialist rate paid");
					_medicareReasonCodes.Add(136, "Referral details not supplied- paid at g.p. rate");
					_medicareReasonCodes.Add(137, "Details of requesting provider not shown on account/receipt");
					_medicareReasonCodes.Add(138, "Benefit only payable when self-determined/deemed necessary");
					_medicareReasonCodes.Add(139, "Approved pathologist should not use this item number");
					_medicareReasonCodes.Add(140, "Non-specialist provider");
					_medicareReasonCodes.Add(141, "No benefit payable for services performed by this provider");
					_medicareReasonCodes.Add(142, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(144, "Claim benefit not paid - further assessment required");
					_medicareReasonCodes.Add(150, "Member has not supplied details to permit claim payment");
					_medicareReasonCodes.Add(151, "Associated service already paid-adjustment being processed");
					_medicareReasonCodes.Add(154, "Diagnostic imaging multiple service rule applied to service");
					_medicareReasonCodes.Add(155, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(157, "Service possibly aftercare - refer to provider");
					_medicareReasonCodes.Add(158, "Benefit paid on associated abandoned surgery/anae item");
					_medicareReasonCodes.Add(159, "Item associated with other service on which benefit payable");
					_medicareReasonCodes.Add(160, "Maximum number of services for this item already paid");
					_medicareReasonCodes.Add(161, "Adjustment to benefit previously paid");
					_medicareReasonCodes.Add(162, "Benefit has been previously paid for this service");
					_medicareReasonCodes.Add(163, "Surgical/anaesthetic item/s already paid for this date");
					_medicareReasonCodes.Add(164, "Assistant surgeon benefit not payable");
					_medicareReasonCodes.Add(166, "Letter of explanation is being sent separately");
					// Code 168 has the same text as 125. Only repeated keys matter to Add;
					// repeated texts load without trouble.
					_medicareReasonCodes.Add(168, "Not payable without associated operation/anaesthetic item");
					_medicareReasonCodes.Add(169, "Operation/anaesthetic item not claimed");
					_medicareReasonCodes.Add(170, "Assistant anaesthetic benefit not payable");
					_medicareReasonCodes.Add(171, "Benefit not payable - provider may only act in one capacity");
					_medicareReasonCodes.Add(173, "Patient episode coning - maximum number of services paid");
					_medicareReasonCodes.Add(174, "Patient episode coning adjustment");
					_medicareReasonCodes.Add(175, "Benefit paid on associated foetal intervention item");
					_medicareReasonCodes.Add(176, "Pay each foetal intervention item as a separate item");
					_medicareReasonCodes.Add(177, "Foetal intervention item paid using derived fee item");
					_medicareReasonCodes.Add(179, "Benefit not payable - associated service already paid");
					_medicareReasonCodes.Add(184, "Benefit paid for additional time item using a derived fee");
					_medicareReasonCodes.Add(194, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(195, "Letter of explanation is being sent separately");
					// The reason codes jump from 195 to 206; codes in that gap resolve to the bare
					// code in the Medicare helper.
					_medicareReasonCodes.Add(206, "Item number does not attract a benefit at date of service");
					_medicareReasonCodes.Add(208, "Cardnumber used has expired");
					_medicareReasonCodes.Add(209, "Claimants name stated is different to that on cardnumber");
					_medicareReasonCodes.Add(211, "Patient not covered by this cardnumber at date of service");
					_medicareReasonCodes.Add(212, "Date of service used is in the future");
					_medicareReasonCodes.Add(214, "Claim form not complete");
					_medicareReasonCodes.Add(215, "Service claimed prior 1 february 1984");
					_medicareReasonCodes.Add(217, "Patient cannot be identified from information supplied");
					_medicareReasonCodes.Add(222, "Benefit paid on associated anaesthetic item");
					_medicareReasonCodes.Add(223, "Service not payable - specified item not claimed or present");
					_medicareReasonCodes.Add(225, "Patient contribution substantiated-additional benefit paid");
					_medicareReasonCodes.Add(226, "Date of service is prior to patients date of birth");
					_medicareReasonCodes.Add(227, "Date of service prior to date eligible for medicare benefit");
					_medicareReasonCodes.Add(228, "Date of service after benefit period for overseas visitor");
					_medicareReasonCodes.Add(229, "Benefit paid at 100% of schedule fee");
					// Texts such as 229 and 230 quote percentages. They are plain text; no amount
					// is calculated from them anywhere in this class.
					_medicareReasonCodes.Add(230, "Combination of 85% and 100% of schedule fee paid");
					_medicareReasonCodes.Add(232, "Service claimed not covered by medicare");
					_medicareReasonCodes.Add(233, "Provider not entitled to medicare benefit at date of service");
					_medicareReasonCodes.Add(234, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(236, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(237, "Letter of explanation is being sent separately");
					_medicareReasonCodes.Add(238, "Not paid because all associated services rejected");
					_medicareReasonCodes.Add(240, "Gap adjustment to benefit previously paid");
					_medicareReasonCodes.Add(241, "Total charge and benefit for multiple procedure");
					_medicareReasonCodes.Add(242, "Service is part of a multiple procedure");
					_medicareReasonCodes.Add(243, "Apportioned charge and total benefit for multiple procedure");
					_medicareReasonCodes.Add(244, "Benefit not paid - service line in error");
					_medicareReasonCodes.Add(245, "Benefit paid on service other than that claimed");
					// Code 246 has the same text as 217, and 429 further down has almost the same
					// wording. Each is its own key, so the Medicare helper returns the matching
					// code number as the prefix.
					_medicareReasonCodes.Add(246, "Patient cannot be identified from information supplied");
					_medicareReasonCodes.Add(250, "Explanation/voucher will be forwarded separately");
					_medicareReasonCodes.Add(251, "Details of requesting provider not supplied");
					_medicareReasonCodes.Add(252, "Service possibly aftercare");
					_medicareReasonCodes.Add(253, "Radiotherapy assessed with other item number on statement");
					_medicareReasonCodes.Add(254, "Assessment incomplete - further advice will follow");
					_medicareReasonCodes.Add(255, "Benefit assigned has been increased");
					_medicareReasonCodes.Add(256, "Benefit not payable on this service for a hospital patient");
					_medicareReasonCodes.Add(260, "Benefit assessed with associated item on statement");
					_medicareReasonCodes.Add(261, "Associated surgical items/anaesthetic time not supplied");
					_medicareReasonCodes.Add(262, "Insufficient prolonged anaesthetic time - service not paid");
					_medicareReasonCodes.Add(264, "Benefit not payable - compensation/damages service");
					_medicareReasonCodes.Add(265, "Service not covered by reciprocal health care agreement");
					_medicareReasonCodes.Add(267, "Service not payable - associated service not present");
					_medicareReasonCodes.Add(271, "Not payable without associated ophthalmological item");
					_medicareReasonCodes.Add(272, "Benefit paid on associated ophthalmological item");
					_medicareReasonCodes.Add(274, "Provisional payment");
					_medicareReasonCodes.Add(280, "Cannot identify service. resubmit with correct mbs item");
					_medicareReasonCodes.Add(282, "Date of service outside of referral/request period");
					// The reason codes jump from 282 to 306. GetMedicareStatusCodeDetails("300")
					// misses this table and ErrorMessages alike and returns "300".
					_medicareReasonCodes.Add(306, "Card# not valid at date of service-future claims may reject");
					_medicareReasonCodes.Add(307, "Claim not paid - cardnumber not valid for date of service");
					_medicareReasonCodes.Add(308, "Ivf service - conditions not met - no benefit payable");
					_medicareReasonCodes.Add(316, "Benefit not payable - item cannot be self-determined");
					_medicareReasonCodes.Add(317, "Benefit not payable - additional item to those requested");
					_medicareReasonCodes.Add(320, "Quoted medicare cardnumber is incorrect");
					_medicareReasonCodes.Add(322, "Provider not approved for this medicare pathology benefit");
					_medicareReasonCodes.Add(325, "Laboratory not accredited for benefits for this service");
					_medicareReasonCodes.Add(326, "Laboratory not accredited for benefits at date of service");
					_medicareReasonCodes.Add(328, "Benefit paid on associated tomography item");
					_medicareReasonCodes.Add(329, "Not payable without associated tomography item");
					_medicareReasonCodes.Add(331, "Benefit not payable - h.i. act sect 20(a)(1)");
					_medicareReasonCodes.Add(332, "Category 5 lab - benefit not payable for requested service");
					_medicareReasonCodes.Add(333, "Provider must claim time-based items");
					_medicareReasonCodes.Add(334, "Benefit not payable-associated pathology must be inpatient");
					_medicareReasonCodes.Add(335, "Service is not payable without nuclear medicine service");
					_medicareReasonCodes.Add(336, "Benefit paid on nuclear medicine item other than one claimed");
					_medicareReasonCodes.Add(337, "Provider must claim content-based items");
					_medicareReasonCodes.Add(338, "Provider not registered to claim benefit at date of service");
					_medicareReasonCodes.Add(339, "Benefit paid at the concession rate");
					_medicareReasonCodes.Add(340, "Refund of co-payment amount");
					_medicareReasonCodes.Add(341, "No referral details - details required for future claims");
					_medicareReasonCodes.Add(342, "Referral expired - paid at unreferred (gp) rate");
					_medicareReasonCodes.Add(343, "Cardnumber quoted on claim form has been cancelled");
					_medicareReasonCodes.Add(344, "Concession number invalid - benefit paid at general rate");
					_medicareReasonCodes.Add(345, "No safty net entitlement - benefit paid at general rate");
					// The text of 346 includes a currency amount. The helpers treat it as plain
					// text and do no currency formatting.
					_medicareReasonCodes.Add(346, "Co-payment not made - $2.50 credited to threshold");
					_medicareReasonCodes.Add(347, "Safety net threshold reached - benefit increased");
					_medicareReasonCodes.Add(348, "Overpayment of claim - invalid concession number");
					_medicareReasonCodes.Add(349, "Replacement for requested eft payment rejected by bank");
					_medicareReasonCodes.Add(350, "Hospital referral - paid at specialist/consultant rate");
					_medicareReasonCodes.Add(351, "Benefit not payable - lcc number incorrect or not supplied");
					_medicareReasonCodes.Add(352, "Service date outside lcc registration dates");
					_medicareReasonCodes.Add(353, "Pathology items not present - no benefit payable");
					_medicareReasonCodes.Add(356, "Documentation required to process service");
					_medicareReasonCodes.Add(358, "Documentation not received - unable to process service");
					_medicareReasonCodes.Add(359, "Documentation not received - unable to process claim");
					_medicareReasonCodes.Add(360, "No benefit payable when requested by this provider");
					_medicareReasonCodes.Add(361, "Di exemption/items not approved");
					_medicareReasonCodes.Add(364, "Items claimed must be as a combination item");
					_medicareReasonCodes.Add(367, "Service associated with mbac item in a multiple procedure");
					// Code 370 has the same text as 107. Both keys load, and each lookup returns
					// its own code as the prefix.
					_medicareReasonCodes.Add(370, "Benefit paid on item number other than that claimed");
					_medicareReasonCodes.Add(371, "Future claims quoting old style card no. will be rejected");
					_medicareReasonCodes.Add(372, "Old style card number quoted - benefit not payable");
					_medicareReasonCodes.Add(373, "Expired card - benefit not payable");
					_medicareReasonCodes.Add(374, "Old card issue used - benefit not payable - also refer @");
					_medicareReasonCodes.Add(375, "Service being processed manually");
					_medicareReasonCodes.Add(377, "Number of patients seen not indicated");
					_medicareReasonCodes.Add(378, "Provider cannot refer/request service at date of request");
					_medicareReasonCodes.Add(390, "Documentation not received");
					_medicareReasonCodes.Add(391, "Service provider on db1 differs from transmitted data");
					_medicareReasonCodes.Add(392, "Benefit amount changed");
					_medicareReasonCodes.Add(393, "No benefit payable - baby not an admitted inpatient");
					_medicareReasonCodes.Add(395, "Tac medical excess");
					_medicareReasonCodes.Add(400, "Equipment number missing or invalid");
					_medicareReasonCodes.Add(401, "Benefit not payable - charge amount missing or invalid");
					_medicareReasonCodes.Add(402, "Benefit not payable- number of patients attended required");
					_medicareReasonCodes.Add(403, "Subsequent consultation - referral details required");
					_medicareReasonCodes.Add(404, "Benefit not payable - referral/request details required");
					_medicareReasonCodes.Add(405, "Equipment number invalid for servicing provider");
					_medicareReasonCodes.Add(406, "Supporting text required to assess claim");
					_medicareReasonCodes.Add(407, "Benefit not payable - overseas student");
					_medicareReasonCodes.Add(408, "Date of service prior to 29 may 1995");
					_medicareReasonCodes.Add(409, "Cardnumber for this enrolment needs to be verified");
					_medicareReasonCodes.Add(410, "Age restriction applies for this item - verify details");
					_medicareReasonCodes.Add(411, "Mbac determination/precedent number not supplied or invalid");
					_medicareReasonCodes.Add(412, "Benefit not payable - provider unable to claim this service");
					_medicareReasonCodes.Add(413, "Benefit not payable - date of serv prior to date of request");
					_medicareReasonCodes.Add(414, "Provider practice location is closed at date of service");
					_medicareReasonCodes.Add(415, "Referral details same as rendering provider - self-deemed?");
					_medicareReasonCodes.Add(416, "Services form a composite item - composite item required");
					_medicareReasonCodes.Add(417, "Referral needed - if no referral, nr item to be transmitted");
					_medicareReasonCodes.Add(418, "Item cannot be claimed more than once in one attendance");
					_medicareReasonCodes.Add(419, "Benefit already paid on item - verify if multiple pregnancy");
					_medicareReasonCodes.Add(420, "Operation/s schedule fee does not meet item description");
					_medicareReasonCodes.Add(421, "Wrong assistant item used for the operation/s performed");
					_medicareReasonCodes.Add(422, "Benefit paid has been reduced (benefit = charge)");
					_medicareReasonCodes.Add(423, "Optical condition not specified - no benefit payable");
					_medicareReasonCodes.Add(424, "More information required - which eye was treated");
					_medicareReasonCodes.Add(425, "Benefit not payable - individual charges required");
					_medicareReasonCodes.Add(426, "Indicate whether new treatment or continuing management");
					_medicareReasonCodes.Add(427, "Compensation related services - please forward documents");
					_medicareReasonCodes.Add(428, "Date of service over 2 years - late lodgement form required");
					_medicareReasonCodes.Add(429, "Patient cannot be identified from the information supplied");
					_medicareReasonCodes.Add(430, "Conflicting referral details - please clarify");
					_medicareReasonCodes.Add(431, "Initial consultation previously paid - query subsequent con");
					_medicareReasonCodes.Add(432, "Not multi-op - more information required to pay benefit");
					_medicareReasonCodes.Add(433, "Associated referral/request line not required");
					_medicareReasonCodes.Add(434, "Expired or invalid card.  benefit not payable");
					_medicareReasonCodes.Add(435, "Service for nursing home care recipient - benefit not paid");
					_medicareReasonCodes.Add(436, "Cannot claim out of hospital service through simplified bill");
					_medicareReasonCodes.Add(437, "Card details invalid.a new medicare number has been issued");
					_medicareReasonCodes.Add(438, "Consultation and DI item/ s not payable on same day");
					_medicareReasonCodes.Add(449, "Held eft payment reprocessed -incorrect claimant selected");
					_medicareReasonCodes.Add(450, "Eft details invalid - cheque issued for benefit");
					_medicareReasonCodes.Add(451, "Service provided in an ineligible location");
					_medicareReasonCodes.Add(452, "Resubmit claim for this service - image not claim related");
					_medicareReasonCodes.Add(453, "Resubmit claim for service - claim details do not match image");
					_medicareReasonCodes.Add(454, "Resubmit claim for service - some details not shown on image");
					_medicareReasonCodes.Add(455, "Resubmit claim for this service - include account and receipt");
					_medicareReasonCodes.Add(458, "No action required - benefit paid on adjusted claim");
					_medicareReasonCodes.Add(461, "Adjustment to benefit previously paid");
					_medicareReasonCodes.Add(475, "Patient/service details invalid or missing");
					// Codes from 500 continue without overlap with ErrorMessages. Since the
					// Medicare helper tries this table first, any key added here that also existed
					// in ErrorMessages would hide the ErrorMessages text for that code in this
					// helper.
					_medicareReasonCodes.Add(500, "Rejected in association with another item in this claim");
					_medicareReasonCodes.Add(501, "Group attendance or item format invalid");
					_medicareReasonCodes.Add(502, "Patient is not eligible to claim benefit for this item");
					_medicareReasonCodes.Add(503, "Referral date format is invalid");
					_medicareReasonCodes.Add(504, "Charge amount missing/invalid - no benefit payable");
					_medicareReasonCodes.Add(505, "More information required. evidence of condition");
					_medicareReasonCodes.Add(506, "Consultation not payable on same day as surgical procedure");
					_medicareReasonCodes.Add(507, "Site not accredited for this service");
					_medicareReasonCodes.Add(509, "Service paid as item 2712/2719");
					_medicareReasonCodes.Add(510, "Service paid as item 52-96/or similar item");
					_medicareReasonCodes.Add(511, "Emsn threshold reached - cap applied to benefit");
					_medicareReasonCodes.Add(512, "Multiple musculoskeletal mri service rule applied");
					_medicareReasonCodes.Add(513, "Multiple musculoskeletal mri and di services rules applied");
					_medicareReasonCodes.Add(514, "Required equipment type code not on lspn register");
					_medicareReasonCodes.Add(515, "Equipment is older than allowable age for this item");
					_medicareReasonCodes.Add(516, "Ben paid for base and derived radiotherapy items claimed");
					_medicareReasonCodes.Add(517, "Mpsn threshold reached - 80% out of pocket paid");
					_medicareReasonCodes.Add(518, "Benefit paid at 100% schedule fee + emsn");
					_medicareReasonCodes.Add(519, "Mpsn threshold reached - partial 80% out of pocket paid");
					_medicareReasonCodes.Add(520, "Benefit paid at 100% schedule fee + part 80% out of pocket");
					_medicareReasonCodes.Add(521, "Paid part 80% out of pocket + between 85% and 100% increase");
					_medicareReasonCodes.Add(522, "Benefit paid - emsn + between 85% and 100% schedule fee");
					_medicareReasonCodes.Add(524, "Safety net benefit adjusted");
					_medicareReasonCodes.Add(525, "Only attracts benefit when claimed via bulk billing");
					_medicareReasonCodes.Add(528, "Provider not in eligible area (incorrect rrma,ssd or state)");
					_medicareReasonCodes.Add(529, "Bulk bill additional item claimed incorrectly");
					_medicareReasonCodes.Add(530, "Patient not on concession/under 16 years at date of service");
					_medicareReasonCodes.Add(535, "Missing data");
					_medicareReasonCodes.Add(536, "Location specific practice number not supplied");
					_medicareReasonCodes.Add(537, "Location specific practice number invalid");
					_medicareReasonCodes.Add(538, "Location specific practice number not recognised");
					_medicareReasonCodes.Add(539, "Location specific practice number not valid at date of serv");
					_medicareReasonCodes.Add(540, "Enhanced primary care plan item not previously claimed");
					_medicareReasonCodes.Add(549, "Bulk bill incentive item already paid - adjustment required");
					_medicareReasonCodes.Add(550, "Associated service not claimed - no benefit payable");
					_medicareReasonCodes.Add(551, "Specimen collection point is incorrect or not supplied");
					_medicareReasonCodes.Add(552, "Specimen collection point not valid at date of service");
					_medicareReasonCodes.Add(553, "Approved collection centre number not supplied");
					_medicareReasonCodes.Add(554, "Total benefit for anaesthetic service");
					_medicareReasonCodes.Add(555, "Benefit paid on main rvg anaesthetic item");
					_medicareReasonCodes.Add(556, "Rvg time item not claimed");
					_medicareReasonCodes.Add(557, "Associated rvg anaesthetic service not claimed");
					_medicareReasonCodes.Add(558, "Rvg anaesthetic item not claimed");
					_medicareReasonCodes.Add(559, "Patient outside age range - please verify age");
					_medicareReasonCodes.Add(560, "Rvg item restriction");
					_medicareReasonCodes.Add(561, "Benefit paid on rvg item claimed");
					_medicareReasonCodes.Add(562, "Benefit paid on associated rvg anaesthetic item");
					_medicareReasonCodes.Add(563, "Associated rvg service already paid");
					_medicareReasonCodes.Add(564, "Multiple vascular ultrasound services site rule applied");
					_medicareReasonCodes.Add(565, "Multiple di and vascular ultrasound service rules applied");
					_medicareReasonCodes.Add(566, "Total benefit for diagnostic imaging service");
					_medicareReasonCodes.Add(567, "Benefit paid on main diagnostic imaging item");
					_medicareReasonCodes.Add(568, "Item cannot be substituted");
					_medicareReasonCodes.Add(569, "Provider unable to substitute");
					// Codes 600 to 643 cover provider, referral and item rules. They are looked up
					// by integer, so an input such as "0600" parses to 600 and finds this entry in
					// the Medicare helper.
					_medicareReasonCodes.Add(600, "Requesting/referring provider unable to be identified");
					_medicareReasonCodes.Add(601, "In hospital services cannot be claimed as out of hospital");
					_medicareReasonCodes.Add(602, "Out of hospital service cannot be claimed as in hospital");
					_medicareReasonCodes.Add(603, "Newborn not yet enrolled with medicare - no benefit payable");
					_medicareReasonCodes.Add(604, "Service over 6 months old - late lodgement form required");
					_medicareReasonCodes.Add(605, "Referral expired - no benefit payable");
					_medicareReasonCodes.Add(606, "Referring provider number not open at date of referral");
					_medicareReasonCodes.Add(607, "Referral date has been omitted");
					_medicareReasonCodes.Add(608, "Referring and servicing provider same - no benefit payable");
					_medicareReasonCodes.Add(609, "Service cancelled at providers request");
					_medicareReasonCodes.Add(610, "Provider specialty not consistent with item claimed");
					_medicareReasonCodes.Add(611, "Referral/request details not supplied - no benefit payable");
					_medicareReasonCodes.Add(612, "Date of referral after date of service - no benefit payable");
					_medicareReasonCodes.Add(613, "Card number cannot be identified from information supplied");
					_medicareReasonCodes.Add(614, "No benefit payable - please notate time of each visit");
					_medicareReasonCodes.Add(615, "Multiple procedures - notate times and area of treatment");
					_medicareReasonCodes.Add(616, "Item cannot be claimed as in hospital service");
					_medicareReasonCodes.Add(617, "Item cannot be claimed as out of hospital service");
					_medicareReasonCodes.Add(618, "No benefit if requested by this provider at date of request");
					_medicareReasonCodes.Add(619, "Servicing provider number not open at date of service");
					_medicareReasonCodes.Add(620, "Duplicate transmission - no further payment made");
					_medicareReasonCodes.Add(621, "Item not claimable electronically");
					_medicareReasonCodes.Add(622, "Pet drop-down items not claimable via edi");
					_medicareReasonCodes.Add(623, "Pet items only claimable via direct bill");
					_medicareReasonCodes.Add(624, "Pet items - payee provider required");
					_medicareReasonCodes.Add(625, "Payee provider not eligible to claim pet items");
					_medicareReasonCodes.Add(627, "Pdt statement not provided by the doctor");
					_medicareReasonCodes.Add(629, "Initial pdt therapy item not present on patient historY");
					_medicareReasonCodes.Add(633, "Refer back to the specialist (referring provider is closed)");
					_medicareReasonCodes.Add(634, "Refer back to the specialist (servicing provider is closed)");
					_medicareReasonCodes.Add(635, "Late lodgement not approved - letter being sent separately");
					_medicareReasonCodes.Add(636, "Benefit reduced-dental cap broken");
					_medicareReasonCodes.Add(637, "No benefit payable-dental cap reached");
					_medicareReasonCodes.Add(638, "Derived fee and other item cannot be claimed in-hospital");
					_medicareReasonCodes.Add(639, "Provider not in an eligible area to claim this item");
					_medicareReasonCodes.Add(640, "More than one base and derived item claimed");
					_medicareReasonCodes.Add(641, "More than one base item claimed");
					_medicareReasonCodes.Add(642, "Benefit paid for derived and other item claimed");
					// Code 643 is the last entry before the separate 700 block added below; 644 to
					// 699 have no entries.
					_medicareReasonCodes.Add(643, "Derived item assessed with other item on statement");
						
						
						
					/*
					 * DLS return errors.
					 */					
					
					_medicareReasonCodes.Add(700, "Benefit cannot be determined for this service");
					// The 700 block runs from 700 to 720 and then 732. Codes 721 to 731 are
					// absent, so GetMedicareStatusCodeDetails("725") returns "725".
					_medicareReasonCodes.Add(701, "Benefit cannot be determined due to complex assessing rules");
					_medicareReasonCodes.Add(702, "Item restrictive with another item");
					_medicareReasonCodes.Add(703, "Duplicate of item already quoted");
					_medicareReasonCodes.Add(704, "Provider not permitted to claim this item");
					_medicareReasonCodes.Add(705, "No associated pathology service");
					_medicareReasonCodes.Add(706, "Provider not associated with a pathology laboratory");
					_medicareReasonCodes.Add(707, "Pathology laboratory not registered at date of service");
					_medicareReasonCodes.Add(708, "Item cannot be claimed from this pathology laboratory");
					_medicareReasonCodes.Add(709, "Another assistant item should be claimed");
					_medicareReasonCodes.Add(710, "Associated surgical items not present");
					_medicareReasonCodes.Add(711, "Unable to determine associated surgery");
					_medicareReasonCodes.Add(712, "Base item not present or in incorrect order");
					_medicareReasonCodes.Add(713, "Radiotherapy fields greater than maximum allowable");
					_medicareReasonCodes.Add(714, "Benefit not determined - number ot time units not present");
					_medicareReasonCodes.Add(715, "Number of time units exceeded maximum allowable");
					_medicareReasonCodes.Add(716, "Service forms a composite item - composite item required");
					_medicareReasonCodes.Add(717, "Benefit not payable on this service for a hospital patient");
					_medicareReasonCodes.Add(718, "Provider location not open at date of service");
					_medicareReasonCodes.Add(719, "Benefit cannot be calculated for hyperbaric oxygen therapy");
					_medicareReasonCodes.Add(720, "Eligibility cannot be determined for this item");
					// Code 732 is the highest key in this table and has the same text as the DVA
					// table's "732". The two tables are separate; each helper reads only its own
					// specific table before falling back to ErrorMessages.
					_medicareReasonCodes.Add(732, "Referral period not valid for referring provider");
				}
				// Returns the live shared dictionary; changes made by callers through this
				// reference persist for all later lookups.
				return _medicareReasonCodes;
			}
		}
		/// <summary>
		/// Builds the DVA reason table on first access and returns the same instance after that.
		/// Unlike the other two tables it is keyed by string, so it can hold the non-numeric keys
		/// AMD, LWR, UPR and the asterisk. Lookups use the default string comparer, which is
		/// ordinal and case-sensitive, so "0101" does not match "101" and "amd" does not match
		/// "AMD".
		/// </summary>
		public static Dictionary<string, string> DVAReasonCodes
		{
			get
			{
				// A null backing field triggers the one-time fill; the field is declared further
				// down, which C# permits for class members.
				if (_DVAReasonCodes == null)
				{
					// The field is set before the entries are added, so as in the other getters a
					// repeated key would throw from Add and leave later reads with a partly filled
					// table.
					_DVAReasonCodes = new Dictionary<string, string>();
					_DVAReasonCodes.Add("0", "The patient details have been matched against the DVA record");
					// Worked example: GetDVAStatusCodeDetails("101") finds this string key
					// directly and returns "101 - More details of service required to assess
					// payment", with no integer parsing.
					_DVAReasonCodes.Add("101", "More details of service required to assess payment");
					_DVAReasonCodes.Add("103", "Letter of explanation is being sent separately");
					_DVAReasonCodes.Add("106", "Servicing Provider cannot be identified");
					_DVAReasonCodes.Add("107", "Payment made on item other than that claimed");
					_DVAReasonCodes.Add("108", "Item claimed not payable at date of service");
					_DVAReasonCodes.Add("112", "Provider not an LMO - payment made at 85% of MBS fee");
					_DVAReasonCodes.Add("113", "Total charge shown on voucher apportioned over all items");
					_DVAReasonCodes.Add("115", "Payment recommended for this item");
					_DVAReasonCodes.Add("117", "Payment not recommended for this item");
					// Codes here can differ in text from the same numbers in MedicareReasonCodes,
					// for example 101 and 130. Each helper reads only its own table, so "101"
					// gives different texts in the Medicare and DVA helpers.
					_DVAReasonCodes.Add("120", "Age restriction applies to this item (expired 01/01/2007)");
					_DVAReasonCodes.Add("122", "Associated referral/request line not required");
					_DVAReasonCodes.Add("123", "Payment made on radiology item other than service claimed");
					_DVAReasonCodes.Add("124", "Item is restricted to persons of opposite sex to patient");
					_DVAReasonCodes.Add("125", "Not payable without associated operation/anaesthetic item");
					_DVAReasonCodes.Add("126", "Service is not payable without radiology service");
					_DVAReasonCodes.Add("127", "Maximum number of additional fields already paid");
					_DVAReasonCodes.Add("128", "Payment made on associated fracture/amputation item");
					_DVAReasonCodes.Add("129", "Service is not payable without the base item/s");
					_DVAReasonCodes.Add("130", "Referred to National Office for decision");
					_DVAReasonCodes.Add("131", "Date of service not supplied/invalid");
					_DVAReasonCodes.Add("134", "Single course of treatment paid as subsequent attendance");
					_DVAReasonCodes.Add("135", "Provider not a consultant physician - specialist rate paid");
					_DVAReasonCodes.Add("136", "Referral details not supplied - paid at GP rate");
					_DVAReasonCodes.Add("137", "Details of requesting provider not shown on voucher");
					_DVAReasonCodes.Add("138", "Item is only payable if self-determined or deemed necessary");
					_DVAReasonCodes.Add("139", "Approved pathologist should not use this item number");
					_DVAReasonCodes.Add("140", "Non-specialist provider");
					_DVAReasonCodes.Add("141", "Provider not recognised to perform this service");
					_DVAReasonCodes.Add("151", "Associated service already paid - adjustment being processed");
					_DVAReasonCodes.Add("152", "Payment made on item other than that claimed (PSR)");
					_DVAReasonCodes.Add("153", "Item claimed not payable at date of service (PSR)");
					_DVAReasonCodes.Add("154", "Diagnostic Imaging Multiple Service Rule applied to service");
					_DVAReasonCodes.Add("158", "Payment made on associated abandoned surgery/anae item");
					_DVAReasonCodes.Add("159", "Item associated with other service which is payable");
					_DVAReasonCodes.Add("160", "Maximum number of services for this item already paid");
					_DVAReasonCodes.Add("162", "Service has been previously paid");
					// Some DVA texts carry a bracketed note after the main sentence, as here and
					// at 169 and 194. The whole string, note included, is what the DVA helper
					// returns.
					_DVAReasonCodes.Add("163", "Letter of explanation is being sent separately (Surgical/anaesthetic item/s already paid on this date)");
					_DVAReasonCodes.Add("164", "Assistant surgeon service not payable");
					_DVAReasonCodes.Add("168", "Not payable without associated operation/anaesthetic item");
					_DVAReasonCodes.Add("169", "Letter of explanation is being sent separately (No operation/anaesthetic claimed)");
					_DVAReasonCodes.Add("170", "Assistant anaesthetic service not payable");
					_DVAReasonCodes.Add("171", "Service not payable - provider may only act in one capacity");
					_DVAReasonCodes.Add("172", "Payment reduced - patient chose non-contracted hospital");
					_DVAReasonCodes.Add("173", "Patient episode coning - maximum number of services paid");
					_DVAReasonCodes.Add("174", "Patient episode coning adjustment");
					_DVAReasonCodes.Add("175", "Payment made on associated foetal intervention item");
					_DVAReasonCodes.Add("176", "Pay each foetal intervention item as a separate item");
					_DVAReasonCodes.Add("177", "Foetal intervention item paid using derived fee item");
					_DVAReasonCodes.Add("179", "Service not payable - associated service already paid");
					_DVAReasonCodes.Add("180", "Payment declined - provider not elected as time-based");
					_DVAReasonCodes.Add("182", "Payment made in accordance with time-based rules");
					_DVAReasonCodes.Add("183", "Type C procedure claimed - only Band 1 accommodation payable");
					_DVAReasonCodes.Add("184", "Payment made for additional time item using a derived fee");
					_DVAReasonCodes.Add("186", "Type C or unbanded procedure claimed - no theatre fee payable");
					_DVAReasonCodes.Add("187", "No Type B/C certification present - payment declined");
					_DVAReasonCodes.Add("194", "Letter of explanation is being sent separately (Provider under investigation - refer to supervisor)");
					// DVA codes from the 200s on are not contiguous; for example "202" and "205"
					// are absent. A missing numeric code parses to an integer and then misses
					// ErrorMessages too, so GetDVAStatusCodeDetails("202") returns "202".
					_DVAReasonCodes.Add("201", "Service not covered under current contract - contact DVA");
					_DVAReasonCodes.Add("203", "Approval not sought by surgeon/admission advice not lodged");
					_DVAReasonCodes.Add("204", "Item claimed does not attract GST");
					_DVAReasonCodes.Add("206", "Item number does not attract a benefit at date of service");
					_DVAReasonCodes.Add("207", "A separate charge must be supplied for this particular item");
					_DVAReasonCodes.Add("211", "Patient not eligible at date of service");
					_DVAReasonCodes.Add("212", "Date of service used is in the future");
					_DVAReasonCodes.Add("213", "Upper or lower denture/jaw not specified for item claimed");
					_DVAReasonCodes.Add("215", "Service claimed prior 1/1/84");
					_DVAReasonCodes.Add("217", "Patient cannot be identified from information supplied");
					_DVAReasonCodes.Add("222", "Payment made on associated anaesthetic item");
					_DVAReasonCodes.Add("223", "Service not payable – specified items not claimed/present");
					_DVAReasonCodes.Add("224", "Denture related item/s already paid within allowable period");
					_DVAReasonCodes.Add("226", "Unable to identify service date/s");
					_DVAReasonCodes.Add("232", "Service claimed not payable in this instance");
					_DVAReasonCodes.Add("233", "Provider not Local Medical Officer/Local Dental Officer");
					_DVAReasonCodes.Add("238", "Travel allowance not payable in this instance");
					_DVAReasonCodes.Add("249", "Please note Veteran's correct file number");
					_DVAReasonCodes.Add("250", "Explanation/voucher will be forwarded separately");
					_DVAReasonCodes.Add("251", "Requesting provider details not supplied");
					_DVAReasonCodes.Add("252", "Service performed in aftercare period");
					_DVAReasonCodes.Add("253", "Radiotherapy assessed with other item number on voucher");
					_DVAReasonCodes.Add("254", "Assessment incomplete - further advice will follow");
					_DVAReasonCodes.Add("256", "Service not payable for a hospital patient");
					_DVAReasonCodes.Add("257", "Service already paid - no separate attendance evident on claim");
					_DVAReasonCodes.Add("258", "Medicare benefits paid - no separate DVA attendance evident");
					_DVAReasonCodes.Add("259", "Service being further considered in a manual claim");
					_DVAReasonCodes.Add("260", "Benefit assessed with associated item on statement");
					_DVAReasonCodes.Add("261", "Associated surgical items/anaesthetic time not supplied");
					_DVAReasonCodes.Add("262", "Insufficient prolonged anaesthetic time - service not paid");
					_DVAReasonCodes.Add("263", "Payment declined - only 1 claim allowed in claiming period");
					_DVAReasonCodes.Add("266", "Prior approval needed for convalescent care over 21 days");
					_DVAReasonCodes.Add("267", "Service not payable - associated service not present");
					_DVAReasonCodes.Add("271", "Not payable without associated ophthalmological item");
					_DVAReasonCodes.Add("272", "Payment made on associated ophthalmological item");
					_DVAReasonCodes.Add("275", "Provider not authorised to refer DVA patients");
					_DVAReasonCodes.Add("276", "Service not commenced within specified time");
					_DVAReasonCodes.Add("277", "Number of referrals issued exceeds prescribed limit");
					_DVAReasonCodes.Add("278", "Referral not attached");
					// Several DVA texts embed contact numbers; they are only part of the message
					// and are returned unchanged.
					_DVAReasonCodes.Add("279", "DVA Prior approval not present – Contact DVA 1800 550 457");
					_DVAReasonCodes.Add("281", "Number of services claimed exceeds approved number");
					_DVAReasonCodes.Add("282", "Date of service outside of approval/referral/request period");
					_DVAReasonCodes.Add("283", "Item/condition claimed not covered by approval");
					_DVAReasonCodes.Add("284", "Service requires referral - referral not provided");
					_DVAReasonCodes.Add("285", "Prior Approval not sought for the provider/practice location");
					_DVAReasonCodes.Add("286", "Service not an emergency");
					_DVAReasonCodes.Add("287", "Approval incomplete - Contact DVA on 1800 550 457");
					_DVAReasonCodes.Add("288", "Fee paid in accordance with departmental agreed rates");
					_DVAReasonCodes.Add("289", "Prior approval sought but not approved for this item");
					_DVAReasonCodes.Add("290", "Item not payable in this state");
					_DVAReasonCodes.Add("291", "Payment made at non-acute type rate");
					_DVAReasonCodes.Add("292", "Gap payment made for hospital episode");
					_DVAReasonCodes.Add("293", "Not eligible for NHTP");
					_DVAReasonCodes.Add("294", "Payment declined - no acute care 3B certificate present");
					_DVAReasonCodes.Add("295", "Leave days included in this account");
					_DVAReasonCodes.Add("297", "Patient's name stated is different to that under file number");
					_DVAReasonCodes.Add("298", "Reduced kilometres paid in this instance");
					_DVAReasonCodes.Add("300", "Partial payment only - maximum dental limit reached");
					_DVAReasonCodes.Add("301", "Payment declined - compensation/damages service");
					_DVAReasonCodes.Add("302", "Prosthesis not paid - payment to be made by hospital");
					_DVAReasonCodes.Add("304", "Service not payable in same period as physio/chiro treatment");
					_DVAReasonCodes.Add("309", "Payment made for replacement of lost spectacles");
					_DVAReasonCodes.Add("310", "Payment made for replacement of broken spectacles");
					_DVAReasonCodes.Add("311", "Prescription change - payment for replacement of spectacles");
					_DVAReasonCodes.Add("312", "Payment declined for replacement of lost spectacles");
					_DVAReasonCodes.Add("313", "Payment declined for replacement of broken spectacles");
					_DVAReasonCodes.Add("314", "No change in prescription evident - payment declined");
					_DVAReasonCodes.Add("316", "Benefit not payable - item cannot be self-determined");
					_DVAReasonCodes.Add("317", "Benefit not payable - additional item to those requested");
					_DVAReasonCodes.Add("322", "Provider not approved for payment of this service");
					_DVAReasonCodes.Add("325", "Laboratory not accredited for payment of this service");
					_DVAReasonCodes.Add("326", "Laboratory not accredited at date of service");
					_DVAReasonCodes.Add("328", "Payment made on associated tomography item");
					_DVAReasonCodes.Add("329", "Not payable without associated tomography item");
					_DVAReasonCodes.Add("330", "Payment made on pathology item at 85% of schedule fee");
					_DVAReasonCodes.Add("332", "Category 5 lab - payment not made for requested service");
					_DVAReasonCodes.Add("333", "Provider must claim time-based items");
					_DVAReasonCodes.Add("335", "Service is not payable without nuclear medicine service");
					_DVAReasonCodes.Add("336", "Fee paid on nuclear medicine item other than one claimed");
					_DVAReasonCodes.Add("337", "Provider must claim content based items");
					_DVAReasonCodes.Add("338", "Provider not registered to claim payments at date of service");
					_DVAReasonCodes.Add("341", "No referral details - details required for future accounts");
					_DVAReasonCodes.Add("342", "Referral expired - paid at non-specialist rate");
					_DVAReasonCodes.Add("350", "Hospital referral - paid at specialist/consultant rate");
					_DVAReasonCodes.Add("351", "Payment not made - LCC number not quoted or invalid");
					_DVAReasonCodes.Add("352", "Service date outside LCC registration dates");
					_DVAReasonCodes.Add("353", "Transaction fee not accompanied by pathology episode");
					_DVAReasonCodes.Add("354", "Reduced bed fee - fee for outpatient service already paid");
					_DVAReasonCodes.Add("355", "Payment made on pathology item - up to 100% of schedule fee");
					_DVAReasonCodes.Add("356", "Classification change - new referral and admission date required");
					_DVAReasonCodes.Add("357", "Admission and/or discharge date not supplied or invalid");
					_DVAReasonCodes.Add("360", "Benefit not payable for requested services");
					_DVAReasonCodes.Add("361", "DI exemption - items not approved");
					_DVAReasonCodes.Add("362", "Payment made in accordance with recommended time limit");
					_DVAReasonCodes.Add("364", "These items must be claimed under a combination item number");
					_DVAReasonCodes.Add("370", "Payment made on item other than that claimed");
					_DVAReasonCodes.Add("375", "Service being processed manually (EDI)");
					_DVAReasonCodes.Add("376", "Patient cannot be identified from information supplied");
					_DVAReasonCodes.Add("377", "Number of patients attended incomplete or incorrect");
					_DVAReasonCodes.Add("378", "Provider not registered to refer/request service at location");
					_DVAReasonCodes.Add("379", "Claim Deleted - Contact Medicare eBusiness on 1800 700 199");
					_DVAReasonCodes.Add("390", "Documentation not received (EDI)");
					_DVAReasonCodes.Add("391", "Service provider on D1217 differs from transmitted data (EDI)");
					_DVAReasonCodes.Add("392", "Duplicate transmission - no further payment made (EDI)");
					_DVAReasonCodes.Add("394", "Unable to identify service type and/or service dates (EDI)");
					_DVAReasonCodes.Add("438", "Consultation and DI item/ s not payable on same day");
					_DVAReasonCodes.Add("439", "Requesting provider not in an eligible geographic location");
					_DVAReasonCodes.Add("451", "Service provided in an ineligible location");
					// Code "500" has a different text here than in MedicareReasonCodes ("voucher"
					// instead of "claim"). Since the keys live in different tables, both exist
					// without conflict.
					_DVAReasonCodes.Add("500", "Rejected in association with another item in this voucher");
					_DVAReasonCodes.Add("502", "Patient is not eligible to claim benefit for this item");
					_DVAReasonCodes.Add("504", "Charge keyed is incorrect or missing");
					_DVAReasonCodes.Add("505", "Condition treated or distance travelled required");
					_DVAReasonCodes.Add("506", "Consultation not payable on same day as surgical procedure");
					_DVAReasonCodes.Add("507", "Site not accredited for this service");
					_DVAReasonCodes.Add("509", "Service paid as item 2712 / 2719");
					_DVAReasonCodes.Add("510", "Service paid as item 52-96/or similar item");
					_DVAReasonCodes.Add("512", "Multiple Musculoskeletal MRI service rule applied");
					_DVAReasonCodes.Add("513", "Multiple Musculoskeletal MRI and DI services rules applied");
					_DVAReasonCodes.Add("514", "Required equipment type code not on LSPN register");
					_DVAReasonCodes.Add("515", "Equipment is older than allowable age for this item");
					_DVAReasonCodes.Add("516", "Benefit paid for base & derived radiotherapy items claimed");
					_DVAReasonCodes.Add("526", "Item only attracts a Benefit when claimed through Medicare");
					_DVAReasonCodes.Add("528", "Provider not in eligible area (Incorrect RRMA, SSD or State)");
					_DVAReasonCodes.Add("529", "No eligible associated service available for this veteran");
					_DVAReasonCodes.Add("531", "Payment declined - DVA RCTI Agreement has not been signed - Phone GST Team on 1800 653 629");
					_DVAReasonCodes.Add("532", "GST details incomplete - Phone GST Team on 1800 653 629");
					_DVAReasonCodes.Add("533", "Claim referred to DVA - military compensation case");
					_DVAReasonCodes.Add("534", "Claim referred to DVA for payment - any enquires to DVA");
					_DVAReasonCodes.Add("536", "Location Specific Practice Number not Transmitted/Supplied");
					_DVAReasonCodes.Add("537", "Location Specific Practice Number Invalid");
					_DVAReasonCodes.Add("538", "Location Specific Practice Number not Recognised");
					_DVAReasonCodes.Add("539", "Location Specific Practice Number not valid at Date of Service");
					_DVAReasonCodes.Add("543", "Maximum payment already made for service/s claimed");
					_DVAReasonCodes.Add("544", "Pharmacy/Disposables not payable under your contract");
					_DVAReasonCodes.Add("545", "No charge or no cost items should not be shown on voucher");
					_DVAReasonCodes.Add("546", "Invoice required for this item before payment can be made");
					_DVAReasonCodes.Add("547", "DVA has advised that this service is not payable");
					_DVAReasonCodes.Add("550", "Required Associated item not present for this veteran");
					_DVAReasonCodes.Add("551", "Specimen Collection Point is incorrect or not supplied");
					_DVAReasonCodes.Add("552", "Specimen Collection Point not valid at date of service");
					_DVAReasonCodes.Add("553", "Approved Collection Centre number not supplied");
					_DVAReasonCodes.Add("554", "Total benefit for Anaesthetic Service");
					_DVAReasonCodes.Add("555", "Payment made on Main RVG Anaesthetic Item");
					_DVAReasonCodes.Add("556", "RVG Time Item Not Claimed");
					_DVAReasonCodes.Add("557", "Associated RVG Anaesthetic Service Not Claimed");
					_DVAReasonCodes.Add("558", "RVG Anaesthetic Item Not Claimed");
					// Text 559 names an item number; it is part of the wording only and is not
					// parsed or checked.
					_DVAReasonCodes.Add("559", "Patient Outside Age Range For Item 25015 - Please Verify Age");
					_DVAReasonCodes.Add("560", "RVG Item Restriction");
					_DVAReasonCodes.Add("561", "Payment made on RVG Item Claimed");
					_DVAReasonCodes.Add("562", "Payment made on Associated RVG Item");
					_DVAReasonCodes.Add("563", "Associated RVG Service Already Paid");
					_DVAReasonCodes.Add("564", "MVUSSR applied");
					_DVAReasonCodes.Add("565", "DIMSR and MVUSSR applied");
					_DVAReasonCodes.Add("566", "Total Benefit for Diagnostic Imaging Service");
					_DVAReasonCodes.Add("567", "Benefit Paid on Main Diagnostic Imaging Service");
					_DVAReasonCodes.Add("568", "Item cannot be substituted");
					_DVAReasonCodes.Add("569", "Provider unable to substitute");
					_DVAReasonCodes.Add("570", "The RPBC card can only be used to claim pharmaceuticals");
					_DVAReasonCodes.Add("571", "Details transmitted differ from details on voucher");
					_DVAReasonCodes.Add("572", "Prescription details not supplied or incomplete");
					_DVAReasonCodes.Add("573", "Referring and servicing provider the same - no fee payable");
					_DVAReasonCodes.Add("574", "Service voucher not received for this particular veteran");
					_DVAReasonCodes.Add("575", "Date of service is after the date of lodgement");
					_DVAReasonCodes.Add("576", "ICD 10 required before payment can be made");
					_DVAReasonCodes.Add("577", "Clinical notes required before payment can be considered");
					_DVAReasonCodes.Add("578", "Item number cannot be determined from information supplied");
					_DVAReasonCodes.Add("579", "RVG items are not payable for DVA Time Based Anaesthetists");
					_DVAReasonCodes.Add("580", "Hospital name required when treatment provided in hospital");
					_DVAReasonCodes.Add("581", "Condition treated has not been stated");
					_DVAReasonCodes.Add("582", "Second provider in referral period - Please contact DVA");
					_DVAReasonCodes.Add("583", "Service does not relate to Veterans specific condition/s");
					_DVAReasonCodes.Add("584", "Anaesthetic start/finish time not indicated");
					_DVAReasonCodes.Add("585", "Item claimed is inconsistent with Veterans age");
					_DVAReasonCodes.Add("586", "Eye treated not stated on voucher/account");
					_DVAReasonCodes.Add("587", "Living member dependants are not eligible for DVA payments");
					_DVAReasonCodes.Add("588", "Service date after Veterans date of death recorded by DVA");
					_DVAReasonCodes.Add("589", "Service not payable without associated Base or GST item");
					_DVAReasonCodes.Add("590", "Date of service over 2 years - Late Lodgement Form required");
					_DVAReasonCodes.Add("591", "Payment made according to ICD code quoted");
					_DVAReasonCodes.Add("592", "Prostheses paid in accordance with DVA agreed rates");
					_DVAReasonCodes.Add("593", "Payment not yet authorised - contact DVA for resolution");
					_DVAReasonCodes.Add("594", "Assistants fee to be claimed separately from surgeons fee");
					_DVAReasonCodes.Add("595", "Payment for this item includes the casting component");
					_DVAReasonCodes.Add("596", "Item paid has been changed as per advice from DVA");
					_DVAReasonCodes.Add("597", "GST should not be included in the charge for the item");
					_DVAReasonCodes.Add("598", "Tax invoice submitted – Payment made for service and GST");
					_DVAReasonCodes.Add("599", "DVA Rural Incentives Loading is included in Payment");
					// Codes from "600" onward continue the numeric keys up to "759". Every one of
					// these is a string, so an input with a leading zero or a leading space misses
					// here and falls through to the integer parse.
					_DVAReasonCodes.Add("600", "Provider requesting the service cannot be identified");
					_DVAReasonCodes.Add("605", "Referral expired - no fee is payable");
					_DVAReasonCodes.Add("606", "Referring provider practice location is closed");
					_DVAReasonCodes.Add("607", "Referral date has been omitted or invalid");
					_DVAReasonCodes.Add("608", "Referring and servicing provider the same - no fee payable");
					_DVAReasonCodes.Add("609", "Service cancelled at providers request");
					_DVAReasonCodes.Add("611", "Valid referral details not supplied - no fee is payable");
					_DVAReasonCodes.Add("612", "Date of referral after date of service - no fee is payable");
					_DVAReasonCodes.Add("614", "No Benefit payable - please notate time of each visit");
					_DVAReasonCodes.Add("615", "Multiple procedures - notate times and area of treatment");
					_DVAReasonCodes.Add("618", "Requesting provider not eligible to request this service");
					_DVAReasonCodes.Add("621", "Item not claimable electronically");
					_DVAReasonCodes.Add("622", "PET drop-down items not claimable via EDI");
					_DVAReasonCodes.Add("624", "PET items-payee provider required");
					_DVAReasonCodes.Add("625", "Payee provider not eligible to claim PET items");
					_DVAReasonCodes.Add("627", "PDT Statement NOT provided by the doctor");
					_DVAReasonCodes.Add("629", "Initial PDT therapy item NOT present on patient history");
					_DVAReasonCodes.Add("638", "Derived fee and other item cannot be claimed in-hospital");
					_DVAReasonCodes.Add("639", "Provider not in an eligible area to claim this item");
					_DVAReasonCodes.Add("640", "More than one base and derived item claimed");
					_DVAReasonCodes.Add("641", "More than one base item claimed");
					_DVAReasonCodes.Add("642", "Benefit paid for derived and other item claimed");
					_DVAReasonCodes.Add("643", "Derived item assessed with other item on statement");
					// Texts 650, 665 and 697 include dates as part of their wording. The DVA
					// helper does no date handling; it only returns the sentence.
					_DVAReasonCodes.Add("650", "Item MT98 not paid as date of service is prior to 1/1/2005");
					_DVAReasonCodes.Add("651", "MT98 not payable - Associated item not present or not paid");
					_DVAReasonCodes.Add("652", "Service is after the discharge date for this referral period");
					_DVAReasonCodes.Add("653", "Payment made on pathology item - up to 115% of schedule fee");
					_DVAReasonCodes.Add("654", "Item transmitted via incorrect online claiming channel");
					_DVAReasonCodes.Add("655", "Claim cannot be assessed without associated base or GST item");
					_DVAReasonCodes.Add("656", "Claim cannot be assessed without upper/lower identified item");
					_DVAReasonCodes.Add("657", "Date falls in gap between referrals - Please contact DVA");
					_DVAReasonCodes.Add("658", "Payment made for replacement of lost dentures");
					_DVAReasonCodes.Add("659", "Payment made for replacement of broken dentures");
					_DVAReasonCodes.Add("660", "Prescriber details not supplied - no benefit is payable");
					_DVAReasonCodes.Add("661", "Date of service falls outside approval/prescribing period");
					_DVAReasonCodes.Add("662", "Referral/prescribing details incomplete or illegible");
					_DVAReasonCodes.Add("663", "MT99 Not Payable - Associated item not present or not paid");
					_DVAReasonCodes.Add("664", "Provider not an LMO. Call DVA on 1800 550 457 for review");
					_DVAReasonCodes.Add("665", "Item MT99 not paid as Date of Service is prior to 7/6/2004");
					_DVAReasonCodes.Add("666", "Radiation Oncology equipment number invalid or not supplied");
					_DVAReasonCodes.Add("667", "Service is over 5 years old - Further consideration required");
					_DVAReasonCodes.Add("668", "Item MT99 paid - associated item is not Level A consultation");
					_DVAReasonCodes.Add("670", "Handling Fee Reduced according to Prostheses Amount Paid");
					_DVAReasonCodes.Add("671", "Patient was in another Hospital prior to this admission");
					_DVAReasonCodes.Add("672", "Patient was readmitted within 7 days of previous admission");
					_DVAReasonCodes.Add("674", "Amendment/Adjustment- LMO Supplementary Payment also made");
					_DVAReasonCodes.Add("675", "Item MT98 is payable for MBS Level A consultation items");
					_DVAReasonCodes.Add("690", "Surgical items not identified - Assistance item not paid");
					_DVAReasonCodes.Add("691", "Surgeon cannot be identified - Assistance item not paid");
					_DVAReasonCodes.Add("692", "DVA Incentive items only paid with LMO outpatient services");
					_DVAReasonCodes.Add("693", "In this instance MT98 should be claimed");
					_DVAReasonCodes.Add("694", "In this instance MT99 should be claimed");
					_DVAReasonCodes.Add("695", "This item cannot be claimed as an 'Out of Hospital' service");
					_DVAReasonCodes.Add("696", "This item cannot be claimed as an 'In Hospital' service");
					_DVAReasonCodes.Add("697", "MT98/MT99 cannot be paid when DOS on or after 1 July 2007");
					// Code "732" closes the 700 block that started with "735" and beyond; the
					// numeric keys top out at "759".
					_DVAReasonCodes.Add("732", "Referral period not valid for referring provider");
					_DVAReasonCodes.Add("735", "Accommodation cannot span calendar year/contract end date");
					_DVAReasonCodes.Add("736", "Payment Declined - No Contact Lens items in previous 3 years");
					_DVAReasonCodes.Add("737", "Domiciliary item not payable without associated consultation");
					_DVAReasonCodes.Add("741", "Inconsistent treatment location in vchr - claim separately");
					_DVAReasonCodes.Add("742", "Assistant service does not match surgical items paid");
					_DVAReasonCodes.Add("743", "Manual cheque being issued - cheque being sent separately");
					_DVAReasonCodes.Add("744", "Service not payable – Patient not eligible at date of service");
					_DVAReasonCodes.Add("745", "This PCC cardholder is ineligible for DVA treatment services");
					_DVAReasonCodes.Add("746", "MBS equivalent or item description must be stated in text");
					_DVAReasonCodes.Add("747", "Item included in theatre fees");
					_DVAReasonCodes.Add("750", "Please re-transmit services in required order");
					_DVAReasonCodes.Add("751", "Workforce Supplement Payment");
					_DVAReasonCodes.Add("752", "No GST paid - Norfolk Island rendered service");
					_DVAReasonCodes.Add("754", "This item cannot be paid for a DVA White Card holder");
					_DVAReasonCodes.Add("759", "Item cannot be claimed until the last day of period of care");
					// AMD, LWR and UPR are the only alphabetic keys. int.TryParse fails on them,
					// so they can only be found in this string table, never through the
					// ErrorMessages fallback. An input of "amd" misses because of case, fails to
					// parse, and the helper returns "amd".
					_DVAReasonCodes.Add("AMD", "Amendment/adjustment to previously paid service");
					_DVAReasonCodes.Add("LWR", "Lower denture - reline or tissue conditioning paid");
					_DVAReasonCodes.Add("UPR", "Upper denture - reline or tissue conditioning paid");
					// The asterisk key is reachable only with the exact one-character input "*".
					// TrimEnd strips only hyphens and spaces, so the result keeps the asterisk: "*
					// - Amount payable includes GST (Manual Processing Only)".
					_DVAReasonCodes.Add("*", "Amount payable includes GST (Manual Processing Only)");
				}
				// Returns the live shared dictionary; the DVA helper always reads through this
				// property, so the table is built on the helper's first call if it was not built
				// before.
				return _DVAReasonCodes;
			}
		}

		/// <summary>
		/// Backing field for DVAReasonCodes, declared after the property that uses it; member order
		/// does not matter in C#. It is null until the property's first read.
		/// </summary>
		private static Dictionary<string, string> _DVAReasonCodes;
		
		/// <summary>
		/// Builds a "code - text" string for a Medicare status code. Exactly "0" returns a fixed
		/// eligibility text. Any other non-blank input is parsed as an integer and looked up first
		/// in MedicareReasonCodes and then in ErrorMessages. The two tables share no keys, since
		/// reason codes run 101 to 732 and the error table holds 0 and 1001 upward, so at most one
		/// lookup can succeed. A code that is not found, or not a number, comes back without a
		/// message.
		/// </summary>
		public static string GetMedicareStatusCodeDetails(string medicareStatusCode) {
			// Starting from an empty string means that null or blank input falls straight through
			// to the TrimEnd at the end and comes back as "".
			string errorMesg = "";
			// The comparison is exact and ordinal, so only the one-character "0" takes this
			// branch. "00" or " 0" skip it, parse to 0 and pick up ErrorMessages[0], giving for
			// example "00 - The task has been completed successfully."
			if (medicareStatusCode == "0") {
				errorMesg = "0 - Patient Eligible for Medicare";

			} else if (!string.IsNullOrWhiteSpace(medicareStatusCode)) {
				// The initial 0 is overwritten by TryParse either way; it only satisfies definite
				// assignment.
				int code = 0;
				// int.TryParse uses the default integer style, which allows leading and trailing
				// white space and a leading sign but no thousands separators. " 101" parses to
				// 101; "1,001" and "99999999999", which overflows, both fail, leave the message as
				// "", and end up as the bare input after trimming.
				if (int.TryParse(medicareStatusCode, out code)) {
					// On a miss, TryGetValue sets errorMesg to null. The null is handled by the
					// IsNullOrWhiteSpace check right after and, if both lookups miss, by string
					// concatenation, which treats null as empty.
					MedicareReasonCodes.TryGetValue(code, out errorMesg);
					// The fallback runs when the reason table has no entry or has an entry that is
					// blank. For "3001" the reason table misses, so ErrorMessages supplies
					// "Communication error...".
					if (string.IsNullOrWhiteSpace(errorMesg))
						ErrorMessages.TryGetValue(code, out errorMesg);
				}

				// The input is prefixed exactly as given, including any leading spaces or zeros. "
				// 101" becomes " 101 - More details of service required to assess benefit",
				// because parsing ignored the space but the prefix keeps it.
				errorMesg = medicareStatusCode + " - " + errorMesg;
			}
			// Trimming trailing hyphens and spaces removes the " - " left behind when no text was
			// found, so "1009 - " becomes "1009". It also removes such characters from the input
			// itself when nothing follows them: "-" gives "- - ", which trims down to "".
			return errorMesg.TrimEnd('-', ' ');
		}

		/// <summary>
		/// Builds a "code - text" string for a DVA status code. Exactly "0" returns a fixed
		/// eligibility text. Other non-blank input is first looked up as a string in
		/// DVAReasonCodes, so alphabetic codes and the asterisk work. Only when that gives nothing
		/// is the input parsed as an integer and looked up in ErrorMessages. Results are trimmed
		/// the same way as in the Medicare helper.
		/// </summary>
		public static string GetDVAStatusCodeDetails(string DVAStatusCode) {
			// The empty starting value makes null or blank input return "" after the final trim.
			string errorMesg = "";
			// An exact "0" is answered here before any table is consulted, so the DVA table is not
			// read for this input. Other spellings of zero, such as "00", go through the table
			// lookup and then the integer fallback.
			if (DVAStatusCode == "0") {
				errorMesg = "0 - Patient Eligible for DVA";

			} else if (!string.IsNullOrWhiteSpace(DVAStatusCode)) {

				// The string lookup runs before any parsing, and the whitespace check above keeps
				// a null key away from TryGetValue, which would throw ArgumentNullException. A
				// miss sets errorMesg to null.
				DVAReasonCodes.TryGetValue(DVAStatusCode, out errorMesg);

				// The integer fallback runs only when the string table gave no entry or a blank
				// one. "2001" misses the DVA table and is then found in ErrorMessages as 2001.
				if (string.IsNullOrWhiteSpace(errorMesg)) {
					int code = 0;
					// Parsing ignores leading and trailing white space, so " 101" becomes 101. The
					// DVA table missed " 101" because string keys must match exactly, and
					// ErrorMessages has no 101, so the result is " 101" with no message.
					if (int.TryParse(DVAStatusCode, out code)) {
						// Only ErrorMessages is the fallback here; MedicareReasonCodes is never
						// consulted by this helper, even for numbers that exist only there.
						ErrorMessages.TryGetValue(code, out errorMesg);
					}
				}

				
				// The prefix is the input as given. For "AMD" the result is "AMD -
				// Amendment/adjustment to previously paid service"; for "amd" both lookups miss
				// and the string becomes "amd - ".
				errorMesg = DVAStatusCode + " - " + errorMesg;
			}
			// Removes the trailing " - " when no text was found, so "amd - " becomes "amd". Text
			// ending in other characters, such as a full stop or a closing parenthesis, is left as
			// it is.
			return errorMesg.TrimEnd('-', ' ');
		}


		/// <summary>
		/// Builds a "code - text" string for a fund status code using only ErrorMessages. Exactly
		/// "0" returns a fixed eligibility text. Other non-blank input is parsed as an integer and
		/// looked up, and the code comes back alone when the parse fails or the key is missing.
		/// Neither reason table is consulted, so "101" gives "101" here even though both reason
		/// tables know that code.
		/// </summary>
		public static string GetFundStatusCodeDetails(string fundStatusCode) {
			string errorMesg = "";
			// Only the exact string "0" gets the fixed text; "00" parses to 0 and returns "00 -
			// The task has been completed successfully." from ErrorMessages.
			if (fundStatusCode == "0") {
				errorMesg = "0 - Patient Eligible.";

			} else if (!string.IsNullOrWhiteSpace(fundStatusCode)) {
				int code = 0;
				// Parsing follows the same default integer rules as in the other helpers: white
				// space and a leading sign are accepted, separators and overflowing values are
				// not. A failed parse leaves errorMesg as "".
				if (int.TryParse(fundStatusCode, out code)) {
					// On a miss TryGetValue sets errorMesg to null, which the concatenation below
					// treats as empty. "5201" hits and yields "5201 - Duplicate claim at Health
					// Fund".
					ErrorMessages.TryGetValue(code, out errorMesg);
				}

				// The input is used as the prefix without trimming or normalising, so leading
				// zeros or spaces appear in the result just as they were passed in.
				errorMesg = fundStatusCode + " - " + errorMesg;
			}
			// Trimming hyphens and spaces from the end removes the dangling separator when no text
			// was found and keeps full texts intact. "0" returns "0 - Patient Eligible."
			// unchanged, since it ends with a full stop.
			return errorMesg.TrimEnd('-', ' ');
		}
		
		
	}
}
