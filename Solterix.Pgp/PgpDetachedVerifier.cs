/*
 * Checks a detached OpenPGP signature against a separate data stream. The signature stream is
 * walked packet by packet, with compressed data unwrapped by recursion. When a signature list
 * turns up, its first signature is matched to a public key from the key provider, and the data
 * stream is read through that signature's hash. The input stream and result are kept in fields
 * because the signature handler runs inside the packet walk and has no other way to reach them.
 */
using System;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solterix.Pgp
{
    public class PgpDetachedVerifier
    {
        private PgpDecodingResult _decodingResult;
        private IKeyProvider _keyProvider;
        private Stream _inputStream;

        public PgpDetachedVerifier(IKeyProvider keyProvider)
        {
            _keyProvider = keyProvider;
        }

        /// <summary>
        /// Both files stay open until verification returns.
        /// </summary>
        public PgpDecodingResult Verify(string inputFilename, string signatureFilename)
        {
            using (FileStream inputStream = File.OpenRead(inputFilename))
            {
                using (FileStream signatureStream = File.OpenRead(signatureFilename))
                {
                    return Verify(inputStream, signatureStream);
                }
            }
        }

        /// <summary>
        /// Sets the fields before decoding. The signature stream may be armored or binary.
        /// </summary>
        public PgpDecodingResult Verify(Stream inputStream, Stream signatureStream)
        {
            _inputStream = inputStream;
            _decodingResult = new PgpDecodingResult();

            Stream dataStream = PgpUtilities.GetDecoderStream(signatureStream);
            DecodeDataStream(dataStream);

            return _decodingResult;
        }

        private void DecodeDataStream(Stream dataStream)
        {
            Console.WriteLine("---[ Decode PGP packet ]--------------------------");

            PgpObjectFactory pgpObjectFactory = new PgpObjectFactory(dataStream);
            PgpObject pgpObject;

            // Only compressed data and signature lists are accepted here; any other packet throws.
            while ((pgpObject = pgpObjectFactory.NextPgpObject()) != null)
            {
                 if (pgpObject is PgpCompressedData)
                {
                    DecodeCompressedData(pgpObject as PgpCompressedData);
                }
                else if (pgpObject is PgpSignatureList)
                {
                    DecodeSignatureList(pgpObject as PgpSignatureList);
                }
                else
                {
                    throw new Exception("Unknown data packet.");
                }
            }

            Console.WriteLine("--------------------------------------------------");
        }

        private void DecodeCompressedData(PgpCompressedData compressedData)
        {
            Console.WriteLine("Compressed Data:");
            Console.WriteLine($"  Algorithm: {(int) compressedData.Algorithm}");

            using (Stream dataStream = compressedData.GetDataStream())
            {
                DecodeDataStream(dataStream);
            }
            _decodingResult.Compressed = true;
        }

        /// <summary>
        /// HasSignature is set as soon as a signature is present, before its key is looked up. A
        /// signature from an unknown key therefore gives HasSignature true, SignatureIsValid false
        /// and an explanatory message.
        /// </summary>
        private void DecodeSignatureList(PgpSignatureList signatureList)
        {
            Console.WriteLine("Signature List:");
            Console.WriteLine($"  Count: {signatureList.Count}");

            if (signatureList.Count <= 0)
            {
                throw new Exception("No signature found in signature list.");
            }
            PgpSignature pgpSignature = signatureList[0];

            _decodingResult.HasSignature = true;

            Console.WriteLine("  Signature:");
            Console.WriteLine($"    Version: {pgpSignature.Version}");
            Console.WriteLine($"    Signature Type: {pgpSignature.SignatureType}");
            Console.WriteLine($"    Creation Time: {pgpSignature.CreationTime}");
            Console.WriteLine($"    Hash Algorithm: {pgpSignature.HashAlgorithm}");
            Console.WriteLine($"    Key Algorithm: {pgpSignature.KeyAlgorithm}");
            Console.WriteLine("    Key id: " + PgpUtils.KeyIdToString(pgpSignature.KeyId));
            Console.WriteLine($"    Has Subpackets: {pgpSignature.HasSubpackets}");

            long keyId = pgpSignature.KeyId;

            Console.WriteLine("Try to verify with key id: " + PgpUtils.KeyIdToString(keyId));

            PgpPublicKey pgpPublicKey = _keyProvider.GetPublicKey(keyId);
            if (pgpPublicKey == null)
            {
                _decodingResult.ValidationMessage = "Unable to get public key for key id: " + PgpUtils.KeyIdToString(keyId);
                return;
            }
            _decodingResult.SignerKey = pgpPublicKey;

            // InitVerify prepares the hash for this key, so it must come before any data is fed
            // in.
            pgpSignature.InitVerify(pgpPublicKey);

            int ch;
            byte[] buffer = new byte[4096];
            // The data is read from its current position to its end, so the hash covers only those
            // bytes and the caller must pass the stream unread.
            while ((ch = _inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                pgpSignature.Update(buffer, 0, ch);
            }

            // Verify compares the hash of the data with the signature value; a mismatch yields
            // false rather than an exception.
            _decodingResult.SignatureIsValid = pgpSignature.Verify();
            if (_decodingResult.SignatureIsValid)
            {
                _decodingResult.ValidationMessage = "Signature is valid.";
            }
            else
            {
                _decodingResult.ValidationMessage = "Signature is *NOT* valid.";
            }
        }
    }
}
