using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CybeFen.Forms;
using CybeFen.Utils;
using Solterix.Outlook;
using Serilog;

namespace CybeFen.ReddcryptDesktop
{
    /// <summary>
    /// The desktop application as a program on this machine: whether it is installed, installing
    /// it, and starting it when its API does not answer.
    /// </summary>
    public static class FennedorDesktopApplication
    {
        private static readonly ILogger _log = App.GetLogger(typeof(FennedorDesktopApplication));

        /// <summary>How long a started application may take until its API answers Ready.</summary>
        public static TimeSpan StartTimeout { get; set; } = TimeSpan.FromSeconds(60);

        public static bool IsInstalled()
        {
            return File.Exists(Settings.Instance.DesktopApplicationPath);
        }

        /// <summary>
        /// Asks whether to install now; on yes downloads the installer from the settings' address,
        /// runs it and tells the outcome. Returns at once after a no; the download and install run
        /// on the UI thread's message loop.
        /// </summary>
        public static async void AskForInstallNow()
        {
            var owner = Win32Window.ActiveWindow();

            if (MessageBoxForm.Confirm(I18n.GetText("I18N_DESKTOP_INSTALL_CONFIRMATION"), owner) != DialogResult.Yes)
                return;

            var state = InstallReddcryptDesktopFormState.Unknown;

            using (var form = new DesktopProgressForm("I18N_DESKTOP_INSTALL_TITLE"))
            {
                void SetState(InstallReddcryptDesktopFormState newState, string description)
                {
                    state = newState;
                    form.Description = description;
                    _log.Debug("Install desktop application: {State}", state);
                }

                try
                {
                    form.Show(owner);

                    SetState(InstallReddcryptDesktopFormState.Downloading, "I18N_DESKTOP_INSTALL_DOWNLOADING");
                    var installerUri = new Uri(Settings.Instance.DesktopInstallerUrl);
                    var installerFile = Path.Combine(TempFileManager.GetTempPath(), Path.GetFileName(installerUri.LocalPath));
                    using (var webClient = new WebClient())
                        await webClient.DownloadFileTaskAsync(installerUri, installerFile);

                    SetState(InstallReddcryptDesktopFormState.Installing, "I18N_DESKTOP_INSTALL_INSTALLING");
                    using (var process = Process.Start(new ProcessStartInfo(installerFile) { UseShellExecute = false }))
                        await Task.Run(() => process.WaitForExit());
                    TempFileManager.LazyDeleteTempFile(installerFile);

                    if (!IsInstalled())
                        throw new Exception(I18n.GetText("I18N_DESKTOP_INSTALL_NOT_INSTALLED"));

                    SetState(InstallReddcryptDesktopFormState.Success, "I18N_DESKTOP_INSTALL_SUCCESS");
                    form.Hide();
                    MessageBoxForm.ShowInformation(I18n.GetText("I18N_DESKTOP_INSTALL_SUCCESS"), owner);
                }
                catch (Exception ex)
                {
                    SetState(InstallReddcryptDesktopFormState.Error, ex.Message);
                    _log.Error(ex, "Error while installing the desktop application. {Message}", ex.Message);
                    form.Hide();
                    MessageBoxForm.ShowError(I18n.GetText("I18N_DESKTOP_INSTALL_ERROR") + " " + ex.Message, owner);
                }
            }
        }

        /// <summary>
        /// Returns true once the application's API answers Ready. When it does not answer,
        /// askStart decides whether to start it (false: nothing is started and false returned);
        /// starting is told before the program is started or, when it is starting already, before
        /// waiting for it. Throws TimeoutException when it is not Ready within StartTimeout.
        /// </summary>
        public static async Task<bool> EnsureRunningAsync(ReddcryptDesktopApiClient client, Func<bool> askStart, Action starting, CancellationToken token = default)
        {
            var state = await client.GetServiceStateAsync(token);

            if (state == ServiceState.Ready)
                return true;

            if (state != ServiceState.Starting)
            {
                if (!askStart())
                    return false;

                starting();
                Start();
            }
            else
            {
                starting();
            }

            var stopwatch = Stopwatch.StartNew();

            while (state != ServiceState.Ready)
            {
                if (stopwatch.Elapsed > StartTimeout)
                    throw new TimeoutException(I18n.GetText("I18N_DESKTOP_START_TIMEOUT"));

                await Task.Delay(250, token);
                state = await client.GetServiceStateAsync(token);
            }

            return true;
        }

        private static void Start()
        {
            var path = Settings.Instance.DesktopApplicationPath;
            _log.Information("Start desktop application {Path}", path);

            // Not through the shell, so the program starts the same way on every system (Mono
            // runs a managed program itself).
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(path) })?.Dispose();
        }
    }
}
