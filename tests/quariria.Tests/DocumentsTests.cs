/*
 * Checks three helpers: gzip storage of document bytes and its round trip, MIME sniffing that
 * falls back to "unknown/unknown", and the wrapping of letter text as RTF.
 */
using System;
using System.Linq;
using System.Text;
using quariria.documents;
using Xunit;

namespace quariria.Tests
{
    public class DocumentsTests
    {
        [Fact]
        public void StoredContentIsGzippedAndComesBack()
        {
            // The 17-character phrase is repeated 200 times, giving 3400 repetitive bytes that
            // compress well below their size.
            byte[] content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Referral letter. ", 200)));

            byte[] stored = Storage.Compress(content);

            // Gzip output always starts with the two magic bytes 0x1f 0x8b.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, stored.Take(2));
            Assert.True(stored.Length < content.Length);
            Assert.Equal(content, Storage.Decompress(stored));
        }

        [Theory]
        [InlineData("%PDF-1.4\n1 0 obj")]
        [InlineData("\u0089PNG\r\n\u001a\n")]
        [InlineData("Plain text letter")]
        public void MimeTypeIsUnknownWithoutUrlmon(string leading)
        {
            // FindMimeFromData is in Windows' urlmon.dll; elsewhere the call fails and is caught.
            byte[] data = Encoding.GetEncoding(28591).GetBytes(leading);

            // With the sniffing call failing, every input gets the fallback type and no extension,
            // whatever its leading bytes.
            Assert.Equal("unknown/unknown", Letters.GetMimeType(data));
            Assert.Null(Letters.GetMimeTypeAsExtension(data));
        }

        [Fact]
        public void LetterTextIsWrappedAsRtf()
        {
            Assert.Equal(Letters.RTF_HEAD + "Dear Dr Smith" + Letters.RTF_FOOT, Letters.WrapRtf("Dear Dr Smith"));
            // Text that is already RTF is returned as it is, not wrapped a second time.
            Assert.Equal(@"{\rtf1 Dear Dr Smith}", Letters.WrapRtf(@"{\rtf1 Dear Dr Smith}"));
            // A document cut short gets its closing brace.
            Assert.Equal(@"{\rtf1 Dear Dr Smith  }", Letters.WrapRtf(@"{\rtf1 Dear Dr Smith"));
            // Null input gives an empty string, not a wrapped empty document.
            Assert.Equal("", Letters.WrapRtf(null));
        }
    }
}
