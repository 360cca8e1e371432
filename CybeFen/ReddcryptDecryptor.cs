using Microsoft.Office.Interop.Outlook;
using CybeFen.ReddcryptDesktop;
using CybeFen.Utils;
using Solterix.Outlook;
using Serilog;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace CybeFen
{
    public partial class ReddcryptDecryptor : IReddcryptDecryptor
    {
        private readonly IReddcryptDesktopClientFactory _clientFactory;
        private readonly ILogger _log = App.GetLogger<ReddcryptDecryptor>();

        public ReddcryptDecryptor(IReddcryptDesktopClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task<MailItem> DecryptMailItemAsync(MailItem mailItem, CancellationToken cancellationToken = default)
        {
            // The category is set on the decrypted copy before it is moved, and the moved item is
            // what gets returned.
            MailItem decryptedMailItem = await DecryptMailItem(mailItem, cancellationToken);
            decryptedMailItem.AddReddcryptCategory();

            return SaveDecodedMailItemInTargetFolder(mailItem, decryptedMailItem);
        }

        private MailItem SaveDecodedMailItemInTargetFolder(MailItem mailItem, MailItem decryptedMailItem)
        {
            // Both Parent folder references are wrapped so they are released on every exit,
            // including the rethrow.
            using (Solterix.Outlook.ComWrapper.New<MAPIFolder>(decryptedMailItem.Parent, out MAPIFolder decodedMessageMailFolder))
            using (Solterix.Outlook.ComWrapper.New<MAPIFolder>(mailItem.Parent, out MAPIFolder targetMailFolder))
            {
                MailItem resultingMailItem = null;
                try
                {
                    // move decoded message to target mail folder (where encoded mail is located)
                    resultingMailItem = decryptedMailItem.Move(targetMailFolder) as MailItem;
                }
                catch (COMException comException)
                {
                    // Only this COM error code is tolerated. Any other failure of Move is
                    // rethrown.
                    if ((uint)comException.ErrorCode == 0x80020009)
                    {
                        // operation failed because we are already in the correct Outlook mail folder
                        if (decodedMessageMailFolder.EntryID == targetMailFolder.EntryID)
                        {
                            resultingMailItem = decryptedMailItem;
                        }
                        else
                        {
                            // The same error code while the folders differ is a real failure.
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                // This is null if Move returned something other than a MailItem.
                return resultingMailItem;
            }
        }

        private async Task<MailItem> DecryptMailItem(MailItem mailItem, CancellationToken cancellationToken = default)
        {
            string sourceEmlFile = TempFileManager.GetTempFileName("securemail");

            try
            {
                mailItem.SaveAttachmentToFile(sourceEmlFile);

                string decryptPassword = null; // get password from shared secret or not use a password - not supported in this add-in

                // decrypt mail and get resulting file path - mail is saved i eml format
                var decryptionResult = await _clientFactory.GetClient().DecryptMailAsync(sourceEmlFile, decryptPassword, mailItem.Subject, cancellationToken);

                return ConvertToOutlookMailItem(decryptionResult.Filename);
            }
            finally
            {
                // This runs in finally, so the extracted source file is scheduled for deletion
                // whether decryption succeeds or throws.
                TempFileManager.LazyDeleteTempFile(sourceEmlFile, 5, 250);
            }
        }
    }
}
