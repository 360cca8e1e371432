using System.Windows.Forms;

namespace CybeFen
{
    /// <summary>
    /// The content of AlvarioMessageBox's confirmation dialog: the message and an optional
    /// "don't ask again" check box.
    /// </summary>
    public class ConfirmationControl : UserControl
    {
        private readonly Label _messageLabel = new Label { Dock = DockStyle.Fill, AutoSize = false };
        private readonly CheckBox _checkBox = new CheckBox { Dock = DockStyle.Bottom, Name = "checkBoxDontAskAgain" };

        public ConfirmationControl()
        {
            Width = 360;
            Height = 90;
            Controls.Add(_messageLabel);
            Controls.Add(_checkBox);
        }

        public string MessageText { get => _messageLabel.Text; set => _messageLabel.Text = value; }
        public bool ShowCheckbox { get => _checkBox.Visible; set => _checkBox.Visible = value; }
        public string CheckboxText { get => _checkBox.Text; set => _checkBox.Text = value; }
        public bool IsChecked => _checkBox.Checked;
    }
}
