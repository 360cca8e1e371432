using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;

namespace Security.Tests.Pgp
{
    /// <summary>Key rings made for the tests by the library's own generator, with small keys for speed.</summary>
    public static class TestKeys
    {
        public static (PgpSecretKeyRing Secret, PgpPublicKeyRing Public) Generate(string userId, string passphrase)
        {
            var generator = new PgpKeyGenerator { KeySize = 1024 };
            generator.GenerateKeyRingWithRsaKeys(userId, passphrase);
            return (generator.SecretKeyRing, generator.PublicKeyRing);
        }
    }
}
