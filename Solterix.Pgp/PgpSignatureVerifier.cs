using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;


namespace Solterix.Pgp
{
    public class PgpSignatureVerifier
    {
        PgpOnePassSignature _onePassSignature = null;
        PgpPublicKey _publicKey = null;


        public string SignerUserId => _publicKey == null ? "" : PgpUtils.GetFirstUserId(_publicKey);
        public string SignerKeyId => _publicKey == null ? "" : PgpUtils.KeyIdToString(_publicKey.KeyId);

        public bool SignatureValid { get; private set; } = false;


        public PgpSignatureVerifier(PgpOnePassSignature onePassSignature)
        {
            _onePassSignature = onePassSignature;
        }

        public void InitVerify(PgpPublicKey publicKey)
        {
            _publicKey = publicKey; // Save for later

            // null may be passed in if the key wasn't available in
            // the specified key ring
            if (publicKey != null)
            {
                _onePassSignature.InitVerify(publicKey);
            }
        }

        public void Update(byte[] buffer, int off, int length)
        {
            // Update the signature but only if we have it,
            // since we don't have a way to save this with the
            // signature check since one onePassSig could correspond to 
            //  > 1 actual signatures..
            if (_publicKey != null)
            {
                _onePassSignature.Update(buffer, off, length);
            }
        }

        // verify must be called after update
        public void Verify(PgpSignature signature)
        {
            if (_publicKey != null)
            {
                SignatureValid = _onePassSignature.Verify(signature);
            }
        }
    }
}
