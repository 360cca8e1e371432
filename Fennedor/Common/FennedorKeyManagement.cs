/*
 * Derives two separate base64 strings from a username and password, using OpenPGP iterated and
 * salted S2K over SHA-256 sized for an AES-256 key. Both salts are taken from one SHA-256 digest
 * of "fennedor" plus the username, using different 8-byte slices. The two derivations also use
 * different coded iteration counts. Null inputs are treated as empty strings, and the async
 * wrappers run the same work on a thread-pool task.
 */
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Fennedor.Common
{
    public class FennedorKeyManagement
    {
        private static byte[] ComputeSha256Hash(byte[] rawData)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(rawData);
            }
        }

        public static int CalculateIterationCount(byte iterationCountCoded)
        {
            // Decodes the one-byte OpenPGP count as the low 4 bits plus 16, shifted left by the
            // high 4 bits plus 6. For 0xE0 that gives 16 << 20 = 16,777,216, and for 0xE3 it gives
            // 19 << 20 = 19,922,944.
            return (16 + (iterationCountCoded & 15)) << ((iterationCountCoded >> 4) + 6);
        }

        private static byte[] GetSaltForPasswordHash(string username)
        {
            // The hash salt is bytes 24 to 31 of SHA-256 over "fennedor" plus the username.
            return ComputeSha256Hash(Encoding.UTF8.GetBytes("fennedor" + username))
                .Skip(24).Take(8).ToArray();
        }

        private static byte[] GetSaltForPasswordKey(string username)
        {
            // These are the first 8 bytes of the same digest whose bytes 24 to 31 salt the hash,
            // so the two salts do not overlap.
            return ComputeSha256Hash(Encoding.UTF8.GetBytes("fennedor" + username))
                .Take(8).ToArray();
        }

        private static S2k GenerateS2kForPasswordHash(string username)
        {
            // This is the coded count byte that S2k takes; decoded by the CalculateIterationCount
            // formula, it means 16,777,216 bytes of hashing.
            int iterationCount = 0xE0;
            byte[] salt = GetSaltForPasswordHash(username);
            return new S2k(HashAlgorithmTag.Sha256, salt, iterationCount);
        }

        private static S2k GenerateS2kForPasswordKey(string username)
        {
            // Coded 0xE3 decodes to 19,922,944, so deriving the key costs a little more than
            // deriving the hash.
            int iterationCount = 0xE3;
            byte[] salt = GetSaltForPasswordKey(username);
            return new S2k(HashAlgorithmTag.Sha256, salt, iterationCount);
        }

        public static string GetPasswordHash(string username, string password)
        {
            if (username == null)
            {
                username = "";
            }
            if (password == null)
            {
                password = "";
            }
            var s2k = GenerateS2kForPasswordHash(username);
            var derivedKey = PgpUtilities.MakeKeyFromPassPhraseUtf8(SymmetricKeyAlgorithmTag.Aes256, s2k, password.ToCharArray());
            return Convert.ToBase64String(derivedKey.GetKey());
        }

        public static async Task<string> GetPasswordHashAsync(string username, string password)
        {
            return await Task.Run(() =>
            {
                return GetPasswordHash(username, password);
            });
        }

        public static string GetPasswordKey(string username, string password)
        {
            if (username == null)
            {
                username = "";
            }
            if (password == null)
            {
                password = "";
            }
            var s2k = GenerateS2kForPasswordKey(username);
            var derivedKey = PgpUtilities.MakeKeyFromPassPhraseUtf8(SymmetricKeyAlgorithmTag.Aes256, s2k, password.ToCharArray());
            return Convert.ToBase64String(derivedKey.GetKey());
        }

        public static async Task<string> GetPasswordKeyAsync(string username, string password)
        {
            return await Task.Run(() =>
            {
                return GetPasswordKey(username, password);
            });
        }
    }
}
