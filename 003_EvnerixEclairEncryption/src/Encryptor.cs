using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Evnerix.Eclair.Encryption
{
    /// <summary>
    /// Encrypts string using AES
    /// </summary>
    [ComVisible(true)]
    [Guid("90ACF94F-47D5-4A1C-96BB-E36B9DBC6441")]
    public class Encryptor
    {
        /// <summary>
        /// The cryptographic provider to use.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// This must match the Decryptor setting, which is a separate enum with the same
            /// members.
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
        /// Gets the last error
        /// </summary>
        public String Error { get; private set; }

 

        /// <summary>
        /// Class Constructor
        /// </summary>
        public Encryptor()
        {
            this.Algorithm = Type.AES;
            this.Error = "";
        }

        /// <summary>
        /// Encrypts string using the selected algorithm
        /// </summary>
        /// <param name="key">The Shared Secret Key</param>
        /// <param name="text">The text to encrypt</param>
        /// <returns>The Encrypted Text</returns>
        public String Encrypt(String key, String text)
        {
            // Blank key or text returns an empty string and leaves Error unchanged from the
            // previous call.
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(text))
                return "";

            //Perform the Encryption
            String encrypted = "";
            // Each call builds a new service object, so Error holds only this call's failure, or
            // null after a success.
            if (this.Algorithm == Type.AES)
            {
                AES svc = new AES();
                encrypted = svc.EncryptTextUsingKey(key, text);
                this.Error = svc.GetError();
            }
            else
            {
                TripleDES svc = new TripleDES();
                encrypted = svc.EncryptTextUsingKey(key, text);
                this.Error = svc.GetError();
            }
            
            return encrypted;
        }


        
    }
}
