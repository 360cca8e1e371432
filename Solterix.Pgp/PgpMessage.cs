using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solterix.Pgp
{
    public class PgpMessage
    {
        PgpObjectFactory _pgpObjectFactory;
        List<PgpPublicKeyEncryptedData> _publicKeyEncryptedData;
        List<PgpPbeEncryptedData> _passwordBasedEncryptedData;
        List<PgpOnePassSignature> _onePassSignatures;
        PgpLiteralData _literalData;
        PgpEncryptedData _decryptedData;


        public bool Encrypted { get; private set; } = false;
        public bool IntegrityProtected { get; private set; } = false;
        public List<string> EncryptionKeyIds => GetEncryptionKeyIds();
        public bool HasPassphrase => _passwordBasedEncryptedData != null && _passwordBasedEncryptedData.Count > 0;

        public bool Compressed { get; private set; } = false;
        public CompressionAlgorithmTag CompressionAlgorithm { get; private set; }

        public bool Signed { get; private set; } = false;
        public List<string> SigningKeyIds => GetSigningKeyIds();
        public List<PgpSignatureVerifier> SignatureVerifiers { get; private set; }


        public void Load(Stream inputStream)
        {
            DecodeDataStream(inputStream);
        }

        void DecodeDataStream(Stream dataStream)
        {
            _pgpObjectFactory = new PgpObjectFactory(dataStream);
            DecodeNextPgpObject();
        }

        void DecodeNextPgpObject()
        {
            var pgpObject = _pgpObjectFactory.NextPgpObject();

            if (pgpObject is PgpEncryptedDataList encryptedDataList)
            {
                DecodeEncryptedDataList(encryptedDataList);
                return;
            }
            if (pgpObject is PgpCompressedData compressedData)
            {
                DecodeCompressedData(compressedData);
                return;
            }
            if (pgpObject is PgpOnePassSignatureList onePassSignatureList)
            {
                DecodeOnePassSignatureList(onePassSignatureList);

                // The next object should be the actual message
                DecodeNextPgpObject();
                return;
            }

            if (pgpObject is PgpLiteralData literalData)
            {
                _literalData = literalData;
                return;
            }

            throw new System.Exception("Unkown PGP message type");
        }


        void DecodeEncryptedDataList(PgpEncryptedDataList encryptedDataList)
        {
            Encrypted = true;

            // An encrypted data list could contain multiple items
            // that are public key or password based encrypted. 
            _publicKeyEncryptedData = new List<PgpPublicKeyEncryptedData>();
            _passwordBasedEncryptedData = new List<PgpPbeEncryptedData>();

            foreach (var item in encryptedDataList.GetEncryptedDataObjects())
            {
                if (item is PgpPublicKeyEncryptedData)
                {
                    _publicKeyEncryptedData.Add(item as PgpPublicKeyEncryptedData);
                }
                else if (item is PgpPbeEncryptedData)
                {
                    _passwordBasedEncryptedData.Add(item as PgpPbeEncryptedData);
                }
                else
                {
                    throw new System.Exception("Invalid data object in encrypted data list.");
                }
            }
        }

        List<string> GetEncryptionKeyIds()
        {
            var keyIds = new List<string>();

            if (_publicKeyEncryptedData != null)
            {
                foreach (PgpPublicKeyEncryptedData encryptedData in _publicKeyEncryptedData)
                {
                    keyIds.Add(PgpUtils.KeyIdToString(encryptedData.KeyId));
                }
            }

            return keyIds;
        }


        public void Decrypt(PgpPrivateKey privateKey)
        {
            // NOTE: According to RFC 4880, messages can contain zero or more copies
            // of session key encrypted with different keys. For simplicity we only
            // use the first compatible key in the list.
            var encryptedData = _publicKeyEncryptedData.Where(x => x.KeyId == privateKey.KeyId).FirstOrDefault();

            if (encryptedData == null)
            {
                throw new System.Exception("Unable to decrypt the message with the given privateKey.");
            }

            // The session key is encrypted using the public key.  The private key
            // is required to retrieve the session key.  From here, we use the
            // faster symmetric cypher to decrypt the message.  The session key
            // is only good for this one message.

            IntegrityProtected = encryptedData.IsIntegrityProtected();
            _decryptedData = encryptedData;

            // Left open: Verify reads the literal data from it later.
            var dataStream = encryptedData.GetDataStream(privateKey);
            DecodeDataStream(dataStream);
        }

        public void Decrypt(string passphrase)
        {
            if (passphrase == null)
            {
                throw new System.Exception("Passphrase needed to decrypt the data.");
            }

            var encryptedData = _passwordBasedEncryptedData.FirstOrDefault();
            if (encryptedData == null)
            {
                throw new System.Exception("Message was not encrypted with a passphrase.");
            }

            // The session key is encrypted/decrypted using the passphrase.
            // From here, we use the faster symmetric cypher to decrypt the
            // message.  The session key is only good for this one message.

            IntegrityProtected = encryptedData.IsIntegrityProtected();
            _decryptedData = encryptedData;

            // Left open: Verify reads the literal data from it later.
            var dataStream = encryptedData.GetDataStreamUtf8(passphrase.ToCharArray());
            DecodeDataStream(dataStream);
        }



        void DecodeCompressedData(PgpCompressedData compressedData)
        {
            Compressed = true;
            CompressionAlgorithm = compressedData.Algorithm;

            // Left open: Verify reads the literal data from it later.
            var dataStream = compressedData.GetDataStream();
            DecodeDataStream(dataStream);
        }


        void DecodeOnePassSignatureList(PgpOnePassSignatureList onePassSignatureList)
        {
            Signed = true;

            // A Signed message can be verified using more tha one key
            _onePassSignatures = new List<PgpOnePassSignature>();

            for (var i = 0; i < onePassSignatureList.Count; i++)
            {
                _onePassSignatures.Add(onePassSignatureList[i]);
            }
        }

        List<string> GetSigningKeyIds()
        {
            var keyIds = new List<string>();

            if (_onePassSignatures != null)
            {
                foreach (PgpOnePassSignature signature in _onePassSignatures)
                {
                    keyIds.Add(PgpUtils.KeyIdToString(signature.KeyId));
                }
            }

            return keyIds;
        }

        public List<PgpSignatureVerifier> Verify(PgpPublicKey publicKey, Stream outputStream)
        {
            var publicKeys = publicKey == null ? new List<PgpPublicKey>() : new List<PgpPublicKey>() { publicKey };
            return Verify(publicKeys, outputStream);
        }

        public List<PgpSignatureVerifier> Verify(List<PgpPublicKey> publicKeys, Stream outputStream)
        {
            SignatureVerifiers = new List<PgpSignatureVerifier>();

            // In this case, we know we have one single pass signature, but we
            // iterate in case there is more than one in the list
            foreach (PgpOnePassSignature onePassSignature in _onePassSignatures)
            {
                // The key id may be of an encrypted subkey so it may not match
                // the master key of the public key given.
                var verifier = new PgpSignatureVerifier(onePassSignature);
                var publicKey = publicKeys.Where(x => x.KeyId == onePassSignature.KeyId).FirstOrDefault();

                verifier.InitVerify(publicKey);
                SignatureVerifiers.Add(verifier);
            }

            // Read the message data from the literal data
            var dataStream = _literalData.GetDataStream();
            int length = 0;
            byte[] buffer = new byte[4096];

            while ((length = dataStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Write the data to the output stream
                outputStream.Write(buffer, 0, length);

                // Update the signature with the data
                SignatureVerifiers.ForEach(x => x.Update(buffer, 0, length));
            }

            var pgpObject = _pgpObjectFactory.NextPgpObject();
            if (!(pgpObject is PgpSignatureList))
            {
                throw new System.Exception("Invalid message structure. Signature list expected.");
            }

            // Get the signature list
            var signatureList = pgpObject as PgpSignatureList;

            // Verify the signatures
            // (they follow the literal data in the reverse order of their one-pass signatures)
            for (int i = 0; i < signatureList.Count; i++)
            {
                SignatureVerifiers[SignatureVerifiers.Count - 1 - i].Verify(signatureList[i]);
            }

            // Check the modification detection code of the encrypted data
            if (_decryptedData != null && (!_decryptedData.IsIntegrityProtected() || !_decryptedData.Verify()))
            {
                throw new System.Exception("Message failed integrity check.");
            }

            return SignatureVerifiers;
        }
    }
}
