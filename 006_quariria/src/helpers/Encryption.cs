/*
 * Encrypts and decrypts strings as Base64 text with a Rijndael cipher. Both directions build it
 * from identical settings, so Decrypt reverses Encrypt.
 */
using System.Security.Cryptography;
using System.Text;
using System;

namespace quariria.helpers {
    public static class Encryption {
        public static string Encrypt(string plainStr) {
            ICryptoTransform objICrypto = RijndaelManaged().CreateEncryptor();
            byte[] by = System.Text.Encoding.UTF8.GetBytes(plainStr);
            return Convert.ToBase64String(objICrypto.TransformFinalBlock(by, 0, by.Length));
        }

        public static string Decrypt(string encryptedText) {
            ICryptoTransform objICrypto = RijndaelManaged().CreateDecryptor();
            // Input must be Base64 text produced by Encrypt; other text can throw FormatException
            // or CryptographicException.
            byte[] by = Convert.FromBase64CharArray(encryptedText.ToCharArray(), 0, encryptedText.Length);
            return System.Text.Encoding.UTF8.GetString(objICrypto.TransformFinalBlock(by, 0, by.Length));
        }

        public static RijndaelManaged RijndaelManaged() { 
            RijndaelManaged key = new RijndaelManaged();
            key.KeySize = 192;
            key.BlockSize = 128;
            key.Mode = CipherMode.ECB;
            key.Padding = PaddingMode.ISO10126;
            // The key is the UTF-8 bytes of a fixed string, which must be exactly 24 bytes long to
            // fit the 192-bit KeySize; ECB mode uses no IV.
            key.Key = Encoding.UTF8.GetBytes("PLACEHOLDER-KEY-24-CHARS");
            return key;
        }
    }
}
