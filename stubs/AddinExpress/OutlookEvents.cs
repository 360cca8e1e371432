// Stand-in for Add-in Express's Outlook event components (AddinExpress.MSO.ADXOutlookAppEvents, ADXOutlookItemEvents):
// they raise the add-in's handlers from the events of the Outlook stand-in's application, windows and items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);
    public delegate void ADXOlItem_EventHandler(object sender, object item);
    public delegate void ADXOlExplorerInlineResponseEx_EventHandler(object sender, object itemObject, object sourceObject);
    public delegate void ADXOlExplorerInlineResponseCloseEx_EventHandler(object sender, object sourceObject);

    public class ADXOlItemSendEventArgs : EventArgs
    {
        public ADXOlItemSendEventArgs(object item) { Item = item; }
        public object Item { get; }
        public bool Cancel { get; set; }
    }

    public class ADXCancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ADXOutlookAppEvents : Component
    {
        /// <summary>The designer's serialized choice of events (kept in the module's resources).</summary>
        [Serializable] public class HandledOutlookEvents { }

        readonly List<Action> _disconnect = new List<Action>();
        ADXAddinModule _module;

        public ADXOutlookAppEvents() { }
        public ADXOutlookAppEvents(IContainer container) { container?.Add(this); }
        public HandledOutlookEvents HandleEvents { get; set; }

        public event ADXOlItemSend_EventHandler ItemSend;
        public event EventHandler Quit;
        public event ADXOlInspector_EventHandler NewInspector, InspectorActivate, InspectorClose;
        public event ADXOlExplorer_EventHandler NewExplorer, ExplorerActivate, ExplorerClose, ExplorerSelectionChange;
        public event ADXOlItem_EventHandler ItemLoad;
        public event ADXOlExplorerInlineResponseEx_EventHandler ExplorerInlineResponseEx;
        public event ADXOlExplorerInlineResponseCloseEx_EventHandler ExplorerInlineResponseCloseEx;

        static string FolderName(Inspector i) => ((i.CurrentItem as MailItem)?.Parent as MAPIFolder)?.Name ?? "";

        internal void Connect(ADXAddinModule module, Microsoft.Office.Interop.Outlook.Application app)
        {
            _module = module;
            ItemSendEventHandler send = (object item, ref bool cancel) =>
            {
                var e = new ADXOlItemSendEventArgs(item) { Cancel = cancel };
                _module.Guard(() => ItemSend?.Invoke(this, e));
                cancel = e.Cancel;
            };
            Action quit = () => _module.Guard(() => Quit?.Invoke(this, EventArgs.Empty));
            Action<object> load = item => _module.Guard(() => ItemLoad?.Invoke(this, item));
            Action<Inspector> newInspector = i => { Hook(i); _module.Guard(() => NewInspector?.Invoke(this, i, FolderName(i))); };
            Action<Explorer> newExplorer = x => { Hook(x); _module.Guard(() => NewExplorer?.Invoke(this, x)); };
            app.ItemSend += send; app.Quitting += quit; app.ItemLoad += load; app.NewInspector += newInspector; app.NewExplorer += newExplorer;
            _disconnect.Add(() => { app.ItemSend -= send; app.Quitting -= quit; app.ItemLoad -= load; app.NewInspector -= newInspector; app.NewExplorer -= newExplorer; });
            foreach (var i in app.Inspectors) Hook(i);
            foreach (var x in app.Explorers) Hook(x);
        }

        void Hook(Inspector i)
        {
            Action activate = () => _module.Guard(() => InspectorActivate?.Invoke(this, i, FolderName(i)));
            Action close = () => _module.Guard(() => InspectorClose?.Invoke(this, i, FolderName(i)));
            i.Activated += activate; i.Closed += close;
            _disconnect.Add(() => { i.Activated -= activate; i.Closed -= close; });
        }

        void Hook(Explorer x)
        {
            Action activate = () => _module.Guard(() => ExplorerActivate?.Invoke(this, x));
            Action close = () => _module.Guard(() => ExplorerClose?.Invoke(this, x));
            Action selection = () => _module.Guard(() => ExplorerSelectionChange?.Invoke(this, x));
            Action<object> inline = item => _module.Guard(() => ExplorerInlineResponseEx?.Invoke(this, item, x));
            Action inlineClose = () => _module.Guard(() => ExplorerInlineResponseCloseEx?.Invoke(this, x));
            x.Activated += activate; x.Closed += close; x.SelectionChange += selection; x.InlineResponse += inline; x.InlineResponseClose += inlineClose;
            _disconnect.Add(() => { x.Activated -= activate; x.Closed -= close; x.SelectionChange -= selection; x.InlineResponse -= inline; x.InlineResponseClose -= inlineClose; });
        }

        internal void Disconnect()
        {
            foreach (var d in _disconnect) d();
            _disconnect.Clear();
        }
    }

    /// <summary>Events of one Outlook item, each handed to a Process* method that a derived class overrides.</summary>
    public class ADXOutlookItemEvents : IDisposable
    {
        readonly List<Action> _disconnect = new List<Action>();
        bool _releaseItem;

        public ADXOutlookItemEvents(ADXAddinModule module) { Module = module; }
        public ADXAddinModule Module { get; }
        public object ItemObj { get; private set; }
        public bool IsConnected => ItemObj != null;

        void Guard(Action a) { if (Module != null) Module.Guard(a); else a(); }
        ItemCancelEventHandler Cancelable(Action<ADXCancelEventArgs> process) => (ref bool cancel) =>
        {
            var e = new ADXCancelEventArgs { Cancel = cancel };
            Guard(() => process(e));
            cancel = e.Cancel;
        };
        ItemObjectCancelEventHandler Cancelable(Action<object, ADXCancelEventArgs> process) => (object o, ref bool cancel) =>
        {
            var e = new ADXCancelEventArgs { Cancel = cancel };
            Guard(() => process(o, e));
            cancel = e.Cancel;
        };

        /// <summary>Connects to the events of an item (a mail item); with <paramref name="eventClassReleasesComObject"/> the item
        /// is released on Dispose. Returns false for an object without item events.</summary>
        public bool ConnectTo(object item, bool eventClassReleasesComObject)
        {
            RemoveConnection();
            if (!(item is MailItem m)) return false;
            ItemObj = item;
            _releaseItem = eventClassReleasesComObject;
            ItemCancelEventHandler send = Cancelable(ProcessSend), open = Cancelable(ProcessOpen), close = Cancelable(ProcessClose), write = Cancelable(ProcessWrite), checkNames = Cancelable(ProcessBeforeCheckNames);
            ItemObjectCancelEventHandler reply = Cancelable(ProcessReply), replyAll = Cancelable(ProcessReplyAll), forward = Cancelable(ProcessForward), delete = Cancelable(ProcessBeforeDelete),
                attachmentAdd = Cancelable(ProcessBeforeAttachmentAdd), attachmentSave = Cancelable(ProcessBeforeAttachmentSave), attachmentReadBefore = Cancelable(ProcessBeforeAttachmentRead);
            Action<string> property = n => Guard(() => ProcessPropertyChange(n)), custom = n => Guard(() => ProcessCustomPropertyChange(n));
            Action<object> added = a => Guard(() => ProcessAttachmentAdd(a)), removed = a => Guard(() => ProcessAttachmentRemove(a)), read = a => Guard(() => ProcessAttachmentRead(a));
            Action beforeRead = () => Guard(ProcessBeforeRead), itemRead = () => Guard(ProcessRead), afterWrite = () => Guard(ProcessAfterWrite), unload = () => Guard(ProcessUnload);
            m.Sending += send; m.Opening += open; m.Closing += close; m.Writing += write; m.BeforeCheckNames += checkNames;
            m.Replying += reply; m.ReplyingAll += replyAll; m.Forwarding += forward; m.BeforeDelete += delete;
            m.BeforeAttachmentAdd += attachmentAdd; m.BeforeAttachmentSave += attachmentSave; m.BeforeAttachmentRead += attachmentReadBefore;
            m.PropertyChange += property; m.CustomPropertyChange += custom; m.AttachmentAdd += added; m.AttachmentRemove += removed; m.AttachmentRead += read;
            m.BeforeRead += beforeRead; m.Read += itemRead; m.AfterWrite += afterWrite; m.Unload += unload;
            _disconnect.Add(() =>
            {
                m.Sending -= send; m.Opening -= open; m.Closing -= close; m.Writing -= write; m.BeforeCheckNames -= checkNames;
                m.Replying -= reply; m.ReplyingAll -= replyAll; m.Forwarding -= forward; m.BeforeDelete -= delete;
                m.BeforeAttachmentAdd -= attachmentAdd; m.BeforeAttachmentSave -= attachmentSave; m.BeforeAttachmentRead -= attachmentReadBefore;
                m.PropertyChange -= property; m.CustomPropertyChange -= custom; m.AttachmentAdd -= added; m.AttachmentRemove -= removed; m.AttachmentRead -= read;
                m.BeforeRead -= beforeRead; m.Read -= itemRead; m.AfterWrite -= afterWrite; m.Unload -= unload;
            });
            return true;
        }

        public void RemoveConnection()
        {
            foreach (var d in _disconnect) d();
            _disconnect.Clear();
            if (_releaseItem && ItemObj != null) Marshal.ReleaseComObject(ItemObj);
            ItemObj = null;
        }

        public void Dispose() { RemoveConnection(); GC.SuppressFinalize(this); }

        public virtual void ProcessSend(ADXCancelEventArgs e) { }
        public virtual void ProcessOpen(ADXCancelEventArgs e) { }
        public virtual void ProcessClose(ADXCancelEventArgs e) { }
        public virtual void ProcessWrite(ADXCancelEventArgs e) { }
        public virtual void ProcessAfterWrite() { }
        public virtual void ProcessBeforeAutoSave(ADXCancelEventArgs e) { }
        public virtual void ProcessBeforeCheckNames(ADXCancelEventArgs e) { }
        public virtual void ProcessCustomAction(object action, object response, ADXCancelEventArgs e) { }
        public virtual void ProcessReply(object response, ADXCancelEventArgs e) { }
        public virtual void ProcessReplyAll(object response, ADXCancelEventArgs e) { }
        public virtual void ProcessForward(object forward, ADXCancelEventArgs e) { }
        public virtual void ProcessBeforeDelete(object item, ADXCancelEventArgs e) { }
        public virtual void ProcessPropertyChange(string name) { }
        public virtual void ProcessCustomPropertyChange(string name) { }
        public virtual void ProcessBeforeRead() { }
        public virtual void ProcessRead() { }
        public virtual void ProcessUnload() { }
        public virtual void ProcessBeforeAttachmentAdd(object attachment, ADXCancelEventArgs e) { }
        public virtual void ProcessAttachmentAdd(object attachment) { }
        public virtual void ProcessAttachmentRemove(object attachment) { }
        public virtual void ProcessBeforeAttachmentRead(object attachment, ADXCancelEventArgs e) { }
        public virtual void ProcessAttachmentRead(object attachment) { }
        public virtual void ProcessBeforeAttachmentPreview(object attachment, ADXCancelEventArgs e) { }
        public virtual void ProcessBeforeAttachmentSave(object attachment, ADXCancelEventArgs e) { }
        public virtual void ProcessBeforeAttachmentWriteToTempFile(object attachment, ADXCancelEventArgs e) { }
    }
}
