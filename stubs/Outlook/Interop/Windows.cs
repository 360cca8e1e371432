// Stand-in for Outlook's windows (Microsoft.Office.Interop.Outlook): Inspector, Explorer, Selection, and the OLE
// interface IOLEWindow through which a window gives its handle (the add-in declares no copy of it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    public interface IOLEWindow
    {
        void GetWindow(out IntPtr phwnd);
    }

    /// <summary>An Outlook window: a Windows Forms form, shown when the application is visible.</summary>
    public abstract class Window : OutlookObject, IOLEWindow
    {
        Form _form;
        public abstract string Caption { get; }
        public event Action Activated, Closed;
        internal Form Form => _form ?? (_form = new Form { Text = Caption, Width = 640, Height = 480 });
        public void GetWindow(out IntPtr phwnd) => phwnd = Form.Handle;

        /// <summary>Makes the window the active one and raises Activate.</summary>
        public void Activate()
        {
            Application.Active = this;
            if (Application.Visible) { Form.Text = Caption; Form.Show(); }
            Activated?.Invoke();
        }
        internal void CloseWindow()
        {
            Closed?.Invoke();
            Application.OnWindowClosed(this);
            _form?.Dispose();
            _form = null;
        }
    }

    public class Inspector : Window
    {
        internal Inspector(Application app, MailItem item) { Application = app; CurrentItem = item; }
        public object CurrentItem { get; }
        public override string Caption => ((CurrentItem as MailItem)?.Subject is string s && s.Length > 0 ? s : "Untitled") + " - Message";
        public void Display(object Modal = null) => ((MailItem)CurrentItem).Display(Modal);
        /// <summary>Closes the item shown (Close event of the item, then of the inspector).</summary>
        public void Close(OlInspectorClose SaveMode) => ((MailItem)CurrentItem).Close(SaveMode);
    }

    public class Explorer : Window
    {
        readonly List<object> _selection = new List<object>();
        Folder _folder;
        internal Explorer(Application app, Folder folder) { Application = app; _folder = folder; }
        public override string Caption => _folder.Name + " - " + Session.CurrentUser.Address + " - Outlook";
        /// <summary>The folder shown; changing it empties the selection.</summary>
        public MAPIFolder CurrentFolder { get => _folder; set { _folder = (Folder)value; _selection.Clear(); SelectionChange?.Invoke(); } }
        public Selection Selection => new Selection(Application, this, _selection);
        /// <summary>The reply or forward being written in the reading pane, or null.</summary>
        public object ActiveInlineResponse { get; private set; }
        public event Action SelectionChange;
        public event Action<object> InlineResponse;
        public event Action InlineResponseClose;

        public void ClearSelection() { _selection.Clear(); SelectionChange?.Invoke(); }
        public bool IsItemSelectableInView(object Item) => Item is MailItem m && m.Parent == _folder && m.EntryID != null;
        /// <summary>Selects an item of the folder shown; an item of another folder cannot be selected.</summary>
        public void AddToSelection(object Item)
        {
            if (!IsItemSelectableInView(Item)) throw Error("The item cannot be selected: it is not in the folder shown.");
            if (_selection.Contains(Item)) return;
            _selection.Add(Item);
            Application.OnItemLoad(Item);
            ((MailItem)Item).OnRead();
            SelectionChange?.Invoke();
        }
        internal void Deselect(MailItem item) { if (_selection.Remove(item)) SelectionChange?.Invoke(); }

        /// <summary>Shows a response in the reading pane instead of an inspector (raises InlineResponse).</summary>
        public void ShowInlineResponse(MailItem response)
        {
            if (ActiveInlineResponse != null) CloseInlineResponse();
            ActiveInlineResponse = response;
            InlineResponse?.Invoke(response);
        }
        public void CloseInlineResponse()
        {
            InlineResponseClose?.Invoke();
            ActiveInlineResponse = null;
        }
        /// <summary>Closes the explorer (and a response in its reading pane).</summary>
        public void Close()
        {
            if (ActiveInlineResponse != null) CloseInlineResponse();
            CloseWindow();
        }
    }

    public class Selection : OutlookCollection<object>
    {
        internal Selection(Application app, Explorer explorer, IEnumerable<object> items) { Application = app; Parent = explorer; List.AddRange(items); }
        public object this[object index] => Get(index);
    }
}
