// Stand-in for Add-in Express's ribbon components (AddinExpress.MSO.ADXRibbonTab, ADXRibbonGroup, ADXRibbonMenu,
// ADXRibbonButton, ADXRibbonContextMenu) with the properties the designer sets, OnClick and PropertyChanging.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    /// <summary>The ribbons a control is shown on.</summary>
    [Flags] public enum ADXRibbons { msrOutlookMailRead = 1, msrOutlookMailCompose = 2, msrOutlookExplorer = 4 }
    public enum ADXRibbonXControlSize { Regular = 0, Large = 1 }
    public enum ADXRibbonControlPropertyType
    {
        PropertyEnabled, PropertyVisible, PropertyPressed, PropertyCaption
    }

    /// <summary>The control clicked, with the window or selection it was clicked in.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    sealed class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context, string tag) { Id = id; Context = context; Tag = tag; }
        public string Id { get; }
        public object Context { get; }
        public string Tag { get; }
    }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value, object context) { PropertyType = propertyType; Value = value; Context = context; }
        public ADXRibbonControlPropertyType PropertyType { get; }
        /// <summary>The value the host is about to show; a handler may change it.</summary>
        public object Value { get; set; }
        public object Context { get; }
    }

    public class ADXRibbonControls : List<ADXRibbonControl>
    {
        readonly ADXRibbonControl _owner;
        internal ADXRibbonControls(ADXRibbonControl owner) { _owner = owner; }
        public new void Add(ADXRibbonControl control) { control.Parent = _owner; base.Add(control); }
    }

    public abstract class ADXRibbonControl : Component
    {
        protected ADXRibbonControl() { Controls = new ADXRibbonControls(this); }
        protected ADXRibbonControl(IContainer container) : this() { container?.Add(this); }

        public string Id { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public string Tag { get; set; }
        public Image Glyph { get; set; }
        public Color ImageTransparentColor { get; set; }
        public string ImageMso { get; set; }
        public string IdMso { get; set; }
        public string InsertAfterIdMso { get; set; }
        public string InsertBeforeIdMso { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool ToggleButton { get; set; }
        public bool Pressed { get; set; }
        public ADXRibbonControls Controls { get; }
        public ADXRibbonControl Parent { get; internal set; }
        internal ADXRibbonControl Root => Parent?.Root ?? this;

        public event ADXRibbonOnAction_EventHandler OnClick;
        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;
        internal void RaiseClick(IRibbonControl control, bool pressed) => OnClick?.Invoke(this, control, pressed);
        internal void RaisePropertyChanging(ADXRibbonPropertyChangingEventArgs e) => PropertyChanging?.Invoke(this, e);

        /// <summary>Whether the control is on the ribbon of the window: an explorer, or an inspector reading (sent item) or
        /// composing; a contextual tab shows only in its context (Outlook.TabComposeTools: a response in the reading pane).</summary>
        internal bool IsShownIn(object window)
        {
            var kind = window is Explorer ? ADXRibbons.msrOutlookExplorer
                : window is Inspector i ? ((i.CurrentItem as MailItem)?.Sent == true ? ADXRibbons.msrOutlookMailRead : ADXRibbons.msrOutlookMailCompose) : 0;
            if ((Ribbons & kind) == 0) return false;
            var tab = Root as ADXRibbonTab;
            return tab?.Context != "Outlook.TabComposeTools" || (window as Explorer)?.ActiveInlineResponse != null;
        }
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab() { }
        public ADXRibbonTab(IContainer container) : base(container) { }
        /// <summary>The contextual tab set the tab belongs to, e.g. Outlook.TabComposeTools.</summary>
        public string Context { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup() { }
        public ADXRibbonGroup(IContainer container) : base(container) { }
    }

    public class ADXRibbonMenu : ADXRibbonControl
    {
        public ADXRibbonMenu() { }
        public ADXRibbonMenu(IContainer container) : base(container) { }
    }

    public class ADXRibbonButton : ADXRibbonControl
    {
        public ADXRibbonButton() { }
        public ADXRibbonButton(IContainer container) : base(container) { }
    }

    public class ADXRibbonContextMenu : ADXRibbonControl
    {
        public ADXRibbonContextMenu() { }
        public ADXRibbonContextMenu(IContainer container) : base(container) { }
        public StringCollection ContextMenuNames { get; } = new StringCollection();
    }
}
