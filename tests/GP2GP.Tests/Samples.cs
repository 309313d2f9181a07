/*
 * Builds the fixed documents the tests work on and gives each test its own scratch folder. Record
 * fills a GP2GP ClinicalDocument with patient, author, custodian, recipient and one allergy,
 * problem and drug. Discharge fills an eDischarge document, and Prescription fills an ePrescribing
 * document with a single item. Each call returns a new object, so a test can change its copy, as
 * the prescription tests do, without touching another test's data.
 */
using System;
using System.IO;
using GP2GP;
using GP2GP.Utility;

namespace GP2GP.Tests
{
    /// <summary>Documents with every part a job needs, and a fresh folder per test.</summary>
    internal static class Samples
    {
        /// <summary>
        /// The path is resolved against the test run's base directory, so the schema files are
        /// looked for in a Schema folder beside the test binaries.
        /// </summary>
        internal static readonly string SchemaFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema");

        internal static string NewFolder()
        {
            // Each folder is named by a new GUID in its 32-digit "N" form, so separate calls get
            // separate folders. Nothing here removes them.
            var folder = Path.Combine(Path.GetTempPath(), "gp2gp-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static ClinicalDocument Record()
        {
            var doc = new ClinicalDocument { documentDate = new DateTime(2024, 3, 1, 10, 0, 0) };
            doc.recordTarget = new RecordTarget { nhi = "ZZZ0016", name = new Name { fname = "Jane", lname = "Doe" }, gender = "F", dob = new DateTime(1970, 5, 17) };
            doc.author = new Author { id = new II("2.16.840.1.113883.2.18.3", "PR1234"), softwareName = "Tests", softwareVersion = "1.0" };
            // organisationId is filled in place rather than replaced. This only works because
            // Author already holds an identifier object once constructed, and the recipient below
            // relies on the same.
            doc.author.organisationId.root = "2.16.840.1.113883.2.18.24";
            doc.author.organisationId.extension = "FAC01";
            doc.author.orgName = "Sending Practice";
            doc.custodian = new Custodian { id = new II("2.16.840.1.113883.2.18.24", "FAC01"), custodianName = "Sending Practice" };
            doc.informationRecipient = new InformationRecipient { id = new II("2.16.840.1.113883.2.18.3", "GP5678"), name = new Name { fname = "Sam", lname = "Carter" } };
            doc.informationRecipient.organisationId.root = "2.16.840.1.113883.2.18.24";
            doc.informationRecipient.organisationId.extension = "FAC02";
            doc.informationRecipient.orgName = "Receiving Practice";

            // Allergy and problem start dates are plain digit strings in year, month, day order.
            // documentDate and dob, by contrast, are DateTime values.
            var allergy = new Allergy { allergyType = new Code("419511003", "2.16.840.1.113883.6.96", "Drug allergy"), startDate = "20100101" };
            allergy.substance = new Observation { value = new Value { code = "penicillin", codeSystem = "2.16.840.1.113883.2.18.6", displayName = "Penicillin" } };
            allergy.reaction = new Observation { value = new Value { originalText = "Rash" } };
            // Entries go through the collections' Add methods rather than being assigned as
            // properties.
            doc.allergies.AddAllergy(allergy);
            doc.problems.AddProblem(new Problem { code = new Code("195967001", "2.16.840.1.113883.6.96", "Asthma"), startDate = "20150301" });
            doc.drugs.AddDrug(new Drug { code = new Code("frus", "2.16.840.1.113883.2.18.6", "Frusemide 40 mg"), instructions = "Take 1 tab daily", doseQuantity = 1, freq = 24, status = DrugStatus.current, startDate = "20200101" });
            return doc;
        }

        internal static eDischarge.DischargeDocument Discharge()
        {
            var doc = new eDischarge.DischargeDocument { setId = "DS-1" };
            doc.patient = new ePrescribing.Patient { nhi = "ZZZ0016", name = new ePrescribing.PersonName { firstName = "Jane", lastName = "Doe" }, gender = "F", dob = new DateTime(1970, 5, 17) };
            // Author, legal authenticator, usual GP, referring provider and admission details are
            // filled member by member, so DischargeDocument must create those objects itself.
            // Patient and custodian are replaced whole.
            doc.author.name = new ePrescribing.PersonName { firstName = "Ann", lastName = "Surgeon" };
            doc.custodian = new Custodian { id = new II("2.16.840.1.113883.2.18.24", "HOSP1"), custodianName = "City Hospital" };
            doc.legalAuthenticator.name = new ePrescribing.PersonName { firstName = "Ann", lastName = "Surgeon" };
            doc.legalAuthenticator.organisationName = "City Hospital";
            doc.usualGP.name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" };
            doc.referringProvider.name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" };
            doc.referringProvider.id = new II("2.16.840.1.113883.2.18.3", "GP5678");
            doc.admissionDetails.admissionDate = new DateTime(2024, 3, 1);
            doc.admissionDetails.dischargeDate = new DateTime(2024, 3, 4);
            doc.admissionDetails.clinicianResponsible.name = new ePrescribing.PersonName { firstName = "Ann", lastName = "Surgeon" };
            // The discharge method and department carry only originalText. The facility and the
            // diagnosis use a coded value with code, system and display name.
            doc.admissionDetails.dischargeMethod = new Code { originalText = "Home" };
            doc.admissionDetails.healthcareFacility = new Code("F04051-A", "2.16.840.1.113883.2.18.66", "City Hospital");
            doc.admissionDetails.healthcareFacilityDepartment = new Code { originalText = "General Surgery" };
            doc.presentingComplaint.AddItem("Abdominal pain");
            doc.dischargeDiagnoses.AddItem(new eDischarge.DischargeDiagnosisItem { code = new Code("74400008", "2.16.840.1.113883.6.96", "Appendicitis") });
            return doc;
        }

        internal static ePrescribing.PrescriptionDocument Prescription()
        {
            // The prescription tests assert this SCID and the drug display name after saving,
            // sending or decoding. Changing them here means changing those assertions too.
            var doc = new ePrescribing.PrescriptionDocument { SCID = "1A2B3C4D5E6F7G8H" };
            doc.patient = new ePrescribing.Patient { nhi = "ZZZ0016", name = new ePrescribing.PersonName { firstName = "Jane", lastName = "Doe" }, gender = "F", dob = new DateTime(1970, 5, 17) };
            doc.author = new ePrescribing.AuthoringPerson { name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" }, id = new II("2.16.840.1.113883.2.18.3.1", "12345") };
            doc.custodian = new Custodian { id = new II("2.16.840.1.113883.2.18.24", "FAC01"), custodianName = "Sending Practice" };
            var item = new ePrescribing.PrescriptionItem
            {
                code = new Code("10001", "2.16.840.1.113883.2.18.26", "Amoxicillin 500 mg capsule"), prescriptionDate = new DateTime(2024, 3, 1), sequenceNumber = 1,
                prescriber = new ePrescribing.AssignedPerformer { name = new ePrescribing.PersonName { firstName = "Sam", lastName = "Carter" }, organisationName = "Sending Practice" },
                patientInstructions = "1 capsule three times a day"
            };
            // supply is filled through the item's own object. The read-back test expects this
            // quantity of 15, and another test sets it to 0 to fail validation.
            item.supply.quantity = 15;
            item.supply.unit = "capsule";
            doc.prescription.AddItem(item);
            return doc;
        }
    }
}
