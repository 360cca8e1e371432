/*
 * Encrypts and signs a stream for a sender and a list of recipients through one configured
 * PgpEncoder. A call clears the earlier keys and password and sets the sender's signing key with
 * its passphrase. It then adds the sender's own encryption key, so the sender can decrypt the
 * output too, followed by each recipient that has a public key and an optional trimmed password.
 * Encoding runs on a thread-pool task.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Fennedor.Common
{
    /// <summary>
    /// Produces compressed, signed, integrity-protected binary output; each call sets its own
    /// keys and password, so an instance may be reused for other recipients.
    /// </summary>
    public class FennedorEncoder
    {
        /// <summary>
        /// The state of this encoder is reset at the start of each call, so calls on one instance
        /// must not overlap.
        /// </summary>
        private PgpEncoder _encoder;

        public FennedorEncoder()
        {
            _encoder = new PgpEncoder()
            {
                EnableCompression = true,
                EnableSigning = true,
                EnableIntegrityCheck = true,
                ArmoredOutput = false
            };
        }

        public async Task EncodeAsync(string inputFilename, string outputFilename, IFennedorSender sender, List<IFennedorRecipient> recipients, string password = null)
        {
            using (var inputStream = File.OpenRead(inputFilename))
            using (var outputStream = File.Create(outputFilename))
            {
                await EncodeAsync(inputStream, outputStream, sender, recipients, password);
            }
        }

        public async Task EncodeAsync(Stream inputStream, Stream outputStream, IFennedorSender sender, List<IFennedorRecipient> recipients, string password = null)
        {
            await Task.Run(() =>
            {
                // Both resets are needed because AddEncryptionKey appends and SetPassphrase
                // assigns only non-blank values; without them, an earlier call's recipients or
                // password would carry over.
                _encoder.EncryptionKeys.Clear();
                _encoder.EncryptionPassword = null;
                SetSignerInformation(sender.GetSecretKey(), sender.GetSecretKeyPassword());
                AddEncryptionKey(sender.GetSecretKey());
                foreach (var recipient in recipients.Where(x => x.PublicKey != null))
                {
                    AddEncryptionKey(recipient.PublicKey);
                }
                if (password != null)
                {
                    // A password made only of whitespace trims to empty and is then ignored by
                    // SetPassphrase, which leaves key-only encryption.
                    SetPassphrase(password.Trim());
                }
                _encoder.Encode(inputStream, outputStream);
            });
        }

        private void SetSignerInformation(PgpSecretKeyRing secretKeyRing, string signerKeyPassphrase)
        {
            var signingKey = PgpUtils.GetSigningKey(secretKeyRing);
            _encoder.SetSigningInformation(signingKey, signerKeyPassphrase);
        }

        private void SetPassphrase(string passphrase)
        {
            if (!string.IsNullOrWhiteSpace(passphrase))
            {
                _encoder.EncryptionPassword = passphrase;
            }
        }

        private void AddEncryptionKey(PgpPublicKeyRing publicKeyRing)
        {
            var encryptionKey = PgpUtils.GetEncryptionKey(publicKeyRing);
            _encoder.EncryptionKeys.Add(encryptionKey);
        }

        private void AddEncryptionKey(PgpSecretKeyRing secretKeyRing)
        {
            var encryptionKey = PgpUtils.GetEncryptionKey(secretKeyRing);
            _encoder.EncryptionKeys.Add(encryptionKey.PublicKey);
        }
    }
}
