using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Interop.Outlook;
using CybeFen.Forms;
using CybeFen.ReddcryptDesktop;

namespace CybeFen
{
    public partial class DecryptForm
    {
        /// <summary>
        /// Decrypts the secure mail through the desktop application (starting it after asking
        /// when it does not answer), showing the steps in the progress panel. Returns the
        /// decrypted copy in the original's folder; null when the user declined to start the
        /// application or a step failed (the failure is shown). The original stays for the caller.
        /// </summary>
        public static MailItem ShowDecryptDialog(IWin32Window owner, MailItem mailItem)
        {
            MailItem decryptedMailItem = null;
            var state = DecryptFormState.Unknown;

            using (var form = new DecryptForm())
            {
                void SetState(DecryptFormState newState, string description)
                {
                    state = newState;
                    form.UpdateProgressDescription(description);
                    log.Debug("Decrypt dialog: {State}", state);
                }

                DesktopProgressForm.RunModal(form, owner, async () =>
                {
                    try
                    {
                        SetState(DecryptFormState.Connecting, "I18N_DESKTOP_PROGRESS_CONNECTING");
                        var client = App.Provider.GetRequiredService<IReddcryptDesktopClientFactory>().GetClient();

                        var running = await FennedorDesktopApplication.EnsureRunningAsync(client,
                            () =>
                            {
                                SetState(DecryptFormState.AskStartApplication, "I18N_DESKTOP_START_CONFIRMATION");
                                return MessageBoxForm.Confirm(I18n.GetText("I18N_DESKTOP_START_CONFIRMATION"), form) == DialogResult.Yes;
                            },
                            () => SetState(DecryptFormState.StartingApplication, "I18N_DESKTOP_PROGRESS_STARTING"));

                        if (!running)
                        {
                            SetState(DecryptFormState.Canceled, "I18N_DESKTOP_PROGRESS_CANCELED");
                            return;
                        }

                        SetState(DecryptFormState.Decrypting, "I18N_DERCRYPTION_PROGRESS_DECRYPT");
                        decryptedMailItem = await App.Provider.GetRequiredService<IReddcryptDecryptor>().DecryptMailItemAsync(mailItem);
                    }
                    catch (System.Exception ex)
                    {
                        SetState(DecryptFormState.Error, ex.Message);
                        log.Error(ex, "Error while decrypting: {Message}", ex.Message);
                        MessageBoxForm.ShowError("Error while decrypting: " + ex.Message, form);
                    }
                });
            }

            return decryptedMailItem;
        }
    }
}
