/*
 * Builds the sample record from Samples, renders it to HL7 v3 XML and checks the header, sections
 * and drug period. It also saves the record, reads it back into objects, and damages parts of the
 * XML or object model to see how parsing and Validate report the gaps. The last tests run the
 * schema Validator, the Analyser against a small options file, and the Transformer with a
 * one-template stylesheet.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;
using Xunit;

namespace GP2GP.Tests
{
    public class ClinicalDocumentTests
    {
        /// <summary>
        /// Every element lookup is qualified with this namespace, because a bare name such as
        /// "section" would match nothing in the rendered document.
        /// </summary>
        private static readonly XNamespace Hl7 = "urn:hl7-org:v3";

        [Fact]
        public void BuiltRecordRendersHeaderAndSections()
        {
            var doc = Samples.Record();
            // Single() requires the sample to hold exactly one drug, and a freq of 4 is expected
            // back as a period element with value 4 and unit h.
            doc.drugs.drugs.Single().freq = 4;
            var root = doc.Render().Root;

            Assert.Equal(Hl7 + "ClinicalDocument", root.Name);
            Assert.Equal("ZZZ0016", root.Descendants(Hl7 + "patientRole").Elements(Hl7 + "id").Single().Attribute("extension").Value);
            // Collects the code of every section, so the three Contains checks pass whatever order
            // the sections are rendered in.
            var codes = root.Descendants(Hl7 + "section").Select(s => s.Element(Hl7 + "code").Attribute("code").Value).ToList();
            Assert.Contains(Constants.SEC_CODE_ALLERGY, codes);
            Assert.Contains(Constants.SEC_CODE_PROBLEM, codes);
            Assert.Contains(Constants.SEC_CODE_REGMED, codes);
            var period = root.Descendants(Hl7 + "period").Single();
            Assert.Equal("4", period.Attribute("value").Value);
            Assert.Equal("h", period.Attribute("unit").Value);
        }

        [Fact]
        public void SavedRecordReadsBackIntoObjects()
        {
            var file = Path.Combine(Samples.NewFolder(), "record.xml");
            Samples.Record().save(file);

            var doc = new ClinicalDocument(file);

            Assert.Empty(doc.parsingErrors);
            Assert.Equal("Doe", doc.recordTarget.name.lname);
            Assert.Equal("Penicillin", doc.allergies.allergies.Single().substance.code.displayName);
            Assert.Equal("Asthma", doc.problems.problems.Single().code.displayName);
            Assert.Equal("Take 1 tab daily", doc.drugs.drugs.Single().instructions);
        }

        [Fact]
        public void UnknownSectionCodeIsReadAsGeneral()
        {
            var xml = Samples.Record().Render();
            // Relabels the first section with a code the reader does not know, and the test
            // expects it to be kept as a level-2 section under that key with the allergy list
            // coming back empty.
            xml.Root.Descendants(Hl7 + "section").First().Element(Hl7 + "code").SetAttributeValue("code", "99999-9");
            var file = Path.Combine(Samples.NewFolder(), "record.xml");
            xml.Save(file);

            var doc = new ClinicalDocument();
            doc.LoadFile(file);

            Assert.NotNull(doc.getLevel2ByDomainKey("99999-9"));
            Assert.Empty(doc.allergies.allergies);
        }

        [Fact]
        public void ValidRecordPassesRulesAndSchema()
        {
            var doc = Samples.Record();
            // Given the schema folder, ValidateAll checks the schema as well as the business
            // rules, and neither may report anything.
            doc.ValidateAll(Samples.SchemaFolder);
            Assert.Empty(doc.errorsArray);
        }

        [Fact]
        public void BrokenRecordFailsBusinessRules()
        {
            var doc = Samples.Record();
            // Three separate faults: an empty NHI, a gender outside M, F and UN, and no custodian.
            // Validate gathers a message for each into allErrors rather than stopping at the
            // first.
            doc.recordTarget.nhi = "";
            doc.recordTarget.gender = "X";
            doc.custodian = null;

            doc.Validate();

            // The messages are compared whole, so their exact wording and spacing must not change.
            Assert.Contains("RecordTarget:NHI (Id)cannot be empty", doc.allErrors);
            Assert.Contains("Gender must be 'M', 'F' or 'UN'", doc.allErrors);
            Assert.Contains("Header:There was no 'custodian' tag", doc.allErrors);

            // A target with a null NHI gets the same message as an empty one, and rendering it
            // still produces an id whose extension is not Constants.NHI.
            var noNhi = new RecordTarget { name = new Name { fname = "Jane", lname = "Doe" }, gender = "F" };
            noNhi.Validate();
            Assert.Contains("RecordTarget:NHI (Id)cannot be empty", noNhi.errors);
            Assert.NotEqual(Constants.NHI, noNhi.Render().Descendants(Hl7 + "id").First().Attribute("extension").Value);
        }

        [Fact]
        public void ReadRecordWithMissingPartsReportsOrMarksThem()
        {
            var xml = Samples.Record().Render();
            // Removes the authoring device's code and adds a participant holding only an
            // associatedEntity before the first component, to give the reader incomplete input.
            xml.Root.Descendants(Hl7 + "assignedAuthoringDevice").Elements(Hl7 + "code").Remove();
            xml.Root.Element(Hl7 + "component").AddBeforeSelf(new XElement(Hl7 + "participant", new XAttribute("typeCode", "IND"),
                new XElement(Hl7 + "associatedEntity", new XAttribute("classCode", "NOK"))));
            var file = Path.Combine(Samples.NewFolder(), "record.xml");
            xml.Save(file);

            var doc = new ClinicalDocument(file);
            doc.Validate();

            // The parse problems show up in allErrors after Validate, and the missing device code
            // is written back with nullFlavor NI.
            Assert.Contains(doc.allErrors, e => e.StartsWith("There was a parsing error"));
            Assert.Equal("NI", doc.Render().Root.Descendants(Hl7 + "assignedAuthoringDevice").Elements(Hl7 + "code").Single().Attribute("nullFlavor").Value);

            // A recipient built from null yields exactly two errors, while an author built from
            // null renders its code with nullFlavor NA rather than NI.
            var noRecipient = new InformationRecipient(null);
            noRecipient.Validate();
            Assert.Equal(2, noRecipient.errors.Count);
            Assert.Equal("NA", new Author(null).Render(Hl7).Descendants(Hl7 + "code").Single().Attribute("nullFlavor").Value);
        }

        [Fact]
        public void SchemaPassesARecordAndRejectsAnotherRoot()
        {
            var other = new XDocument(new XElement(Hl7 + "Prescription"));
            Assert.NotEmpty(new Validator().validate(other, Samples.SchemaFolder));

            var file = Path.Combine(Samples.NewFolder(), "record.xml");
            Samples.Record().save(file);
            // ValidateForFox takes a file path and returns its result as text, which is empty when
            // the file passes.
            Assert.Equal("", new Validator().ValidateForFox(file, Samples.SchemaFolder));
        }

        [Fact]
        public void AnalyserWarnsOfCodesMissingFromTheOptions()
        {
            var folder = Samples.NewFolder();
            var options = Path.Combine(folder, "options.xml");
            // The options allow only code M under that template id, so the sample's gender code F
            // is the one expected warning. The whole array is compared, so no other code in the
            // sample may raise a warning.
            File.WriteAllText(options, "<options><template template='2.16.840.1.113883.5.1'><option code='M'/></template></options>");
            var file = Path.Combine(folder, "record.xml");
            Samples.Record().save(file);

            var analyser = new Analyser();
            analyser.setReferenceFile(options);
            analyser.setDocument(file);
            analyser.validate();

            Assert.Equal(new[] { "The code (F) for tag administrativeGenderCode is not valid" }, analyser.warnings);
        }

        [Fact]
        public void TransformerRendersHtml()
        {
            var folder = Samples.NewFolder();
            var xml = Path.Combine(folder, "record.xml");
            Samples.Record().save(xml);
            var xslt = Path.Combine(folder, "show.xslt");
            // XPath 1.0 needs a prefix to match namespaced elements, so the stylesheet binds c to
            // the HL7 namespace. The stylesheet only copies the title into an h1.
            File.WriteAllText(xslt, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:c='urn:hl7-org:v3'>"
                + "<xsl:template match='/'><html><body><h1><xsl:value-of select='c:ClinicalDocument/c:title'/></h1></body></html></xsl:template></xsl:stylesheet>");
            var html = Path.Combine(folder, "record.html");

            new Transformer().toHTMLFile(xml, xslt, html);

            Assert.Equal("GP2GP Transfer Record", XDocument.Load(html).Descendants("h1").Single().Value);
            Assert.Contains("<h1>GP2GP Transfer Record</h1>", new Transformer().getHTMLString(xml, xslt));
        }
    }
}
