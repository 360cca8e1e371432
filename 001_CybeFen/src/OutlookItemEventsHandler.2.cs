using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CybeFen
{
    public class OutlookItemEventsHandler : ADXOutlookItemEvents
    {
        private static readonly Dictionary<MailItem, OutlookItemEventsHandler> _activeHandlers = new Dictionary<MailItem, OutlookItemEventsHandler>();

        public MailItem MailItem { get; private set; }

        public static bool IsAttached(MailItem mailItem)
        {
            return _activeHandlers.ContainsKey(mailItem);
        }

        public static void Attach(MailItem mailItem)
        {
            if (IsAttached(mailItem))
            {
                return;
            }

            var module = ADXAddinModule.CurrentInstance;
            var handler = new OutlookItemEventsHandler(module, mailItem);
            if (handler.ConnectTo(mailItem, false))
            {
                _activeHandlers.Add(mailItem, handler);
                Logger.Log.Information("OutlookItemEventsHandler was successfully connected");
            }
            else
            {
                Logger.Log.Error("Failed to connect an OutlookItemEventsHandler to the given mail item!");
            }
        }

        public static void Remove(MailItem mailItem)
        {
            Logger.Log.Debug("OutlookItemEventsHandler => Remove ...");
            if (_activeHandlers.TryGetValue(mailItem, out OutlookItemEventsHandler handler))
            {
                _activeHandlers.Remove(mailItem);
                handler.RemoveConnection();
                handler.Dispose();
                Logger.Log.Information("OutlookItemEventsHandler was successfully removed");
            }
            else
            {
                Logger.Log.Warning("No OutlookItemEventsHandler was connected to the given mail item!");
            }
        }

        public static void RemoveAll()
        {
            Logger.Log.Debug("OutlookItemEventsHandler => RemoveAll ...");
            if (_activeHandlers.Count > 0)
            {
                Logger.Log.Warning("{Count} active mail item handlers registered", _activeHandlers.Count);
                foreach (OutlookItemEventsHandler handler in _activeHandlers.Values)
                {
                    handler.RemoveConnection();
                    handler.Dispose();
                }
            }
            else
            {
                Logger.Log.Debug("All mail item handlers were unregistered");
            }
        }

        private static string GetDebugInfo(MailItem mailItem)
        {
            if (mailItem == null)
            {
                return "MailItem = null";
            }

            string entryId = "null";
            string subject = "null";
            try
            {
                entryId = mailItem.EntryID != null ? mailItem.EntryID.Substring(mailItem.EntryID.Length - 12) : "null";
                subject = mailItem.Subject ?? "null";
            }
            catch
            {
            }

            return entryId + " | " + subject;
        }

        // Constructors are private - use OutlookItemEventsHandler.Attach ...
        private OutlookItemEventsHandler(ADXAddinModule module, MailItem mailItem)
            : base(module)
        {
            this.MailItem = mailItem;
        }

        public override void ProcessUnload()
        {
            Logger.Log.Debug("Unload mail ...");
            Remove(MailItem);
        }

        public override void ProcessBeforeCheckNames(ADXCancelEventArgs e)
        {
            Logger.Log.Debug("Item Event: ProcessBeforeCheckNames");
        }

        public override void ProcessCustomAction(object action, object response, ADXCancelEventArgs e)
        {
            Logger.Log.Debug("Item Event: ProcessCustomAction");
        }

        public override void ProcessPropertyChange(string name)
        {
            ItemProperty prop = null;
            ItemProperties collection = null;
            try
            {
                collection = MailItem.ItemProperties;
                prop = collection[name];
                if (prop != null && prop.Value != null)
                {
                    Logger.Log.Debug("Change property '{Name}' to '{value}' | {DebugInfo}", name, prop.Value, GetDebugInfo(MailItem));
                }
            }
            finally
            {
                if (collection != null)
                {
                    Marshal.ReleaseComObject(collection);
                }

                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                }
            }
        }

        public override void ProcessCustomPropertyChange(string name)
        {
            UserProperties properties = null;
            UserProperty property = null;
            try
            {
                properties = MailItem.UserProperties;
                property = properties[name];
                if (property != null && property.Value != null)
                {
                    Logger.Log.Debug("Change custom property '{Name}' to '{value}' | {DebugInfo}", name, property.Value, GetDebugInfo(MailItem));
                }
            }
            finally
            {
                if (properties != null)
                {
                    Marshal.ReleaseComObject(properties);
                }

                if (property != null)
                {
                    Marshal.ReleaseComObject(property);
                }
            }
        }

        public override void ProcessOpen(ADXCancelEventArgs e)
        {
            Logger.Log.Debug("Open mail | {DebugInfo}", GetDebugInfo(MailItem));

            if (MailItem != null)
            {
                int iconIndex = (int)MailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10800003");

                Logger.Log.Debug("MessageClass: " + MailItem.MessageClass);
                Logger.Log.Debug($"Icon index: {iconIndex}");
            }
        }

        public override void ProcessClose(ADXCancelEventArgs e)
        {
            Logger.Log.Debug("Close mail | {DebugInfo}", GetDebugInfo(MailItem));
        }

        public override void ProcessForward(object forward, ADXCancelEventArgs e)
        {
            MailItem forwardMail = forward as MailItem;

            if (forwardMail != null)
            {
                Logger.Log.Debug("Forward mail  | {DebugInfo}", GetDebugInfo(MailItem));
                Logger.Log.Debug("Forward forward mail  | {DebugInfo}", GetDebugInfo(forwardMail));

                if (MailItem.HasReddcryptCategory())
                {
                    forwardMail.SetShouldEncryptFlag(true);
                }
            }
        }

        public override void ProcessReply(object response, ADXCancelEventArgs e)
        {
            MailItem responseMail = response as MailItem;

            if (responseMail != null)
            {
                Logger.Log.Debug("Reply mail  | {DebugInfo}", GetDebugInfo(MailItem));
                Logger.Log.Debug("Reply response mail | {DebugInfo}", GetDebugInfo(responseMail));

                if (MailItem.HasReddcryptCategory())
                {
                    responseMail.SetShouldEncryptFlag(true);
                }
            }
        }

        public override void ProcessReplyAll(object response, ADXCancelEventArgs e)
        {
            MailItem responseMail = response as MailItem;

            if (responseMail != null)
            {
                Logger.Log.Debug("ReplyAll mail | {DebugInfo}", GetDebugInfo(MailItem));
                Logger.Log.Debug("ReplyAll response mail | {DebugInfo}", GetDebugInfo(responseMail));

                if (MailItem.HasReddcryptCategory())
                {
                    responseMail.SetShouldEncryptFlag(true);
                }
            }
        }

        public override void ProcessSend(ADXCancelEventArgs e)
        {
            try
            {
                Logger.Log.Debug("Send mail | {DebugInfo}", GetDebugInfo(MailItem));

                if (CheckIfMessageMustBeEncrypted(MailItem))
                {
                    if (!ReddcryptDesktop.ReddcryptDesktopApplication.IsInstalled())
                    {
                        ReddcryptDesktop.ReddcryptDesktopApplication.AskForInstallNow();
                        e.Cancel = true;
                        return;
                    }

                    if (!Forms.EncryptForm.ShowEncryptDialog(Win32Window.ActiveWindow(), MailItem))
                    {
                        e.Cancel = true;
                    }
                    else if (Settings.Instance.AskForBeforeSend)
                    {
                        var messageText = I18n.GetText("I18N_SEND_MESSAGE_CONFIRMATION");
                        e.Cancel = Forms.MessageBoxForm.Confirm(messageText, Win32Window.ActiveWindow()) == System.Windows.Forms.DialogResult.No;
                    }
                }
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                Forms.MessageBoxForm.ShowError("Error while sending message. " + ex.Message, Win32Window.ActiveWindow(), null);
            }
        }

        public override void ProcessBeforeDelete(object item, ADXCancelEventArgs e)
        {
            Logger.Log.Debug("Delete mail | {DebugInfo}", GetDebugInfo(MailItem));
        }

        private bool CheckIfMessageMustBeEncrypted(MailItem mailItem)
        {
            bool shouldEncrypt = mailItem.HasShouldEncryptFlag();
            if (!shouldEncrypt && Settings.Instance.AskForEncryptionBeforeSend)
            {
                var messageText = I18n.GetText("I18N_ENCRYPT_MESSAGE_CONFIRMATION");
                shouldEncrypt = Forms.MessageBoxForm.Confirm(messageText, true, out bool checkboxChecked, Win32Window.ActiveWindow()) == System.Windows.Forms.DialogResult.Yes;
                if (checkboxChecked)
                {
                    Settings.Instance.AskForEncryptionBeforeSend = false;
                    Settings.Instance.Save();
                }
            }
            return shouldEncrypt;
        }

        public override void ProcessBeforeRead()
        {
            Logger.Log.Debug("Before read mail ...");
        }

        public override void ProcessRead()
        {
            Logger.Log.Debug("Read mail | {DebugInfo}", GetDebugInfo(MailItem));

            if (MailItem != null)
            {
                MailItem.IsSecureMail();
            }
        }

        public override void ProcessWrite(ADXCancelEventArgs e)
        {
            Logger.Log.Debug("Item Event: ProcessWrite");
        }

        public override void ProcessAfterWrite()
        {
            Logger.Log.Debug("Item Event: ProcessAfterWrite");
        }

        public override void ProcessBeforeAutoSave(ADXCancelEventArgs e)
        {
            Logger.Log.Debug("Item Event: ProcessBeforeAutoSave");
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
