/*
 * Shows a small topmost progress window while an Outlook mail item holding a secure container is
 * turned into a readable mail item. DecryptMailItem drives the flow: it checks for a primary
 * account, then writes the container to a temp file. FennedorDecoder decodes that file into a
 * second temp file, which is converted to a .msg and opened through the Outlook session. The
 * opened item is categorized, saved and moved into the source item's folder, and the source item
 * is deleted. COM references and temp files are released in finally blocks at each step, and the
 * window is closed and disposed on success and on failure.
 */
using CybeFen.Forms;
using CybeFen.Utils;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Fennedor.Common;
using Serilog;

namespace CybeFen
{
    public partial class DecryptForm : DevExpress.XtraEditors.XtraForm
    {
        public DecryptForm()
        {
            InitializeComponent();
            I18n.Localize(this);
            // The designer sets the panel caption to a key, so it is localized separately from the
            // form itself.
            progressPanel.Caption = I18n.Localize(progressPanel.Caption);
            progressPanel.Description = I18n.Localize(progressPanel.Description);
        }

        /// <summary>
        /// Show is modeless, so the calling async flow keeps running while the window is on screen;
        /// centering after Show positions it against the given parent.
        /// </summary>
        public void ShowForm(IWin32Window parent)
        {
            Show(parent);
            CenterToParent();
            BringToFront();
        }
        
        public void UpdateProgressDescription(string text)
        {
            progressPanel.Description = I18n.Localize(text);
        }

        private static ILogger log = Log.ForContext<DecryptForm>();

        /// <summary>
        /// Returns the moved mail item on success, and null when no account exists or any step
        /// throws; the returned item is not released here and is left to the caller. The input item
        /// is released once the delete step is reached.
        /// </summary>
        public static async Task<MailItem> DecryptMailItem(MailItem mailItem , IWin32Window parent)
        {
            string password = null;
            string filename = "";
            if (!CheckForFennedorAccount())
                return null;
            
            var decryptForm = new DecryptForm();

            MailItem decodedMailItem = null;
            MailItem movedMailItem = null;
            try
            {
                decryptForm.ShowForm(parent);
                decryptForm.UpdateProgressDescription("I18N_DERCRYPTION_PROGRESS_LOADING");

                // Once filename is set, the outer finally deletes that temp file whatever happens
                // later.
                filename = await LoadSecureMailContainer(mailItem);

                decryptForm.UpdateProgressDescription("I18N_DERCRYPTION_PROGRESS_GETKEY");

                decryptForm.UpdateProgressDescription("I18N_DERCRYPTION_PROGRESS_DECRYPT");
                log.Debug("DecryptContainer ...");
                
                decodedMailItem = await DecryptContainer( password, filename);
                // The category and Save are applied before the move, so the moved item carries
                // them.
                decodedMailItem.Categories = "FENNEDOR Mail";
                decodedMailItem.Save();
                
                var targetFolder = mailItem.Parent as MAPIFolder;
                try
                {
                    movedMailItem = MoveMailItem(decodedMailItem, targetFolder);
                }
                finally
                {
                    if(targetFolder != null)Marshal.ReleaseComObject(targetFolder);
                }
                
                try
                {
                    // Set before the delete and reset if the delete throws; the loop below waits
                    // only while it stays true.
                    App.Instance.waitForSelectionChange = true;

                    mailItem.Close(OlInspectorClose.olDiscard);
                    mailItem.Delete();

                    log.Debug("Transport message deleted ...");
                }
                catch (System.Exception ex)
                {
                    App.Instance.waitForSelectionChange = false;

                    log.Error(ex, "Error while delete transport message: {Message}", ex.Message);
                }
                finally
                {
                    if (mailItem != null)
                        Marshal.ReleaseComObject(mailItem);
                }

                // Polls every 100 ms for up to 50 rounds, so it waits at most about 5 seconds for
                // waitForSelectionChange to turn false.
                for (int i = 0; App.Instance.waitForSelectionChange && i < 50; i++)
                    await Task.Delay(100);


                return movedMailItem;
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Error while decrypting: {Message}", ex.Message);
                // The error box is shown through the form's Invoke, with an ActiveWin32Window as
                // its owner.
                decryptForm.Invoke(new System.Action(() => MessageBoxForm.ShowError("Error while decrypting: " + ex.Message, new ActiveWin32Window())));
                return null;
            }
            finally
            {
                // The decoded item is released only when it is a different reference from the
                // moved one. The two are the same when MoveMailItem falls back to returning the
                // item itself, and that reference goes to the caller.
                if (decodedMailItem != null && decodedMailItem != movedMailItem)
                    Marshal.ReleaseComObject(decodedMailItem);

                if (!string.IsNullOrEmpty(filename))
                    File.Delete(filename);

                decryptForm.Close();
                decryptForm.Dispose();
                decryptForm = null;
            }
        }

        /// <summary>
        /// Returns the item produced by Move. If Move throws while the item's folder and
        /// targetFolder have equal EntryIDs, the item itself is returned instead; any other failure
        /// is rethrown. The source folder reference is released in the finally.
        /// </summary>
        private static MailItem MoveMailItem(MailItem item, MAPIFolder targetFolder)
        {
            MailItem movedItem = null;
            var folder = item.Parent as MAPIFolder;

            try
            {
                movedItem = item.Move(targetFolder) as MailItem;
            }
            catch
            {
                if (folder.EntryID == targetFolder.EntryID)
                    movedItem = item;
                else
                    throw;
            }
            finally
            {
                if (folder != null)
                    Marshal.ReleaseComObject(folder);
            }

            return movedItem;
        }
        
        /// <summary>
        /// Returns true only when a primary account exists. Otherwise it asks whether to set one up
        /// and opens the setup wizard modeless on Yes; it returns false either way, so decryption
        /// does not start.
        /// </summary>
        private static bool CheckForFennedorAccount()
        {
            var account = FennedorAccountManager.Instance.GetPrimaryAccount();

            if (account != null)
                return true;
            
            if (MessageBoxForm.Confirm(string.Format(I18n.GetText("I18N_SETUP_ACCOUNT_CONFIRMATION"), ""), true, new ActiveWin32Window()) == DialogResult.Yes)
            {
                var wizard = new AccountSetupWizard();
                wizard.Show();
            }

            return false;
        }

        private static async Task<string> LoadSecureMailContainer(MailItem mailItem)
        {
            // Runs on a thread-pool thread so the progress window keeps painting. GetTempFileName
            // creates an empty file first, and that file is deleted if the save throws, so no temp
            // file is left behind.
            return await Task.Run(() =>
            {
                var secureFilename = Path.GetTempFileName();
                try
                {
                    mailItem.SaveAttachmentToFile(secureFilename);
                }
                catch
                {
                    File.Delete(secureFilename);
                    throw;
                }
                return secureFilename;
            });
        }

        /// <summary>
        /// The decoded temp file is deleted after conversion succeeds or fails; only the converted
        /// .msg is opened by Outlook.
        /// </summary>
        private static async Task<MailItem> DecryptContainer(string password, string filename)
        {
            log.Debug("Decode FENNEDOR container file ...");

            var decryptedFilename = Path.GetTempFileName();

            try
            {
                await new FennedorDecoder(FennedorKeyProvider.Instance).DecodeAsync(filename, decryptedFilename);

                return ConvertToOutlookMailItem(decryptedFilename);
            }
            finally
            {
                File.Delete(decryptedFilename);
            }
        }

        private static MailItem ConvertToOutlookMailItem(string decryptedFilename)
        {
            log.Debug("Convert decrypted message to outlook mail item ...");
            // Appends .msg to the name of the empty temp file, which is deleted with it afterwards;
            // OpenSharedItem needs the extension to load the converted message.
            var newFile = Path.GetTempFileName() + ".msg";

            try
            {
                log.Debug("Convert decrypted eml '" + decryptedFilename + "' to outlook mail item ...");
                MessageConverter.ConvertInternetMessageToMapiMessage(decryptedFilename, newFile);

                log.Debug("Load outlook mail item from file: " + newFile + " ...");

                if (AddinModule.CurrentInstance == null)
                    throw new System.Exception("CurrentInstance is null!");
                if (AddinModule.CurrentInstance.OutlookApp == null)
                    throw new System.Exception("CurrentInstance is null!");
                // Loads the .msg through the Outlook session; any item that is not a MailItem is
                // rejected below.
                var item = AddinModule.CurrentInstance.OutlookApp.Session.OpenSharedItem(newFile);
                if (item == null)
                    throw new System.Exception("Item is null!");
                var message = item as MailItem;
                if (message == null)
                    throw new System.Exception("Unable to convert Internet E-Mail to Outlook mail item.");

                return message;
            }
            finally
            {
                // Removes the empty file from GetTempFileName by stripping the .msg suffix, so
                // tmp1A.tmp.msg becomes tmp1A.tmp. The .msg itself is passed to
                // TempFileManager.LazyDeleteTempFile rather than deleted directly.
                File.Delete(Path.ChangeExtension(newFile, null));
                TempFileManager.LazyDeleteTempFile(newFile);
            }
        }
    }
}
