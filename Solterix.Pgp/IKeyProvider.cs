/*
 * Looks up public and private PGP keys by numeric key id.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solterix.Pgp
{
    public interface IKeyProvider
    {
        PgpPublicKey GetPublicKey(long keyId);
        PgpPrivateKey GetPrivateKey(long keyId);
    }
}
