/*
 * Holds OpenPGP public and private keys in two dictionaries keyed by the 64-bit key id, so that
 * decoding and verification code can look a key up by the id found in a packet. Keys can be added
 * as key objects, as secret keys unlocked with a passphrase, or from files loaded through
 * PgpUtils. Secret keys are turned into private keys at load time, so no passphrase is needed at
 * lookup. A key whose id is already present is ignored, so the first key added wins.
 */
using System.Collections.Generic;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solterix.Pgp
{
    public class InMemoryKeyProvider : IKeyProvider
    {
        /// <summary>
        /// Public and private keys sit in separate maps, so an id may have a public key, a private
        /// key, both or neither.
        /// </summary>
        private Dictionary<long, PgpPublicKey> PublicKeys = new Dictionary<long, PgpPublicKey>();
        private Dictionary<long, PgpPrivateKey> PrivateKeys = new Dictionary<long, PgpPrivateKey>();

        /// <summary>
        /// Returns null rather than throwing when the id is unknown, and callers test for null.
        /// </summary>
        public PgpPublicKey GetPublicKey(long keyId)
        {
            if (PublicKeys.ContainsKey(keyId))
            {
                return PublicKeys[keyId];
            }
            return null;
        }

        public PgpPrivateKey GetPrivateKey(long keyId)
        {
            if (PrivateKeys.ContainsKey(keyId))
            {
                return PrivateKeys[keyId];
            }
            return null;
        }
        
        public void AddKey(PgpPublicKey publicKey)
        {
            if (!PublicKeys.ContainsKey(publicKey.KeyId))
            {
                PublicKeys.Add(publicKey.KeyId, publicKey);
            }
        }
        
        public void AddKey(PgpPrivateKey privateKey)
        {
            if (!PrivateKeys.ContainsKey(privateKey.KeyId))
            {
                PrivateKeys.Add(privateKey.KeyId, privateKey);
            }
        }

        /// <summary>
        /// The private key is extracted first, so a wrong passphrase throws before either map
        /// changes.
        /// </summary>
        public void AddKey(PgpSecretKey secretKey, string passphrase)
        {
            PgpPrivateKey privateKey = secretKey.ExtractPrivateKeyUtf8(passphrase.ToCharArray());

            AddKey(privateKey);
            AddKey(secretKey.PublicKey);
        }

        /// <summary>
        /// The same passphrase is used for every secret key in the ring. If one key fails to
        /// unlock, the keys added before it stay.
        /// </summary>
        public void AddSecretKeyRing(PgpSecretKeyRing keyRing, string passphrase)
        {
            foreach (object secretKeyObject in keyRing.GetSecretKeys())
            {
                if (secretKeyObject is PgpSecretKey)
                {
                    AddKey(secretKeyObject as PgpSecretKey, passphrase);
                }
            }
        }

        /// <summary>
        /// Nothing is added when the loader returns null.
        /// </summary>
        public void AddPublicKey(string filename)
        {
            PgpPublicKeyRing publicKeys = PgpUtils.LoadPublicKey(filename);
            if (publicKeys != null)
            {
                foreach (object keyObject in publicKeys.GetPublicKeys())
                {
                    if (keyObject is PgpPublicKey)
                    {
                        AddKey(keyObject as PgpPublicKey);
                    }
                }
            }
        }

        public void AddSecretKey(string filename, string passphrase)
        {
            PgpSecretKeyRing keyRing = PgpUtils.LoadSecretKey(filename);

            AddSecretKeyRing(keyRing, passphrase);
        }

        public void RemoveKey(long keyId)
        {
            if (PublicKeys.ContainsKey(keyId))
            {
                PublicKeys.Remove(keyId);
            }
            if (PrivateKeys.ContainsKey(keyId))
            {
                PrivateKeys.Remove(keyId);
            }
        }
    }
}
