namespace Fennedor.Client
{
    using System.Collections.Generic;

    /// <summary>
    /// Metadata for sending an mail to the SecureMail service
    /// </summary>
    public class MailMetaData
    {
        /// <summary>
        /// Recipients and subject that go with a sent mail.
        /// </summary>
        public List<string> Recipients { get; set; }

        public string Subject { get; set; }
    }
}
