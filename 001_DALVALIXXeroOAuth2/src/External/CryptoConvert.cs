namespace DALVALIX.Xero.OAuth2.External
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;

    internal static class CryptoConvert
    {
        private const byte PublicKeyBlob = 0x06;
        private const uint Rsa1Magic = 0x31415352;

        /// <summary>
        /// Reads the RSA public key of a CAPI PUBLICKEYBLOB, or of a strong-name public key (a 12-byte
        /// header before the PUBLICKEYBLOB, as <see cref="System.Reflection.AssemblyName.GetPublicKey"/>
        /// gives it). CAPI numbers are little-endian.
        /// </summary>
        public static RSA FromCapiKeyBlob(byte[] blob)
        {
            var offset = blob.Length > 12 && blob[0] != PublicKeyBlob ? 12 : 0;
            if (blob.Length < offset + 20 || blob[offset] != PublicKeyBlob || BitConverter.ToUInt32(blob, offset + 8) != Rsa1Magic)
            {
                throw new CryptographicException("Not an RSA public key blob.");
            }

            var modulusLength = BitConverter.ToInt32(blob, offset + 12) / 8;
            if (blob.Length < offset + 20 + modulusLength)
            {
                throw new CryptographicException("The RSA public key blob is too short.");
            }

            var exponent = Enumerable.Reverse(BitConverter.GetBytes(BitConverter.ToUInt32(blob, offset + 16))).SkipWhile(b => b == 0).ToArray();
            var modulus = Enumerable.Reverse(blob.Skip(offset + 20).Take(modulusLength)).ToArray();

            var rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters { Exponent = exponent, Modulus = modulus });
            return rsa;
        }
    }
}
