using System;
using System.Drawing;
using System.Windows.Forms;

namespace CybeFen.Forms
{
    /// <summary>
    /// The add-in's message box: an OK box for information, warnings and errors, and a Yes/No
    /// question with an optional "don't ask again" check box. Texts that start with "I18N" are
    /// resource ids and get translated; any other text is shown as it is. Closing a question with
    /// the window's close box returns DialogResult.Cancel.
    /// </summary>
    public partial class MessageBoxForm : Form
    {
        public MessageBoxForm()
        {
            InitializeComponent();
            I18n.Localize(this);
        }

        public bool DontAskAgain => checkBoxDontAskAgain.Checked;

        private void Setup(MessageBoxType type, string text, string caption, bool defaultYes, bool showDontAskAgain, string dontAskAgainText)
        {
            Icon icon;
            switch (type)
            {
                case MessageBoxType.Warning: icon = SystemIcons.Warning; caption = caption ?? "I18N_WARNING"; break;
                case MessageBoxType.Error: icon = SystemIcons.Error; caption = caption ?? "I18N_ERROR"; break;
                case MessageBoxType.Confirm: icon = SystemIcons.Question; caption = caption ?? "I18N_CONFIRMATION"; break;
                default: icon = SystemIcons.Information; caption = caption ?? "I18N_INFORMATION"; break;
            }
            Text = I18n.Localize(caption);
            pictureBoxIcon.Image = icon.ToBitmap();
            labelMessage.Text = I18n.Localize(text);

            var confirm = type == MessageBoxType.Confirm;
            buttonYes.Visible = buttonNo.Visible = confirm;
            buttonOK.Visible = !confirm;
            var showCheckBox = confirm && showDontAskAgain;
            checkBoxDontAskAgain.Visible = showCheckBox;
            checkBoxDontAskAgain.Text = I18n.Localize(dontAskAgainText);

            var defaultButton = !confirm ? buttonOK : defaultYes ? buttonYes : buttonNo;
            AcceptButton = defaultButton;
            ActiveControl = defaultButton;
            if (!confirm)
                CancelButton = buttonOK;

            // The label grows with the text, plus one line because drawing may wrap earlier than
            // this measure; the check box and buttons are anchored to the bottom.
            var textHeight = TextRenderer.MeasureText(labelMessage.Text, labelMessage.Font, new Size(labelMessage.Width, 0), TextFormatFlags.WordBreak).Height;
            labelMessage.Height = Math.Max(pictureBoxIcon.Height, textHeight + labelMessage.Font.Height);
            ClientSize = new Size(ClientSize.Width, labelMessage.Bottom + (showCheckBox ? 77 : 49));
        }

        private static DialogResult Show(IWin32Window owner, MessageBoxType type, string text, out bool dontAskAgain, string caption = null,
            bool defaultYes = true, bool showDontAskAgain = false, string dontAskAgainText = "I18N_DONT_ASK_AGAIN")
        {
            using (var form = new MessageBoxForm())
            {
                form.Setup(type, text, caption, defaultYes, showDontAskAgain, dontAskAgainText);
                var result = form.ShowDialog(owner);
                dontAskAgain = form.DontAskAgain;
                return result;
            }
        }

        public static void ShowError(string text, IWin32Window owner = null, string caption = null)
        {
            Show(owner, MessageBoxType.Error, text, out _, caption);
        }

        public static void ShowInformation(string text, IWin32Window owner = null, string caption = null)
        {
            Show(owner, MessageBoxType.Information, text, out _, caption);
        }

        /// <summary>
        /// Yes/No question without the check box.
        /// </summary>
        public static DialogResult Confirm(string text, IWin32Window owner = null, bool defaultYes = true)
        {
            return Show(owner, MessageBoxType.Confirm, text, out _, null, defaultYes);
        }

        public static DialogResult Confirm(string text, bool defaultYes, IWin32Window owner)
        {
            return Show(owner, MessageBoxType.Confirm, text, out _, null, defaultYes);
        }

        /// <summary>
        /// Yes/No question with the "don't ask again" check box; its state is returned whichever
        /// way the box was closed, so callers decide when to act on it.
        /// </summary>
        public static DialogResult Confirm(string text, bool defaultYes, out bool dontAskAgain, IWin32Window owner = null,
            bool showDontAskAgain = true, string dontAskAgainText = "I18N_DONT_ASK_AGAIN")
        {
            return Show(owner, MessageBoxType.Confirm, text, out dontAskAgain, null, defaultYes, showDontAskAgain, dontAskAgainText);
        }
    }
}
