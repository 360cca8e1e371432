/*
 * Holds what a decode or a detached verification found. The setters are internal, so only code in
 * this assembly fills it in.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solterix.Pgp
{
    public class PgpDecodingResult
    {
        public PgpPublicKey SignerKey { get; internal set; }
        public bool Compressed { get; internal set; }
        public bool HasSignature { get; internal set; }
        public bool SignatureIsValid { get; internal set; }
        /// <summary>
        /// Computed on each read from SignerKey, and null when no signer key was found.
        /// </summary>
        public string SignerId => GetSignerId();
        public string ValidationMessage { get; internal set; }

        private string GetSignerId()
        {
            if (SignerKey == null)
            {
                return null;
            }
            return PgpUtils.GetFirstUserId(SignerKey);
        }
    }
}
