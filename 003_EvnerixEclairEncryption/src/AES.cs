using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Evnerix.Eclair.Encryption
{
    internal class AES : Common
    {
        /// <summary>
        /// Encrypt the given string using the specified key.
        /// Algorithm: AES, Mode: CBC, padding: PKCS7, iv: random.
        /// </summary>
        /// <param name="key">The encryption key.</param>
        /// <param name="text">The string to encrypt.</param>
        /// <returns>The encrypted string.</returns>
        public String EncryptTextUsingKey(String key, String text)
        {
            // A blank or whitespace-only key is rejected before any provider is created, and the
            // reason is available through GetError.
            if (string.IsNullOrWhiteSpace(key))
            {
                this.ErrorMessage = "The key provided is empty.";
                return "";
            }

            SharedKey = key;
            // A fresh provider is created on each call, so no key or IV carries over from a
            // previous one.
            mSymmetricAlgorithm = new AesManaged();

            String retValue = "";
            try
            {
                retValue = Encrypt(text);
            }
            catch (Exception e)
            {
                // Encrypt catches its own errors. This handler also covers a null text, whose
                // Length access throws.
                retValue = "";
                this.ErrorMessage = e.Message;
            }
         
            return retValue;
        }

        /// <summary>
        /// Decypts the specified text.
        /// Using Algorithm: AES, Mode: CBC, Padding: PKCS7.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="text">The text.</param>
        /// <param name="TtlMinutes">The ttl minutes.</param>
        /// <returns>The decrypted string if the current time of when requested and the time when encrypted has 
        /// not exceeded the TtlMinutes. If exceeded will return a empty string</returns>
        public String DecryptTextUsingKey(String key, String text, int TtlMinutes)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                this.ErrorMessage = "The key provided is empty.";
                return "";
            }

            //Get the date at which the decryption has been requested
            DateTime RequestTime = DateTime.Now;

            SharedKey = key;

            //the Decrypt Method will return a empty string if there is a error
            mSymmetricAlgorithm = new AesManaged();
            String data = "";

            try
            {
                data = Decrypt(text);
            }
            catch (Exception e)
            {
                data = "";
                this.ErrorMessage = e.Message;
            }

            // Every successful decryption starts with twelve timestamp digits, so a blank result
            // means Decrypt failed and has already set ErrorMessage.
            if (string.IsNullOrWhiteSpace(data))
                return ""; //We must return a empty string if it has not been successfully decrypted.

            #region Parse the time of encrypton from source
            //The EncryptionTime is the first 12 chars of the decrypted string
            //Format is YYYYMMDDHHmm 
            String EncryptionTime = data.Substring(0, EncryptionTTL + 2);
            DateTime? EncrypionDate = GetDateFromISO(EncryptionTime);
            if (!EncrypionDate.HasValue)
                return "";

            //Check that the time of decryption has not exceeded the TTL
            TimeSpan DiffDate = RequestTime - EncrypionDate.Value;
            // The stamp has minute resolution. Encrypted at m:59 and stored as m, then decrypted
            // at m+10:30, gives 10.5 minutes and is rejected under the default 10. A negative
            // difference passes.
            if (DiffDate.TotalMinutes > TtlMinutes)
                return "";
            #endregion

            //remove the first 12 chars that contain the time so that only the actual decrypted data is returned.
            return data.Substring(EncryptionTTL + 2, data.Length - 12);
        }

        /// <summary>
        /// Get the List of Error messages
        /// </summary>
        /// <returns>Returns the list of Error messages.</returns>
        public String GetError()
        {
            return this.ErrorMessage;
        }
    }
}
