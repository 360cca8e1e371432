/*
 * Decrypts an encrypted Outlook message. The attached payload is written to a temp file, and the
 * factory's client decrypts it into an internet-format message file. That file is converted to a
 * .msg file and opened as a new Outlook item, which is tagged with the category and moved into the
 * folder that holds the original. COM references are released and temp files removed in finally
 * blocks, so cleanup happens whether a step succeeds or throws.
 */
using CybeFen.Utils;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using IO = System.IO;
using CybeFen.ReddcryptDesktop;
using Exception = System.Exception;

namespace CybeFen
{
    public class FennedorDecryptor : IReddcryptDecryptor
    {
        private readonly IReddcryptDesktopClientFactory _clientFactory;

        public FennedorDecryptor(IReddcryptDesktopClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task<MailItem> DecryptMailItemAsync(MailItem mailItem, CancellationToken token = default)
        {
            // Temp path for the saved attachment; the outer finally deletes it even if saving or
            // decrypting fails.
            var embeddedMessageFilename = IO.Path.GetTempFileName();

            try
            {
                mailItem.SaveAttachmentToFile(embeddedMessageFilename);

                var response = await _clientFactory.GetClient().DecryptMailAsync(embeddedMessageFilename, null, mailItem.Subject, token);

                var decryptedMailItem = ConvertToOutlookMailItem(response.Filename);

                decryptedMailItem.AddFennedorCategory();

                // The original's parent folder becomes the move target and is released after the
                // move, including when the move throws.
                var folder = mailItem.Parent as MAPIFolder;

                try
                {
                    return MoveMailItem(decryptedMailItem, folder);
                }
                finally
                {
                    if (folder != null)
                        Marshal.ReleaseComObject(folder);
                }
            }
            finally
            {
                IO.File.Delete(embeddedMessageFilename);
            }
        }

        /// <summary>
        /// Moves the item and returns the moved copy. If Move fails while the source and target
        /// folders share an EntryID, the item itself is returned unchanged. Any other failure, or a
        /// missing folder on either side, is rethrown.
        /// </summary>
        private static MailItem MoveMailItem(MailItem item, MAPIFolder targetFolder)
        {
            MailItem newItem = null;
            Logger.Log.Debug("Move mail item ...");
            
            // Read before the move so the catch can compare it with the target; released in
            // finally.
            var folder = item.Parent as MAPIFolder;

            try
            {
                newItem = item.Move(targetFolder) as MailItem;
                Logger.Log.Debug("Mail item moved");
                return newItem;
            }
            catch
            {
                if (folder != null && targetFolder != null && folder.EntryID == targetFolder.EntryID)
                {
                    newItem = item;
                    Logger.Log.Debug("Mail item not moved");
                }
                else
                    throw;

                return newItem;
            }
            finally
            {
                if (folder != null)
                    Marshal.ReleaseComObject(folder);
            }
        }

        internal static MailItem ConvertToOutlookMailItem(string decryptedFilename)
        {
            Logger.Log.Debug("Convert decrypted message to outlook mail item ...");

            var msgFile = IO.Path.GetTempFileName() + ".msg";

            try
            {
                Logger.Log.Debug($"Convert decrypted eml '{decryptedFilename}' to outlook mail item ...");
                MessageConverter.ConvertInternetMessageToMapiMessage(decryptedFilename, msgFile);

                Logger.Log.Debug($"Load outlook mail item from file: {msgFile} ...");
                // The add-in host must be Outlook, because the converted .msg file can only be
                // opened through its session.
                if (!(ADXAddinModule.CurrentInstance?.HostApplication is Microsoft.Office.Interop.Outlook._Application outlookApp))
                    throw new Exception("OutlookApp is null!");

                var item = outlookApp.Session.OpenSharedItem(msgFile);

                if (item == null)
                    throw new Exception("Item is null!");

                // OpenSharedItem can yield other item types; only a MailItem is accepted and
                // anything else throws.
                if (item is MailItem mailItem)
                    return mailItem;

                throw new Exception("Unable to convert Internet E-Mail to Outlook mail item.");
            }
            finally
            {
                // The empty file without the suffix, and the converted message once Outlook lets go of it.
                IO.File.Delete(IO.Path.ChangeExtension(msgFile, null));
                TempFileManager.LazyDeleteTempFile(msgFile);
            }
        }
    }
}
