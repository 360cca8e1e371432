using System;
using System.Windows.Forms;

namespace CybeFen.Forms
{
    /// <summary>
    /// Edits the settings a user can choose. OK writes them to Settings.Instance and saves the
    /// file; Cancel leaves them unchanged. A changed language applies at the next start, because
    /// the language is set once at initialization.
    /// </summary>
    public partial class SettingsForm : Form
    {
        /// <summary>Language codes in the order of the combo box items; "" follows the system.</summary>
        private static readonly string[] LanguageCodes = { "", "en", "de" };

        public SettingsForm()
        {
            InitializeComponent();
            I18n.Localize(this);

            comboBoxLanguage.Items.AddRange(new object[] { I18n.GetText("I18N_SETTINGS_LANGUAGE_SYSTEM"), "English", "Deutsch" });

            var settings = Settings.Instance;
            comboBoxLanguage.SelectedIndex = Math.Max(0, Array.IndexOf(LanguageCodes, settings.Language ?? ""));
            checkBoxSendDirect.Checked = settings.SendDirect;
            checkBoxAskForEncryptionBeforeSend.Checked = settings.AskForEncryptionBeforeSend;
            checkBoxAskForBeforeSend.Checked = settings.AskForBeforeSend;
            checkBoxShowEncryptionSummaryPage.Checked = settings.ShowEncryptionSummaryPage;
            checkBoxUseCustomProperties.Checked = settings.UseCustomProperties;
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            var settings = Settings.Instance;
            settings.Language = LanguageCodes[Math.Max(0, comboBoxLanguage.SelectedIndex)];
            settings.SendDirect = checkBoxSendDirect.Checked;
            settings.AskForEncryptionBeforeSend = checkBoxAskForEncryptionBeforeSend.Checked;
            settings.AskForBeforeSend = checkBoxAskForBeforeSend.Checked;
            settings.ShowEncryptionSummaryPage = checkBoxShowEncryptionSummaryPage.Checked;
            settings.UseCustomProperties = checkBoxUseCustomProperties.Checked;
            settings.Save();

            DialogResult = DialogResult.OK;
        }
    }
}
