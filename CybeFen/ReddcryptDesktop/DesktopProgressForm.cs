using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CybeFen.ReddcryptDesktop
{
    /// <summary>
    /// A small window with a title and one line telling the current step of a job done with the
    /// desktop application.
    /// </summary>
    public class DesktopProgressForm : Form
    {
        private readonly Label _descriptionLabel;

        public DesktopProgressForm(string title)
        {
            Text = I18n.Localize(title);
            ClientSize = new Size(392, 75);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            TopMost = true;

            _descriptionLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(12, 0, 12, 0) };
            Controls.Add(_descriptionLabel);
        }

        public string Description
        {
            get => _descriptionLabel.Text;
            set => _descriptionLabel.Text = I18n.Localize(value);
        }

        /// <summary>
        /// Shows the form modally and runs the work on the UI thread's message loop once it is
        /// shown; the form closes when the work ends. The work reports its own failures.
        /// </summary>
        public static void RunModal(Form form, IWin32Window owner, Func<Task> work)
        {
            form.Shown += async (sender, e) =>
            {
                try
                {
                    await work();
                }
                finally
                {
                    form.Close();
                }
            };

            form.ShowDialog(owner);
        }
    }
}
