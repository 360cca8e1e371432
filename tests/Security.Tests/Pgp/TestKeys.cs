using System;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Security.Tests.Pgp
{
    /// <summary>Key rings made for the tests: an RSA signing master key with an RSA encryption subkey.</summary>
    public static class TestKeys
    {
        public static (PgpSecretKeyRing Secret, PgpPublicKeyRing Public) Generate(string userId, string passphrase)
        {
            var random = new SecureRandom();
            var rsa = new RsaKeyPairGenerator();
            rsa.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), random, 1024, 12));
            var master = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, rsa.GenerateKeyPair(), DateTime.UtcNow);
            var sub = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, rsa.GenerateKeyPair(), DateTime.UtcNow);

            var signFlags = new PgpSignatureSubpacketGenerator();
            signFlags.SetKeyFlags(false, PgpKeyFlags.CanSign | PgpKeyFlags.CanCertify);
            var encryptFlags = new PgpSignatureSubpacketGenerator();
            encryptFlags.SetKeyFlags(false, PgpKeyFlags.CanEncryptCommunications | PgpKeyFlags.CanEncryptStorage);

            var generator = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, master, userId,
                SymmetricKeyAlgorithmTag.Aes256, passphrase.ToCharArray(), true, signFlags.Generate(), null, random);
            generator.AddSubKey(sub, encryptFlags.Generate(), null);
            return (generator.GenerateSecretKeyRing(), generator.GeneratePublicKeyRing());
        }
    }
}
