/*
 * Aligns a user's stored secret key with whether a master key is given. Without one, a ring locked
 * by the derived password key is re-locked with the plain password, and the PasswordKey entry is
 * removed. With one, the ring is moved to the derived key if needed, and that key is encrypted to
 * the master key whenever the stored fingerprint differs. The return value tells whether userKey
 * was changed.
 */
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;
using Fennedor.Client;
using Solterix.Pgp;
using ServiceStack.Logging;
using System.Linq;

namespace Fennedor.Common
{
    internal static class UserKeyHelper
    {
        private static ILog log = LogManager.GetLogger(typeof(UserKeyHelper));

        internal static bool ReEncryptUserKey(string username, string password, Keys userKey, GetCurrentMasterPublicKeyResponse masterKey)
        {
            bool newKeysAddedToUser = false;

            log.Debug($"ReEncryptUserKey ...");

            if (masterKey == null)
            { // User is not assigned to a organization
                if (userKey.PasswordKey != null)
                {
                    log.Info($"Re-encrypt user key with user password for user {username}");
                    // User has an organization key and is moved to a private account
                    var passwordKey = FennedorKeyManagement.GetPasswordKey(username, password);
                    // The arguments run old then new, so the ring goes from the derived key to the
                    // plain password.
                    EncryptWithNewPassword(userKey, passwordKey, password);
                    userKey.PasswordKey = null;
                    newKeysAddedToUser = true;
                }
            }
            else
            { // User is assigned to a organization            
                if (userKey.PasswordKey == null)
                {
                    log.Info($"Re-encrypt user key with password key for user {username}");
                    var passwordKey = FennedorKeyManagement.GetPasswordKey(username, password);
                    // Here the ring goes from the plain password to the derived key; because
                    // PasswordKey is still null, the master-key step below also runs unless the
                    // master fingerprint is null.
                    EncryptWithNewPassword(userKey, password, passwordKey);
                    newKeysAddedToUser = true;
                }
                if (userKey.PasswordKey?.MasterKeyFingerprint != masterKey.Fingerprint)
                {
                    log.Info($"Re-encrypt password key with master key for user {username}");
                    var masterPublicKey = PgpUtils.GetEncryptionKey(PgpUtils.LoadPublicKeyFromString(masterKey.Key));
                    var newPasswordKey = PgpEncryption.EncryptString(
                            FennedorKeyManagement.GetPasswordKey(username, password),
                            masterPublicKey,
                            false);
                    // The master fingerprint is stored with the encrypted key, so a later change
                    // of master key is caught by the comparison above.
                    userKey.PasswordKey = new PasswordKey() { EncryptedPasswordKey = newPasswordKey, MasterKeyFingerprint = masterKey.Fingerprint };
                    newKeysAddedToUser = true;
                }
            }
            return newKeysAddedToUser;
        }

        public static void EncryptWithNewPassword(Keys userKey, string oldPassword, string newPassword)
        {
            var oldSecretKey = PgpUtils.LoadSecretKeyFromString(userKey.PgpSecretKey);
            // Passwords are read as UTF-8, as FennedorAccount reads them; the ring has no such copy,
            // so each key is copied and put back in place.
            var newSecretKey = oldSecretKey;
            // The loop walks the original ring while it builds newSecretKey; InsertSecretKey swaps
            // in the copy with the same key id, and each copy is protected with AES-256.
            foreach (PgpSecretKey secretKey in oldSecretKey.GetSecretKeys())
            {
                newSecretKey = PgpSecretKeyRing.InsertSecretKey(newSecretKey, PgpSecretKey.CopyWithNewPasswordUtf8(
                    secretKey,
                    oldPassword.ToArray(),
                    newPassword.ToArray(),
                    SymmetricKeyAlgorithmTag.Aes256,
                    new SecureRandom()));
            }
            userKey.PgpSecretKey = PgpUtils.SaveSecretKeyToString(newSecretKey);
        }
    }
}
