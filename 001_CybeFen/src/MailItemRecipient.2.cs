using Microsoft.Office.Interop.Outlook;

namespace CybeFen
{
    /// <summary>
    /// Plain holder pairing a recipient address with its type, with no validation.
    /// </summary>
    public class MailItemRecipient
    {
        public MailItemRecipientType Type { get; set; }
        public string Address { get; set; }
    }
}
