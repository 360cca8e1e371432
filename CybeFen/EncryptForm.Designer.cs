namespace CybeFen
{
    partial class EncryptForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions1 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EncryptForm));
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject3 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject4 = new DevExpress.Utils.SerializableAppearanceObject();
            this.wizardControl = new DevExpress.XtraWizard.WizardControl();
            this.findPublicKeyPage = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.gridPanel = new DevExpress.XtraEditors.PanelControl();
            this.recipientsGridControl = new DevExpress.XtraGrid.GridControl();
            this.recipientsGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnAddress = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnKeyLookupStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.encryptionPasswordPage = new DevExpress.XtraWizard.WizardPage();
            this.xtraScrollableControl1 = new DevExpress.XtraEditors.XtraScrollableControl();
            this.passwordHelpText = new DevExpress.XtraEditors.LabelControl();
            this.panelControl = new DevExpress.XtraEditors.PanelControl();
            this.edtPassword = new DevExpress.XtraEditors.ButtonEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.summaryPage = new DevExpress.XtraWizard.CompletionWizardPage();
            this.summaryScrollableControl = new DevExpress.XtraEditors.XtraScrollableControl();
            this.summaryText = new DevExpress.XtraEditors.LabelControl();
            this.gridPanelControl = new DevExpress.XtraEditors.PanelControl();
            this.tasksGridControl = new DevExpress.XtraGrid.GridControl();
            this.tasksGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.taskStatusGridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.taskNameGridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.taskMessageGridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.bottomPanelControl = new DevExpress.XtraEditors.PanelControl();
            this.dontShowAgainCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.errorProvider = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).BeginInit();
            this.wizardControl.SuspendLayout();
            this.findPublicKeyPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPanel)).BeginInit();
            this.gridPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.recipientsGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.recipientsGridView)).BeginInit();
            this.encryptionPasswordPage.SuspendLayout();
            this.xtraScrollableControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).BeginInit();
            this.panelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.edtPassword.Properties)).BeginInit();
            this.summaryPage.SuspendLayout();
            this.summaryScrollableControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPanelControl)).BeginInit();
            this.gridPanelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tasksGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tasksGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottomPanelControl)).BeginInit();
            this.bottomPanelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dontShowAgainCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.Controls.Add(this.findPublicKeyPage);
            this.wizardControl.Controls.Add(this.encryptionPasswordPage);
            this.wizardControl.Controls.Add(this.summaryPage);
            this.wizardControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl.Location = new System.Drawing.Point(0, 0);
            this.wizardControl.Name = "wizardControl";
            this.wizardControl.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.findPublicKeyPage,
            this.encryptionPasswordPage,
            this.summaryPage});
            this.wizardControl.Size = new System.Drawing.Size(623, 356);
            this.wizardControl.Text = "I18N_ENCRYPTION_WIZARD_TITLE";
            this.wizardControl.WizardStyle = DevExpress.XtraWizard.WizardStyle.WizardAero;
            this.wizardControl.SelectedPageChanged += new DevExpress.XtraWizard.WizardPageChangedEventHandler(this.wizardControl_SelectedPageChanged);
            this.wizardControl.SelectedPageChanging += new DevExpress.XtraWizard.WizardPageChangingEventHandler(this.wizardControl_SelectedPageChanging);
            this.wizardControl.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizardControl_FinishClick);
            // 
            // findPublicKeyPage
            // 
            this.findPublicKeyPage.Controls.Add(this.gridPanel);
            this.findPublicKeyPage.Name = "findPublicKeyPage";
            this.findPublicKeyPage.Size = new System.Drawing.Size(563, 189);
            this.findPublicKeyPage.Text = "I18N_ENCRYPTION_WIZARD_FIND_KEYS_PAGE_TITLE";
            // 
            // gridPanel
            // 
            this.gridPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.gridPanel.Controls.Add(this.recipientsGridControl);
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.Location = new System.Drawing.Point(0, 0);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new System.Drawing.Size(563, 189);
            this.gridPanel.TabIndex = 1;
            // 
            // recipientsGridControl
            // 
            this.recipientsGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.recipientsGridControl.Location = new System.Drawing.Point(0, 0);
            this.recipientsGridControl.MainView = this.recipientsGridView;
            this.recipientsGridControl.Name = "recipientsGridControl";
            this.recipientsGridControl.Size = new System.Drawing.Size(563, 189);
            this.recipientsGridControl.TabIndex = 0;
            this.recipientsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.recipientsGridView});
            // 
            // recipientsGridView
            // 
            this.recipientsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnAddress,
            this.gridColumnKeyLookupStatus});
            this.recipientsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.recipientsGridView.GridControl = this.recipientsGridControl;
            this.recipientsGridView.Name = "recipientsGridView";
            this.recipientsGridView.OptionsBehavior.Editable = false;
            this.recipientsGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.recipientsGridView.OptionsView.ShowGroupPanel = false;
            this.recipientsGridView.OptionsView.ShowIndicator = false;
            this.recipientsGridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridView_CustomDrawCell);
            // 
            // gridColumnAddress
            // 
            this.gridColumnAddress.Caption = "Address";
            this.gridColumnAddress.FieldName = "Address";
            this.gridColumnAddress.Name = "gridColumnAddress";
            this.gridColumnAddress.Visible = true;
            this.gridColumnAddress.VisibleIndex = 0;
            this.gridColumnAddress.Width = 357;
            // 
            // gridColumnKeyLookupStatus
            // 
            this.gridColumnKeyLookupStatus.Caption = "Key";
            this.gridColumnKeyLookupStatus.FieldName = "PublicKey";
            this.gridColumnKeyLookupStatus.MaxWidth = 250;
            this.gridColumnKeyLookupStatus.Name = "gridColumnKeyLookupStatus";
            this.gridColumnKeyLookupStatus.Visible = true;
            this.gridColumnKeyLookupStatus.VisibleIndex = 1;
            this.gridColumnKeyLookupStatus.Width = 250;
            // 
            // encryptionPasswordPage
            // 
            this.encryptionPasswordPage.Controls.Add(this.xtraScrollableControl1);
            this.encryptionPasswordPage.Controls.Add(this.panelControl);
            this.encryptionPasswordPage.Name = "encryptionPasswordPage";
            this.encryptionPasswordPage.Size = new System.Drawing.Size(563, 189);
            this.encryptionPasswordPage.Text = "I18N_ENCRYPTION_WIZARD_PASSWORD_PAGE_TITLE";
            // 
            // xtraScrollableControl1
            // 
            this.xtraScrollableControl1.Controls.Add(this.passwordHelpText);
            this.xtraScrollableControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraScrollableControl1.Location = new System.Drawing.Point(0, 0);
            this.xtraScrollableControl1.Name = "xtraScrollableControl1";
            this.xtraScrollableControl1.Size = new System.Drawing.Size(563, 134);
            this.xtraScrollableControl1.TabIndex = 6;
            // 
            // passwordHelpText
            // 
            this.passwordHelpText.AllowHtmlString = true;
            this.passwordHelpText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.passwordHelpText.Dock = System.Windows.Forms.DockStyle.Top;
            this.passwordHelpText.Location = new System.Drawing.Point(0, 0);
            this.passwordHelpText.Name = "passwordHelpText";
            this.passwordHelpText.Padding = new System.Windows.Forms.Padding(2);
            this.passwordHelpText.Size = new System.Drawing.Size(563, 17);
            this.passwordHelpText.TabIndex = 5;
            this.passwordHelpText.Text = "Help text";
            this.passwordHelpText.Appearance.Options.UseTextOptions = true;
            this.passwordHelpText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            // 
            // panelControl
            // 
            this.panelControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.panelControl.Appearance.Options.UseBackColor = true;
            this.panelControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl.Controls.Add(this.edtPassword);
            this.panelControl.Controls.Add(this.labelControl1);
            this.panelControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl.Location = new System.Drawing.Point(0, 134);
            this.panelControl.Name = "panelControl";
            this.panelControl.Padding = new System.Windows.Forms.Padding(2);
            this.panelControl.Size = new System.Drawing.Size(563, 55);
            this.panelControl.TabIndex = 0;
            // 
            // edtPassword
            // 
            this.edtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.edtPassword.Location = new System.Drawing.Point(94, 15);
            this.edtPassword.Name = "edtPassword";
            editorButtonImageOptions1.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("editorButtonImageOptions1.SvgImage")));
            editorButtonImageOptions1.SvgImageSize = new System.Drawing.Size(16, 16);
            this.edtPassword.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", -1, true, true, false, editorButtonImageOptions1, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1,
            serializableAppearanceObject2, serializableAppearanceObject3, serializableAppearanceObject4, "", null, null, DevExpress.Utils.ToolTipAnchor.Default)});
            this.edtPassword.Properties.UseSystemPasswordChar = true;
            this.edtPassword.Size = new System.Drawing.Size(469, 24);
            this.edtPassword.TabIndex = 0;
            this.edtPassword.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.edtPassword_ButtonClick);
            this.edtPassword.EditValueChanged += new System.EventHandler(this.edtPassword_EditValueChanged);
            this.edtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edtPassword_KeyDown);
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(0, 19);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(333, 13);
            this.labelControl1.TabIndex = 2;
            this.labelControl1.Text = "I18N_ENCRYPTION_WIZARD_PASSWORD_PAGE_PASSWORD_LABEL";
            // 
            // summaryPage
            // 
            this.summaryPage.Controls.Add(this.summaryScrollableControl);
            this.summaryPage.Controls.Add(this.gridPanelControl);
            this.summaryPage.Controls.Add(this.bottomPanelControl);
            this.summaryPage.Name = "summaryPage";
            this.summaryPage.Size = new System.Drawing.Size(563, 189);
            this.summaryPage.Text = "I18N_ENCRYPTION_WIZARD_SUMMARY_PAGE_TITLE";
            // 
            // summaryScrollableControl
            // 
            this.summaryScrollableControl.Controls.Add(this.summaryText);
            this.summaryScrollableControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.summaryScrollableControl.Location = new System.Drawing.Point(0, 0);
            this.summaryScrollableControl.Name = "summaryScrollableControl";
            this.summaryScrollableControl.Size = new System.Drawing.Size(563, 162);
            this.summaryScrollableControl.TabIndex = 2;
            // 
            // summaryText
            // 
            this.summaryText.AllowHtmlString = true;
            this.summaryText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.summaryText.Dock = System.Windows.Forms.DockStyle.Top;
            this.summaryText.Location = new System.Drawing.Point(0, 0);
            this.summaryText.Name = "summaryText";
            this.summaryText.Padding = new System.Windows.Forms.Padding(2);
            this.summaryText.Size = new System.Drawing.Size(563, 17);
            this.summaryText.TabIndex = 6;
            this.summaryText.Text = "Help text";
            this.summaryText.Appearance.Options.UseTextOptions = true;
            this.summaryText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            // 
            // gridPanelControl
            // 
            this.gridPanelControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.gridPanelControl.Appearance.Options.UseBackColor = true;
            this.gridPanelControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.gridPanelControl.Controls.Add(this.tasksGridControl);
            this.gridPanelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanelControl.Location = new System.Drawing.Point(0, 0);
            this.gridPanelControl.Name = "gridPanelControl";
            this.gridPanelControl.Padding = new System.Windows.Forms.Padding(2, 12, 2, 2);
            this.gridPanelControl.Size = new System.Drawing.Size(563, 162);
            this.gridPanelControl.TabIndex = 6;
            // 
            // tasksGridControl
            // 
            this.tasksGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tasksGridControl.Location = new System.Drawing.Point(2, 12);
            this.tasksGridControl.MainView = this.tasksGridView;
            this.tasksGridControl.Name = "tasksGridControl";
            this.tasksGridControl.Size = new System.Drawing.Size(559, 148);
            this.tasksGridControl.TabIndex = 1;
            this.tasksGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.tasksGridView});
            this.tasksGridControl.Visible = false;
            // 
            // tasksGridView
            // 
            this.tasksGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.taskStatusGridColumn,
            this.taskNameGridColumn,
            this.taskMessageGridColumn});
            this.tasksGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.tasksGridView.GridControl = this.tasksGridControl;
            this.tasksGridView.Name = "tasksGridView";
            this.tasksGridView.OptionsBehavior.Editable = false;
            this.tasksGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.tasksGridView.OptionsView.ShowColumnHeaders = false;
            this.tasksGridView.OptionsView.ShowGroupPanel = false;
            this.tasksGridView.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.False;
            this.tasksGridView.OptionsView.ShowIndicator = false;
            this.tasksGridView.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.False;
            this.tasksGridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.tasksGridView_CustomDrawCell);
            // 
            // taskStatusGridColumn
            // 
            this.taskStatusGridColumn.FieldName = "Status";
            this.taskStatusGridColumn.MaxWidth = 30;
            this.taskStatusGridColumn.MinWidth = 30;
            this.taskStatusGridColumn.Name = "taskStatusGridColumn";
            this.taskStatusGridColumn.Visible = true;
            this.taskStatusGridColumn.VisibleIndex = 0;
            this.taskStatusGridColumn.Width = 30;
            // 
            // taskNameGridColumn
            // 
            this.taskNameGridColumn.Caption = "Action";
            this.taskNameGridColumn.FieldName = "Name";
            this.taskNameGridColumn.Name = "taskNameGridColumn";
            this.taskNameGridColumn.Visible = true;
            this.taskNameGridColumn.VisibleIndex = 1;
            this.taskNameGridColumn.Width = 309;
            // 
            // taskMessageGridColumn
            // 
            this.taskMessageGridColumn.Caption = "Progress";
            this.taskMessageGridColumn.FieldName = "ErrorMessage";
            this.taskMessageGridColumn.Name = "taskMessageGridColumn";
            this.taskMessageGridColumn.Visible = true;
            this.taskMessageGridColumn.VisibleIndex = 2;
            this.taskMessageGridColumn.Width = 300;
            // 
            // bottomPanelControl
            // 
            this.bottomPanelControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.bottomPanelControl.Appearance.Options.UseBackColor = true;
            this.bottomPanelControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.bottomPanelControl.Controls.Add(this.dontShowAgainCheckEdit);
            this.bottomPanelControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanelControl.Location = new System.Drawing.Point(0, 162);
            this.bottomPanelControl.Name = "bottomPanelControl";
            this.bottomPanelControl.Padding = new System.Windows.Forms.Padding(2, 12, 2, 2);
            this.bottomPanelControl.Size = new System.Drawing.Size(563, 27);
            this.bottomPanelControl.TabIndex = 7;
            // 
            // dontShowAgainCheckEdit
            // 
            this.dontShowAgainCheckEdit.Location = new System.Drawing.Point(5, 5);
            this.dontShowAgainCheckEdit.Name = "dontShowAgainCheckEdit";
            this.dontShowAgainCheckEdit.Properties.Caption = "I18N_ENCRYPTION_WIZARD_SUMMARY_PAGE_DONT_SHOW_CHECKBOX";
            this.dontShowAgainCheckEdit.Size = new System.Drawing.Size(553, 18);
            this.dontShowAgainCheckEdit.TabIndex = 0;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // EncryptForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(623, 356);
            this.Controls.Add(this.wizardControl);
            this.Name = "EncryptForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "I18N_ENCRYPTION_WIZARD_TITLE";
            this.Shown += new System.EventHandler(this.EncryptForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).EndInit();
            this.wizardControl.ResumeLayout(false);
            this.findPublicKeyPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridPanel)).EndInit();
            this.gridPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.recipientsGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.recipientsGridView)).EndInit();
            this.encryptionPasswordPage.ResumeLayout(false);
            this.xtraScrollableControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).EndInit();
            this.panelControl.ResumeLayout(false);
            this.panelControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.edtPassword.Properties)).EndInit();
            this.summaryPage.ResumeLayout(false);
            this.summaryScrollableControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridPanelControl)).EndInit();
            this.gridPanelControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tasksGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tasksGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottomPanelControl)).EndInit();
            this.bottomPanelControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dontShowAgainCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraWizard.WizardControl wizardControl;
        private DevExpress.XtraWizard.WelcomeWizardPage findPublicKeyPage;
        private DevExpress.XtraGrid.GridControl recipientsGridControl;
        private DevExpress.XtraWizard.WizardPage encryptionPasswordPage;
        private DevExpress.XtraWizard.CompletionWizardPage summaryPage;
        private DevExpress.XtraGrid.Views.Grid.GridView recipientsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnAddress;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnKeyLookupStatus;
        private DevExpress.XtraEditors.PanelControl gridPanel;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ButtonEdit edtPassword;
        private DevExpress.XtraEditors.PanelControl panelControl;
        private DevExpress.XtraEditors.LabelControl passwordHelpText;
        private DevExpress.XtraEditors.PanelControl gridPanelControl;
        private DevExpress.XtraGrid.GridControl tasksGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView tasksGridView;
        private DevExpress.XtraGrid.Columns.GridColumn taskStatusGridColumn;
        private DevExpress.XtraGrid.Columns.GridColumn taskNameGridColumn;
        private DevExpress.XtraGrid.Columns.GridColumn taskMessageGridColumn;
        private DevExpress.XtraEditors.PanelControl bottomPanelControl;
        private DevExpress.XtraEditors.CheckEdit dontShowAgainCheckEdit;
        private DevExpress.XtraEditors.XtraScrollableControl summaryScrollableControl;
        private DevExpress.XtraEditors.LabelControl summaryText;
        private DevExpress.XtraEditors.XtraScrollableControl xtraScrollableControl1;
        private DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider errorProvider;
    }
}
