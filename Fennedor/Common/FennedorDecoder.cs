/*
 * Decrypts a message and verifies its signature, reading from files or streams. The message is
 * held in the _message field shared by the helpers, so one instance must not decode two messages
 * at once. Decryption uses the first private key the provider returns for the message's encryption
 * key ids. It falls back to the provider's passphrase only when the message accepts one, and
 * throws otherwise. The first signing key id the provider resolves is then used to verify while
 * the plaintext is written out, and the first verifier result is returned.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Fennedor.Common
{
    public class FennedorDecoder
    {
        private IFennedorKeyProvider _keyProvider;
        private PgpMessage _message;

        public FennedorDecoder(IFennedorKeyProvider keyProvider)
        {
            _keyProvider = keyProvider;
        }

        public async Task<PgpSignatureVerifier> DecodeAsync(string encryptedFilename, string outputFilename)
        {
            using (var encryptedStream = File.OpenRead(encryptedFilename))
            using (var outputStream = File.Create(outputFilename))
            {
                // The result is awaited inside the using blocks, so both files stay open until
                // decoding ends.
                return await DecodeAsync(encryptedStream, outputStream);
            }
        }

        public async Task<PgpSignatureVerifier> DecodeAsync(Stream encryptedStream, Stream outputStream)
        {
            _message = new PgpMessage();
            _message.Load(encryptedStream);
            var privateKey = await FindPrivateKey();
            if (privateKey != null)
            {
                _message.Decrypt(privateKey);
            }
            else if (_message.HasPassphrase)
            {
                var passphrase = _keyProvider.GetPassphrase();
                if (string.IsNullOrEmpty(passphrase))
                {
                    throw new Exception("Passphrase for decrypting the message could not be determined.");
                }
                _message.Decrypt(passphrase);
            }
            else
            {
                throw new Exception("No private key found for decryption");
            }

            PgpPublicKey publicKey;

            try
            {
                publicKey = await FindPublicKey();
            }
            catch (Exception)
            {
                throw new Exception("Error while getting public key to verify the signature");
            }

            var verifiers = _message.Verify(publicKey, outputStream);
            // The output is rewound so the caller can read the plaintext from the start, which
            // requires a seekable stream.
            outputStream.Position = 0;
            return verifiers.FirstOrDefault();
        }

        private async Task<PgpPrivateKey> FindPrivateKey()
        {
            foreach (var keyId in _message.EncryptionKeyIds)
            {
                var privateKey = await _keyProvider.GetPrivateKey(keyId);
                if (privateKey != null)
                {
                    return privateKey;
                }
            }
            return null;
        }

        private async Task<PgpPublicKey> FindPublicKey()
        {
            foreach (var keyId in _message.SigningKeyIds)
            {
                var publicKey = await _keyProvider.GetPublicKey(keyId);
                if (publicKey != null)
                {
                    return publicKey;
                }
            }
            // When no signing key id resolves, the null key is passed on to Verify.
            return null;
        }
    }
}
