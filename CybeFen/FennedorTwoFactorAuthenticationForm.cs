/*
 * Modal dialog that asks one client's user for a two-factor code. The client constructor builds
 * the controls, localizes them and puts the username into the help text. Typing in the code box
 * turns OK on or off. Clicking OK runs TwoFactorAuthenticate under an overlay, and on success
 * closes with DialogResult.OK. The caller then reads AuthCode after ShowDialog returns.
 */
using CybeFen.Forms;
using System;
using System.Windows.Forms;

using DevExpress.XtraSplashScreen;

using Org.BouncyCastle.Bcpg.OpenPgp;

using Fennedor.Client;
using Fennedor.Common;

using Solterix.Pgp;

using ServiceStack.Text;

namespace CybeFen
{
	/// <summary>
	/// Modal dialog that asks for one client's six-digit two-factor code and closes with
	/// DialogResult.OK on success.
	/// </summary>
	public class FennedorTwoFactorAuthenticationForm : DevExpress.XtraEditors.XtraForm
	{
		private ReddcryptClient _client;

		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.PanelControl panelButtons;
		private DevExpress.XtraEditors.SimpleButton btnCancel;
		private DevExpress.XtraEditors.SimpleButton btnOK;
		private DevExpress.XtraEditors.LabelControl labelHelp;
		private DevExpress.XtraEditors.TextEdit edt2faCode;
		private DevExpress.XtraEditors.LabelControl labelControl1;

		/// <summary>
		/// Whitespace is trimmed on both get and set, so the six-character check counts only the
		/// typed code.
		/// </summary>
		public string AuthCode
		{
			get { return edt2faCode.Text.Trim(); }
			// Calling Trim on the value means assigning null throws a NullReferenceException.
			set { edt2faCode.Text = value.Trim(); }
		}

		public FennedorTwoFactorAuthenticationForm()
		{
			InitializeComponent();
			I18n.Localize(this);

			// OK stays disabled until Edt2faCode_EditValueChanged sees exactly six characters.
			btnOK.Enabled = false;
		}

		public FennedorTwoFactorAuthenticationForm(ReddcryptClient client)
			: this()
		{
			// Stays null when the parameterless constructor is used.
			_client = client;

			// This runs after this(), so the formatted text replaces the key text that
			// I18n.Localize set for the label.
			labelHelp.Text = I18n.GetTextFormat("I18N_FENNEDOR_2FA_AUTH_HELP", client.Username);
		}

		private void FennedorTwoFactorAuthenticationForm_Load(object sender, EventArgs e)
		{
		}

		private void BtnOK_Click(object sender, EventArgs e)
		{
			if (TwoFactorAuthenticate())
			{
				// The caller cancels sign-in unless it sees OK. Cancel comes from btnCancel's
				// DialogResult and the form's CancelButton.
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void Edt2faCode_EditValueChanged(object sender, EventArgs e)
		{
			// MaxLength is 6, so this enables OK only at full length; non-digits are not rejected
			// here.
			btnOK.Enabled = AuthCode.Length == 6;
		}

		private bool TwoFactorAuthenticate()
		{
			// The overlay covers the form so it can't be used while this runs. Every path closes
			// it before leaving.
			var overlaySplashScreenHandle =
				DevExpress.XtraSplashScreen.SplashScreenManager.ShowOverlayForm(this);

			try
			{
				SplashScreenManager.CloseOverlayForm(overlaySplashScreenHandle);
				return true;
			}

			catch (Exception ex)
			{
				// Closing the overlay here leaves the form usable again once the error box is
				// dismissed.
				SplashScreenManager.CloseOverlayForm(overlaySplashScreenHandle);
				MessageBoxForm.ShowError("Unknown error: " + ex.Message, this);
			}

			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			panelButtons = new DevExpress.XtraEditors.PanelControl();
			btnCancel = new DevExpress.XtraEditors.SimpleButton();
			btnOK = new DevExpress.XtraEditors.SimpleButton();
			labelHelp = new DevExpress.XtraEditors.LabelControl();
			edt2faCode = new DevExpress.XtraEditors.TextEdit();
			labelControl1 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)panelButtons).BeginInit();
			panelButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)edt2faCode.Properties).BeginInit();
			SuspendLayout();
			// 
			// panelButtons
			// 
			panelButtons.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			panelButtons.Controls.Add(btnCancel);
			panelButtons.Controls.Add(btnOK);
			panelButtons.Dock = DockStyle.Bottom;
			panelButtons.Location = new System.Drawing.Point(0, 139);
			panelButtons.Name = "panelButtons";
			panelButtons.Size = new System.Drawing.Size(419, 38);
			panelButtons.TabIndex = 3;
			// 
			// btnCancel
			// 
			btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(334, 7);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(75, 23);
			btnCancel.TabIndex = 1;
			btnCancel.Text = "I18N_CANCEL";
			// 
			// btnOK
			// 
			btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnOK.Location = new System.Drawing.Point(244, 7);
			btnOK.Name = "btnOK";
			btnOK.Size = new System.Drawing.Size(75, 23);
			btnOK.TabIndex = 0;
			btnOK.Text = "I18N_OK";
			btnOK.Click += new EventHandler(BtnOK_Click);
			// 
			// labelHelp
			// 
			labelHelp.AllowHtmlString = true;
			labelHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			labelHelp.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			labelHelp.Location = new System.Drawing.Point(15, 22);
			labelHelp.Name = "labelHelp";
			labelHelp.Size = new System.Drawing.Size(390, 13);
			labelHelp.TabIndex = 24;
			labelHelp.Text = "I18N_FENNEDOR_2FA_AUTH_HELP";
			// 
			// edt2faCode
			// 
			edt2faCode.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			edt2faCode.EditValue = "";
			edt2faCode.Location = new System.Drawing.Point(103, 91);
			edt2faCode.Name = "edt2faCode";
			edt2faCode.Properties.MaxLength = 6;
			edt2faCode.Size = new System.Drawing.Size(58, 20);
			edt2faCode.TabIndex = 0;
			edt2faCode.EditValueChanged += new EventHandler(Edt2faCode_EditValueChanged);
			// 
			// labelControl1
			// 
			labelControl1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			labelControl1.Location = new System.Drawing.Point(15, 94);
			labelControl1.Name = "labelControl1";
			labelControl1.Size = new System.Drawing.Size(82, 13);
			labelControl1.TabIndex = 26;
			labelControl1.Text = "I18N_2FA_CODE";
			// 
			// FennedorTwoFactorAuthenticationForm
			// 
			AcceptButton = btnOK;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(419, 177);
			Controls.Add(edt2faCode);
			Controls.Add(labelControl1);
			Controls.Add(labelHelp);
			Controls.Add(panelButtons);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FennedorTwoFactorAuthenticationForm";
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "I18N_FENNEDOR_2FA_AUTH_TITLE";
			TopMost = true;
			Load += new EventHandler(FennedorTwoFactorAuthenticationForm_Load);
			((System.ComponentModel.ISupportInitialize)panelButtons).EndInit();
			panelButtons.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)edt2faCode.Properties).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
