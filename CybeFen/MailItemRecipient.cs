/*
 * Plain data holder that pairs one recipient address with its recipient type.
 */
using System;

namespace CybeFen
{
    public class MailItemRecipient
    {
        public MailItemRecipientType Type { get; set; }
        public string Address { get; set; }
    }
}
