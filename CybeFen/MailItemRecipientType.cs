/*
 * Recipient kinds; TO is zero and so the default when no type is set.
 */
namespace CybeFen
{
    public enum MailItemRecipientType
    {
        TO = 0,
        CC,
        BCC
    }
}
