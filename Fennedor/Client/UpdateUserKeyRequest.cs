/*
 * PUT to the same account keys route that GetKeysRequest reads, sending PGP keys and a password
 * key.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/account/keys")]
    public class UpdateUserKeyRequest : IPut, IReturnVoid
    {
        public string PgpSecretKey { get; set; }

        public string PgpPublicKey { get; set; }

        public PasswordKey PasswordKey { get; set; }
    }
}
