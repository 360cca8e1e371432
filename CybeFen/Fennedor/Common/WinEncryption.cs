/*
 * Round-trips strings through Windows DPAPI for the current user: Encrypt turns the UTF-8 bytes
 * into a protected Base64 string, and Decrypt reverses that. Both return null instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Fennedor.Common
{
    public class WinEncryption
    {
        /// <summary>
        /// Passed to both Protect and Unprotect, so data protected with one entropy value cannot be
        /// unprotected with a different one.
        /// </summary>
        static byte[] _additionalEntropy = { 0, 0, 0, 0, 0 };

        public static string Decrypt(string encryptedString)
        {
            if (encryptedString == null)
                return null;

            try
            {
                byte[] protectedBytes = Convert.FromBase64String(encryptedString);
                byte[] unprotectedBytes = ProtectedData.Unprotect(protectedBytes, _additionalEntropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(unprotectedBytes);
            }
            catch
            {
                // Covers malformed Base64 and data protected by another Windows user or with other
                // entropy.
                return null;
            }
        }

        public static string Encrypt(string plainString)
        {
            try
            {
                byte[] unprotectedBytes = Encoding.UTF8.GetBytes(plainString);
                byte[] protectedBytes = ProtectedData.Protect(unprotectedBytes, _additionalEntropy, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(protectedBytes);
            }
            catch
            {
                return null;
            }
        }
    }
}
