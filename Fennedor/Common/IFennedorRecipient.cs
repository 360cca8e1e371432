/*
 * A recipient, given by its address and its BouncyCastle PGP public key ring.
 */
namespace Fennedor.Common
{
    using Org.BouncyCastle.Bcpg.OpenPgp;

    public interface IFennedorRecipient
    {
        string Address { get; }

        PgpPublicKeyRing PublicKey { get; }
    }
}
