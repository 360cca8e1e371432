/*
 * Wraps DevExpress dialogs so callers get confirmation, information, warning and error boxes from
 * one static entry point. Each method runs its text and a fixed caption key through I18n.Localize
 * before showing anything. Confirm places a ConfirmationControl inside an XtraDialog with Yes and
 * No buttons, then reads the control's checkbox back after the modal call returns.
 */
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace CybeFen
{
    public class AlvarioMessageBox
    {
        /// <summary>
        /// Shorthand for callers that don't need the checkbox: the out value is discarded, and the
        /// checkbox stays hidden because showDontAskMeAgain keeps its false default.
        /// </summary>
        public static DialogResult Confirm(string text, bool defaultYes, IWin32Window parentForm = null)
        {
            return Confirm(text, defaultYes, out _, parentForm);
        }

        public static DialogResult Confirm(string text, bool defaultYes, out bool dontAskMeAgainValue, IWin32Window parentForm = null,
            bool showDontAskMeAgain = false, string dontAskMeAgainText = "I18N_DONT_ASK_AGAIN")
        {
            text = I18n.Localize(text);
            dontAskMeAgainText = I18n.Localize(dontAskMeAgainText);

            var confirmationControl = new ConfirmationControl
            {
                MessageText = text,
                ShowCheckbox = showDontAskMeAgain,
                CheckboxText = dontAskMeAgainText
            };

            // DefaultButtonIndex indexes into Buttons, so 0 selects Yes and 1 selects No;
            // reordering the Buttons array would flip what defaultYes means.
            var args = new XtraDialogArgs(null, null, null, null, null, 0, DefaultBoolean.Default, 0)
            {
                Owner = parentForm,
                Content = confirmationControl,
                Buttons = new[] { DialogResult.Yes, DialogResult.No },
                DefaultButtonIndex = defaultYes ? 0 : 1,
                Caption = I18n.Localize("I18N_CONFIRMATION")
            };

            var result = XtraDialog.Show(args);
            // Read after Show returns, so it holds the box's state when the user closed the
            // dialog; it is assigned even when the checkbox was hidden.
            dontAskMeAgainValue = confirmationControl.IsChecked;

            return result;
        }

        /// <summary>
        /// The owner overload of XtraMessageBox.Show is used only when a parent is given; the
        /// warning and error methods follow the same pattern with their own caption key and icon.
        /// </summary>
        public static void ShowInformation(string text, IWin32Window parentForm = null)
        {
            var caption = I18n.Localize("I18N_INFORMATION");
            text = I18n.Localize(text);

            if (parentForm != null)
                XtraMessageBox.Show(parentForm, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                XtraMessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowWarning(string text, IWin32Window parentForm = null)
        {
            var caption = I18n.Localize("I18N_WARNING");
            text = I18n.Localize(text);

            if (parentForm != null)
                XtraMessageBox.Show(parentForm, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                XtraMessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowError(string text, IWin32Window parentForm = null)
        {
            var caption = I18n.Localize("I18N_ERROR");
            text = I18n.Localize(text);

            if (parentForm != null)
                XtraMessageBox.Show(parentForm, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                XtraMessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
