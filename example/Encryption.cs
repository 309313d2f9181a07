/*
 * Registers encrypt and decrypt commands that take an algorithm name, a key and text, run the
 * encryptor or decryptor, and print either the result or the error text, returning exit code 0 on
 * success and 2 on failure, where an empty result counts as failure.
 */
using System;
using Evnerix.Eclair.Encryption;

namespace Example
{
    // Part 003: encrypt and decrypt text with a shared key.
    internal static partial class Program
    {
        private static void AddEncryption()
        {
            Add("encrypt", "<aes|tripledes> <key> <text>", a =>
            {
                // Enum.Parse ignores case, so aes and AES select the same algorithm; an unknown
                // name throws.
                var encryptor = new Encryptor { Algorithm = (Encryptor.Type)Enum.Parse(typeof(Encryptor.Type), a[0], true) };
                var result = encryptor.Encrypt(a[1], a[2]);
                Console.WriteLine(result != "" ? result : "Error: " + encryptor.Error);
                return result != "" ? 0 : 2;
            });
            Add("decrypt", "<aes|tripledes> <key> <base64> [ttlMinutes]", a =>
            {
                var decryptor = new Decryptor { Algorithm = (Decryptor.Type)Enum.Parse(typeof(Decryptor.Type), a[0], true) };
                // The optional fourth argument sets the time limit in minutes; int.Parse throws on
                // text that is not a whole number.
                if (a.Length > 3) decryptor.TtlMinutes = int.Parse(a[3]);
                var result = decryptor.Decrypt(a[1], a[2]);
                Console.WriteLine(result != "" ? result : "Error: " + (string.IsNullOrEmpty(decryptor.Error) ? "refused (expired or wrong key)" : decryptor.Error));
                return result != "" ? 0 : 2;
            });
        }
    }
}
