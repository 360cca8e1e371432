using Aspose.Email;
using System;

namespace CybeFen
{
    public class MessageConverter
    {
        public static void ConvertMapiMessageToInternetMessage(string sourceFilename, string targetFilename, string senderAddress, string senderDisplayName)
        {
            var msg = Aspose.Email.MailMessage.Load(sourceFilename);
            // Removes X-Unsent so the resulting file is not opened as an unsent draft.
            if (msg.Headers.Contains("X-Unsent"))
            {
                msg.Headers.Remove("X-Unsent");
            }

            // The send time becomes now, a fixed domain suffix is appended to the existing id, and
            // the sender is replaced by the given address.
            msg.Date = DateTime.Now;
            msg.MessageId = msg.MessageId + "@addin.fennedor.com";
            msg.From = new MailAddress(senderAddress, senderDisplayName);

            // Embedded resources without a disposition are marked inline so mail clients show them
            // in the body.
            foreach (var linkedResource in msg.LinkedResources)
            {
                if (!linkedResource.Headers.Contains("Content-Disposition"))
                {
                    linkedResource.Headers.Add("Content-Disposition", "inline");
                }
            }

            msg.Save(targetFilename, SaveOptions.DefaultEml);
        }

        public static void ConvertInternetMessageToMapiMessage(string sourceFilename, string targetFilename)
        {
            using (var msg = Aspose.Email.MailMessage.Load(sourceFilename))
            {
                // Saves as Unicode MSG and keeps the dates from the internet message rather than
                // the conversion time.
                var options = SaveOptions.DefaultMsgUnicode;
                options.PreserveOriginalDates = true;

                msg.Save(targetFilename, options);
            }
        }
    }
}
