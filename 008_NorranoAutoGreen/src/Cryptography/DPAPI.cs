using System;
using System.Security.Cryptography;
using System.Text;

namespace Norrano.AutoGreen.Cryptography
{
    /// <summary>
    /// Text encrypted by the Data Protection API (ProtectedData) for the user or the machine, as
    /// Base64; the description travels inside the protected data.
    /// </summary>
    public static class DPAPI
    {
        public enum KeyType
        {
            UserKey = 1,
            MachineKey
        }

        public static string Encrypt(KeyType keyType, string plainText, string entropy, string description)
        {
            byte[] data = Encoding.UTF8.GetBytes((description ?? string.Empty) + "\0" + plainText);
            DataProtectionScope scope = (keyType == KeyType.MachineKey) ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
            return Convert.ToBase64String(ProtectedData.Protect(data, Encoding.UTF8.GetBytes(entropy ?? string.Empty), scope));
        }

        /// <summary>
        /// Text encrypted with either key.
        /// </summary>
        public static string Decrypt(string cipherText, string entropy, out string description)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            byte[] entropyBytes = Encoding.UTF8.GetBytes(entropy ?? string.Empty);
            byte[] data;
            try
            {
                data = ProtectedData.Unprotect(cipher, entropyBytes, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException)
            {
                data = ProtectedData.Unprotect(cipher, entropyBytes, DataProtectionScope.CurrentUser);
            }
            string text = Encoding.UTF8.GetString(data);
            int separator = text.IndexOf('\0');
            description = text.Substring(0, separator);
            return text.Substring(separator + 1);
        }
    }
}
