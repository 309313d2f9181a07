/*
 * Checks that text encrypted by Encryptor comes back from Decryptor under the same key for both
 * AES and TripleDES, and that Decrypt answers an expired text or a wrong key with an empty string
 * rather than an exception.
 */
using Evnerix.Eclair.Encryption;
using Xunit;

namespace Evnerix.Eclair.Encryption.Tests
{
    public class EncryptionTests
    {
        [Theory]
        [InlineData(Encryptor.Type.AES, Decryptor.Type.AES)]
        [InlineData(Encryptor.Type.TripleDES, Decryptor.Type.TripleDES)]
        public void RoundTripKeepsNonAsciiText(Encryptor.Type encryptWith, Decryptor.Type decryptWith)
        {
            // The accented letters need more than ASCII, so the round trip also shows that the
            // text's encoding survives.
            var cipher = new Encryptor { Algorithm = encryptWith }.Encrypt("shared-key", "café ñandú");
            Assert.NotEqual("", cipher);

            var decryptor = new Decryptor { Algorithm = decryptWith };
            Assert.Equal("café ñandú", decryptor.Decrypt("shared-key", cipher));
        }

        [Fact]
        public void ExpiredTextIsRefused()
        {
            var cipher = new Encryptor().Encrypt("shared-key", "old news");
            // Any age is past a negative time to live.
            var decryptor = new Decryptor { TtlMinutes = -1 };
            Assert.Equal("", decryptor.Decrypt("shared-key", cipher));
        }

        [Fact]
        public void WrongKeyIsRefused()
        {
            var cipher = new Encryptor().Encrypt("shared-key", "secret");
            var decryptor = new Decryptor();
            Assert.Equal("", decryptor.Decrypt("another-key", cipher));
        }
    }
}
