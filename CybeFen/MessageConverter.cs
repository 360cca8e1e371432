/*
 * Converts saved messages between Outlook MSG and internet EML files via Aspose.Email. One
 * direction restamps the message as newly sent by the given sender; the other keeps the original
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Email;

namespace CybeFen
{
    public class MessageConverter
    {
        public static void ConvertMapiMessageToInternetMessage(
            string sourceFilename,
            string targetFilename,
            string senderAddress,
            string senderDisplayName
        )
        {
            using var msg = MailMessage.Load(sourceFilename);
            // Dropping X-Unsent keeps mail clients from opening the EML as an unsent draft.
            if (msg.Headers.Contains("X-Unsent"))
                msg.Headers.Remove("X-Unsent");
            msg.Date = DateTime.Now;
            // Each call gets a fresh GUID-based Message-Id, so converting the same file twice
            // yields two distinct messages.
            msg.MessageId = $"{Guid.NewGuid()}@addin.securemail.example";
            msg.From = new MailAddress(senderAddress, senderDisplayName);
            // Embedded resources without a Content-Disposition header are marked inline, so they
            // stay in the body instead of listing as attachments.
            foreach (LinkedResource resource in msg.LinkedResources)
            {
                if (!resource.Headers.Contains("Content-Disposition"))
                    resource.Headers.Add("Content-Disposition", "inline");
            }

            msg.Save(targetFilename, SaveOptions.DefaultEml);
        }

        public static void ConvertInternetMessageToMapiMessage(string sourceFilename, string targetFilename)
        {
            using (MailMessage mailMessage = MailMessage.Load(sourceFilename))
            {
                MsgSaveOptions options = SaveOptions.DefaultMsgUnicode;
                // Carries the EML's dates into the MSG instead of the conversion time.
                options.PreserveOriginalDates = true;
                mailMessage.Save(targetFilename, options);
            }
        }
    }
}
