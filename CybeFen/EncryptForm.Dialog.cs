using System;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Interop.Outlook;
using CybeFen.Forms;
using CybeFen.ReddcryptDesktop;

namespace CybeFen
{
    public partial class EncryptForm
    {
        /// <summary>
        /// Encrypts the item through the desktop application (starting it after asking when it
        /// does not answer) and shows the steps meanwhile. True when the item is now the transport
        /// mail; false when the user declined to start the application or a step failed (the
        /// failure is shown).
        /// </summary>
        public static bool ShowEncryptDialog(IWin32Window owner, MailItem mailItem)
        {
            var encrypted = false;
            var state = EncryptFormState.Unknown;

            using (var form = new DesktopProgressForm("I18N_ENCRYPTION_PROGRESS_TITLE"))
            {
                void SetState(EncryptFormState newState, string description)
                {
                    state = newState;
                    form.Description = description;
                    log.Debug("Encrypt dialog: {State}", state);
                }

                DesktopProgressForm.RunModal(form, owner, async () =>
                {
                    try
                    {
                        SetState(EncryptFormState.Connecting, "I18N_DESKTOP_PROGRESS_CONNECTING");
                        var client = App.Provider.GetRequiredService<IReddcryptDesktopClientFactory>().GetClient();

                        var running = await FennedorDesktopApplication.EnsureRunningAsync(client,
                            () =>
                            {
                                SetState(EncryptFormState.AskStartApplication, "I18N_DESKTOP_START_CONFIRMATION");
                                return MessageBoxForm.Confirm(I18n.GetText("I18N_DESKTOP_START_CONFIRMATION"), form) == DialogResult.Yes;
                            },
                            () => SetState(EncryptFormState.StartingApplication, "I18N_DESKTOP_PROGRESS_STARTING"));

                        if (!running)
                        {
                            SetState(EncryptFormState.Canceled, "I18N_DESKTOP_PROGRESS_CANCELED");
                            return;
                        }

                        SetState(EncryptFormState.Encrypting, "I18N_ENCRYPTION_PROGRESS_ENCRYPT");
                        await App.Provider.GetRequiredService<IReddcryptEncryptor>().EncryptMailItemAsync(mailItem);
                        encrypted = true;
                    }
                    catch (System.Exception ex)
                    {
                        SetState(EncryptFormState.Error, ex.Message);
                        log.Error(ex, "Error while encrypting: {Message}", ex.Message);
                        MessageBoxForm.ShowError("Error while encrypting: " + ex.Message, form);
                    }
                });
            }

            return encrypted;
        }
    }
}
