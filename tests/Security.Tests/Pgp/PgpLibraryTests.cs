using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;
using Xunit;

namespace Security.Tests.Pgp
{
    public class PgpLibraryTests
    {
        static readonly (PgpSecretKeyRing Secret, PgpPublicKeyRing Public) Alice = TestKeys.Generate("alice@example.org", "alice-pass");
        // Bob's passphrase goes beyond ASCII: the generator protects the key with its UTF-8 bytes, and the readers must unlock it alike.
        static readonly (PgpSecretKeyRing Secret, PgpPublicKeyRing Public) Bob = TestKeys.Generate("bob@example.org", "Lindenallee 7 / Grüße");
        // Long enough that the decrypted and decompressed streams are still read after Decrypt returns.
        static readonly byte[] Plain = Encoding.UTF8.GetBytes("Attack at dawn. " + new string('x', 5000) + Convert.ToBase64String(Enumerable.Range(0, 100000).Select(i => (byte)(i * 7919 % 251)).ToArray()));

        static byte[] Encode(bool armor = false, string password = null, bool sign = true, bool integrity = true)
        {
            var encoder = new PgpEncoder { EnableCompression = true, EnableSigning = sign, EnableIntegrityCheck = integrity, ArmoredOutput = armor, EncryptionPassword = password };
            encoder.EncryptionKeys.Add(PgpUtils.GetEncryptionKey(Bob.Public));
            if (sign)
            {
                encoder.SetSigningInformation(PgpUtils.GetSigningKey(Alice.Secret), "alice-pass");
            }
            using (var output = new MemoryStream())
            {
                encoder.Encode(new MemoryStream(Plain), output);
                return output.ToArray();
            }
        }

        [Fact]
        public void Encoded_message_decrypts_with_private_key_and_signature_verifies()
        {
            var message = new PgpMessage();
            message.Load(new MemoryStream(Encode()));
            Assert.True(message.Encrypted);
            Assert.Contains(PgpUtils.KeyIdToString(PgpUtils.GetEncryptionKey(Bob.Public).KeyId), message.EncryptionKeyIds);

            var bobKey = PgpUtils.GetEncryptionKey(Bob.Secret).ExtractPrivateKeyUtf8("Lindenallee 7 / Grüße".ToCharArray());
            message.Decrypt(bobKey);
            Assert.True(message.Compressed && message.Signed && message.IntegrityProtected);

            var output = new MemoryStream();
            var verifiers = message.Verify(PgpUtils.GetSigningKey(Alice.Secret).PublicKey, output);
            Assert.True(verifiers.All(v => v.SignatureValid));
            Assert.Equal(Plain, output.ToArray());
        }

        [Fact]
        public void Encoded_message_decrypts_with_passphrase()
        {
            var message = new PgpMessage();
            message.Load(new MemoryStream(Encode(password: "shared secret")));
            Assert.True(message.HasPassphrase);
            message.Decrypt("shared secret");

            var output = new MemoryStream();
            Assert.True(message.Verify(PgpUtils.GetSigningKey(Alice.Secret).PublicKey, output).All(v => v.SignatureValid));
            Assert.Equal(Plain, output.ToArray());
        }

        [Fact]
        public void Tampered_signed_message_fails_verification()
        {
            var encoder = new PgpEncoder { EnableCompression = false, EnableSigning = true };
            encoder.SetSigningInformation(PgpUtils.GetSigningKey(Alice.Secret), "alice-pass");
            var output = new MemoryStream();
            encoder.Encode(new MemoryStream(Plain), output);
            var data = output.ToArray();
            var at = Encoding.ASCII.GetString(data).IndexOf("Attack");
            data[at] = (byte)'a';

            var message = new PgpMessage();
            message.Load(new MemoryStream(data));
            Assert.False(message.Encrypted);
            Assert.False(message.Verify(PgpUtils.GetSigningKey(Alice.Secret).PublicKey, new MemoryStream()).All(v => v.SignatureValid));
        }

        [Fact]
        public void Message_signed_by_two_signers_verifies_both()
        {
            var signers = new[] { (Alice, "alice-pass"), (Bob, "Lindenallee 7 / Grüße") }.Select(s =>
            {
                var key = PgpUtils.GetSigningKey(s.Item1.Secret);
                var generator = new PgpSignatureGenerator(key.PublicKey.Algorithm, HashAlgorithmTag.Sha256);
                generator.InitSign(PgpSignature.BinaryDocument, key.ExtractPrivateKeyUtf8(s.Item2.ToCharArray()));
                return generator;
            }).ToList();
            var data = new MemoryStream();
            signers[0].GenerateOnePassVersion(true).Encode(data);
            signers[1].GenerateOnePassVersion(false).Encode(data);
            using (var literal = new PgpLiteralDataGenerator().Open(data, PgpLiteralData.Binary, "", Plain.Length, DateTime.UtcNow))
            {
                literal.Write(Plain, 0, Plain.Length);
            }
            signers.ForEach(s => s.Update(Plain));
            signers[1].Generate().Encode(data);
            signers[0].Generate().Encode(data);

            var message = new PgpMessage();
            message.Load(new MemoryStream(data.ToArray()));
            var keys = new[] { Alice, Bob }.Select(k => PgpUtils.GetSigningKey(k.Secret).PublicKey).ToList();
            var verifiers = message.Verify(keys, new MemoryStream());
            Assert.Equal(2, verifiers.Count(v => v.SignatureValid));
        }

        [Fact]
        public void Tampered_or_unprotected_message_is_not_accepted()
        {
            var data = Encode(sign: false);
            data[data.Length - 30] ^= 0xFF;
            var provider = new InMemoryKeyProvider();
            provider.AddSecretKeyRing(Bob.Secret, "Lindenallee 7 / Grüße");
            Assert.ThrowsAny<Exception>(() => new PgpDecoder(provider).Decode(new MemoryStream(data), new MemoryStream()));

            var unprotected = Encode(integrity: false);
            Assert.ThrowsAny<Exception>(() => new PgpDecoder(provider).Decode(new MemoryStream(unprotected), new MemoryStream()));
            var message = new PgpMessage();
            message.Load(new MemoryStream(unprotected));
            message.Decrypt(PgpUtils.GetEncryptionKey(Bob.Secret).ExtractPrivateKeyUtf8("Lindenallee 7 / Grüße".ToCharArray()));
            Assert.ThrowsAny<Exception>(() => message.Verify(PgpUtils.GetSigningKey(Alice.Secret).PublicKey, new MemoryStream()));
        }

        [Fact]
        public void Armored_message_decodes_with_decoder_and_key_provider()
        {
            var data = Encode(armor: true);
            Assert.StartsWith("-----BEGIN PGP MESSAGE-----", Encoding.ASCII.GetString(data));

            var provider = new InMemoryKeyProvider();
            provider.AddSecretKeyRing(Bob.Secret, "Lindenallee 7 / Grüße");
            provider.AddKey(PgpUtils.GetSigningKey(Alice.Secret).PublicKey);
            var output = new MemoryStream();
            var result = new PgpDecoder(provider).Decode(new MemoryStream(data), output);

            Assert.Equal(Plain, output.ToArray());
            Assert.True(result.Compressed && result.HasSignature && result.SignatureIsValid);
            Assert.Equal("alice@example.org", result.SignerId);
        }

        [Fact]
        public void Decoder_by_password_and_without_signer_key()
        {
            var decoder = new PgpDecoder(new InMemoryKeyProvider()) { Password = "Schlüssel zur Straße" };
            var output = new MemoryStream();
            var result = decoder.Decode(new MemoryStream(Encode(password: "Schlüssel zur Straße")), output);
            Assert.Equal(Plain, output.ToArray());
            Assert.True(result.HasSignature);
            Assert.False(result.SignatureIsValid);

            decoder.Password = "wrong";
            Assert.ThrowsAny<Exception>(() => decoder.Decode(new MemoryStream(Encode(password: "Schlüssel zur Straße")), new MemoryStream()));
        }

        [Fact]
        public void Detached_signature_verifies_and_rejects_changed_input()
        {
            var signer = new PgpDetachedSigner();
            signer.SetSigningInformation(PgpUtils.GetSigningKey(Alice.Secret), "alice-pass");
            var signature = new MemoryStream();
            signer.Sign(new MemoryStream(Plain), signature);
            var signatureBytes = signature.ToArray();

            var provider = new InMemoryKeyProvider();
            provider.AddKey(PgpUtils.GetSigningKey(Alice.Secret).PublicKey);
            var verifier = new PgpDetachedVerifier(provider);
            Assert.True(verifier.Verify(new MemoryStream(Plain), new MemoryStream(signatureBytes)).SignatureIsValid);

            var changed = (byte[])Plain.Clone();
            changed[0] ^= 1;
            Assert.False(verifier.Verify(new MemoryStream(changed), new MemoryStream(signatureBytes)).SignatureIsValid);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Key_rings_save_and_load(bool armor)
        {
            var publicStream = new MemoryStream();
            PgpUtils.SavePublicKey(publicStream, Alice.Public, armor);
            var secretStream = new MemoryStream();
            PgpUtils.SaveSecretKey(secretStream, Alice.Secret, armor);

            var publicRing = PgpUtils.LoadPublicKey(new MemoryStream(publicStream.ToArray()));
            var secretRing = PgpUtils.LoadSecretKey(new MemoryStream(secretStream.ToArray()));

            Assert.Equal(Alice.Public.GetEncoded(), publicRing.GetEncoded());
            Assert.Equal(PgpUtils.GetEncryptionKey(Alice.Public).KeyId, PgpUtils.GetEncryptionKey(secretRing).KeyId);
            Assert.NotNull(PgpUtils.GetSigningKey(secretRing).ExtractPrivateKey("alice-pass".ToCharArray()));
        }

        [Fact]
        public void EncryptString_decrypts_back()
        {
            var bobKey = PgpUtils.GetEncryptionKey(Bob.Secret).ExtractPrivateKeyUtf8("Lindenallee 7 / Grüße".ToCharArray());
            var provider = new InMemoryKeyProvider();
            provider.AddKey(bobKey);

            var encrypted = PgpEncryption.EncryptString("password key", PgpUtils.GetEncryptionKey(Bob.Public), false);
            var output = new MemoryStream();
            new PgpDecoder(provider).Decode(new MemoryStream(Base64.ToByteArray(encrypted)), output);
            Assert.Equal("password key", Encoding.UTF8.GetString(output.ToArray()));
            Assert.Equal(Convert.ToBase64String(Plain), Base64.FromStream(new MemoryStream(Plain)));
        }
    }
}
