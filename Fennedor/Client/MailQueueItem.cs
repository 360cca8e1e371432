/*
 * Queue entry for a mail, with its sender, creation and last processing times, and a delivery
 * status for each recipient.
 */
namespace Fennedor.Client
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A mail in the queue
    /// </summary>
    public class MailQueueItem
    {
        public string Id { get; set; }

        public string SecureMailId { get; set; }

        public string Sender { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastProcessed { get; set; }

        /// <summary>
        /// Starts as an empty list, so recipients can be added without a null check.
        /// </summary>
        public List<RecipientStatus> Recipients { get; set; } = new List<RecipientStatus>();
    }
}
