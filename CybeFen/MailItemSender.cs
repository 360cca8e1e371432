namespace CybeFen
{
    /// <summary>
    /// The sender of a mail item: its SMTP address (null when unknown) and display name.
    /// </summary>
    public class MailItemSender
    {
        public string SmtpAddress { get; }
        public string DisplayName { get; }

        public MailItemSender(string email, string name)
        {
            SmtpAddress = email;
            DisplayName = name;
        }
    }
}
