/*
 * Sender side, giving a BouncyCastle PGP secret key ring and a secret-key password.
 */
namespace Fennedor.Common
{
    using Org.BouncyCastle.Bcpg.OpenPgp;

    public interface IFennedorSender
    {
        PgpSecretKeyRing GetSecretKey();

        string GetSecretKeyPassword();
    }
}
