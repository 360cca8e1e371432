/*
 * Mailbox entry with sender, recipients, subject, size and timestamps, plus a helper that filters
 * items by subject.
 */
namespace Fennedor.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A mail in a mailbox
    /// </summary>
    public class MailboxItem
    {
        public string Id { get; set; }

        public string Owner { get; set; }

        public string Sender { get; set; }

        public List<string> Recipients { get; set; }

        public string Subject { get; set; }

        public int Size { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime LastTimeProcessed { get; set; }

        /// <summary>
        /// Keeps the items whose subject contains filter, ignoring case; for example "inv" matches
        /// "Your INVOICE", and an empty filter keeps every item.
        /// </summary>
        public static IEnumerable<MailboxItem> FilterList(IEnumerable<MailboxItem> list, string filter)
        {
            // Lowered once, before the query runs; a null filter throws here.
            filter = filter.ToLower();
            // Deferred, so subjects are checked only when the result is enumerated, and a null
            // Subject throws at that point.
            return list.Where(n => n.Subject.ToLower().IndexOf(filter) >= 0);
        }
    }
}
