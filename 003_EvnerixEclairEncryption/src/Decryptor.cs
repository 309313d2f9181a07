using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Evnerix.Eclair.Encryption
{
    /// <summary>
    /// Decrypts serialized string using AES
    /// </summary>
    [ComVisible(true)]
    [Guid("700EAE64-8CCD-447E-9B6A-94F2F4DE0D4F")]
    public class Decryptor
    {
        /// <summary>
        /// The cryptographic provider to use.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Any value other than AES selects TripleDES in Decrypt.
            /// </summary>
            AES,
            TripleDES
        };

        /// <summary>
        /// Gets/Sets the Aglgorithm type.
        /// Valid values are AES (Default) and TripleDES
        /// </summary>
        public Type Algorithm { get; set; }

        /// <summary>
        /// Gets/Sets the Decjption time to Live
        /// When decryption is requested, the current time is compared against the time at which the data was encrypted.
        /// If the TTL is exceeded, the decryption service returns an empty string
        /// TTL is measured in mintues.
        /// The default time is 10 minutes.
        /// </summary>
        public int TtlMinutes { get; set; }

        /// <summary>
        /// Gets the last error
        /// </summary>
        public String Error { get; private set; }


        /// <summary>
        /// Class Constructor
        /// </summary>
        public Decryptor()
        {
            this.Algorithm = Type.AES;
            // This shares the constant that also fixes the 12-character timestamp length.
            this.TtlMinutes = Common.EncryptionTTL;
            this.Error = "";
        }

        /// <summary>
        /// Decrypts string using the selected algorithm
        /// </summary>
        /// <param name="key">The Shared Secret Key</param>
        /// <param name="text">The text to decrypt</param>
        /// <returns>The Decrypted Text</returns>
        public String Decrypt(String key, String text)
        {
            // Rejected input returns an empty string without touching Error, so Error keeps its
            // earlier value.
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(text))
                return "";

            //Perform the Decryption
            String decrypted = "";
            // Key and algorithm must match those used by the Encryptor, since IV size and key
            // sizing differ between the two.
            if (this.Algorithm == Type.AES)
            {
                AES svc = new AES();
                decrypted = svc.DecryptTextUsingKey(key, text, this.TtlMinutes);
                // GetError returns null when nothing failed, so Error becomes null after a
                // success.
                this.Error = svc.GetError();
            }
            else
            {
                TripleDES svc = new TripleDES();
                decrypted = svc.DecryptTextUsingKey(key, text, this.TtlMinutes);
                this.Error = svc.GetError();
            }


            return decrypted;
        }


    }
}
