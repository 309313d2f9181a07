/*
 * Exercises the prescription document and SimplMessageCodec on documents built by
 * Samples.Prescription. One test saves a document to a file, reads it back and runs schema
 * validation. Another blanks required parts and checks the messages that Validate collects. Two
 * tests send a document from one codec's CreateOutgoingMessage into a second codec's AddMessage
 * and ConsumeIncomingMessage: once as an encrypted NZEPS message and once as HIE. The last test
 * checks the static request builders.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ePrescribing;
using Xunit;

namespace GP2GP.Tests
{
    public class PrescriptionTests
    {
        private const string Key = "0123456789abcdef";

        [Fact]
        public void SavedPrescriptionReadsBackAndPassesChecks()
        {
            var file = Path.Combine(Samples.NewFolder(), "prescription.xml");
            Samples.Prescription().Save(file);

            var doc = new PrescriptionDocument(file);
            // ValidateAll is given the Samples schema folder. An empty errorsArray afterwards
            // means the read-back document passed its checks.
            doc.ValidateAll(Samples.SchemaFolder);

            Assert.Empty(doc.errorsArray);
            Assert.Equal("1A2B3C4D5E6F7G8H", doc.SCID);
            var item = doc.prescription.items.Single();
            Assert.Equal("Amoxicillin 500 mg capsule", item.code.displayName);
            Assert.Equal(15, item.supply.quantity);
        }

        [Fact]
        public void PrescriptionWithoutSupplyOrPrescriberFailsChecks()
        {
            var doc = Samples.Prescription();
            var item = doc.prescription.items.Single();
            // Zero quantity, no prescriber and an empty SCID each break a different rule, so one
            // Validate call is expected to produce three separate messages.
            item.supply.quantity = 0;
            item.prescriber = null;
            doc.SCID = "";

            doc.Validate();

            Assert.Contains("Header: SCID must be present.", doc.allErrors);
            // Item messages are matched only by their ending, so whatever prefix Validate puts in
            // front of them is not pinned.
            Assert.Contains(doc.allErrors, e => e.EndsWith("Supply Quantity must be greater than 0"));
            Assert.Contains(doc.allErrors, e => e.EndsWith("Prescriber is missing"));
        }

        [Fact]
        public void NzepsMessageIsEncryptedAndOpensWithTheRightKeyOnly()
        {
            var doc = Samples.Prescription();
            // A non-ASCII letter in the name checks that text survives encryption and decoding
            // unchanged.
            doc.patient.name.lastName = "T\u0101ne";
            doc.consolidatedSCID.AddRange(new[] { "SCID-A", "SCID-B" });
            var sender = new SimplMessageCodec { prescriptionDocument = doc, encryptionKey = Key, schemaLocation = Samples.SchemaFolder };
            sender.CreateOutgoingMessage();
            var message = sender.messages.Single();
            // The drug name must not appear in the outgoing text, which shows the prescription
            // content is not sent readable.
            Assert.DoesNotContain("Amoxicillin", message);

            var receiver = new SimplMessageCodec { encryptionKey = Key };
            receiver.AddMessage(message);
            receiver.ConsumeIncomingMessage();
            Assert.Equal("1A2B3C4D5E6F7G8H", receiver.prescriptionDocument.SCID);
            Assert.Equal("Amoxicillin 500 mg capsule", receiver.prescriptionDocument.prescription.items.Single().code.displayName);
            Assert.Equal("T\u0101ne", receiver.prescriptionDocument.patient.name.lastName);
            Assert.Equal(new[] { "SCID-A", "SCID-B" }, receiver.prescriptionDocument.consolidatedSCID);

            // A key of the same length with different characters must make consuming fail.
            // ThrowsAny leaves the exception type open.
            var wrongKey = new SimplMessageCodec { encryptionKey = "fedcba9876543210" };
            wrongKey.AddMessage(message);
            Assert.ThrowsAny<Exception>(() => wrongKey.ConsumeIncomingMessage());
            // A five-character key makes CreateOutgoingMessage throw exactly Exception, with the
            // message 'Invalid Encryption Key'.
            Assert.Equal("Invalid Encryption Key", Assert.Throws<Exception>(() => new SimplMessageCodec { prescriptionDocument = Samples.Prescription(), encryptionKey = "short" }.CreateOutgoingMessage()).Message);
        }

        [Fact]
        public void HieMessageRoundTripsInTheNamespaceOfTheQueries()
        {
            var sender = new SimplMessageCodec { prescriptionDocument = Samples.Prescription(), messageType = MessageType.HIE, schemaLocation = Samples.SchemaFolder };
            sender.CreateOutgoingMessage();
            // The root namespace of a produced HIE message is the reference that each HIE request
            // builder below must match.
            var hie = XDocument.Parse(sender.messages.Single()).Root.Name.Namespace;

            Assert.Equal(hie, XDocument.Parse(SimplMessageCodec.CreateQueryHIE("1A2B3C4D5E6F7G8H", "1")).Root.Name.Namespace);
            Assert.Equal(hie, XDocument.Parse(SimplMessageCodec.CreateNotificationRequestHIE(10)).Root.Name.Namespace);
            Assert.Equal(hie, XDocument.Parse(SimplMessageCodec.CreateNotificationAcknowledgementHIE("T1")).Root.Name.Namespace);

            // Neither messageType nor a key is set on the receiver, so it has to recognise HIE
            // from the message itself. Sending and consuming HIE also work with no encryptionKey
            // at all.
            var receiver = new SimplMessageCodec();
            receiver.AddMessage(sender.messages.Single());
            receiver.ConsumeIncomingMessage();
            Assert.Equal(MessageType.HIE, receiver.messageType);
            Assert.Equal("Doe", receiver.prescriptionDocument.patient.name.lastName);
            Assert.Equal("Amoxicillin 500 mg capsule", receiver.prescriptionDocument.prescription.items.Single().code.displayName);
        }

        [Fact]
        public void NzepsRequestsNameTheirSubject()
        {
            // The NZEPS query carries the SCID under WFScript, the notification request carries
            // its total, and the acknowledgement carries its batch number. An empty SCID makes
            // CreateQuery throw.
            Assert.Equal("1A2B3C4D5E6F7G8H", XDocument.Parse(SimplMessageCodec.CreateQuery("1A2B3C4D5E6F7G8H")).Root.Element("WFScript").Element("SCID").Value);
            Assert.Equal("5", XDocument.Parse(SimplMessageCodec.CreateNotificationRequest(5)).Root.Element("total").Value);
            Assert.Equal("B7", XDocument.Parse(SimplMessageCodec.CreateNotificationAcknowledgement("B7")).Root.Element("batchNumber").Value);
            Assert.Throws<Exception>(() => SimplMessageCodec.CreateQuery(""));
        }
    }
}
