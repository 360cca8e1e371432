using System.Drawing;
using System.Windows.Forms;

namespace CybeFen.Forms
{
    /// <summary>
    /// Asked when a mail is sent that no compose window handler tracks (for example one created
    /// through "Send to > Mail recipient"): should it be encrypted before it goes out?
    /// </summary>
    public partial class SendToInformationForm : Form
    {
        public SendToInformationForm()
        {
            InitializeComponent();
            I18n.Localize(this);
            pictureBoxIcon.Image = SystemIcons.Question.ToBitmap();
        }

        /// <summary>
        /// True only for Yes; No and closing the window let the mail go out unencrypted.
        /// </summary>
        public static bool ShouldMessageBeEncrypted(IWin32Window owner)
        {
            using (var form = new SendToInformationForm())
            {
                return form.ShowDialog(owner) == DialogResult.Yes;
            }
        }
    }
}
