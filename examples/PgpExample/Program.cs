using System;
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Solterix.Pgp;

// Encrypts and signs a file for a freshly made key, then decrypts and verifies it.
// Usage: mono PgpExample.exe <file>
class Program
{
    static int Main(string[] args)
    {
        var input = args.Length > 0 ? args[0] : "README.md";
        var ring = MakeKeyRing("example@localhost", "secret");

        var encoder = new PgpEncoder { EnableSigning = true, AmoredOutput = true };
        encoder.EncryptionKeys.Add(PgpUtils.GetEncryptionKey(ring).PublicKey);
        encoder.SetSigningInformation(PgpUtils.GetSigningKey(ring), "secret");
        using (var source = File.OpenRead(input))
        using (var target = File.Create(input + ".asc"))
        {
            encoder.Encode(source, target);
        }
        Console.WriteLine($"Encrypted and signed: {input}.asc");

        var keys = new InMemoryKeyProvider();
        keys.AddSecretKeyRing(ring, "secret");
        using (var source = File.OpenRead(input + ".asc"))
        using (var target = File.Create(input + ".decrypted"))
        {
            var result = new PgpDecoder(keys).Decode(source, target);
            Console.WriteLine($"Decrypted: {input}.decrypted; signed by {result.SignerId}: {result.ValidationMessage}");
            return result.SignatureIsValid ? 0 : 1;
        }
    }

    static PgpSecretKeyRing MakeKeyRing(string userId, string passphrase)
    {
        var random = new SecureRandom();
        var rsa = new RsaKeyPairGenerator();
        rsa.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), random, 2048, 12));
        var master = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, rsa.GenerateKeyPair(), DateTime.UtcNow);
        var sub = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, rsa.GenerateKeyPair(), DateTime.UtcNow);
        var generator = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, master, userId,
            SymmetricKeyAlgorithmTag.Aes256, passphrase.ToCharArray(), true, null, null, random);
        generator.AddSubKey(sub);
        return generator.GenerateSecretKeyRing();
    }
}
