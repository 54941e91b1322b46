/*
 * Protects text with ProtectedData under machine scope and returns it as Base64; Decrypt reverses
 * each step and splits off the description stored ahead of the text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Norrano.AutoGreen.Cryptography
{
    /// <summary>
    /// Text encrypted by the Data Protection API (ProtectedData) for the machine, as Base64; the
    /// description travels inside the protected data.
    /// </summary>
    public static class DPAPI
    {
        public enum KeyType
        {
            MachineKey = 2
        }

        public static string Encrypt(KeyType keyType, string plainText, string entropy, string description)
        {
            // A NUL joins description and text, so "note" and "abc" become "note\0abc"; a null
            // description becomes empty.
            byte[] data = Encoding.UTF8.GetBytes((description ?? string.Empty) + "\0" + plainText);
            return Convert.ToBase64String(ProtectedData.Protect(data, Encoding.UTF8.GetBytes(entropy ?? string.Empty), DataProtectionScope.LocalMachine));
        }

        public static string Decrypt(string cipherText, string entropy, out string description)
        {
            // The entropy must match the one given to Encrypt, otherwise Unprotect throws
            // CryptographicException.
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), Encoding.UTF8.GetBytes(entropy ?? string.Empty), DataProtectionScope.LocalMachine);
            string text = Encoding.UTF8.GetString(data);
            // Data without a NUL gives -1 here, and the Substring below then throws
            // ArgumentOutOfRangeException.
            int separator = text.IndexOf('\0');
            description = text.Substring(0, separator);
            return text.Substring(separator + 1);
        }
    }
}
