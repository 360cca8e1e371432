using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace Solterix.Pgp
{
    /// <summary>
    /// Encodes one input into an OpenPGP message: literal data, optionally signed (one pass),
    /// compressed, encrypted to every key in EncryptionKeys and to EncryptionPassword, armored.
    /// </summary>
    public class PgpEncoder
    {
        public bool EnableCompression { get; set; } = true;
        public bool EnableSigning { get; set; } = false;
        public bool EnableIntegrityCheck { get; set; } = true;
        public bool ArmoredOutput { get; set; } = false;

        public CompressionAlgorithmTag CompressionAlgorithm { get; set; } = CompressionAlgorithmTag.Zip;
        public SymmetricKeyAlgorithmTag EncryptionAlgorithm { get; set; } = SymmetricKeyAlgorithmTag.Aes256;
        public HashAlgorithmTag SignatureHashAlgorithm { get; set; } = HashAlgorithmTag.Sha256;

        public List<PgpPublicKey> EncryptionKeys { get; } = new List<PgpPublicKey>();
        public string EncryptionPassword { get; set; }

        PgpPrivateKey _signingKey;
        PublicKeyAlgorithmTag _signingKeyAlgorithm;
        string _signingUserId;

        public void SetSigningInformation(PgpSecretKey secretKey, string passphrase)
        {
            if (!secretKey.IsSigningKey)
            {
                throw new Exception("The secret key is not valid for signing.");
            }
            _signingUserId = PgpUtils.GetFirstUserId(secretKey.PublicKey);
            _signingKey = secretKey.ExtractPrivateKeyUtf8(passphrase.ToCharArray());
            _signingKeyAlgorithm = secretKey.PublicKey.Algorithm;
        }

        public void Encode(Stream input, Stream output)
        {
            if (EnableSigning && _signingKey == null)
            {
                throw new Exception("Signing information needed to sign the data.");
            }

            var stack = new Stack<IDisposable>();
            Stream target = output;
            if (ArmoredOutput)
            {
                target = Push(stack, new ArmoredOutputStream(output));
            }

            if (EncryptionKeys.Count > 0 || EncryptionPassword != null)
            {
                var generator = new PgpEncryptedDataGenerator(EncryptionAlgorithm, EnableIntegrityCheck, new SecureRandom());
                foreach (var key in EncryptionKeys)
                {
                    generator.AddMethod(key);
                }
                if (EncryptionPassword != null)
                {
                    generator.AddMethodUtf8(EncryptionPassword.ToCharArray(), HashAlgorithmTag.Sha256);
                }
                target = Push(stack, generator.Open(target, new byte[1 << 16]));
            }

            if (EnableCompression)
            {
                var compressor = new PgpCompressedDataGenerator(CompressionAlgorithm);
                target = Push(stack, compressor.Open(target, new byte[1 << 16]));
            }

            PgpSignatureGenerator signatureGenerator = null;
            if (EnableSigning)
            {
                signatureGenerator = new PgpSignatureGenerator(_signingKeyAlgorithm, SignatureHashAlgorithm);
                signatureGenerator.InitSign(PgpSignature.BinaryDocument, _signingKey);
                if (_signingUserId != null)
                {
                    var subpackets = new PgpSignatureSubpacketGenerator();
                    subpackets.AddSignerUserId(false, _signingUserId);
                    signatureGenerator.SetHashedSubpackets(subpackets.Generate());
                }
                signatureGenerator.GenerateOnePassVersion(false).Encode(target);
            }

            var literalGenerator = new PgpLiteralDataGenerator();
            using (var literal = literalGenerator.Open(target, PgpLiteralData.Binary, PgpLiteralData.Console, DateTime.UtcNow, new byte[1 << 16]))
            {
                int length;
                byte[] buffer = new byte[4096];
                while ((length = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    literal.Write(buffer, 0, length);
                    signatureGenerator?.Update(buffer, 0, length);
                }
            }

            signatureGenerator?.Generate().Encode(target);

            while (stack.Count > 0)
            {
                stack.Pop().Dispose();
            }
        }

        static Stream Push(Stack<IDisposable> stack, Stream stream)
        {
            stack.Push(stream);
            return stream;
        }
    }
}
