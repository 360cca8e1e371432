/*
 * Encrypts an outgoing Outlook mail in place. The item is saved as .msg, converted to an
 * internet-format file carrying the sender's address and name, and handed to the factory's client,
 * whose result files are then attached to the same item. The body is replaced by an HTML notice
 * listing the envelope's recipients. Unless Settings.SendDirect is set, all recipients are
 * replaced by the single address the service returns. Temp files from saving are removed in
 * finally, and the service's output files are moved into attachments.
 */
using CybeFen.Utils;
using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Mime;
using CybeFen.Exceptions;
using IO = System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using System.Threading.Tasks;
using System.Threading;
using CybeFen.ReddcryptDesktop;

namespace CybeFen
{
    public class FennedorEncryptor : IReddcryptEncryptor
    {
        private readonly IReddcryptDesktopClientFactory _clientFactory;

        public FennedorEncryptor(IReddcryptDesktopClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task EncryptMailItemAsync(MailItem mailItem, CancellationToken token = default)
        {
            // Both temp files are deleted in finally, whether saving, converting or encrypting
            // fails.
            var msgFilename = IO.Path.GetTempFileName();
            var emlFilename = IO.Path.GetTempFileName();

            try
            {
                SaveMessageAsEmlFile(mailItem, msgFilename, emlFilename);

                var response = await _clientFactory.GetClient().EncryptMailAsync(emlFilename, token);

                BuildSecureMail(mailItem, response);
            }
            finally
            {
                IO.File.Delete(msgFilename);
                IO.File.Delete(emlFilename);
            }
        }

        /// <summary>
        /// Throws UnableToDetectTheSendingAccountException before saving anything when the item has
        /// no sending account. The sender address is lowercased, and the display name falls back
        /// from SentOnBehalfOfName to the account's DisplayName when empty. The account COM object
        /// is released in every case.
        /// </summary>
        static void SaveMessageAsEmlFile(MailItem mailItem, string msgFile, string emlFile)
        {
            var sendingAccount = mailItem.SendUsingAccount;

            try
            {
                if(sendingAccount == null)
                    throw new UnableToDetectTheSendingAccountException();

                mailItem.SaveAs(msgFile);

                var sendersEmailAddress = mailItem.GetSendingAddress().ToLower();
                var sendersName = mailItem.SentOnBehalfOfName;

                if (string.IsNullOrEmpty(sendersName))
                    sendersName = sendingAccount.DisplayName;

                MessageConverter.ConvertMapiMessageToInternetMessage(msgFile, emlFile, sendersEmailAddress, sendersName);
            }
            finally
            {
                if (sendingAccount != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sendingAccount);
            }
        }

        /// <summary>
        /// Returns the values of every X-FENNEDOR-To header in the envelope file, or an empty list
        /// when no envelope path is given.
        /// </summary>
        static List<string> GetRecipients(string envelopeFileName)
        {
            List<string> recipients = new List<string>();

            if (!string.IsNullOrEmpty(envelopeFileName))
            {
                using (var envelope = MailMessage.Load(envelopeFileName))
                {
                    var headers = envelope.Headers;

                    recipients.AddRange(headers.GetValues("X-FENNEDOR-To"));
                }
            }

            return recipients;
        }

        /// <summary>
        /// Fills the HTML template from the assembly's templates folder with a bulleted recipient
        /// list and the current year. If reading or filling fails, a fixed plain sentence is used
        /// instead. For recipients a and b, the block is &lt;ul&gt;&lt;li&gt;a&lt;/li&gt; followed
        /// by a &lt;li&gt;b&lt;/li&gt; line and a closing &lt;/ul&gt; line.
        /// </summary>
        static string BuildHtmlBody(List<string> recipients)
        {
            string template;

            try
            {
                template = IO.File.ReadAllText(IO.Path.Combine(App.Instance.AssemblyPath, @"templates\transport_mail_template.html"));

                var recipientsBlock = new System.Text.StringBuilder("<ul>");

                recipients.ForEach(recipient => recipientsBlock.AppendLine($"<li>{recipient}</li>"));

                recipientsBlock.AppendLine("</ul>");

                template = template.Replace("{%RECIPIENTS_BLOCK%}", recipientsBlock.ToString());
                template = template.Replace("{%COPYRIGHT_YEAR%}", DateTime.Now.Year.ToString());
            }
            catch
            {
                template = "This is a FENNEDOR encrypted message.";
            }

            return template;
        }

        static void BuildSecureMail(MailItem mailItem, EncryptMailResult encryptMailResult)
        {
            // Reads the envelope at its original path, so this has to run before AddAttachment
            // moves that file away.
            var recipients = GetRecipients(encryptMailResult.EnvelopeFilename);

            mailItem.HTMLBody = BuildHtmlBody(recipients);

            if (!Settings.Instance.SendDirect)
            {
                mailItem.RemoveAllRecipients();

                var recipient = mailItem.Recipients.Add($"FENNEDOR <{encryptMailResult.RecipientAddress}>");
                recipient.Resolve();

                if(recipient != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(recipient);
            }

            // Clears the attachments first, so the item carries only the encrypted message,
            // envelope and signature.
            mailItem.RemoveAllAttachments();

            //Angehängte Nachricht
            AddAttachment(mailItem, encryptMailResult.EncryptedMessageFilename, "fennedor.securemail");

            //Umschlag
            if (!string.IsNullOrEmpty(encryptMailResult.EnvelopeFilename))
                AddAttachment(mailItem, encryptMailResult.EnvelopeFilename, "fennedor.envelope");

            //Signatur
            if (!string.IsNullOrEmpty(encryptMailResult.SignatureFilename))
                AddAttachment(mailItem,encryptMailResult.SignatureFilename, "fennedor.signature");

            // Marks the item with a version header and the category, and clears the encrypt flag,
            // only after all content is in place.
            mailItem.SetHeader("X-FENNEDOR", "1.0");
            mailItem.AddFennedorCategory();
            mailItem.RemoveShouldEncryptFlag();

            // Envelope and signature files are deleted after being attached; AddAttachment deletes
            // the copies it moved to the temp folder under fixed names, these are the service's paths.
            if (!string.IsNullOrEmpty(encryptMailResult.EnvelopeFilename))
                IO.File.Delete(encryptMailResult.EnvelopeFilename);

            if (!string.IsNullOrEmpty(encryptMailResult.SignatureFilename))
                IO.File.Delete(encryptMailResult.SignatureFilename);
        }

        /// <summary>
        /// Moves srcFilename to a fixed name in the temp folder so the attachment shows that name,
        /// then deletes that copy after attaching; the source path no longer exists afterwards.
        /// </summary>
        private static void AddAttachment(MailItem mailItem, string srcFilename, string attachmentFilename)
        {
            var filename = IO.Path.Combine(IO.Path.GetTempPath(), attachmentFilename);

            // File.Move throws when the destination exists, so a leftover file with the same name
            // is removed first.
            IO.File.Delete(filename);

            IO.File.Move(srcFilename, filename);

            mailItem.AddAttachment(filename, attachmentFilename);
            IO.File.Delete(filename);
        }
        
    }
}
