/*
 * Key set of an account: PGP secret and public keys as strings, their fingerprint, the key ids,
 * and an encrypted password key.
 */
namespace Fennedor.Client
{
    using System.Collections.Generic;

    /// <summary>
    /// The keys of a account
    /// </summary>
    public class Keys
    {
        public string UserId { get; set; }

        public string Fingerprint { get; set; }

        public List<string> KeyIds { get; set; }

        public string PgpSecretKey { get; set; }

        public string PgpPublicKey { get; set; }

        public PasswordKey PasswordKey { get; set; }
    }
}
