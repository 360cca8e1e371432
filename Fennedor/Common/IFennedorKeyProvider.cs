/*
 * Supplies BouncyCastle PGP private and public keys asynchronously by key id, plus a passphrase
 * string.
 */
namespace Fennedor.Common
{
    using System.Threading.Tasks;

    using Org.BouncyCastle.Bcpg.OpenPgp;

    public interface IFennedorKeyProvider
    {
        Task<PgpPrivateKey> GetPrivateKey(string keyId);

        Task<PgpPublicKey> GetPublicKey(string keyId);

        string GetPassphrase();
    }
}
