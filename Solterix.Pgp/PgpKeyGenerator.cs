using System;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Solterix.Pgp
{
    /// <summary>
    /// Makes an account's key ring: an RSA master key that signs and certifies, with an RSA subkey that
    /// encrypts, the secret parts protected by the password (as UTF-8) with AES-256.
    /// </summary>
    public class PgpKeyGenerator
    {
        public int KeySize { get; set; } = 2048;

        public PgpSecretKeyRing SecretKeyRing { get; private set; }

        public PgpPublicKeyRing PublicKeyRing { get; private set; }

        public void GenerateKeyRingWithRsaKeys(string userId, string password)
        {
            var random = new SecureRandom();
            var rsa = new RsaKeyPairGenerator();
            rsa.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), random, KeySize, 12));
            var master = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, rsa.GenerateKeyPair(), DateTime.UtcNow);
            var sub = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, rsa.GenerateKeyPair(), DateTime.UtcNow);

            var masterFlags = new PgpSignatureSubpacketGenerator();
            masterFlags.SetKeyFlags(false, PgpKeyFlags.CanSign | PgpKeyFlags.CanCertify);
            var subFlags = new PgpSignatureSubpacketGenerator();
            subFlags.SetKeyFlags(false, PgpKeyFlags.CanEncryptCommunications | PgpKeyFlags.CanEncryptStorage);

            var generator = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, master, userId,
                SymmetricKeyAlgorithmTag.Aes256, true, (password ?? "").ToCharArray(), true, masterFlags.Generate(), null, random);
            generator.AddSubKey(sub, subFlags.Generate(), null);
            SecretKeyRing = generator.GenerateSecretKeyRing();
            PublicKeyRing = generator.GeneratePublicKeyRing();
        }
    }
}
