namespace CybeFen.Forms
{
    partial class SettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelLanguage = new System.Windows.Forms.Label();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.labelLanguageHint = new System.Windows.Forms.Label();
            this.checkBoxSendDirect = new System.Windows.Forms.CheckBox();
            this.checkBoxAskForEncryptionBeforeSend = new System.Windows.Forms.CheckBox();
            this.checkBoxAskForBeforeSend = new System.Windows.Forms.CheckBox();
            this.checkBoxShowEncryptionSummaryPage = new System.Windows.Forms.CheckBox();
            this.checkBoxUseCustomProperties = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelLanguage
            // 
            this.labelLanguage.AutoSize = true;
            this.labelLanguage.Location = new System.Drawing.Point(12, 15);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new System.Drawing.Size(120, 13);
            this.labelLanguage.TabIndex = 0;
            this.labelLanguage.Text = "I18N_SETTINGS_LANGUAGE";
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.Location = new System.Drawing.Point(180, 12);
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new System.Drawing.Size(200, 21);
            this.comboBoxLanguage.TabIndex = 1;
            // 
            // labelLanguageHint
            // 
            this.labelLanguageHint.AutoSize = true;
            this.labelLanguageHint.MaximumSize = new System.Drawing.Size(368, 0);
            this.labelLanguageHint.Location = new System.Drawing.Point(12, 40);
            this.labelLanguageHint.Name = "labelLanguageHint";
            this.labelLanguageHint.Size = new System.Drawing.Size(368, 13);
            this.labelLanguageHint.TabIndex = 2;
            this.labelLanguageHint.Text = "I18N_SETTINGS_LANGUAGE_HINT";
            // 
            // checkBoxSendDirect
            // 
            this.checkBoxSendDirect.AutoSize = true;
            this.checkBoxSendDirect.Location = new System.Drawing.Point(15, 68);
            this.checkBoxSendDirect.Name = "checkBoxSendDirect";
            this.checkBoxSendDirect.Size = new System.Drawing.Size(360, 17);
            this.checkBoxSendDirect.TabIndex = 3;
            this.checkBoxSendDirect.Text = "I18N_SETTINGS_SEND_DIRECT";
            // 
            // checkBoxAskForEncryptionBeforeSend
            // 
            this.checkBoxAskForEncryptionBeforeSend.AutoSize = true;
            this.checkBoxAskForEncryptionBeforeSend.Location = new System.Drawing.Point(15, 93);
            this.checkBoxAskForEncryptionBeforeSend.Name = "checkBoxAskForEncryptionBeforeSend";
            this.checkBoxAskForEncryptionBeforeSend.Size = new System.Drawing.Size(360, 17);
            this.checkBoxAskForEncryptionBeforeSend.TabIndex = 4;
            this.checkBoxAskForEncryptionBeforeSend.Text = "I18N_SETTINGS_ASK_FOR_ENCRYPTION_BEFORE_SEND";
            // 
            // checkBoxAskForBeforeSend
            // 
            this.checkBoxAskForBeforeSend.AutoSize = true;
            this.checkBoxAskForBeforeSend.Location = new System.Drawing.Point(15, 118);
            this.checkBoxAskForBeforeSend.Name = "checkBoxAskForBeforeSend";
            this.checkBoxAskForBeforeSend.Size = new System.Drawing.Size(360, 17);
            this.checkBoxAskForBeforeSend.TabIndex = 5;
            this.checkBoxAskForBeforeSend.Text = "I18N_SETTINGS_ASK_FOR_BEFORE_SEND";
            // 
            // checkBoxShowEncryptionSummaryPage
            // 
            this.checkBoxShowEncryptionSummaryPage.AutoSize = true;
            this.checkBoxShowEncryptionSummaryPage.Location = new System.Drawing.Point(15, 143);
            this.checkBoxShowEncryptionSummaryPage.Name = "checkBoxShowEncryptionSummaryPage";
            this.checkBoxShowEncryptionSummaryPage.Size = new System.Drawing.Size(360, 17);
            this.checkBoxShowEncryptionSummaryPage.TabIndex = 6;
            this.checkBoxShowEncryptionSummaryPage.Text = "I18N_SETTINGS_SHOW_ENCRYPTION_SUMMARY_PAGE";
            // 
            // checkBoxUseCustomProperties
            // 
            this.checkBoxUseCustomProperties.AutoSize = true;
            this.checkBoxUseCustomProperties.Location = new System.Drawing.Point(15, 168);
            this.checkBoxUseCustomProperties.Name = "checkBoxUseCustomProperties";
            this.checkBoxUseCustomProperties.Size = new System.Drawing.Size(360, 17);
            this.checkBoxUseCustomProperties.TabIndex = 7;
            this.checkBoxUseCustomProperties.Text = "I18N_SETTINGS_USE_CUSTOM_PROPERTIES";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(224, 205);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "I18N_OK";
            this.buttonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(305, 205);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "I18N_CANCEL";
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(392, 240);
            this.Controls.Add(this.labelLanguage);
            this.Controls.Add(this.comboBoxLanguage);
            this.Controls.Add(this.labelLanguageHint);
            this.Controls.Add(this.checkBoxSendDirect);
            this.Controls.Add(this.checkBoxAskForEncryptionBeforeSend);
            this.Controls.Add(this.checkBoxAskForBeforeSend);
            this.Controls.Add(this.checkBoxShowEncryptionSummaryPage);
            this.Controls.Add(this.checkBoxUseCustomProperties);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "I18N_SETTINGS";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelLanguage;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.Label labelLanguageHint;
        private System.Windows.Forms.CheckBox checkBoxSendDirect;
        private System.Windows.Forms.CheckBox checkBoxAskForEncryptionBeforeSend;
        private System.Windows.Forms.CheckBox checkBoxAskForBeforeSend;
        private System.Windows.Forms.CheckBox checkBoxShowEncryptionSummaryPage;
        private System.Windows.Forms.CheckBox checkBoxUseCustomProperties;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
