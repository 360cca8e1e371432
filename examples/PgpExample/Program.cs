using System;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;

// Encrypts and signs a file for a freshly made key, then decrypts and verifies it.
// Usage: mono PgpExample.exe <file>
class Program
{
    static int Main(string[] args)
    {
        var input = args.Length > 0 ? args[0] : "README.md";
        var ring = MakeKeyRing("example@localhost", "secret");

        var encoder = new PgpEncoder { EnableSigning = true, ArmoredOutput = true };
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
        var generator = new PgpKeyGenerator();
        generator.GenerateKeyRingWithRsaKeys(userId, passphrase);
        return generator.SecretKeyRing;
    }
}
