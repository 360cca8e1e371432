/*
 * Output kinds for mail encryption; TransportMail is zero and so the default.
 */
namespace CybeFen.ReddcryptDesktop
{
    public enum EncryptMailOutputType
    {
        TransportMail = 0,
        RawFiles
    }
}
