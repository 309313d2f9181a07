/*
 * Registers the commands for GP2GP records, discharge summaries and prescriptions. Each one builds
 * a sample document in code, reads a document from a file, validates it against a schema folder,
 * or wraps it in a message for sending and unpacks a received one. Every command runs inside
 * Guarded, so a failure other than a missing argument becomes an "Error:" line and exit code 2,
 * while a missing argument reaches Main's usage message. The three Sample methods supply the fixed
 * data used by the build and send commands. SchemaFolder, beside the executable, is the default
 * schema location, and validating commands return 2 when they find errors.
 */
using System;
using System.IO;
using System.Linq;
using GP2GP;
using GP2GP.Utility;
using MimeHandler;

namespace Example
{
    // Part 008: GP2GP, eDischarge and ePrescribing CDA documents.
    internal static partial class Program
    {
        // The CDA schema stand-in (stubs/cda-schema), copied beside Example.exe.
        private static readonly string SchemaFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema");

        /// <summary>
        /// Each Add pairs a command name with its usage text and its Guarded handler. The array a
        /// no longer holds the command name, so a[0] is the first argument after it.
        /// </summary>
        private static void AddGP2GP()
        {
            Add("gp2gp-build", "<out.xml>", Guarded(a =>
            {
                // The output path is passed in because the sample also writes its attached letter
                // next to that file, before the record itself is saved.
                var doc = SampleRecord(a[0]);
                doc.save(a[0]);
                Console.WriteLine("saved " + a[0] + " (id " + doc.id + ")");
                return 0;
            }));
            Add("gp2gp-read", "<file>", Guarded(a =>
            {
                // Loading from the path fills the patient, author, custodian and section lists
                // that the lines below print in turn.
                var doc = new ClinicalDocument(a[0]);
                var p = doc.recordTarget;
                Console.WriteLine("patient: " + p.name.fullName + " NHI " + p.nhi + " " + p.gender + " " + p.dob.ToString("yyyy-MM-dd"));
                Console.WriteLine("author: " + doc.author.softwareName + " " + doc.author.softwareVersion + ", custodian: " + doc.custodian.custodianName);
                foreach (var s in doc.allSections) Console.WriteLine("section " + s.GetType().Name + ": " + s.sectionCode.code);
                foreach (var al in doc.allergies.allergies) Console.WriteLine("allergy: " + al.display);
                foreach (var pr in doc.problems.problems) Console.WriteLine("problem: " + pr.display + " " + pr.status);
                foreach (var d in doc.drugs.drugs) Console.WriteLine("medication: " + d.name + " - " + d.instructions);
                // An attachment whose contents are null is reported as 0 bytes instead of failing
                // on Length.
                foreach (var e in doc.correspondence.externalDocuments) Console.WriteLine("attachment: " + e.fileName + " " + e.mimeType + " " + (e.contents?.Length ?? 0) + " bytes");
                // Problems the loader recorded are listed last, after whatever content was printed
                // above.
                foreach (var err in doc.parsingErrors) Console.WriteLine("parsing error: " + err);
                return 0;
            }));
            Add("gp2gp-validate", "<file> <schemaFolder>", Guarded(a =>
            {
                var doc = new ClinicalDocument(a[0]);
                // ValidateAll checks the loaded document against the schemas in the given folder
                // and leaves its findings in errorsArray, which is read below.
                doc.ValidateAll(a[1]);
                foreach (var err in doc.errorsArray) Console.WriteLine("error: " + err);
                // A second, separate check runs on the file itself with the same schema folder. An
                // empty string from ValidateForFox means it passed, and any other text is the
                // report.
                var fox = new Validator().ValidateForFox(a[0], a[1]);
                Console.WriteLine("ValidateForFox: " + (fox == "" ? "passed" : fox));
                Console.WriteLine(doc.errorsArray.Count == 0 ? "valid" : doc.errorsArray.Count + " error(s)");
                // Exit code 0 needs both checks to find nothing. For example, two schema errors
                // give 2, and so does a non-empty ValidateForFox report with no schema errors.
                return doc.errorsArray.Count == 0 && fox == "" ? 0 : 2;
            }));
            Add("gp2gp-analyse", "<file> <optionsFile>", Guarded(a =>
            {
                var analyser = new Analyser();
                // The reference (options) file and the document are handed to the analyser before
                // validate runs. The warnings that validate gathers are printed below and do not
                // change the exit code, which stays 0.
                analyser.setReferenceFile(a[1]);
                analyser.setDocument(a[0]);
                analyser.validate();
                foreach (var w in analyser.warnings) Console.WriteLine("warning: " + w);
                Console.WriteLine(analyser.warnings.Count + " warning(s)");
                return 0;
            }));
            Add("gp2gp-send", "<cda.xml> <folder> [key16]", Guarded(a =>
            {
                // The sender and receiver EDI codes and the placer and filler order numbers are
                // fixed sample values; only the CDA file comes from the command line.
                var codec = new MessageCodec
                {
                    Cda = new ClinicalDocument(a[0]), SenderEDI = "sender01", ReceiverEDI = "receiver01",
                    PlacerOrderNo = "P1", FillerOrderNo = "F1", SchemaLocation = SchemaFolder
                };
                // The message is written into the given folder and its id is returned for the
                // report. The file's name is then taken from MessageFileName.
                var id = codec.CreateOutgoingMessage(a[1]);
                var file = Path.Combine(a[1], codec.MessageFileName);
                // A third argument is the encryption key; without it, the plain message file is
                // what gets reported.
                if (a.Length > 2)
                {
                    codec.EncryptOutgoingMessage(file, a[2], a[1], true);
                    // The encrypted copy goes into the same folder under the plain name with an
                    // "ENC_" prefix, so "msg.hl7" becomes "ENC_msg.hl7", and that is the path
                    // printed.
                    file = Path.Combine(a[1], "ENC_" + codec.MessageFileName);
                }
                Console.WriteLine("message " + id + " written to " + file);
                return 0;
            }));
            Add("gp2gp-receive", "<hl7file> [key16]", Guarded(a =>
            {
                var codec = new MessageCodec();
                // With a key, the file is read as an encrypted message; with one argument, it is
                // read as plain. Either way a ClinicalDocument comes back and is printed as a
                // shorter form of gp2gp-read.
                var doc = a.Length > 1 ? codec.ConsumeIncomingEncryptedMessage(a[0], a[1]) : codec.ConsumeIncomingMessage(a[0]);
                Console.WriteLine("patient: " + doc.recordTarget.name.fullName + " NHI " + doc.recordTarget.nhi);
                foreach (var s in doc.allSections) Console.WriteLine("section " + s.GetType().Name);
                foreach (var e in doc.correspondence.externalDocuments) Console.WriteLine("attachment: " + e.fileName + " " + e.mimeType + " " + (e.contents?.Length ?? 0) + " bytes");
                return 0;
            }));
            Add("discharge-build", "<out.xml>", Guarded(a =>
            {
                var doc = SampleDischarge();
                doc.Save(a[0]);
                Console.WriteLine("saved " + a[0] + " (id " + doc.id + ")");
                return 0;
            }));
            Add("discharge-read", "<file> [schemaFolder]", Guarded(a =>
            {
                var doc = new eDischarge.DischargeDocument(a[0]);
                Console.WriteLine("patient: " + doc.patient.name.fullName + " NHI " + doc.patient.nhi);
                Console.WriteLine("admitted " + doc.admissionDetails.admissionDate.ToString("yyyy-MM-dd") + ", discharged " + doc.admissionDetails.dischargeDate.ToString("yyyy-MM-dd") + " by " + doc.admissionDetails.clinicianResponsible.name.fullName);
                foreach (var item in doc.presentingComplaint.items) Console.WriteLine("presenting complaint: " + item.description);
                foreach (var item in doc.dischargeDiagnoses.items) Console.WriteLine("diagnosis: " + item.code.displayName);
                foreach (var item in doc.medications.items) Console.WriteLine("medication: " + item.code.displayName);
                // Validation uses the schema folder from the second argument if one is given, and
                // SchemaFolder otherwise. It runs after the content is printed, so an invalid file
                // still shows its content.
                doc.ValidateAll(a.Length > 1 ? a[1] : SchemaFolder);
                foreach (var err in doc.errorsArray) Console.WriteLine("error: " + err);
                Console.WriteLine(doc.errorsArray.Count == 0 ? "valid" : doc.errorsArray.Count + " error(s)");
                return doc.errorsArray.Count == 0 ? 0 : 2;
            }));
            Add("discharge-send", "<folder>", Guarded(a =>
            {
                // Unlike gp2gp-send, the document sent is the built-in sample discharge, not a
                // file from the command line.
                var codec = new eDischarge.DischargeMessageCodec { Cda = SampleDischarge(), SenderEDI = "hospital01", ReceiverEDI = "practice01", PlacerOrderNo = "P1", FillerOrderNo = "F1" };
                // A test message is written into the folder, and the printed path joins that
                // folder with MessageFileName.
                var id = codec.CreateOutgoingTestMessage(a[0]);
                Console.WriteLine("message " + id + " written to " + Path.Combine(a[0], codec.MessageFileName));
                return 0;
            }));
            Add("discharge-receive", "<file> [accept|decline]", Guarded(a =>
            {
                var codec = new eDischarge.DischargeMessageCodec();
                var doc = codec.ConsumeIncomingMessage(a[0]);
                Console.WriteLine("discharge summary for " + doc.patient.name.fullName + " NHI " + doc.patient.nhi + ", " + doc.dischargeDiagnoses.items.Count + " diagnosis");
                // Anything except exactly "decline" as the second argument accepts the summary,
                // including no argument, "accept" or a misspelling.
                var accepted = a.Length < 2 || a[1] != "decline";
                // A new codec makes the reply from the incoming file's path and writes it into
                // that file's own folder, so a reply to "in/ds.xml" lands in "in". A decline
                // carries the reason "Not our patient"; an acceptance carries an empty reason.
                var reply = new eDischarge.DischargeMessageCodec().CreateResponseMessage(a[0], Path.GetDirectoryName(Path.GetFullPath(a[0])), accepted, accepted ? "" : "Not our patient");
                Console.WriteLine("reply " + reply + (accepted ? " (accepted)" : " (declined)"));
                return 0;
            }));
            Add("prescription-build", "<out.xml>", Guarded(a =>
            {
                var doc = SamplePrescription();
                doc.Save(a[0]);
                Console.WriteLine("saved " + a[0] + " (SCID " + doc.SCID + ")");
                return 0;
            }));
            Add("prescription-read", "<file>", Guarded(a =>
            {
                var doc = new ePrescribing.PrescriptionDocument(a[0]);
                Console.WriteLine("prescription " + doc.SCID + " v" + doc.versionNumber + " for " + doc.patient.name.fullName + " NHI " + doc.patient.nhi);
                foreach (var item in doc.prescription.items) Console.WriteLine("item " + item.sequenceNumber + ": " + item.code.displayName + ", " + item.supply.quantity + " " + item.supply.unit + " - " + item.patientInstructions);
                // Validation here always uses SchemaFolder; unlike discharge-read, there is no
                // argument to choose another folder.
                doc.ValidateAll(SchemaFolder);
                foreach (var err in doc.errorsArray) Console.WriteLine("error: " + err);
                Console.WriteLine(doc.errorsArray.Count == 0 ? "valid" : doc.errorsArray.Count + " error(s)");
                return doc.errorsArray.Count == 0 ? 0 : 2;
            }));
            Add("prescription-send", "<nzeps|hie> <out.xml> [key16]", Guarded(a =>
            {
                var codec = new ePrescribing.SimplMessageCodec { prescriptionDocument = SamplePrescription(), schemaLocation = SchemaFolder, softwareName = "Example" };
                // Only "hie" selects the HIE message type; any other first argument, not just
                // "nzeps", gives NZEPS.
                codec.messageType = a[0] == "hie" ? ePrescribing.MessageType.HIE : ePrescribing.MessageType.NZEPS;
                // A key is set only when a third argument is given; otherwise encryptionKey is
                // left as the codec has it.
                if (a.Length > 2) codec.encryptionKey = a[2];
                codec.CreateOutgoingMessage();
                // After CreateOutgoingMessage, the first entry of codec.messages is written to the
                // output file as text.
                File.WriteAllText(a[1], codec.messages[0]);
                Console.WriteLine(a[0] + " message for " + codec.prescriptionDocument.SCID + " written to " + a[1]);
                return 0;
            }));
            Add("prescription-receive", "<message.xml> [key16]", Guarded(a =>
            {
                var codec = new ePrescribing.SimplMessageCodec();
                if (a.Length > 1) codec.encryptionKey = a[1];
                // The message text is added to the codec before ConsumeIncomingMessage runs. The
                // lines below then read prescriptionDocument, messageType and errors from the same
                // codec.
                codec.AddMessage(File.ReadAllText(a[0]));
                codec.ConsumeIncomingMessage();
                var doc = codec.prescriptionDocument;
                // The null-conditional access prints empty text instead of throwing when the
                // consumed document has no patient.
                Console.WriteLine(codec.messageType + " message: prescription " + doc.SCID + " for " + doc.patient?.name.fullName + " NHI " + doc.patient?.nhi);
                foreach (var item in doc.prescription.items) Console.WriteLine("item " + item.sequenceNumber + ": " + item.code?.view + " " + item.itemStatus);
                // Errors collected by the codec are printed, but the exit code stays 0 whatever
                // they hold.
                foreach (var err in codec.errors) Console.WriteLine("error: " + err);
                return 0;
            }));
            Add("prescription-query", "<SCID|batchSize>", Guarded(a =>
            {
                int size;
                // A whole-number argument is taken as a batch size and gives a notification
                // request; anything else is taken as an SCID and gives a query. So "25" builds a
                // notification request of size 25, while "1A2B3C4D5E6F7G8H" builds a query for
                // that SCID. The request text is only printed.
                Console.WriteLine(int.TryParse(a[0], out size) ? ePrescribing.SimplMessageCodec.CreateNotificationRequestHIE(size) : ePrescribing.SimplMessageCodec.CreateQueryHIE(a[0], null));
                return 0;
            }));
            Add("html", "<xml> <xslt> <out.html>", Guarded(a =>
            {
                // The XML file, the stylesheet and the output path are passed in the order given
                // on the command line.
                new Transformer().toHTMLFile(a[0], a[1], a[2]);
                Console.WriteLine("written " + a[2]);
                return 0;
            }));
        }

        // A failing job prints its error and exits with 2.
        private static Func<string[], int> Guarded(Func<string[], int> run) => a =>
        {
            // IndexOutOfRangeException is left out of the catch filter, so a missing argument
            // (a[n] past the end) passes through to Main. Main then prints this command's usage
            // and exits with 1 instead of 2.
            try { return run(a); }
            catch (Exception ex) when (!(ex is IndexOutOfRangeException))
            {
                // Only the exception's message is shown, not its stack trace.
                Console.WriteLine("Error: " + ex.Message);
                return 2;
            }
        };

        // A discharge summary with its header parts, two text sections, a diagnosis, a medication and an allergy.
        private static eDischarge.DischargeDocument SampleDischarge()
        {
            // setId is fixed at "DS-1". The author, legal authenticator, usual GP, referring
            // provider and admission details are filled in on the objects the new document already
            // holds, while patient and custodian are replaced whole.
            var doc = new eDischarge.DischargeDocument { setId = "DS-1" };
            doc.patient = new ePrescribing.Patient { nhi = "ZZZ0016", name = new ePrescribing.PersonName { firstName = "Jane", lastName = "Doe" }, gender = "F", dob = new DateTime(1970, 5, 17) };
            doc.author.name = new ePrescribing.PersonName { firstName = "Ann", lastName = "Surgeon" };
            doc.author.id = new II("2.16.840.1.113883.2.18.3", "HP1111");
            doc.custodian = new Custodian { id = new II("2.16.840.1.113883.2.18.24", "HOSP1"), custodianName = "City Hospital" };
            doc.legalAuthenticator.name = new ePrescribing.PersonName { firstName = "Ann", lastName = "Surgeon" };
            doc.legalAuthenticator.organisationName = "City Hospital";
            doc.usualGP.name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" };
            doc.usualGP.id = new II("2.16.840.1.113883.2.18.3", "GP5678");
            doc.referringProvider.name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" };
            doc.referringProvider.id = new II("2.16.840.1.113883.2.18.3", "GP5678");
            var encounter = doc.admissionDetails;
            // Dates are relative to the day of the run: admission three days before today and
            // discharge today, so output differs from day to day.
            encounter.admissionDate = DateTime.Today.AddDays(-3);
            encounter.dischargeDate = DateTime.Today;
            encounter.clinicianResponsible.name = new ePrescribing.PersonName { firstName = "Ann", lastName = "Surgeon" };
            encounter.clinicianResponsible.id = new II("2.16.840.1.113883.2.18.3", "HP1111");
            encounter.healthcareFacility = new Code("F04051-A", "2.16.840.1.113883.2.18.66", "City Hospital");
            // The department has free text only, with no code, unlike the facility above.
            encounter.healthcareFacilityDepartment = new Code { originalText = "General Surgery" };
            // The text sections take plain strings, while diagnoses, medications and allergies
            // take item objects that carry a Code.
            doc.presentingComplaint.AddItem("Abdominal pain");
            doc.hospitalCourse.AddItem("Appendicectomy, uneventful recovery");
            doc.dischargeDiagnoses.AddItem(new eDischarge.DischargeDiagnosisItem { code = new Code("74400008", "2.16.840.1.113883.6.96", "Appendicitis") });
            doc.medications.AddItem(new eDischarge.MedicationItem { code = new Code("para", "2.16.840.1.113883.2.18.6", "Paracetamol 500 mg"), instructions = "2 tabs four times a day", description = "Paracetamol 500 mg" });
            doc.allergies.AddItem(new eDischarge.AllergyItem { allergen = new Code("penicillin", "2.16.840.1.113883.2.18.6", "Penicillin") });
            return doc;
        }

        // A prescription with one item.
        private static ePrescribing.PrescriptionDocument SamplePrescription()
        {
            // The SCID is a fixed sample value, so every built or sent sample prescription carries
            // the same one.
            var doc = new ePrescribing.PrescriptionDocument { SCID = "1A2B3C4D5E6F7G8H" };
            doc.patient = new ePrescribing.Patient { nhi = "ZZZ0016", name = new ePrescribing.PersonName { firstName = "Jane", lastName = "Doe" }, gender = "F", dob = new DateTime(1970, 5, 17) };
            doc.author = new ePrescribing.AuthoringPerson { name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" }, id = new II("2.16.840.1.113883.2.18.3.1", "12345") };
            doc.custodian = new Custodian { id = new II("2.16.840.1.113883.2.18.24", "FAC01"), custodianName = "Sending Practice" };
            var prescriber = new ePrescribing.AssignedPerformer { name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" }, organisationName = "Sending Practice" };
            var item = new ePrescribing.PrescriptionItem
            {
                code = new Code("10001", "2.16.840.1.113883.2.18.6", "Amoxicillin 500 mg capsule"), prescriptionDate = DateTime.Today, prescriber = prescriber,
                patientInstructions = "1 capsule three times a day", doseQuantity = 1, doseFrequencyPerDay = 3, sequenceNumber = 1
            };
            // Supply is filled in on the item's own supply object after the initializer and before
            // the item is added.
            item.supply.quantity = 15;
            item.supply.unit = "capsule";
            doc.prescription.AddItem(item);
            return doc;
        }

        // A GP2GP record with a patient, author, custodian, recipient, allergies, problems,
        // medications and a letter attached to the allergy (written beside the record).
        private static ClinicalDocument SampleRecord(string fileName)
        {
            // documentDate is stamped with the moment of building.
            var doc = new ClinicalDocument { documentDate = DateTime.Now };
            doc.recordTarget = new RecordTarget { nhi = "ZZZ0016", name = new Name { fname = "Jane", lname = "Doe" }, gender = "F", dob = new DateTime(1970, 5, 17) };
            doc.author = new Author { id = new II("2.16.840.1.113883.2.18.3", "PR1234"), softwareName = "Example", softwareVersion = "1.0" };
            // The author's organisation id is set part by part on the object the Author already
            // holds; the recipient's is set the same way below.
            doc.author.organisationId.root = "2.16.840.1.113883.2.18.24";
            doc.author.organisationId.extension = "FAC01";
            doc.author.orgName = "Sending Practice";
            doc.custodian = new Custodian { id = new II("2.16.840.1.113883.2.18.24", "FAC01"), custodianName = "Sending Practice" };
            doc.informationRecipient = new InformationRecipient { id = new II("2.16.840.1.113883.2.18.3", "GP5678"), name = new Name { fname = "Sam", lname = "Carter" } };
            doc.informationRecipient.organisationId.root = "2.16.840.1.113883.2.18.24";
            doc.informationRecipient.organisationId.extension = "FAC02";
            doc.informationRecipient.orgName = "Receiving Practice";

            // Dates here are strings of year, month and day digits, such as "20100101", not
            // DateTime values.
            var allergy = new Allergy { allergyType = new Code("419511003", "2.16.840.1.113883.6.96", "Drug allergy"), startDate = "20100101" };
            allergy.substance = new GP2GP.Observation { value = new Value { code = "penicillin", codeSystem = "2.16.840.1.113883.2.18.6", displayName = "Penicillin" } };
            // The reaction has original text only, with no code.
            allergy.reaction = new GP2GP.Observation { value = new Value { originalText = "Rash" } };
            doc.allergies.AddAllergy(allergy);

            var problem = new Problem { startDate = "20150301" };
            problem.code = new Code("195967001", "2.16.840.1.113883.6.96", "Asthma");
            doc.problems.AddProblem(problem);

            var drug = new Drug { code = new Code("frus", "2.16.840.1.113883.2.18.6", "Frusemide 40 mg"), instructions = "Take 1 tab daily", doseQuantity = 1, freq = 24, status = DrugStatus.current, startDate = "20200101" };
            doc.drugs.AddDrug(drug);

            // The letter's path replaces the output file's last extension, so "out.xml" in the
            // current folder becomes the full path of "out.letter.xml".
            var letter = Path.ChangeExtension(Path.GetFullPath(fileName), ".letter.xml");
            // The letter is written before it is attached, so the path handed to addAttachment
            // already names an existing file. A second build overwrites it.
            File.WriteAllText(letter, "<letter>Referral letter for Jane Doe</letter>");
            // The attachment is hung on the allergy, but the document is passed as well; its file
            // name is the full path built above.
            allergy.addAttachment(new ExternalDocument { fileName = letter, mimeType = MediaType_enum.Text_XML, fileDate = DateTime.Now, description = "Referral letter" }, doc);
            return doc;
        }
    }
}
