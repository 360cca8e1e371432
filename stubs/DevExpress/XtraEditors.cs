// Stand-in for DevExpress.XtraEditors (forms, panels, labels, buttons, text/button/check editors, error provider,
// editor view info): the members the add-in's forms set or call, each on the nearest Windows Forms control.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public class XtraForm : Form
    {
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        BorderStyles _borderStyle = BorderStyles.Default;

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public new BorderStyles BorderStyle
        {
            get => _borderStyle;
            set
            {
                _borderStyle = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout();
    }

    public class XtraScrollableControl : Panel
    {
        public XtraScrollableControl() => AutoScroll = true;
    }

    /// <summary>A label; with AllowHtmlString its Text keeps the markup and the label shows it as plain text (br as line break).</summary>
    public class LabelControl : Label
    {
        string _text = "";
        bool _allowHtml;
        LabelAutoSizeMode _autoSizeMode;

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public bool AllowHtmlString
        {
            get => _allowHtml;
            set { _allowHtml = value; Text = _text; }
        }

        public LabelAutoSizeMode AutoSizeMode
        {
            get => _autoSizeMode;
            set { _autoSizeMode = value; FitHeight(); }
        }

        public override string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                base.Text = _allowHtml ? WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(_text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "")) : _text;
                FitHeight();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            FitHeight();
        }

        void FitHeight()
        {
            if (_autoSizeMode != LabelAutoSizeMode.Vertical)
                return;
            var height = TextRenderer.MeasureText(base.Text, Font, new Size(Math.Max(1, Width - Padding.Horizontal), int.MaxValue), TextFormatFlags.WordBreak).Height + Padding.Vertical;
            if (height != Height)
                Height = height;
        }
    }

    public class SimpleButton : Button
    {
    }

    /// <summary>A text box; EditValue is its text and EditValueChanged follows every text change.</summary>
    public class TextEdit : TextBox
    {
        public TextEdit() => Properties = CreateProperties();

        protected virtual RepositoryItemTextEdit CreateProperties() => new RepositoryItemTextEdit(this);

        public RepositoryItemTextEdit Properties { get; }

        public object EditValue
        {
            get => Text;
            set => Text = value?.ToString() ?? "";
        }

        public event EventHandler EditValueChanged;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            EditValueChanged?.Invoke(this, e);
        }
    }

    /// <summary>A text box with a real button (docked inside it) for every editor button; pressing one raises ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        protected override RepositoryItemTextEdit CreateProperties() => new RepositoryItemButtonEdit(this);

        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;

        public event ButtonPressedEventHandler ButtonClick;

        public void PerformClick(EditorButton button) => ButtonClick?.Invoke(this, new ButtonPressedEventArgs(button));

        internal void AddButton(EditorButton button)
        {
            var control = new Button
            {
                Name = "editorButton" + Properties.Buttons.IndexOf(button),
                Text = button.Caption,
                Width = button.Width > 0 ? button.Width : 22,
                Dock = button.IsLeft ? DockStyle.Left : DockStyle.Right,
                Enabled = button.Enabled,
                Visible = button.Visible,
                Tag = button,
                Cursor = Cursors.Default
            };
            if (button.ImageOptions?.SvgImage != null)
                control.Image = button.ImageOptions.SvgImage.Render(button.ImageOptions.SvgImageSize);
            control.Click += (s, e) => PerformClick(button);
            Controls.Add(control);
        }
    }

    /// <summary>A check box; Properties.Caption is its text.</summary>
    public class CheckEdit : CheckBox
    {
        public CheckEdit() => Properties = new RepositoryItemCheckEdit(this);

        public RepositoryItemCheckEdit Properties { get; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : ISupportInitialize
    {
        protected readonly Control Owner;

        protected RepositoryItem(Control owner) => Owner = owner;

        public void BeginInit() => Owner.SuspendLayout();
        public void EndInit() => Owner.ResumeLayout();
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        internal RepositoryItemTextEdit(TextEdit owner) : base(owner)
        {
        }

        TextBox Box => (TextBox)Owner;

        public int MaxLength
        {
            get => Box.MaxLength;
            set => Box.MaxLength = value;
        }

        public bool UseSystemPasswordChar
        {
            get => Box.UseSystemPasswordChar;
            set => Box.UseSystemPasswordChar = value;
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        internal RepositoryItemButtonEdit(ButtonEdit owner) : base(owner) => Buttons = new EditorButtonCollection(owner.AddButton);

        public EditorButtonCollection Buttons { get; }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        internal RepositoryItemCheckEdit(CheckEdit owner) : base(owner)
        {
        }

        public string Caption
        {
            get => Owner.Text;
            set => Owner.Text = value;
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D }
    public enum ButtonPredefines { Glyph, Ellipsis, Close, Right, Left, Up, Down, OK, Plus, Minus, Delete, Search, Clear }

    public class EditorButtonImageOptions
    {
        public SvgImage SvgImage { get; set; }
        public Size SvgImageSize { get; set; }
    }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            EditorButtonImageOptions imageOptions, KeyShortcut shortcut, SerializableAppearanceObject appearance,
            SerializableAppearanceObject appearanceHovered, SerializableAppearanceObject appearancePressed,
            SerializableAppearanceObject appearanceDisabled, string toolTip, object tag, object superTip, ToolTipAnchor toolTipAnchor)
        {
            Kind = kind;
            Caption = caption;
            Width = width;
            Enabled = enabled;
            Visible = visible;
            IsLeft = isLeft;
            ImageOptions = imageOptions;
            Shortcut = shortcut;
            ToolTip = toolTip;
            Tag = tag;
        }

        public ButtonPredefines Kind { get; }
        public string Caption { get; }
        public int Width { get; }
        public bool Enabled { get; }
        public bool Visible { get; }
        public bool IsLeft { get; }
        public EditorButtonImageOptions ImageOptions { get; }
        public KeyShortcut Shortcut { get; }
        public string ToolTip { get; }
        public object Tag { get; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        readonly Action<EditorButton> _added;

        internal EditorButtonCollection(Action<EditorButton> added) => _added = added;

        public void AddRange(EditorButton[] buttons)
        {
            foreach (var button in buttons)
                Add(button);
        }

        protected override void InsertItem(int index, EditorButton item)
        {
            base.InsertItem(index, item);
            _added(item);
        }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) => Button = button;
        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>The Windows Forms error provider; ClearErrors removes every error shown.</summary>
    public class DXErrorProvider : ErrorProvider
    {
        public DXErrorProvider(IContainer container) : base(container)
        {
        }

        public void ClearErrors() => Clear();
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    /// <summary>What one editor cell shows (text within bounds); CalcViewInfo lays it out.</summary>
    public class BaseEditViewInfo
    {
        public Rectangle Bounds { get; set; }
        public string DisplayText { get; private set; }
        public Rectangle TextBounds { get; protected set; }

        public void SetDisplayText(string text) => DisplayText = text ?? "";

        public virtual void CalcViewInfo(Graphics g) => TextBounds = Bounds;
    }

    /// <summary>A text cell with an optional image drawn left of the text.</summary>
    public class TextEditViewInfo : BaseEditViewInfo
    {
        public Image ContextImage { get; set; }
        public Rectangle ContextImageBounds { get; private set; }

        public override void CalcViewInfo(Graphics g)
        {
            var b = Bounds;
            if (ContextImage == null)
            {
                ContextImageBounds = Rectangle.Empty;
                TextBounds = new Rectangle(b.X + 2, b.Y, Math.Max(0, b.Width - 4), b.Height);
                return;
            }
            var size = ContextImage.Size;
            ContextImageBounds = new Rectangle(b.X + 2, b.Y + (b.Height - size.Height) / 2, size.Width, size.Height);
            TextBounds = new Rectangle(ContextImageBounds.Right + 3, b.Y, Math.Max(0, b.Right - ContextImageBounds.Right - 5), b.Height);
        }
    }
}
