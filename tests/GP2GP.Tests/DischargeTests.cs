/*
 * Builds the sample discharge summary from Samples, saves it, reads it back through
 * DischargeDocument and runs the checks. It then damages the XML or fields to look for the
 * expected messages in allErrors. DischargeMessageCodec carries the summary in an HL7 v2 message:
 * the message is written to a file named after MessageID, consumed back into a document and
 * answered with a response file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using eDischarge;
using Xunit;

namespace GP2GP.Tests
{
    public class DischargeTests
    {
        private static readonly XNamespace Hl7 = "urn:hl7-org:v3";

        [Fact]
        public void SavedSummaryReadsBackAndPassesChecks()
        {
            var file = Path.Combine(Samples.NewFolder(), "discharge.xml");
            Samples.Discharge().Save(file);

            var doc = new DischargeDocument(file);
            doc.ValidateAll(Samples.SchemaFolder);

            Assert.Empty(doc.errorsArray);
            Assert.Equal("ZZZ0016", doc.patient.nhi);
            Assert.Equal(new DateTime(2024, 3, 4), doc.admissionDetails.dischargeDate);
            Assert.Equal("Abdominal pain", doc.presentingComplaint.items.Single().description);
            Assert.Equal("Appendicitis", doc.dischargeDiagnoses.items.Single().code.displayName);

            var xml = XDocument.Load(file);
            // A bare participant with typeCode REF and no children cannot be read, and the
            // resulting message is found in allErrors after Validate.
            xml.Root.Element(Hl7 + "component").AddBeforeSelf(new XElement(Hl7 + "participant", new XAttribute("typeCode", "REF")));
            xml.Save(file);
            doc = new DischargeDocument(file);
            doc.Validate();
            Assert.Contains("Participant: Unspecified Parsing error", doc.allErrors);
        }

        [Fact]
        public void SummaryWithoutAuthenticatorOrDatesFailsChecks()
        {
            var doc = Samples.Discharge();
            // Validate treats both an empty organisation name and DateTime.MinValue as missing
            // values.
            doc.legalAuthenticator.organisationName = "";
            doc.admissionDetails.dischargeDate = DateTime.MinValue;

            doc.Validate();

            Assert.Contains("Legal Authenticator: Organisation Name missing.", doc.allErrors);
            Assert.Contains("Encompassing Encounter: Discharge Date missing.", doc.allErrors);
        }

        [Fact]
        public void ProblemKeepsTheStatusOfItsStatusObservation()
        {
            // The problem observation carries a nested REFR observation with its own code and
            // value, and ProblemListItem is built directly from this XML.
            var observation = new XElement(Hl7 + "observation",
                new XElement(Hl7 + "code", new XAttribute("code", "195967001"), new XAttribute("codeSystem", "2.16.840.1.113883.6.96"), new XAttribute("displayName", "Asthma")),
                new XElement(Hl7 + "entryRelationship", new XAttribute("typeCode", "REFR"),
                    new XElement(Hl7 + "observation", new XElement(Hl7 + "code", new XAttribute("code", "26349005")), new XElement(Hl7 + "value", new XAttribute("code", "90734009")))));
            var doc = Samples.Discharge();
            doc.problemList.AddItem(new ProblemListItem(observation));

            // Single() requires exactly one nested observation with this code after rendering, so
            // the sample must hold no other, and its value code has to survive the read and the
            // render.
            var status = doc.Render().Descendants(Hl7 + "entryRelationship").Elements(Hl7 + "observation")
                .Single(o => (string)o.Element(Hl7 + "code").Attribute("code") == "26349005").Element(Hl7 + "value");
            Assert.Equal("90734009", (string)status.Attribute("code"));
        }

        [Fact]
        public void MessageCarriesTheSummaryAndIsAnswered()
        {
            var folder = Samples.NewFolder();
            var codec = new DischargeMessageCodec { Cda = Samples.Discharge(), SenderEDI = "hospital01", ReceiverEDI = "practice01", PlacerOrderNo = "P1", FillerOrderNo = "F1", MessageID = "M1" };
            codec.CreateOutgoingTestMessage(folder);
            var message = Path.Combine(folder, "M1.hl7");
            // HL7 v2 segments end with a carriage return, so splitting on it and dropping empty
            // entries must count nine segments.
            Assert.Equal(9, File.ReadAllText(message).Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries).Length);

            var received = new DischargeMessageCodec().ConsumeIncomingMessage(message);
            Assert.Equal("Doe", received.patient.name.lastName);
            Assert.Equal("Appendicitis", received.dischargeDiagnoses.items.Single().code.displayName);

            // The responder gets its own MessageID, so the reply is written to R1.hl7. Passing
            // false with a reason gives the AR code in the MSA segment.
            new DischargeMessageCodec { MessageID = "R1" }.CreateResponseMessage(message, folder, false, "Not our patient");
            var reply = File.ReadAllText(Path.Combine(folder, "R1.hl7")).Split('\r');
            // The reply swaps the parties so that practice01 sends and hospital01 receives. It
            // points MSA back to M1 and carries the reason in the third segment.
            Assert.StartsWith("MSH|^~\\&||practice01||hospital01|", reply[0]);
            Assert.Equal("MSA|AR|M1", reply[1]);
            Assert.Contains("DNOS^Not our patient^HL70336", reply[2]);
        }

        [Fact]
        public void MimePackageHoldsNoLineBreaks()
        {
            var package = DischargeMessageCodec.GetMimePackage(Samples.Discharge());

            // A carriage return or line feed inside the package would split it across HL7
            // segments, so neither may appear.
            Assert.DoesNotContain("\r", package);
            Assert.DoesNotContain("\n", package);
            Assert.Contains("Content-Type: text/xml", package);
        }

        [Fact]
        public void OtherMessageTypeIsRefused()
        {
            var file = Path.Combine(Samples.NewFolder(), "other.hl7");
            // A message of type ORU^R01 is refused with a plain Exception. Assert.Throws matches
            // the exact type, so a subclass would fail the test.
            File.WriteAllText(file, "MSH|^~\\&||a|b|c|20240101||ORU^R01|1|P|2.4\rPID|1\r");

            Assert.Equal("Not a RSD Message Type", Assert.Throws<Exception>(() => new DischargeMessageCodec().ConsumeIncomingMessage(file)).Message);
        }
    }
}
