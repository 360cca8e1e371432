// Stand-in for DevExpress XtraMessageBox, XtraDialog, ProgressPanel (DevExpress.XtraWaitForm) and SplashScreenManager's
// overlay (DevExpress.XtraSplashScreen): modal dialogs are forms with one real button per result, named "button"
// plus the result (buttonOK, buttonYes, buttonNo, ...); pressing one closes the dialog with that result.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class XtraDialogArgs
    {
        public XtraDialogArgs(IWin32Window owner, Control content, string caption, DialogResult[] buttons, Icon icon,
            int defaultButtonIndex, DefaultBoolean showCloseButton, int minWidth)
        {
            Owner = owner;
            Content = content;
            Caption = caption;
            Buttons = buttons;
            Icon = icon;
            DefaultButtonIndex = defaultButtonIndex;
            ShowCloseButton = showCloseButton;
            MinWidth = minWidth;
        }

        public IWin32Window Owner { get; set; }
        public Control Content { get; set; }
        public string Caption { get; set; }
        public DialogResult[] Buttons { get; set; }
        public Icon Icon { get; set; }
        public int DefaultButtonIndex { get; set; }
        public DefaultBoolean ShowCloseButton { get; set; }
        public int MinWidth { get; set; }
    }

    /// <summary>The form that XtraDialog and XtraMessageBox show: icon, content, and a row of result buttons.</summary>
    public class XtraDialogForm : XtraForm
    {
        public XtraDialogForm(XtraDialogArgs args)
        {
            Text = args.Caption ?? "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ControlBox = args.ShowCloseButton != DefaultBoolean.False;
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
            var results = args.Buttons == null || args.Buttons.Length == 0 ? new[] { DialogResult.OK } : args.Buttons;
            var created = results.Select(r => new SimpleButton { Name = "button" + r, Text = r.ToString(), DialogResult = r }).ToArray();
            buttons.Controls.AddRange(created.Reverse().ToArray());
            AcceptButton = created[Math.Max(0, Math.Min(args.DefaultButtonIndex, created.Length - 1))];
            CancelButton = created.FirstOrDefault(b => b.DialogResult == DialogResult.Cancel) ?? (created.Length == 1 ? created[0] : null);
            var body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
            var content = args.Content ?? new Panel { Size = Size.Empty };
            content.Dock = DockStyle.Fill;
            body.Controls.Add(content);
            var iconWidth = 0;
            if (args.Icon != null)
            {
                var picture = new PictureBox { Dock = DockStyle.Left, Width = 44, SizeMode = PictureBoxSizeMode.CenterImage, Image = args.Icon.ToBitmap() };
                body.Controls.Add(picture);
                iconWidth = picture.Width;
            }
            Controls.Add(body);
            Controls.Add(buttons);
            ClientSize = new Size(Math.Max(Math.Max(args.MinWidth, 300), content.Width + iconWidth + 24), Math.Max(content.Height, 32) + 24 + buttons.Height);
            Shown += (s, e) => ((Control)AcceptButton).Focus();
        }
    }

    public static class XtraDialog
    {
        /// <summary>Shows the dialog modally and returns the result of the button pressed (Cancel when closed otherwise).</summary>
        public static DialogResult Show(XtraDialogArgs args)
        {
            using (var form = new XtraDialogForm(args))
                return form.ShowDialog(args.Owner);
        }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            Show(null, text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var label = new Label { Text = text ?? "", AutoSize = false, Name = "messageLabel" };
            label.Size = label.GetPreferredSize(new Size(420, 0));
            return XtraDialog.Show(new XtraDialogArgs(owner, label, caption, Results(buttons), IconOf(icon), 0, DefaultBoolean.Default, 0));
        }

        static DialogResult[] Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                default: return new[] { DialogResult.OK };
            }
        }

        static Icon IconOf(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                default: return null;
            }
        }
    }
}

namespace DevExpress.XtraWaitForm
{
    /// <summary>A wait panel: a bold caption, a description line and a running progress bar.</summary>
    public class ProgressPanel : Panel
    {
        readonly Label _caption = new Label { Name = "caption", Dock = DockStyle.Top, Height = 20, Text = "Please Wait" };
        readonly Label _description = new Label { Name = "description", Dock = DockStyle.Top, Height = 18, Text = "Loading ..." };
        readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Bottom, Height = 8, Style = ProgressBarStyle.Marquee };

        public ProgressPanel()
        {
            _caption.Font = new Font(Font, FontStyle.Bold);
            Controls.Add(_description);
            Controls.Add(_caption);
            Controls.Add(_bar);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public string Caption { get => _caption.Text; set => _caption.Text = value; }
        public string Description { get => _description.Text; set => _description.Text = value; }

        public int BarAnimationElementThickness
        {
            get => _bar.Height;
            set => _bar.Height = value;
        }
    }
}

namespace DevExpress.XtraSplashScreen
{
    public interface IOverlaySplashScreenHandle : IDisposable
    {
        void Close();
    }

    /// <summary>The overlay covers the owner's client area, taking its input, until it is closed.</summary>
    public static class SplashScreenManager
    {
        public static IOverlaySplashScreenHandle ShowOverlayForm(Control owner)
        {
            var cover = new Label
            {
                Name = "overlay",
                Text = "Please wait ...",
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = SystemColors.ControlLight,
                Bounds = owner.ClientRectangle,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Cursor = Cursors.WaitCursor
            };
            owner.Controls.Add(cover);
            cover.BringToFront();
            return new OverlayHandle(cover);
        }

        public static void CloseOverlayForm(IOverlaySplashScreenHandle handle) => handle?.Close();

        sealed class OverlayHandle : IOverlaySplashScreenHandle
        {
            Control _cover;

            public OverlayHandle(Control cover) => _cover = cover;

            public void Close()
            {
                _cover?.Parent?.Controls.Remove(_cover);
                _cover?.Dispose();
                _cover = null;
            }

            public void Dispose() => Close();
        }
    }
}
