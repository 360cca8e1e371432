// Stand-in for Outlook's message file format (Microsoft.Office.Interop.Outlook SaveAs/OpenSharedItem, the spool):
// an item is written and read as MIME through MimeKit, whatever the file extension.
using System;
using System.IO;
using System.Linq;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    static class Mime
    {
        /// <summary>The item as a MIME message: sender, recipients, subject, bodies, attachments, internet headers set through the
        /// PropertyAccessor, categories as Keywords; a draft carries X-Unsent.</summary>
        internal static MimeMessage ToMime(MailItem item, bool unsent)
        {
            var message = new MimeMessage();
            var account = item.SendUsingAccount ?? item.Session.Accounts[1];
            message.From.Add(item.Sent && item.SenderEmailAddress != null ? new MailboxAddress(item.SenderName, item.SenderEmailAddress) : new MailboxAddress(account.DisplayName, account.SmtpAddress));
            foreach (var r in item.Recipients.List.Where(r => r.Address != null))
                (r.Type == (int)OlMailRecipientType.olCC ? message.Cc : r.Type == (int)OlMailRecipientType.olBCC ? message.Bcc : message.To).Add(new MailboxAddress(r.Name, r.Address));
            message.Subject = item.Subject ?? "";
            message.Date = item.Sent ? item.SentOn : DateTime.Now;
            if (unsent) message.Headers.Add("X-Unsent", "1");
            if (!string.IsNullOrEmpty(item.Categories)) message.Headers.Add("Keywords", string.Join(", ", item.Categories.Split(';').Select(c => c.Trim())));
            foreach (var p in item.Properties.Where(p => p.Key.StartsWith(MailItem.InternetHeaders, StringComparison.OrdinalIgnoreCase) && p.Value != null))
                message.Headers.Add(p.Key.Substring(MailItem.InternetHeaders.Length), Convert.ToString(p.Value));
            var body = new BodyBuilder { TextBody = item.Body ?? "", HtmlBody = item.HTMLBody };
            foreach (var a in item.Attachments.List) body.Attachments.Add(a.FileName, a.Data);
            message.Body = body.ToMessageBody();
            return message;
        }

        /// <summary>An item from a MIME message; it belongs to no folder until it is saved or moved.</summary>
        internal static MailItem Load(Application app, MimeMessage message)
        {
            var item = new MailItem(app) { SendUsingAccount = app.Session.Accounts[1] };
            item.Sent = !message.Headers.Contains("X-Unsent");
            if (message.From.Mailboxes.FirstOrDefault() is MailboxAddress from && item.Sent)
            {
                item.SenderName = string.IsNullOrEmpty(from.Name) ? from.Address : from.Name;
                item.SenderEmailAddress = from.Address;
            }
            if (item.Sent) item.SentOn = message.Date.LocalDateTime;
            void Add(InternetAddressList list, OlMailRecipientType type)
            {
                foreach (var m in list.Mailboxes) item.Recipients.Add(m.Name, m.Address, type);
            }
            Add(message.To, OlMailRecipientType.olTo);
            Add(message.Cc, OlMailRecipientType.olCC);
            Add(message.Bcc, OlMailRecipientType.olBCC);
            item.Subject = message.Subject;
            item.LoadBodies(message.TextBody, message.HtmlBody);
            var keywords = message.Headers["Keywords"];
            if (!string.IsNullOrEmpty(keywords)) item.Categories = string.Join(";", keywords.Split(',').Select(k => k.Trim()));
            foreach (var h in message.Headers.Where(h => h.Field.StartsWith("X-", StringComparison.OrdinalIgnoreCase) && !h.Field.Equals("X-Unsent", StringComparison.OrdinalIgnoreCase)))
                item.Properties[MailItem.InternetHeaders + h.Field] = h.Value;
            foreach (var part in message.Attachments)
            {
                using (var stream = new MemoryStream())
                {
                    if (part is MimePart mp) mp.Content.DecodeTo(stream);
                    else if (part is MessagePart msg) msg.Message.WriteTo(stream);
                    var name = (part as MimePart)?.FileName ?? part.ContentDisposition?.FileName ?? "attachment.eml";
                    item.Attachments.List.Add(new Attachment { Application = app, Parent = item, FileName = name, DisplayName = name, Data = stream.ToArray() });
                }
            }
            return item;
        }
    }
}
