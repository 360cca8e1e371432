/*
 * Produces a detached, binary OpenPGP signature over a stream or a file. One of the
 * SetSigningInformation overloads must run before Sign, to supply the private key, its algorithm
 * and the user id. The hash algorithm defaults to SHA-256 and can be changed before signing.
 */
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;

namespace Solterix.Pgp
{
    public class PgpDetachedSigner
    {
        public HashAlgorithmTag SignatureHashAlgorithm { get; set; } = HashAlgorithmTag.Sha256;
        public PgpPrivateKey SigningKey { get; private set; }
        public PublicKeyAlgorithmTag SigningKeyAlgorithm { get; private set; }
        public string SigningUserId { get; private set; }

        /// <summary>
        /// Refuses keys not flagged for signing, then unlocks the private key with the passphrase
        /// and takes the algorithm from the matching public key.
        /// </summary>
        public void SetSigningInformation(PgpSecretKey secretKey, string passphrase)
        {
            if (!secretKey.IsSigningKey)
            {
                throw new Exception("The secret key is not valid for signing.");
            }
            SigningUserId = PgpUtils.GetFirstUserId(secretKey.PublicKey);
            SigningKey = secretKey.ExtractPrivateKeyUtf8(passphrase.ToCharArray());
            SigningKeyAlgorithm = secretKey.PublicKey.Algorithm;
        }

        public void SetSigningInformation(string signerUserId, PgpPrivateKey privateKey, PublicKeyAlgorithmTag signingKeyAlgorithm)
        {
            SigningUserId = signerUserId;
            SigningKey = privateKey;
            SigningKeyAlgorithm = signingKeyAlgorithm;
        }

        public void Sign(string inputFilename, string signatureFilename)
        {
            using (FileStream inputStream = File.OpenRead(inputFilename))
            {
                using (FileStream signatureStream = File.Create(signatureFilename))
                {
                    Sign(inputStream, signatureStream);
                }
            }
        }
        
        public void Sign(Stream inputStream, Stream signatureStream)
        {
            // The generator's key algorithm must match the private key's own algorithm, which is
            // why the two are stored together.
            PgpSignatureGenerator pgpSignatureGenerator = new PgpSignatureGenerator(SigningKeyAlgorithm, SignatureHashAlgorithm);
            
            // BinaryDocument hashes the input bytes exactly as they are, with no line-ending
            // normalization.
            pgpSignatureGenerator.InitSign(PgpSignature.BinaryDocument, SigningKey);

            // The output goes through a plain BcpgOutputStream with no armor, so the signature is
            // written in binary form.
            BcpgOutputStream bcpgOutput = new BcpgOutputStream(signatureStream);

            int ch;
            byte[] buffer = new byte[4096];
            while ((ch = inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                pgpSignatureGenerator.Update(buffer, 0, ch);
            }

            pgpSignatureGenerator.Generate().Encode(bcpgOutput);

            // Closing here also closes the caller's signature stream.
            bcpgOutput.Close();
            signatureStream.Close();
        }
    }
}
