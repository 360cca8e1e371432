/*
 * Runs a three-page wizard that encrypts an Outlook mail item before it is sent. EncryptMailItem
 * authenticates the account's client, sets _account, _client and _mailItem on a new form and shows
 * it modally; these fields must be set before the Shown event, which reads the mail item's
 * recipients and looks up their public keys one by one. If every recipient has a key, the password
 * page is skipped. Otherwise the user must enter a password that matches no stored account
 * password. Finishing, or reaching the summary page while it is turned off in settings, saves the
 * message as EML, encodes it into a container and rewrites the mail item's body, recipients,
 * attachments and header.
 */
using CybeFen.Forms;
using CybeFen.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using Microsoft.Office.Interop.Outlook;
using MimeKit;
using Fennedor.Common;
using Fennedor.Client;
using Solterix.Common;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using Solterix.Pgp;
using DevExpress.XtraEditors.Controls;

namespace CybeFen
{
    public partial class EncryptForm : DevExpress.XtraEditors.XtraForm
    {
        private static ILogger log = Log.ForContext<EncryptForm>();

        /// <summary>
        /// Set by EncryptMailItem after construction. InitializeRecipientList dereferences
        /// _mailItem when the form is shown.
        /// </summary>
        private FennedorAccount _account;
        private ReddcryptClient _client;
        private MailItem _mailItem;
        /// <summary>
        /// Keeps each recipient's TO, CC or BCC type, which the grid rows lack. CreateEnvelopFile
        /// groups addresses by this type.
        /// </summary>
        private List<MailItemRecipient> _mailItemsRecipients;
        /// <summary>
        /// The task row that EncryptAndSendMessage marks as Finished or Failed once encryption
        /// ends.
        /// </summary>
        private EncryptionTask _currentTask;

        /// <summary>
        /// Bound to the recipients grid, so key lookups that update a row are reflected there. A
        /// row whose PublicKey is null counts as having no key.
        /// </summary>
        private BindingList<ReddcryptRecipient> recipients = new BindingList<ReddcryptRecipient>();
        private BindingList<EncryptionTask> tasks = new BindingList<EncryptionTask>();

        /// <summary>
        /// 15x15 icons shared by both grids. keyFoundImage also marks finished tasks, and
        /// clockImage marks unknown and in-progress tasks.
        /// </summary>
        private System.Drawing.Image clockImage = SvgImages.GetImage("clock", new System.Drawing.Size(15, 15));
        private System.Drawing.Image keyFoundImage = SvgImages.GetImage("key-found", new System.Drawing.Size(15, 15));
        private System.Drawing.Image keyNotFoundImage = SvgImages.GetImage("key-not-found", new System.Drawing.Size(15, 15));
        private System.Drawing.Image errorImage = SvgImages.GetImage("error", new System.Drawing.Size(15, 15));

        /// <summary>
        /// True for an empty recipient list, because Any on an empty list is false. With no
        /// recipients the wizard therefore skips the password page and encodes with a null
        /// password.
        /// </summary>
        public bool HasAllKeys => !this.recipients.Any(x => x.PublicKey == null);

        public EncryptForm()
        {
            InitializeComponent();
            I18n.Localize(this);

            this.wizardControl.FinishText = I18n.Localize("I18N_ENCRYPTION_WIZARD_FINISH_BUTTON");

            // The "don't show again" panel is only visible while the summary page is enabled in
            // settings.
            this.bottomPanelControl.Visible = Singleton<Settings>.Instance.ShowEncryptionSummaryPage;

            this.recipientsGridControl.DataSource = this.recipients;
            this.tasksGridControl.DataSource = this.tasks;
        }

        /// <summary>
        /// Order matters: rows are filled first, Next is locked on both pages, and only then are
        /// lookups started. GetPublicKeys is async void, so this handler returns while the lookups
        /// are still running.
        /// </summary>
        private void EncryptForm_Shown(object sender, System.EventArgs e)
        {
            InitializeRecipientList();

            this.findPublicKeyPage.AllowNext = false;
            this.encryptionPasswordPage.AllowNext = false;

            this.GetPublicKeys();
        }

        /// <summary>
        /// Copies only the address into each grid row. The type stays in _mailItemsRecipients.
        /// </summary>
        private void InitializeRecipientList()
        {
            _mailItemsRecipients = _mailItem.GetRecipients();
            _mailItemsRecipients.ForEach(x => recipients.Add(new ReddcryptRecipient()
            {
                Address = x.Address
            }));
        }

        /// <summary>
        /// Each lookup is awaited before the next one starts, so only one is in flight at a time.
        /// Next on the first page is enabled once all lookups have returned, whatever status each
        /// one ended with. Invoke runs that change on the UI thread.
        /// </summary>
        public async void GetPublicKeys()
        {
            foreach (ReddcryptRecipient recipient in this.recipients)
            {
                await recipient.LookupPublicKey();
            }

            this.Invoke(new System.Action(() =>
            {
                this.findPublicKeyPage.AllowNext = true;
            }));
        }

        private void edtPassword_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // The glyph button switches the editor between masked and plain text.
            this.edtPassword.Properties.UseSystemPasswordChar = !this.edtPassword.Properties.UseSystemPasswordChar;
        }

        /// <summary>
        /// Replaces the drawn content of the PublicKey column with a status icon and a localized
        /// status text. CalcViewInfo recomputes the layout so the new image and text are placed
        /// before the cell is painted. Other columns are drawn unchanged.
        /// </summary>
        private void gridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column == gridColumnKeyLookupStatus)
            {
                var recipient = recipientsGridView.GetRow(e.RowHandle) as ReddcryptRecipient;

                var info = e.Cell as DevExpress.XtraGrid.Views.Grid.ViewInfo.GridCellInfo;

                if (info != null)
                {
                    var viewInfo = info.ViewInfo as DevExpress.XtraEditors.ViewInfo.TextEditViewInfo;

                    viewInfo.ContextImage = GetStatusImage(recipient);
                    viewInfo.SetDisplayText(GetStatusText(recipient));
                    viewInfo.CalcViewInfo(e.Graphics);
                }
            }
        }

        /// <summary>
        /// Maps each lookup status to an icon. A status not listed here gives null, so no icon is
        /// drawn.
        /// </summary>
        private System.Drawing.Image GetStatusImage(ReddcryptRecipient recipient)
        {
            switch (recipient.KeyLookupStatus)
            {
                case KeyLookupStatus.Unknown:
                    return this.clockImage;
                case KeyLookupStatus.Success:
                    return this.keyFoundImage;
                case KeyLookupStatus.NoKeyFound:
                    return this.keyNotFoundImage;
                case KeyLookupStatus.Error:
                    return this.errorImage;
            }

            return null;
        }

        /// <summary>
        /// Gives the localized text for the same statuses as GetStatusImage, and null for any other
        /// status.
        /// </summary>
        private string GetStatusText(ReddcryptRecipient recipient)
        {
            switch (recipient.KeyLookupStatus)
            {
                case KeyLookupStatus.Unknown:
                    return I18n.Localize("I18N_KEY_LOOKUP_STATUS_UNKNOWN");
                case KeyLookupStatus.Success:
                    return I18n.Localize("I18N_KEY_LOOKUP_STATUS_SUCCESS");
                case KeyLookupStatus.NoKeyFound:
                    return I18n.Localize("I18N_KEY_LOOKUP_STATUS_NO_KEY_FOUND");
                case KeyLookupStatus.Error:
                    return I18n.Localize("I18N_KEY_LOOKUP_STATUS_ERROR");
            }

            return null;
        }

        /// <summary>
        /// The status column of the task grid shows only an icon; its text is set to empty.
        /// </summary>
        private void tasksGridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column == taskStatusGridColumn)
            {
                var task = tasksGridView.GetRow(e.RowHandle) as EncryptionTask;

                var info = e.Cell as DevExpress.XtraGrid.Views.Grid.ViewInfo.GridCellInfo;

                if (info != null)
                {
                    var viewInfo = info.ViewInfo as DevExpress.XtraEditors.ViewInfo.TextEditViewInfo;

                    viewInfo.ContextImage = GetTaskStatusImage(task);
                    viewInfo.SetDisplayText("");
                    viewInfo.CalcViewInfo(e.Graphics);
                }
            }
        }

        private System.Drawing.Image GetTaskStatusImage(EncryptionTask task)
        {
            switch (task.Status)
            {
                case TaskStatus.Unknown:
                    return this.clockImage;
                case TaskStatus.InProgress:
                    return this.clockImage;
                case TaskStatus.Finished:
                    return this.keyFoundImage;
                case TaskStatus.Failed:
                    return this.errorImage;
            }

            return null;
        }

        /// <summary>
        /// The password is trimmed before it is checked. Errors are cleared on every edit so an old
        /// error does not stay on screen. The &amp;&amp; means ValidatePassword only runs for
        /// non-empty input.
        /// </summary>
        private void edtPassword_EditValueChanged(object sender, EventArgs e)
        {
            var password = this.edtPassword.Text.Trim();

            this.errorProvider.ClearErrors();
            this.encryptionPasswordPage.AllowNext = !string.IsNullOrEmpty(password) && this.ValidatePassword(password);
        }

        /// <summary>
        /// Compares the trimmed input, case-sensitively, with the password of each configured
        /// account. On the first match it shows an error beside the editor and rejects the input.
        /// </summary>
        private bool ValidatePassword(string password)
        {
            var accounts = FennedorAccountManager.Instance.GetAccounts();
            foreach (var account in accounts)
            {
                if (account.Password.Equals(password))
                {
                    this.errorProvider.SetError(this.edtPassword, I18n.GetText("ThisPasswordMustNotBeTheSameAsAccountPassword"));
                    return false;
                }
            }
            return true;
        }

        private void edtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts as a shortcut to the summary page, but only when the current input would
            // also enable Next.
            if (e.KeyCode == System.Windows.Forms.Keys.Return && this.encryptionPasswordPage.AllowNext)
            {
                this.wizardControl.SelectedPage = this.summaryPage;
            }
        }

        /// <summary>
        /// Builds HTML for the label, which has AllowHtmlString set. For two keyless recipients a@x
        /// and b@y the text is: text 1, &lt;br&gt;&lt;br&gt;, &lt;b&gt;a@x&lt;/b&gt;&lt;br&gt;,
        /// &lt;b&gt;b@y&lt;/b&gt;&lt;br&gt;, then &lt;br&gt; and text 2.
        /// </summary>
        private void SetPasswordHelpText()
        {
            this.passwordHelpText.Text = I18n.GetText("I18N_ENCRYPTION_WIZARD_PASSWORD_PAGE_HELP_TEXT_1") + "<br><br>";

            var addresses = this.recipients.Where(x => x.PublicKey == null).Select(x => x.Address);
            foreach (var address in addresses)
            {
                this.passwordHelpText.Text += "<b>" + address + "</b><br>";
            }

            this.passwordHelpText.Text += "<br>" + I18n.Localize("I18N_ENCRYPTION_WIZARD_PASSWORD_PAGE_HELP_TEXT_2");
        }

        /// <summary>
        /// Rebuilds the text from scratch on each visit. The list of keyless addresses appears only
        /// when at least one recipient has no key.
        /// </summary>
        private void SetSummaryText()
        {
            this.summaryText.Text = "";
            if (this.HasAllKeys)
            {
                this.summaryText.Text += I18n.Localize("I18N_ENCRYPTION_WIZARD_SUMMARY_PAGE_HELP_TEXT_1");
            }
            else
            {
                this.summaryText.Text += I18n.Localize("I18N_ENCRYPTION_WIZARD_SUMMARY_PAGE_HELP_TEXT_2") + "<br><br>";

                var addresses = this.recipients.Where(x => x.PublicKey == null).Select(x => x.Address);
                foreach (var address in addresses)
                {
                    this.summaryText.Text += "<b>" + address + "</b><br>";
                }
                this.summaryText.Text += "<br>" + I18n.Localize("I18N_ENCRYPTION_WIZARD_SUMMARY_PAGE_HELP_TEXT_3");
            }

            this.summaryText.Text += "<br><br>" + I18n.Localize("I18N_ENCRYPTION_WIZARD_SUMMARY_PAGE_HELP_TEXT_4");
        }

        /// <summary>
        /// Locks Finish and Cancel and swaps the summary text for the task grid, so progress is
        /// visible while the work runs.
        /// </summary>
        private async Task EncryptAndSendMessage()
        {
            try
            {
                this.summaryPage.AllowFinish = false;
                this.summaryPage.AllowCancel = false;

                this.summaryScrollableControl.Visible = false;
                this.tasksGridControl.Visible = true;

                try
                {
                    this._currentTask = this.AddTask(I18n.Localize("I18N_ENCRYPT_MESSAGE"));

                    // If this fails, the task row is marked Failed with the error message and the
                    // method returns, leaving the form open. Cancel is then re-enabled by
                    // EncryptMessage's finally block.
                    await this.EncryptMessage();

                    this._currentTask.Status = TaskStatus.Finished;
                }
                catch (System.Exception e)
                {
                    log.Error("Error while EncryptMessage: " + e.Message, e);
                    this._currentTask.Status = TaskStatus.Failed;
                    this._currentTask.ErrorMessage = e.Message;
                    return;
                }

                // On success the form closes with OK, which EncryptMailItem reports as true.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (System.Exception ex)
            {
                // Catches errors raised outside the encryption step itself and shows them in a
                // message box on the UI thread.
                this.Invoke(new System.Action(() =>
                {
                    MessageBoxForm.ShowError(ex.Message, this);
                }));
            }

            // Reached after success or after the outer catch, but not after the inner catch's
            // return.
            this.summaryPage.AllowCancel = true;
        }

        private async Task EncryptMessage()
        {
            // Both temp files are deleted in the finally block whatever the outcome.
            string msgFile = Path.GetTempFileName();
            string emlFile = Path.GetTempFileName();

            try
            {
                await this.SaveMessageAsEmlFile(msgFile, emlFile);

                // Passes no password when every recipient has a key. Otherwise it uses the same
                // trimmed text that was validated.
                string password = this.HasAllKeys ? null : this.edtPassword.Text.Trim();

                string securemail = await this.EncodeFile(_account,
                    this.recipients.Cast<IFennedorRecipient>().ToList(),
                    emlFile, password);

                this.BuildSecureMail(securemail);
            }
            finally
            {
                this.summaryPage.AllowCancel = true;

                File.Delete(msgFile);
                File.Delete(emlFile);
            }
        }

        /// <summary>
        /// A new task starts InProgress and shows up in the task grid at once through the binding
        /// list.
        /// </summary>
        private EncryptionTask AddTask(string name)
        {
            EncryptionTask newTask = new EncryptionTask()
            {
                Status = TaskStatus.InProgress,
                Name = name
            };

            this.tasks.Add(newTask);

            return newTask;
        }

        /// <summary>
        /// The container file passed in is moved into an attachment by AddAttachment, so it must
        /// not be used after that call.
        /// </summary>
        private void BuildSecureMail(string containerFile)
        {
            string envelopeFile = null;
            string signatureFile = null;

            string htmlBody = null;
            try
            {
                // Uses the HTML template from the templates folder beside the assembly, and a
                // fixed text if the file cannot be read.
                htmlBody = System.IO.File.ReadAllText(System.IO.Path.Combine(App.Instance.AssemblyPath, "templates", "transport_mail_template.html"));
            }
            catch
            {
                htmlBody = "This is a REDDCRYPT encrypted message.";
            }
            _mailItem.HTMLBody = htmlBody;

            if (!Singleton<Settings>.Instance.SendDirect)
            {
                // The signature is created before AddAttachment moves the container, because
                // CreateSignatureFile reads the container from its path.
                envelopeFile = this.CreateEnvelopFile();
                signatureFile = this.CreateSignatureFile(containerFile, envelopeFile);

                // Unless SendDirect is set, all original recipients are replaced by one service
                // address. The address's local part is the key id of the account's public key and
                // its domain is ServiceDomain. The real To, Cc and Bcc lists then travel only
                // inside the envelope file.
                _mailItem.RemoveAllRecipients();

                string keyIdString = PgpUtils.KeyIdToString(_account.GetSecretKey().GetPublicKey().KeyId);
                Recipient r = _mailItem.Recipients.Add("REDDCRYPT <" + keyIdString + "@" + Singleton<Settings>.Instance.ServiceDomain + ">");
                r.Resolve();
                if (r != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(r);
                }
            }

            // Every existing attachment is removed before the container, envelope and signature
            // are added under fixed names.
            _mailItem.RemoveAllAttachments();
            this.AddAttachment(containerFile, "fennedor.securemail");
            if (envelopeFile != null)
            {
                this.AddAttachment(envelopeFile, "fennedor.envelope");
            }

            if (signatureFile != null)
            {
                this.AddAttachment(signatureFile, "fennedor.signature");
            }

            // The header and category mark the item as an encrypted message.
            _mailItem.SetHeader("X-FENNEDOR", "1.0");
            _mailItem.Categories = "FENNEDOR Mail";

            if (envelopeFile != null)
            {
                File.Delete(envelopeFile);
            }
            if (signatureFile != null)
            {
                File.Delete(signatureFile);
            }
        }

        /// <summary>
        /// Lists the sender (the client's username) and the recipients grouped as To, Cc and Bcc.
        /// MailboxAddress.Parse throws on an address it cannot parse. That exception reaches
        /// EncryptAndSendMessage's inner catch and marks the task as Failed.
        /// </summary>
        private string CreateEnvelopFile()
        {
            log.Debug("CreateEnvelopFile ...");

            var filename = Path.GetTempFileName();

            var envelope = new FennedorEnvelope();

            envelope.From = MailboxAddress.Parse(_client.Username);

            foreach (var recipient in _mailItemsRecipients.Where(x => x.Type == MailItemRecipientType.TO))
            {
                envelope.To.Add(MailboxAddress.Parse(recipient.Address));
            }

            foreach (var recipient in _mailItemsRecipients.Where(x => x.Type == MailItemRecipientType.CC))
            {
                envelope.Cc.Add(MailboxAddress.Parse(recipient.Address));
            }

            foreach (var recipient in _mailItemsRecipients.Where(x => x.Type == MailItemRecipientType.BCC))
            {
                envelope.Bcc.Add(MailboxAddress.Parse(recipient.Address));
            }

            envelope.SaveToFile(filename);

            return filename;
        }

        /// <summary>
        /// Moves the file into the temp folder under the given name so the attachment carries that
        /// name. The earlier delete clears any leftover file, since File.Move fails if the target
        /// already exists.
        /// </summary>
        private void AddAttachment(string srcFilename, string attachmentFilename)
        {
            string dstFilename = Path.Combine(Path.GetTempPath(), attachmentFilename);
            File.Delete(dstFilename);
            File.Move(srcFilename, dstFilename);
            _mailItem.AddAttachment(dstFilename, attachmentFilename);
            File.Delete(dstFilename);
        }

        /// <summary>
        /// Creates one detached PGP signature over the container bytes followed by the envelope
        /// bytes. A verifier must join the two files in the same order to check it. Signing uses
        /// the account's secret key and its password.
        /// </summary>
        private string CreateSignatureFile(string containerFile, string envelopeFile)
        {
            log.Debug("CreateSignatureFile ...");

            var signatureFile = Path.GetTempFileName();

            using (var outputStream = File.Create(signatureFile))
            {
                FileStream containerSream = File.OpenRead(containerFile);
                FileStream envelopeStream = File.OpenRead(envelopeFile);
                var streams = new List<Stream>();
                streams.Add(containerSream);
                streams.Add(envelopeStream);

                using (var combinedStreams = new CombinationStream(streams))
                {
                    var detachedSigner = new PgpDetachedSigner();

                    detachedSigner.SetSigningInformation(_account.GetSecretKey().GetSecretKey(), _account.GetSecretKeyPassword());

                    detachedSigner.Sign(combinedStreams, outputStream);
                }
            }

            return signatureFile;
        }

        private async Task SaveMessageAsEmlFile(string msgFile, string emlFile)
        {
            // Runs on a thread-pool thread. The message is first saved as MSG, then converted to
            // EML.
            await Task.Run(() =>
            {
                Account account = this._mailItem.SendUsingAccount;
                try
                {
                    if (account == null)
                    {
                        throw new System.Exception("Unable to detect the sending account.");
                    }

                    _mailItem.SaveAs(msgFile, Type.Missing);

                    // The sender address is lowercased. The sender name comes from
                    // SentOnBehalfOfName, or from the account's display name when that is empty.
                    var senderAddress = _mailItem.GetSendingAddress().ToLower();
                    var senderName = _mailItem.SentOnBehalfOfName;
                    if (string.IsNullOrEmpty(senderName))
                    {
                        senderName = account.DisplayName;
                    }

                    MessageConverter.ConvertMapiMessageToInternetMessage(msgFile, emlFile, senderAddress, senderName);
                }
                finally
                {
                    // Releases the COM reference to the sending account, even when the save or the
                    // conversion fails.
                    if (account != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(account);
                    }
                }
            });
        }

        /// <summary>
        /// Encodes the file for the given sender and recipients into a new temp file. The caller
        /// owns the returned path.
        /// </summary>
        private async Task<string> EncodeFile(IFennedorSender sender, List<IFennedorRecipient> recipients, string filename, string password = null)
        {
            FennedorEncoder encoder = new FennedorEncoder();

            string outputFilename = Path.GetTempFileName();
            await encoder.EncodeAsync(filename, outputFilename, sender, recipients, password);
            return outputFilename;
        }

        private async void wizardControl_FinishClick(object sender, CancelEventArgs e)
        {
            // Stops the wizard from closing itself. The form closes only from
            // EncryptAndSendMessage, and only on success.
            e.Cancel = true;

            if (Singleton<Settings>.Instance.ShowEncryptionSummaryPage)
            {
                // The "don't show again" choice is saved only while the summary is enabled. The
                // panel is then hidden so the choice cannot change while the work runs.
                Singleton<Settings>.Instance.ShowEncryptionSummaryPage = !this.dontShowAgainCheckEdit.Checked;
                Singleton<Settings>.Instance.Save();

                this.bottomPanelControl.Visible = false;
            }

            await this.EncryptAndSendMessage();
        }

        private void wizardControl_SelectedPageChanging(object sender, DevExpress.XtraWizard.WizardPageChangingEventArgs e)
        {
            // Going forward from the key page jumps straight to the summary when every key was
            // found. Otherwise the password help text is filled in first.
            if (e.PrevPage == this.findPublicKeyPage && e.Direction == DevExpress.XtraWizard.Direction.Forward)
            {
                if (this.HasAllKeys)
                {
                    e.Page = this.summaryPage;
                }
                else
                {
                    this.SetPasswordHelpText();
                }
            }
            // Going back from the summary returns to the key page when all keys are known, because
            // the password page was never shown.
            if (e.PrevPage == this.summaryPage && e.Direction == DevExpress.XtraWizard.Direction.Backward)
            {
                if (this.HasAllKeys)
                {
                    e.Page = this.findPublicKeyPage;
                }
            }
            // This checks e.Page after any redirect above, so the summary text is also built when
            // the target was changed to the summary.
            if (e.Page == this.summaryPage)
            {
                this.SetSummaryText();
            }
        }

        private async void wizardControl_SelectedPageChanged(object sender, DevExpress.XtraWizard.WizardPageChangedEventArgs e)
        {
            // When the summary page is turned off, arriving on it starts encryption at once
            // without waiting for Finish.
            if (e.Page == this.summaryPage && !Singleton<Settings>.Instance.ShowEncryptionSummaryPage)
            {
                await this.EncryptAndSendMessage();
            }
        }

        public static bool EncryptMailItem(FennedorAccount account, MailItem mailItem)
        {
            // If the client is not authenticated, this authenticates it with the stored
            // credentials. On failure it shows the error and returns false without opening the
            // wizard.
            ReddcryptClient client = FennedorClientManager.Instance.GetClient(account.Username);
            if (!client.IsAuthenticated)
            {
                try
                {
                    client.Authenticate(account.Username, account.Password);
                }
                catch (System.Exception e)
                {
                    MessageBoxForm.ShowError(e.Message, new ActiveWin32Window());

                    return false;
                }
            }

            // The using block disposes the form once the modal dialog returns. True means the
            // message was encrypted and rewritten.
            using (var form = new EncryptForm())
            {
                form._account = account;
                form._client = client;
                form._mailItem = mailItem;

                return (form.ShowDialog(new ActiveWin32Window()) == DialogResult.OK);
            }
        }
    }
}
