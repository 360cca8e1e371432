using System;
using System.Drawing;
using System.Windows.Forms;
using CybeFen.Forms;
using Fennedor.Client;
using Fennedor.Common;
using Solterix.Pgp;

namespace CybeFen
{
    /// <summary>
    /// Sets up the account that local encryption and decryption use: signs in to the service with
    /// address and password, fetches the account's keys and saves the account.
    /// </summary>
    public class AccountSetupWizard : Form
    {
        private readonly TextBox textBoxAddress = new TextBox { Name = "textBoxAddress", Location = new Point(12, 32), Width = 300 };
        private readonly TextBox textBoxPassword = new TextBox { Name = "textBoxPassword", Location = new Point(12, 84), Width = 300, UseSystemPasswordChar = true };
        private readonly Button buttonOK = new Button { Name = "buttonOK", Text = "I18N_OK", Location = new Point(156, 124) };
        private readonly Button buttonCancel = new Button { Name = "buttonCancel", Text = "I18N_CANCEL", Location = new Point(237, 124), DialogResult = DialogResult.Cancel };

        public FennedorAccount Account { get; private set; }

        public AccountSetupWizard()
        {
            Name = "AccountSetupWizard";
            Text = "I18N_ACCOUNT_SETUP";
            ClientSize = new Size(326, 162);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[]
            {
                new Label { Name = "labelAddress", Text = "I18N_EMAIL_ADDRESS", Location = new Point(12, 12), AutoSize = true },
                textBoxAddress,
                new Label { Name = "labelPassword", Text = "I18N_PASSWORD", Location = new Point(12, 64), AutoSize = true },
                textBoxPassword, buttonOK, buttonCancel
            });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            buttonOK.Click += (sender, e) => SetupAccount();
            I18n.Localize(this);
        }

        private void SetupAccount()
        {
            var username = textBoxAddress.Text.Trim();
            var password = textBoxPassword.Text;
            try
            {
                var client = new ReddcryptClient(Settings.Instance.ServiceUrl, username, App.Instance.GetDeviceId());
                client.TwoFactorAuthenticationNeeded += (sender, e) => FennedorClientManager.Instance.OnTwoFactorAuthenticationNeeded(client, e);
                client.Authenticate(username, password);

                var keys = client.GetKeys();
                var secretKey = PgpUtils.LoadSecretKeyFromString(keys.PgpSecretKey);
                var usePasswordKey = keys.PasswordKey != null && !string.IsNullOrEmpty(keys.PasswordKey.EncryptedPasswordKey);

                Account = FennedorAccountManager.Instance.SaveAccount(username, password, secretKey, usePasswordKey);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBoxForm.ShowError(ex.Message, this);
            }
        }
    }
}
