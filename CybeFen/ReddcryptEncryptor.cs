/*
 * Rewrites an Outlook mail item in place as an encrypted transport mail. EncryptMailItemAsync
 * saves the item as a .msg temp file, converts it to an Internet message using the sender's SMTP
 * address and display name, and passes that to the desktop client for encryption.
 * BuildReddcryptTransportMail then rewrites the same item with a new HTML body listing the
 * envelope recipients, an optional single transport recipient, and the encrypted message plus
 * optional envelope and signature as attachments. Temp files from each stage are queued for lazy
 * deletion.
 */
using Aspose.Email.Mime;
using Microsoft.Office.Interop.Outlook;
using CybeFen.ReddcryptDesktop;
using CybeFen.Utils;
using Solterix.Outlook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CybeFen
{
    public class ReddcryptEncryptor : IReddcryptEncryptor
    {
        private readonly IReddcryptDesktopClientFactory _clientFactory;
        private readonly IOutlookItemEventsManager _outlookItemsManager;

        public ReddcryptEncryptor(IReddcryptDesktopClientFactory clientFactory, IOutlookItemEventsManager outlookItemsManager)
        {
            _clientFactory = clientFactory;
            _outlookItemsManager = outlookItemsManager;
        }

        /// <summary>
        /// Nothing is returned because the caller's item is changed directly. If conversion or
        /// encryption throws, BuildReddcryptTransportMail never runs, so the item's body,
        /// recipients and attachments stay as they were, and both temp files are still queued for
        /// deletion.
        /// </summary>
        public async Task EncryptMailItemAsync(MailItem mailItem, CancellationToken token = default)
        {
            var sender = mailItem.GetSender();

            var msgFile = TempFileManager.GetTempFileName("msg");
            var emlFile = TempFileManager.GetTempFileName("eml");
            try
            {
                // save Outlook message in .MSG format
                mailItem.SaveAs(msgFile);

                // convert saved message file to Internet message
                MessageConverter.ConvertMapiMessageToInternetMessage(msgFile, emlFile, sender.SmtpAddress, sender.DisplayName);

                // encrypt message and create transport envelope
                var result = await _clientFactory.GetClient().EncryptMailAsync(emlFile, token);

                // replace outlook mail item with our transport envelope
                BuildReddcryptTransportMail(mailItem, result);
            }
            finally
            {
                // cleanup
                TempFileManager.LazyDeleteTempFile(emlFile, 5, 250);
                TempFileManager.LazyDeleteTempFile(msgFile, 5, 1000);
            }
        }

        /// <summary>
        /// GetRecipients must run before the attachments are added. AddAttachment moves the
        /// envelope file away, so after that the envelope path no longer points to a file.
        /// </summary>
        private void BuildReddcryptTransportMail(MailItem mailItem, EncryptMailResult encryptMailResult)
        {
            // determine recipients
            List<string> recipients = GetRecipients(encryptMailResult.EnvelopeFilename);

            // build transport mail html body (message for recipients)
            mailItem.HTMLBody = BuildHtmlBody(recipients);

            // With SendDirect off, every original recipient is replaced by one transport address
            // taken from the encryption result, shown with the display name REDDCRYPT. With it on,
            // the original recipients are kept.
            if (!Settings.Instance.SendDirect)
            {
                mailItem.RemoveAllRecipients();
                var reddcryptTransportRecipient = mailItem.Recipients.Add($"REDDCRYPT <{encryptMailResult.RecipientAddress}>");
                reddcryptTransportRecipient.Resolve();
                if (reddcryptTransportRecipient != null)
                    Marshal.ReleaseComObject(reddcryptTransportRecipient);
            }

            // remove all original attachments
            mailItem.RemoveAllAttachments();

            // add reddcrypt securemail attachment
            AddAttachment(mailItem, encryptMailResult.EncryptedMessageFilename, "reddcrypt.securemail");

            // add record envelope (if selected)
            if (!string.IsNullOrEmpty(encryptMailResult.EnvelopeFilename))
            {
                AddAttachment(mailItem, encryptMailResult.EnvelopeFilename, "reddcrypt.envelope");
            }

            // add signature (if selected)
            if (!string.IsNullOrEmpty(encryptMailResult.SignatureFilename))
            {
                AddAttachment(mailItem, encryptMailResult.SignatureFilename, "reddcrypt.signature");
            }

            // The header, the category and the removed encrypt flag mark the item as already
            // processed.
            mailItem.SetHeader("X-REDDCRYPT", "1.0");
            mailItem.AddReddcryptCategory();
            mailItem.RemoveShouldEncryptFlag();

            TempFileManager.LazyDeleteTempFile(encryptMailResult.EncryptedMessageFilename, 5, 250);
            if (encryptMailResult.EnvelopeFilename != null)
                TempFileManager.LazyDeleteTempFile(encryptMailResult.EnvelopeFilename, 5, 250);
            if (encryptMailResult.SignatureFilename != null)
                TempFileManager.LazyDeleteTempFile(encryptMailResult.SignatureFilename, 5, 250);
        }

        /// <summary>
        /// Returns an empty list when there is no envelope file. Otherwise each X-REDDCRYPT-To
        /// header value becomes one entry, so two such headers yield two entries.
        /// </summary>
        private List<string> GetRecipients(string envelopeFileName)
        {
            var recipients = new List<string>();
            if (!string.IsNullOrEmpty(envelopeFileName))
            {
                using Aspose.Email.MailMessage recordEnvelopeMessage = Aspose.Email.MailMessage.Load(envelopeFileName);
                HeaderCollection headers = recordEnvelopeMessage.Headers;
                recipients.AddRange(headers.GetValues("X-REDDCRYPT-To"));
            }

            return recipients;
        }

        /// <summary>
        /// Any failure while reading the template or filling it in falls back to one fixed
        /// sentence, so a missing template does not stop the mail from being encrypted.
        /// </summary>
        private string BuildHtmlBody(List<string> recipients)
        {
            string bodyHtml;

            try
            {
                bodyHtml = File.ReadAllText(Path.Combine(App.Instance.AssemblyPath, @"templates\transport_mail_template.html"));
                var recipientsBlock = new StringBuilder("<ul>");
                // Each recipient becomes one list item. An empty list still produces an empty ul
                // element in the body.
                recipients.ForEach(recipient =>
                {
                    recipientsBlock.AppendLine($"<li>{recipient}</li>");
                });
                recipientsBlock.AppendLine("</ul>");
                bodyHtml = bodyHtml.Replace("{%RECIPIENTS_BLOCK%}", recipientsBlock.ToString());
                bodyHtml = bodyHtml.Replace("{%COPYRIGHT_YEAR%}", DateTime.Now.Year.ToString());
            }
            catch
            {
                bodyHtml = "This is a REDDCRYPT encrypted message.";
            }

            return bodyHtml;
        }

        /// <summary>
        /// The source file is moved rather than copied to a temp path named after the fixed
        /// attachment name, so Outlook shows that name. Any file already at that path is deleted
        /// first, because File.Move fails when the destination exists.
        /// </summary>
        private static void AddAttachment(MailItem mailItem, string srcFilename, string attachmentFilename)
        {
            string tempPath = Path.Combine(TempFileManager.GetTempPath(), attachmentFilename);
            File.Delete(tempPath);
            File.Move(srcFilename, tempPath);
            mailItem.AddAttachment(tempPath, attachmentFilename);
            TempFileManager.LazyDeleteTempFile(tempPath, 5, 250);
        }
    }
}
