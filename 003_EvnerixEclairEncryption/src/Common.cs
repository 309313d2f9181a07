using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Evnerix.Eclair.Encryption
{
    internal class Common
    {
        /// <summary>
        /// Serves two roles: the default TTL in minutes, and, as EncryptionTTL + 2 = 12, the length
        /// of the timestamp prefix and the offset of its minute digits. Changing it also moves
        /// where the timestamp is split.
        /// </summary>
        public const int EncryptionTTL = 10;

        protected enum CryptoMethod
        {
            Encrypt,
            Decrypt
        }

        protected SymmetricAlgorithm mSymmetricAlgorithm;
        protected String SharedKey;
        protected byte[] InitialisationVector;

        private String _Error;
        /// <summary>
        /// This is only written on failure, so an instance that never failed returns null.
        /// </summary>
        protected String ErrorMessage
        {
            get { return _Error; }
            set { _Error = value; }
        }

        /// <summary>
        /// The output is Base64 of the IV followed by the CBC ciphertext. The plaintext is the
        /// 12-character local timestamp (yyyyMMddHHmm) followed by Source. A null Source throws
        /// before the try.
        /// </summary>
        protected String Encrypt(String Source)
        {
            if (Source.Length == 0)
            {
                this.ErrorMessage = "Source string is zero length";
                return "";
            }

            try
            {
                // The decrypt side strips and checks this prefix by fixed position, so its width
                // must stay at 12.
                Source = ISODateTimeFormat(DateTime.Now) + Source;
                //set the IV for the chosen alogorithm - use defalt for TripleDES
                if (mSymmetricAlgorithm is AesManaged)
                    InitialisationVector = new byte[16];
                else
                    InitialisationVector = new byte[8];


                //get bytes for source
                byte[] SourceByteArray = Encoding.UTF8.GetBytes(Source);

                //Create the encryption service provider
                byte[] legalKey = GetLegalKey(SharedKey);
                // This must run before the IV is written to ms, because for encryption this call
                // generates the IV that goes into the output.
                ICryptoTransform transform = CreateServiceProvider(legalKey, CryptoMethod.Encrypt);

                //The memory stream is required to store the encrypted values
                MemoryStream ms = new MemoryStream();

                //to allow for the legal key size validation we should append the IV to the front of the array 
                //when decrypting we need to pass a smaller buffer for the actual CipherText
                //refer to InitialisationVector within encrypt
                ms.Write(InitialisationVector, 0, InitialisationVector.GetLength(0));

                //The Cypto Stream does the actual encryption - using the ms MemoryStream
                CryptoStream cStream = new CryptoStream(ms, transform, CryptoStreamMode.Write);

                //now write the source string to the stream
                cStream.Write(SourceByteArray, 0, SourceByteArray.Length);

                //pad end of stream if neccessary
                cStream.FlushFinalBlock();

                //close all streams
                ms.Close();
                // MemoryStream.ToArray still works after Close, so reading the result below is
                // valid.
                cStream.Close();

                //Clear the Symmetric Provider
                mSymmetricAlgorithm.Clear();
 
                //encode to b64string 
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                this.ErrorMessage = e.Message;
            }
            return "";
        }

        /*Create a transform for the encryption algorithm
        * and set the common properites
        * the transform can be set to encrypt or decrypt
        */
        protected ICryptoTransform CreateServiceProvider(byte[] key, CryptoMethod method)
        {
            //Set commmon properties
            mSymmetricAlgorithm.Clear();
            // Clear resets the provider before reuse. For Decrypt, the caller must already have
            // set InitialisationVector from the input, since only the Encrypt branch generates
            // one.
            mSymmetricAlgorithm.Padding = PaddingMode.PKCS7;
            mSymmetricAlgorithm.Mode = CipherMode.CBC;

            switch (method)
            {
                case CryptoMethod.Encrypt:
                    mSymmetricAlgorithm.GenerateIV();
                    InitialisationVector = mSymmetricAlgorithm.IV;
                    return mSymmetricAlgorithm.CreateEncryptor(key, InitialisationVector);
                case CryptoMethod .Decrypt:
                    return mSymmetricAlgorithm.CreateDecryptor(key, InitialisationVector);
	            default :
                    throw new CryptographicException("Method '" + method + "' not supported.");
            }
        }

        //-----------------------------------------------------------------------------
        protected byte[] GetLegalKey(String Key)
        {
            //get the min and max sizes for the key for the chosen provider
            //note min and max are in bits so divide by 8 to get bytes
            int minAllowedKeySize = mSymmetricAlgorithm.LegalKeySizes[0].MinSize;
            int maxAllowedKeySize = mSymmetricAlgorithm.LegalKeySizes[0].MaxSize;

            // Each char becomes one Latin-1 byte. For AES (128 to 256 bits), keys of 32 or more
            // chars are cut to 32, 16 to 31 chars are padded to 32, and shorter keys are padded to
            // 16. For example, 5 chars give 16 bytes and 20 chars give 32 bytes.
            if (Key.Length * 8 >= maxAllowedKeySize)
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(Key.Substring(0, maxAllowedKeySize / 8));
            else if (Key.Length * 8 < minAllowedKeySize)
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(Key.PadRight(minAllowedKeySize / 8, ' '));
            else
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(Key.PadRight(maxAllowedKeySize / 8, ' '));
        }


        protected byte[] GetLegalIv(String iv)
        {
            // This uses the same sizing rule as GetLegalKey, applied to block sizes instead of key
            // sizes.
            int minAllowedSize = mSymmetricAlgorithm.LegalBlockSizes[0].MinSize;
            int maxAllowedSize = mSymmetricAlgorithm.LegalBlockSizes[0].MaxSize;

            if (iv.Length * 8 >= maxAllowedSize)
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(iv.Substring(0, maxAllowedSize / 8));
            else if (iv.Length * 8 < minAllowedSize)
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(iv.PadRight(minAllowedSize / 8, ' '));
            else
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(iv.PadRight(maxAllowedSize / 8, ' '));
        }


        protected String Decrypt(String Source)
        {
            if (Source.Length == 0)
            {
                this.ErrorMessage = "Source string is zero length";
                return "";
            }

            try
            {
                //get the byte array from the base 64 string
                byte[] base64ByteArray = Convert.FromBase64String(Source);

                //The CypherText - is shorter than the base64ByteArray by the length of InitialisationVector.
                //so set the InitialisationVector from the start of the base64ByteArray.

                if (mSymmetricAlgorithm is AesManaged)
                    InitialisationVector = new byte[16];
                else
                    InitialisationVector = new byte[8];

                Array.Copy(base64ByteArray, 0, InitialisationVector, 0, InitialisationVector.Length);

                //The memory stream is required to hold the encrypted value
                MemoryStream ms = new MemoryStream(base64ByteArray, InitialisationVector.Length, base64ByteArray.Length - InitialisationVector.Length);

                //Create the encryption service provider for decryption
                byte[] legalKey = GetLegalKey(SharedKey);
                // This is called after the IV is copied out, because the Decrypt branch uses
                // InitialisationVector as it stands.
                ICryptoTransform transform = CreateServiceProvider(legalKey, CryptoMethod.Decrypt);

                //The Cypto Stream does the actual decryption - using the ms MemoryStream
                CryptoStream cStream = new CryptoStream(ms, transform, CryptoStreamMode.Read);

                //the buffer may hold MORE room than the decrypted data - 
                //so we need to trim any bytes not read from the decoded array
                //Create an array for the plain text buffer
                byte[] PlainText = new byte[base64ByteArray.Length];

                //Read the decrypted data from the cryto stream
                int DecryptedByteCount = cStream.Read(PlainText, 0, PlainText.Length);

                //close all streams
                ms.Close();
                cStream.Close();

                //Clear the Symmetric Provider
                mSymmetricAlgorithm.Clear();

                return Encoding.UTF8.GetString(PlainText, 0, DecryptedByteCount);
            }
            catch (Exception e)
            {
                // A wrong key or damaged input normally ends here as a padding or Base64 error,
                // and the caller gets an empty string.
                this.ErrorMessage = e.Message;
            }
            return "";
        }
        protected String ISODateTimeFormat(DateTime date)
        {
            // MinValue maps to an empty string, which GetDateFromISO rejects.
            if (date == DateTime.MinValue)
                return string.Empty;

            String day = date.Day.ToString().PadLeft(2, '0');
            String month = date.Month.ToString().PadLeft(2, '0');
            String year = date.Year.ToString();
            String hh = date.Hour.ToString().PadLeft(2, '0');
            String mm = date.Minute.ToString().PadLeft(2, '0');

            // The result is 12 characters only for four-digit years; shorter years fail the length
            // check on decryption.
            return year + month + day + hh + mm;
        }
        protected DateTime? GetDateFromISO(String ISODateTime)
        {
            // Null is returned only for blank or wrong-length input. Non-digit or out-of-range
            // parts throw from Convert.ToInt32 or the DateTime constructor.
            if (string.IsNullOrWhiteSpace(ISODateTime) || ISODateTime.Length != 12)
                return null;

            int year = Convert.ToInt32(ISODateTime.Substring(0, 4));
            int month = Convert.ToInt32(ISODateTime.Substring(4, 2));
            int day = Convert.ToInt32(ISODateTime.Substring(6, 2));
            int hh = Convert.ToInt32(ISODateTime.Substring(8, 2));
            int mm = Convert.ToInt32(ISODateTime.Substring(EncryptionTTL, 2));

            return new DateTime(year, month, day, hh, mm, 0);
        }
    }
}
