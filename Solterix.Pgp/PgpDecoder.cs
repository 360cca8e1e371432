/*
 * Decodes an OpenPGP message read from one stream and writes its literal data to another. It
 * reports in a PgpDecodingResult whether the message was compressed, whether it was signed and
 * whether the signature was valid. DecodeDataStream walks the packets and hands each kind to a
 * handler. The encrypted and compressed handlers open an inner stream and call DecodeDataStream
 * again, so nesting is handled by recursion. The output stream, one-pass signature, signature and
 * result are fields shared by the handlers, so signing spans three calls: the one-pass signature
 * is set up first, the literal data is hashed as it is copied, and the trailing signature is
 * checked last.
 */
using System;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solterix.Pgp
{
    public class PgpDecoder
    {
        /// <summary>
        /// Passphrase for password-based encrypted data; while it is null, such data fails to
        /// decrypt.
        /// </summary>
        public string Password { get; set; }

        public IKeyProvider KeyProvider { get; private set; }

        public PgpDecoder(IKeyProvider keyProvider)
        {
            KeyProvider = keyProvider;
        }

        private Stream _outputStream;
        private PgpOnePassSignature _onePassSignature;
        private PgpSignature _signature;
        private PgpDecodingResult _decodingResult;

        /// <summary>
        /// Starts a fresh result and binds the output stream before decoding, because the handlers
        /// write into both fields. GetDecoderStream accepts either ASCII-armored or binary input.
        /// </summary>
        public PgpDecodingResult Decode(Stream inputStream, Stream outStream)
        {
            _decodingResult = new PgpDecodingResult();

            _outputStream = outStream;

            Stream dataStream = PgpUtilities.GetDecoderStream(inputStream);
            DecodeDataStream(dataStream);

            return _decodingResult;
        }

        private void DecodeDataStream(Stream dataStream)
        {
            Console.WriteLine("---[ Decode PGP packet ]--------------------------");

            PgpObjectFactory pgpObjectFactory = new PgpObjectFactory(dataStream);
            PgpObject pgpObject;

            // Packets are handled in stream order, and any kind not listed here ends the whole
            // decode with an exception.
            while ((pgpObject = pgpObjectFactory.NextPgpObject()) != null)
            {
                if (pgpObject is PgpEncryptedDataList)
                {
                    DecodeEncryptedDataList(pgpObject as PgpEncryptedDataList);
                }
                else if (pgpObject is PgpCompressedData)
                {
                    DecodeCompressedData(pgpObject as PgpCompressedData);
                }
                else if (pgpObject is PgpLiteralData)
                {
                    DecodeLiteralData(pgpObject as PgpLiteralData);
                }
                else if (pgpObject is PgpOnePassSignatureList)
                {
                    DecodeOnePassSignatureList(pgpObject as PgpOnePassSignatureList);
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

        /// <summary>
        /// Tries each encrypted data object in turn and stops at the first one that decrypts; a
        /// message encrypted for several recipients carries one object per recipient. It throws
        /// only when no object succeeds.
        /// </summary>
        private void DecodeEncryptedDataList(PgpEncryptedDataList encryptedDataList)
        {
            Console.WriteLine("Encrypted Data List:");
            Console.WriteLine($"  Count: {encryptedDataList.Count}");
            
            bool dataDecrypted = false;
            foreach (object encryptedDataObject in encryptedDataList.GetEncryptedDataObjects())
            {
                if (!(encryptedDataObject is PgpEncryptedData))
                {
                    throw new Exception("Invalid data object in encrypted data list.");
                }

                if(DecryptEncryptedData(encryptedDataObject as PgpEncryptedData))
                {
                    Console.WriteLine("Data successfully decrypted.");
                    dataDecrypted = true;
                    break;
                }
                Console.WriteLine("Data decryption failed.");
            }

            if (!dataDecrypted)
            {
                throw new Exception("Unable to decrypt data.");
            }
        }

        /// <summary>
        /// Objects that are neither password-encrypted nor public-key-encrypted count as not
        /// decrypted, so the list handler moves on to the next one.
        /// </summary>
        private bool DecryptEncryptedData(PgpEncryptedData encryptedData)
        {
            Console.WriteLine("  Encrypted Data:");
            Console.WriteLine($"    Integrity Protected: {encryptedData.IsIntegrityProtected()}");
            
            bool dataDecrypted = false;
            if (encryptedData is PgpPbeEncryptedData)
            {
                dataDecrypted = DecryptPbeEncryptedData(encryptedData as PgpPbeEncryptedData);
            }
            else if (encryptedData is PgpPublicKeyEncryptedData)
            {
                dataDecrypted = DecryptPublicKeyEncryptedData(encryptedData as PgpPublicKeyEncryptedData);
            }
            return dataDecrypted;
        }

        /// <summary>
        /// Every failure is caught and returned as false so that the next encrypted data object can
        /// be tried. This covers a missing password, a wrong one and a failed integrity check.
        /// </summary>
        private bool DecryptPbeEncryptedData(PgpPbeEncryptedData pbeEncryptedData)
        {
            Console.WriteLine($"Try to decrypt pasword based encrypted data ...");

            try
            {
                if (Password == null)
                {
                    throw new Exception("Password needed to decrypt the data.");
                }

                // The decrypted stream is decoded in full before the check below, because Verify
                // reads the integrity value at the end of the data and needs the stream consumed.
                using (Stream clear = pbeEncryptedData.GetDataStreamUtf8(Password.ToCharArray()))
                {
                    DecodeDataStream(clear);

                    // Data without integrity protection is refused.
                    if (!pbeEncryptedData.IsIntegrityProtected() || !pbeEncryptedData.Verify())
                    {
                        throw new Exception("Message integrity check failed.");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Decryption failed: " + ex.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Looks up the private key for the key id named in the packet. If that key is missing, or
        /// decryption or the integrity check fails, the method returns false so the caller tries
        /// the next object.
        /// </summary>
        private bool DecryptPublicKeyEncryptedData(PgpPublicKeyEncryptedData pgpPublicKeyEncryptedData)
        {
            try
            {
                long keyId = pgpPublicKeyEncryptedData.KeyId;
                Console.WriteLine("Try to decrypt with key id: " + PgpUtils.KeyIdToString(keyId));
                
                PgpPrivateKey pgpPrivateKey = KeyProvider.GetPrivateKey(keyId);
                if (pgpPrivateKey == null)
                {
                    throw new Exception("Unable to get private key for key id: " + PgpUtils.KeyIdToString(keyId));
                }

                using (Stream clear = pgpPublicKeyEncryptedData.GetDataStream(pgpPrivateKey))
                {
                    DecodeDataStream(clear);

                    // Same rule as for password-based data: the message is accepted only if it
                    // carries integrity protection and that protection verifies.
                    if (!pgpPublicKeyEncryptedData.IsIntegrityProtected() || !pgpPublicKeyEncryptedData.Verify())
                    {
                        throw new Exception("Message integrity check failed.");
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Decryption failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The flag is set only after the inner packets decode, so it stays false if they throw.
        /// </summary>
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
        /// Only the first one-pass signature is used, and an empty list throws. HasSignature is set
        /// even when no key is found for the signature. With the key missing, SignerKey stays null,
        /// so DecodeLiteralData skips hashing and DecodeSignatureList skips checking;
        /// SignatureIsValid then stays false and this message remains.
        /// </summary>
        private void DecodeOnePassSignatureList(PgpOnePassSignatureList onePassSignatureList)
        {
            Console.WriteLine("One Pass Signature List:");
            Console.WriteLine($"  Count: {onePassSignatureList.Count}");

            if (onePassSignatureList.Count <= 0)
            {
                throw new Exception("No one pass signature found in one pass signature list.");
            }
            _onePassSignature = onePassSignatureList[0];
            _decodingResult.HasSignature = true;

            Console.WriteLine("  One Pass Signature:");
            Console.WriteLine($"    Hash Algorithm: {_onePassSignature.HashAlgorithm}");
            Console.WriteLine($"    Key Algorithm: {_onePassSignature.KeyAlgorithm}");
            Console.WriteLine("    Key id: " + PgpUtils.KeyIdToString(_onePassSignature.KeyId));

            long keyId = _onePassSignature.KeyId;

            Console.WriteLine("Try to verify with key id: " + PgpUtils.KeyIdToString(keyId));

            PgpPublicKey pgpPublicKey = KeyProvider.GetPublicKey(keyId);
            if (pgpPublicKey == null)
            {
                _decodingResult.ValidationMessage = "Unable to get public key for key id: " + PgpUtils.KeyIdToString(keyId);
                return;
            }
            // InitVerify must run before the literal data arrives, because DecodeLiteralData feeds
            // the hash. In a signed OpenPGP message the one-pass signature packet comes before the
            // literal data.
            _onePassSignature.InitVerify(pgpPublicKey);

            _decodingResult.SignerKey = pgpPublicKey;
        }

        /// <summary>
        /// Only the first signature is checked. It is verified only when a signer key was found
        /// through the one-pass signature and the two key ids agree; otherwise the result keeps the
        /// message already set. Verify compares the signature with the hash the one-pass signature
        /// collected over the literal data.
        /// </summary>
        private void DecodeSignatureList(PgpSignatureList signatureList)
        {
            Console.WriteLine("Signature List:");
            Console.WriteLine($"  Count: {signatureList.Count}");

            if (signatureList.Count <= 0)
            {
                throw new Exception("No signature found in signature list.");
            }
            _signature = signatureList[0];
            
            Console.WriteLine("  Signature:");
            Console.WriteLine($"    Version: {_signature.Version}");
            Console.WriteLine($"    Signature Type: {_signature.SignatureType}");
            Console.WriteLine($"    Creation Time: {_signature.CreationTime}");
            Console.WriteLine($"    Hash Algorithm: {_signature.HashAlgorithm}");
            Console.WriteLine($"    Key Algorithm: {_signature.KeyAlgorithm}");
            Console.WriteLine("    Key id: " + PgpUtils.KeyIdToString(_signature.KeyId));
            Console.WriteLine($"    Has Subpackets: {_signature.HasSubpackets}");

            // SignerKey is null when there was no one-pass signature or its public key was not
            // found.
            if (_decodingResult.SignerKey == null)
            {
                return;
            }

            if (_signature.KeyId != _decodingResult.SignerKey.KeyId)
            {
                _decodingResult.ValidationMessage = "The signature key id does not match the one pass signature key id!";
                return;
            }
            
            _decodingResult.SignatureIsValid = _onePassSignature.Verify(_signature);
            if (_decodingResult.SignatureIsValid)
            {
                _decodingResult.ValidationMessage = "Signature is valid.";
            }
            else
            {
                _decodingResult.ValidationMessage = "Signature is *NOT* valid.";
            }
        }
        
        /// <summary>
        /// Copies the literal data to the output in blocks of up to 4096 bytes until Read returns
        /// 0. Each block is also fed to the one-pass signature, but only when a key was found for
        /// it. DecodeSignatureList checks the same condition before verifying.
        /// </summary>
        private void DecodeLiteralData(PgpLiteralData literalData)
        {
            Console.WriteLine("Literal data:");
            // Format is a single byte, such as 'b' for binary or 't' for text, printed as a
            // character.
            Console.WriteLine($"  Format: {(char) literalData.Format}");
            Console.WriteLine("  FileName: " + literalData.FileName);
            Console.WriteLine($"  ModificationTime: {literalData.ModificationTime}");

            Stream unc = literalData.GetDataStream();
            int ch;
            byte[] buffer = new byte[4096];
            while ((ch = unc.Read(buffer, 0, buffer.Length)) > 0)
            {
                _outputStream.Write(buffer, 0, ch);
                
                if (_onePassSignature != null && _decodingResult.SignerKey != null)
                {
                    _onePassSignature.Update(buffer, 0, ch);
                }
            }
        }
    }
}
