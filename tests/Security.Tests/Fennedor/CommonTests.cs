using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fennedor.Common;
using MimeKit;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;
using Xunit;

namespace Security.Tests.Fennedor
{
    /// <summary>Fennedor.Common: container encoding and decoding, envelope, key derivation.</summary>
    public class CommonTests
    {
        private class Recipient : IFennedorRecipient
        {
            public string Address { get; set; }
            public PgpPublicKeyRing PublicKey { get; set; }
        }

        /// <summary>Private keys from the reader's account, public keys from the known rings, and a passphrase.</summary>
        private class KeyProvider : IFennedorKeyProvider
        {
            public FennedorAccount Account;
            public List<PgpPublicKeyRing> PublicKeys = new List<PgpPublicKeyRing>();
            public string Passphrase;

            public Task<PgpPrivateKey> GetPrivateKey(string keyId) => Account?.GetPrivateKey(keyId) ?? Task.FromResult<PgpPrivateKey>(null);

            public Task<PgpPublicKey> GetPublicKey(string keyId) => Task.FromResult(PublicKeys.SelectMany(r => r.GetPublicKeys())
                .FirstOrDefault(k => PgpUtils.KeyIdToString(k.KeyId) == keyId));

            public string GetPassphrase() => Passphrase;
        }

        private static readonly byte[] Plain = Encoding.UTF8.GetBytes("Quarterly figures, confidential. " + new string('x', 3000));

        private static (FennedorAccount Account, PgpPublicKeyRing Public) NewAccount(string username, string password)
        {
            var generator = new PgpKeyGenerator();
            generator.GenerateKeyRingWithRsaKeys(username, password);
            var account = new FennedorAccount { Username = username, Password = password };
            account.SetSecretKey(generator.SecretKeyRing, false);
            return (account, generator.PublicKeyRing);
        }

        private static async Task<(byte[] Text, PgpSignatureVerifier Verifier)> RoundTrip(FennedorAccount sender, List<IFennedorRecipient> recipients, string password, KeyProvider reader)
        {
            var encrypted = new MemoryStream();
            await new FennedorEncoder().EncodeAsync(new MemoryStream(Plain), encrypted, sender, recipients, password);
            var output = new MemoryStream();
            var verifier = await new FennedorDecoder(reader).DecodeAsync(new MemoryStream(encrypted.ToArray()), output);
            return (output.ToArray(), verifier);
        }

        [Fact]
        public async Task Encoded_container_decodes_with_the_recipients_key_and_the_signature_checks()
        {
            var sender = NewAccount("sender@example.org", "sender-pass");
            var recipient = NewAccount("reader@example.org", "reader-pass");
            var reader = new KeyProvider { Account = recipient.Account, PublicKeys = { sender.Public } };

            var result = await RoundTrip(sender.Account, new List<IFennedorRecipient> { new Recipient { Address = "reader@example.org", PublicKey = recipient.Public } }, null, reader);

            Assert.Equal(Plain, result.Text);
            Assert.True(result.Verifier.SignatureValid);
            Assert.Equal("sender@example.org", result.Verifier.SignerUserId);
        }

        [Fact]
        public async Task Reader_without_the_senders_key_gets_the_plaintext_unverified()
        {
            var sender = NewAccount("sender@example.org", "sender-pass");
            var recipient = NewAccount("reader@example.org", "reader-pass");
            var reader = new KeyProvider { Account = recipient.Account };

            var result = await RoundTrip(sender.Account, new List<IFennedorRecipient> { new Recipient { Address = "reader@example.org", PublicKey = recipient.Public } }, null, reader);

            Assert.Equal(Plain, result.Text);
            Assert.False(result.Verifier.SignatureValid);
        }

        [Fact]
        public async Task Recipient_without_a_key_decodes_by_password()
        {
            var sender = NewAccount("sender@example.org", "sender-pass");
            var reader = new KeyProvider { Passphrase = "shared secret", PublicKeys = { sender.Public } };

            var result = await RoundTrip(sender.Account, new List<IFennedorRecipient> { new Recipient { Address = "nokey@example.org" } }, " shared secret ", reader);

            Assert.Equal(Plain, result.Text);
            Assert.True(result.Verifier.SignatureValid);
            reader.Passphrase = null;
            await Assert.ThrowsAnyAsync<System.Exception>(() => RoundTrip(sender.Account, new List<IFennedorRecipient>(), "shared secret", reader));
        }

        [Fact]
        public async Task Reused_encoder_writes_only_the_new_message_over_existing_files()
        {
            var sender = NewAccount("sender@example.org", "sender-pass");
            var recipient = NewAccount("reader@example.org", "reader-pass");
            var encoder = new FennedorEncoder();
            var (input, container, output) = (Path.GetTempFileName(), Path.GetTempFileName(), Path.GetTempFileName());
            File.WriteAllBytes(input, Plain);
            await encoder.EncodeAsync(input, output, sender.Account, new List<IFennedorRecipient> { new Recipient { PublicKey = recipient.Public } }, "first password");
            File.WriteAllText(input, "second message");
            File.WriteAllBytes(container, Plain);

            await encoder.EncodeAsync(input, container, sender.Account, new List<IFennedorRecipient>());

            var reader = new KeyProvider { Account = recipient.Account, Passphrase = "first password" };
            await Assert.ThrowsAnyAsync<System.Exception>(() => new FennedorDecoder(reader).DecodeAsync(container, output));
            await new FennedorDecoder(new KeyProvider { Account = sender.Account }).DecodeAsync(container, output);
            Assert.Equal("second message", File.ReadAllText(output));
            Assert.True(new FileInfo(container).Length < Plain.Length / 2);
            new[] { input, container, output }.ToList().ForEach(File.Delete);
        }

        [Fact]
        public void Envelope_is_saved_and_loaded()
        {
            var file = Path.GetTempFileName();
            var envelope = new FennedorEnvelope { From = MailboxAddress.Parse("Sender <sender@example.org>") };
            envelope.To.Add(MailboxAddress.Parse("a@example.org"));
            envelope.To.Add(MailboxAddress.Parse("b@example.org"));
            envelope.Cc.Add(MailboxAddress.Parse("c@example.org"));
            envelope.SaveToFile(file);

            var loaded = FennedorEnvelope.FromFile(file);
            File.Delete(file);

            Assert.Equal("1.0", loaded.Version);
            Assert.Equal("sender@example.org", loaded.From.Address);
            Assert.Equal(new[] { "a@example.org", "b@example.org" }, loaded.To.Select(m => m.Address));
            Assert.Equal("c@example.org", Assert.Single(loaded.Cc).Address);
            Assert.Empty(loaded.Bcc);
        }

        [Fact]
        public void Key_management_derives_hash_and_key_per_username()
        {
            var hash = FennedorKeyManagement.GetPasswordHash("a@example.org", "pw");

            Assert.Equal(hash, FennedorKeyManagement.GetPasswordHash("a@example.org", "pw"));
            Assert.NotEqual(hash, FennedorKeyManagement.GetPasswordHash("b@example.org", "pw"));
            Assert.NotEqual(hash, FennedorKeyManagement.GetPasswordKey("a@example.org", "pw"));
            Assert.NotEqual(FennedorKeyManagement.GetPasswordKey("a@example.org", "pw"), FennedorKeyManagement.GetPasswordKey("b@example.org", "pw"));
            Assert.Equal(32, System.Convert.FromBase64String(hash).Length);
            Assert.Equal(16777216, FennedorKeyManagement.CalculateIterationCount(0xE0));
        }
    }
}
