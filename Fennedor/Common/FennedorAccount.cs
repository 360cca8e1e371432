/*
 * Holds an account's username, key ids and secret key ring, which is kept as a string in
 * EncryptedKey, and acts as the sending side for encryption. The passphrase that unlocks the
 * secret keys is the plain Password, or, when UsePasswordKey is set, a key derived from the
 * username and password and cached on first use. GetPrivateKey loads the ring, finds the key whose
 * id string matches and unlocks it with that passphrase. Password and PasswordHash are excluded
 * from data-contract serialization.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.IO;

namespace Fennedor.Common
{

    public class FennedorAccount : IFennedorSender
    {
        public string Username { get; set; }
        public List<string> KeyIds { get; set; }
        public string EncryptedPassword { get; set; }
        public string EncryptedPasswordHash { get; set; }
        public string EncryptedKey { get; set; }
        public bool UsePasswordKey { get; set; }

        private string _passwordKey;
        [IgnoreDataMember]
        public string Password { get; set; }

        [IgnoreDataMember]
        public string PasswordHash { get; set; }

        public string GetSecretKeyPassword()
        {
            if (UsePasswordKey)
            {
                // The derived key is cached, so it reflects the Username and Password in effect at
                // the first call.
                if (_passwordKey == null)
                {
                    _passwordKey = FennedorKeyManagement.GetPasswordKey(Username, Password);
                }
                return _passwordKey;
            }
            else
            {
                return Password;
            }
        }

        public PgpSecretKeyRing GetSecretKey()
        {
            if (EncryptedKey == null)
            {
                return null;
            }
            return PgpUtils.LoadSecretKeyFromString(EncryptedKey);
        }

        public void SetSecretKey(PgpSecretKeyRing key, bool usePasswordKey)
        {
            if (key == null)
            {
                EncryptedKey = null;
            }
            else
            {
                EncryptedKey = PgpUtils.SaveSecretKeyToString(key);
            }
            // The flag is stored in both branches, so it decides which passphrase
            // GetSecretKeyPassword returns next.
            UsePasswordKey = usePasswordKey;
        }

        public async Task<PgpPrivateKey> GetPrivateKey(string keyId)
        {
            return await Task.Run(() =>
            {
                var secretKeyRing = GetSecretKey();
                if (secretKeyRing != null)
                {
                    foreach (var secretKey in secretKeyRing.GetSecretKeys().Cast<PgpSecretKey>())
                    {
                        if (keyId == PgpUtils.KeyIdToString(secretKey.KeyId))
                        {
                            var password = GetSecretKeyPassword();
                            return secretKey.ExtractPrivateKeyUtf8(password.ToArray());
                        }
                    }
                }
                // Null is returned when no ring is stored or no key in it matches the id string.
                return null;
            });
        }

        public override string ToString()
        {
            return Username;
        }

    }
}
