using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DALVALIX.Xero.OAuth2.Internal;

/// <summary>
/// AES with a key and IV read from an embedded resource, so every call uses the same pair and the
/// same input always gives the same bytes.
/// </summary>
internal static class EncryptionHelper
{
    /// <summary>
    /// Empty text is rejected like null, so an empty string cannot be encrypted.
    /// </summary>
    private static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
    {
        // Check arguments.
        if (plainText == null || plainText.Length <= 0)
        {
            throw new ArgumentNullException("plainText");
        }

        if (Key == null || Key.Length == 0)
        {
            throw new ArgumentNullException("Key");
        }

        if (IV == null || IV.Length == 0)
        {
            throw new ArgumentNullException("IV");
        }

        byte[] encrypted;

        // Create an Aes object with the specified key and IV.
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            // Create an encryptor to perform the stream transform.
            var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for encryption.
            using (var msEncrypt = new MemoryStream())
            {
                // The writer and crypto stream must be disposed before ToArray so the final padded
                // block is flushed into the memory stream.
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                using (var swEncrypt = new StreamWriter(csEncrypt))
                {
                    //Write all data to the stream.
                    swEncrypt.Write(plainText);
                }

                encrypted = msEncrypt.ToArray();
            }
        }

        // Return the encrypted bytes from the memory stream.
        return encrypted;
    }

    /// <summary>
    /// A wrong key or IV, or damaged input, surfaces as a CryptographicException during the read.
    /// </summary>
    private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
    {
        // Check arguments.
        if (cipherText == null || cipherText.Length == 0)
        {
            throw new ArgumentNullException("cipherText");
        }

        if (Key == null || Key.Length == 0)
        {
            throw new ArgumentNullException("Key");
        }

        if (IV == null || IV.Length == 0)
        {
            throw new ArgumentNullException("IV");
        }

        // Declare the string used to hold
        // the decrypted text.
        string plaintext = null;

        // Create an Aes object
        // with the specified key and IV.
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            // Create a decryptor to perform the stream transform.
            var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(cipherText))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                {
                    // Read the decrypted bytes from the decrypting stream
                    // and place them in a string.
                    plaintext = srDecrypt.ReadToEnd();
                }
            }
        }

        return plaintext;
    }

    public static byte[] EncryptStringToBytes_Aes(string plainText)
    {
        var info = GetKey();
        return EncryptStringToBytes_Aes(plainText, info.Key, info.IV);
    }

    public static string DecryptStringFromBytes_Aes(byte[] cipherText)
    {
        var info = GetKey();
        return DecryptStringFromBytes_Aes(cipherText, info.Key, info.IV);
    }

    /// <summary>
    /// Resource layout: an Int32 key length, the key bytes, an Int32 IV length, then the IV bytes,
    /// with nothing after.
    /// </summary>
    private static KeyInfo GetKey()
    {
        using var stream = ResourceHelper.GetResource("Resources.encryptionkey.bin");
        using var br = new BinaryReader(stream);
        int keyLength = br.ReadInt32();
        byte[] key = br.ReadBytes(keyLength);

        int ivLength = br.ReadInt32();
        byte[] iv = br.ReadBytes(ivLength);

        // Trailing bytes mean the resource is not in the expected layout, so it is rejected.
        if (stream.Position != stream.Length)
        {
            throw new InvalidOperationException();
        }

        return new KeyInfo
        {
            Key = key,
            IV = iv
        };
    }
}
