/*
 * Listens to the events of one Outlook mail item through Add-in Express and ties them to the
 * add-in's encryption flow. The constructor connects to the item and throws on failure, so any
 * handler that exists is connected. Replies and forwards of an item that carries the add-in's
 * category get the should-encrypt flag. Send decides whether to encrypt, asking the user when the
 * settings say so, and cancels on any refusal or error. Close and delete report items to the
 * events manager for detaching.
 */
using System;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using CybeFen.Forms;
using CybeFen.ReddcryptDesktop;
using CybeFen.Services;
using CybeFen.Utils;
using Solterix.Outlook;
using Serilog;
using Exception = System.Exception;

namespace CybeFen
{
    public class OutlookItemEventsHandler : ADXOutlookItemEvents
    {
        /// <summary>
        /// Static, so first use of this type also creates App.Instance.
        /// </summary>
        private static readonly ILogger _log = App.GetLogger<OutlookItemEventsHandler>();

        private readonly IOutlookItemEventsManager _outlookItemEventsManager;

        public MailItem MailItem { get; }

        /// <summary>
        /// The manager passed in is the one that Close and BeforeDelete report items to for
        /// detaching.
        /// </summary>
        internal OutlookItemEventsHandler(
            IOutlookItemEventsManager outlookItemEventsManager,
            MailItem mailItem
        ) : base(ADXAddinModule.CurrentInstance)
        {
            MailItem = mailItem;
            _outlookItemEventsManager = outlookItemEventsManager;

            // A failed connection throws, so the caller never holds a handler that receives no
            // events.
            if (ConnectTo(MailItem, true))
            {
                _log.Information("Events handler was successfully connected");
            }
            else
            {
                _log.Error("Failed to connect an OutlookItemEventsHandler to mail item");
                throw new Exception("Failed to connect an OutlookItemEventsHandler");
            }
        }

        /// <summary>
        /// With no argument, it describes this handler's own item; it is used only for debug log
        /// lines.
        /// </summary>
        private string GetDebugInfo(MailItem mailItem = null)
        {
            if (mailItem == null)
                mailItem = MailItem;

            var fennedorId = mailItem.GetFennedorOutlookId();
            var shouldEncrypt = mailItem.HasShouldEncryptFlag();

            if (mailItem != null)
            {
                return $"IsDraft: {mailItem.IsDraft()}; Should encrypt: {shouldEncrypt}; Id: {fennedorId}";
            }

            return $"MailItem = null";
        }

        /// <summary>
        /// Only logs; detaching happens in Close and BeforeDelete.
        /// </summary>
        public override void ProcessUnload()
        {
            var id = MailItem.GetFennedorOutlookId();
            _log.Debug("Unload mail {Id} ...", id);
        }

        /// <summary>
        /// Handlers left empty, like this one, take no action and leave e uncancelled.
        /// </summary>
        public override void ProcessBeforeCheckNames(ADXCancelEventArgs e)
        {
        }

        public override void ProcessCustomAction(object action, object response, ADXCancelEventArgs e)
        {
            _log.Debug("Item Event: ProcessCustomAction");
        }

        public override void ProcessPropertyChange(string name)
        {
        }

        public override void ProcessCustomPropertyChange(string name)
        {
        }

        public override void ProcessOpen(ADXCancelEventArgs e)
        {
            _log.Debug("Open mail | {DebugInfo}", GetDebugInfo());
        }

        public override void ProcessClose(ADXCancelEventArgs e)
        {
            _log.Debug("Close mail | {DebugInfo}", GetDebugInfo());
            try
            {
                // Errors are logged and swallowed, so a failed detach leaves e uncancelled and the
                // close goes on.
                _outlookItemEventsManager.DetachMailItem(MailItem);
            }
            catch (Exception ex)
            {
                _log.Warning(ex, "Error while delete mail. {Message}", ex.Message);
            }
        }

        public override void ProcessForward(object forward, ADXCancelEventArgs e)
        {
            // forward is the new draft. It inherits the should-encrypt flag only when this item
            // has the add-in's category.
            if (forward is MailItem response)
            {
                _log.Debug("Forward mail  | {DebugInfo}", GetDebugInfo());
                _log.Debug("Forward forward mail  | {DebugInfo}", GetDebugInfo(response));

                if (MailItem.HasFennedorCategory())
                {
                    response.SetShouldEncryptFlag(true);
                }
            }
        }

        public override void ProcessReply(object response, ADXCancelEventArgs e)
        {
            // Same rule as forward: the reply draft is flagged only when the original item has the
            // category.
            if (response is MailItem reply)
            {
                _log.Debug("Reply mail  | {DebugInfo}", GetDebugInfo());
                _log.Debug("Reply response mail | {DebugInfo}", GetDebugInfo(reply));

                if (MailItem.HasFennedorCategory())
                {
                    reply.SetShouldEncryptFlag(true);
                }
            }
        }

        public override void ProcessReplyAll(object response, ADXCancelEventArgs e)
        {
            if (response is MailItem reply)
            {
                _log.Debug("ReplyAll mail | {DebugInfo}", GetDebugInfo());
                _log.Debug("ReplyAll response mail | {DebugInfo}", GetDebugInfo(reply));

                if (MailItem.HasFennedorCategory())
                {
                    reply.SetShouldEncryptFlag(true);
                }
            }
        }

        public override void ProcessSend(ADXCancelEventArgs e)
        {
            try
            {
                _log.Debug("Send mail | {DebugInfo}", GetDebugInfo());

                // Null means the user dismissed the encryption question, and the send is cancelled
                // so nothing goes out.
                var shouldEncrypt = CheckIfMessageMustBeEncrypted(MailItem);
                if (!shouldEncrypt.HasValue)
                {
                    e.Cancel = true;
                    return;
                }

                if (shouldEncrypt.Value)
                {
                    // Encryption needs the desktop application; when it is missing, the user is
                    // offered an install and this send stops.
                    if (!FennedorDesktopApplication.IsInstalled())
                    {
                        FennedorDesktopApplication.AskForInstallNow();
                        e.Cancel = true;
                        return;
                    }

                    // A false result from the encrypt dialog cancels the send.
                    if (!EncryptForm.ShowEncryptDialog(Win32Window.ActiveWindow(), MailItem))
                    {
                        e.Cancel = true;
                        return;
                    }

                    // The final confirmation applies only to encrypted sends, and only a No answer
                    // cancels.
                    if (Settings.Instance.AskForBeforeSend)
                    {
                        var text = I18n.GetText("I18N_SEND_MESSAGE_CONFIRMATION");
                        var result = MessageBoxForm.Confirm(text, Win32Window.ActiveWindow(), false);
                        e.Cancel = result == DialogResult.No;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in these checks cancels the send before the error is shown, so the
                // message is not sent after an error.
                _log.Error(ex, "Error while sending message. {Message}", ex.Message);
                e.Cancel = true;
                MessageBoxForm.ShowError("Error while sending message. " + ex.Message, Win32Window.ActiveWindow(), null);
            }
        }

        public override void ProcessBeforeDelete(object item, ADXCancelEventArgs e)
        {
            _log.Debug("Delete mail | {DebugInfo}", GetDebugInfo());
            try
            {
                // The item being deleted can differ from MailItem and is the one detached,
                // although the debug line above describes MailItem.
                if (item is MailItem mailItem)
                {
                    _outlookItemEventsManager.DetachMailItem(mailItem);
                }
            }
            catch (Exception ex)
            {
                _log.Warning(ex, "Error while delete mail. {Message}", ex.Message);
            }
        }

        private bool? CheckIfMessageMustBeEncrypted(MailItem mailItem)
        {
            _log.Debug("Check if message must be encrypted ...");

            // An existing flag skips the question. With no flag and the setting off, the result is
            // false without asking.
            var result = mailItem.HasShouldEncryptFlag();
            if (!result && Settings.Instance.AskForEncryptionBeforeSend)
            {
                _log.Debug("Ask user if message should be encrypted ...");
                var dialogResult = MessageBoxForm.Confirm(
                    I18n.GetText("I18N_ENCRYPT_MESSAGE_CONFIRMATION"),
                    true,
                    out var doNotAskAgain,
                    Win32Window.ActiveWindow(),
                    true
                );

                _log.Debug("Message should be encrypted dialog result: {DialogResult}", dialogResult);
                // Yes gives true and No gives false. Any other result, such as Cancel, returns
                // null, and ProcessSend cancels.
                switch (dialogResult)
                {
                    case DialogResult.Yes:
                        result = true;
                        break;
                    case DialogResult.No:
                        result = false;
                        break;
                    default:
                        return null;
                }

                // The don't-ask-again choice is saved only after a Yes or No; the null return
                // above skips it.
                if (doNotAskAgain)
                {
                    Settings.Instance.AskForEncryptionBeforeSend = false;
                    Settings.Instance.Save();
                }
            }

            _log.Debug("Check if message must be encrypted result: {ShouldEncrypt}", result);

            return result;
        }

        public override void ProcessBeforeRead()
        {
        }

        public override void ProcessRead()
        {
            _log.Debug("Read mail | {DebugInfo}", GetDebugInfo());
        }

        public override void ProcessWrite(ADXCancelEventArgs e)
        {
        }

        public override void ProcessAfterWrite()
        {
        }

        public override void ProcessBeforeAutoSave(ADXCancelEventArgs e)
        {
        }

        public override void ProcessBeforeAttachmentAdd(object attachment, ADXCancelEventArgs e)
        {
        }

        public override void ProcessAttachmentAdd(object attachment)
        {
        }

        public override void ProcessBeforeAttachmentRead(object attachment, ADXCancelEventArgs e)
        {
        }

        public override void ProcessBeforeAttachmentPreview(object attachment, ADXCancelEventArgs e)
        {
        }

        public override void ProcessAttachmentRead(object attachment)
        {
        }

        public override void ProcessBeforeAttachmentWriteToTempFile(object attachment, ADXCancelEventArgs e)
        {
        }

        public override void ProcessBeforeAttachmentSave(object attachment, ADXCancelEventArgs e)
        {
        }

        public override void ProcessAttachmentRemove(object attachment)
        {
        }
    }
}
