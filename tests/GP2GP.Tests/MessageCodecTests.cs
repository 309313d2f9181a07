/*
 * Checks MessageCodec's round trip for a clinical record: Sender sets up a codec with the record,
 * EDI ids, order numbers and schema folder, CreateOutgoingMessage writes the message file into a
 * fresh folder from Samples, and a new codec reads it back. The tests cover an attachment kept
 * byte for byte, the segment layout, refusal of an invalid record, and encryption.
 */
using System;
using System.IO;
using System.Linq;
using GP2GP;
using MimeHandler;
using Xunit;

namespace GP2GP.Tests
{
    public class MessageCodecTests
    {
        private static MessageCodec Sender(ClinicalDocument doc) => new MessageCodec
        {
            Cda = doc, SenderEDI = "sender01", ReceiverEDI = "receiver01", PlacerOrderNo = "P1", FillerOrderNo = "F1", SchemaLocation = Samples.SchemaFolder
        };

        // A record whose allergy carries a binary attachment holding every byte value.
        private static (ClinicalDocument Doc, byte[] Bytes) RecordWithAttachment(string folder)
        {
            // Bytes 0 to 255 and then CR LF LF CR, 260 in all, so every value, including both
            // line-break bytes in either order, has to pass through a message whose segments end
            // in CR.
            var bytes = Enumerable.Range(0, 256).Select(i => (byte)i).Concat(new byte[] { 13, 10, 10, 13 }).ToArray();
            var file = Path.Combine(folder, "scan.gz");
            File.WriteAllBytes(file, bytes);
            var doc = Samples.Record();
            doc.allergies.allergies[0].addAttachment(new ExternalDocument { fileName = file, mimeType = MediaType_enum.Application_XGZip, fileDate = DateTime.Today, description = "Scan" }, doc);
            return (doc, bytes);
        }

        [Fact]
        public void MessageCarriesTheRecordAndItsAttachmentsBackByteForByte()
        {
            var folder = Samples.NewFolder();
            var (doc, bytes) = RecordWithAttachment(folder);
            var codec = Sender(doc);
            codec.CreateOutgoingMessage(folder);
            var message = Path.Combine(folder, codec.MessageFileName);
            // Deleting the source file first means the contents compared below can only have come
            // from the message itself.
            File.Delete(Path.Combine(folder, "scan.gz"));

            var received = new MessageCodec().ConsumeIncomingMessage(message);

            Assert.Equal("ZZZ0016", received.recordTarget.nhi);
            Assert.Equal("Asthma", received.problems.problems.Single().code.displayName);
            // The attachment went in through the first allergy but is expected back among the
            // correspondence's external documents.
            var attachment = received.correspondence.externalDocuments.Single();
            Assert.Equal(MediaType_enum.Application_XGZip, attachment.mimeType);
            Assert.Equal(bytes, attachment.contents);
        }

        [Fact]
        public void MessageHasOneLinePerSegment()
        {
            var folder = Samples.NewFolder();
            var codec = Sender(RecordWithAttachment(folder).Doc);
            codec.CreateOutgoingMessage(folder);

            var segments = File.ReadAllText(Path.Combine(folder, codec.MessageFileName)).Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // Splitting on CR must give exactly these five segments in this order; even with the
            // attachment's CR and LF bytes present, the last one, OBX, must still hold no LF.
            Assert.Equal(new[] { "MSH", "PID", "ORC", "OBR", "OBX" }, segments.Select(s => s.Substring(0, 3)));
            Assert.DoesNotContain('\n', segments[4]);
        }

        [Fact]
        public void InvalidRecordIsNotSent()
        {
            var folder = Samples.NewFolder();
            var doc = Samples.Record();
            doc.recordTarget.nhi = "";

            var error = Assert.Throws<Exception>(() => Sender(doc).CreateOutgoingMessage(folder));

            Assert.Equal("Clinical Document fails Business Validation", error.Message);
            // The fresh folder is still empty, so validation runs before any file is written.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void EncryptedMessageOpensWithTheRightKeyOnly()
        {
            var folder = Samples.NewFolder();
            var codec = Sender(Samples.Record());
            codec.CreateOutgoingMessage(folder);
            var plain = Path.Combine(folder, codec.MessageFileName);
            // The last argument, true, is expected to delete the plain message, leaving only the
            // ENC_-prefixed copy, whose text no longer shows the NHI.
            codec.EncryptOutgoingMessage(plain, "0123456789abcdef", folder, true);
            var encrypted = Path.Combine(folder, "ENC_" + codec.MessageFileName);
            Assert.False(File.Exists(plain));
            Assert.DoesNotContain("ZZZ0016", File.ReadAllText(encrypted));

            Assert.Equal("ZZZ0016", new MessageCodec().ConsumeIncomingEncryptedMessage(encrypted, "0123456789abcdef").recordTarget.nhi);
            Assert.Equal("Invalid Encryption Key", Assert.Throws<Exception>(() => new MessageCodec().ConsumeIncomingEncryptedMessage(encrypted, "short")).Message);
            // Last: a failed decryption leaves its files open.
            Assert.ThrowsAny<Exception>(() => new MessageCodec().ConsumeIncomingEncryptedMessage(encrypted, "fedcba9876543210"));
        }
    }
}
