/*
 * Holds the add-in's process-wide state as a lazily created singleton: the loggers, folder paths,
 * device identity and the dependency-injection container. Construction only sets up logging, and
 * Initialize must run next. Initialize applies the Aspose.Email license, creates the
 * application-data folder, loads settings and accounts from it, and builds Provider, so Provider
 * stays null until then. The static GetLogger and GetImage helpers go through Instance. Shutdown
 * asks the registered item events manager to shut down, then closes the logger last, even after an
 * error.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Aspose.Email;
using Microsoft.Extensions.DependencyInjection;
using CybeFen.ReddcryptDesktop;
using CybeFen.Services;
using Serilog;

namespace CybeFen
{
    public sealed class App : Solterix.Outlook.IApp
    {
        private readonly Solterix.Outlook.Logger _logger;
        private readonly ILogger _log;

        public string AppName => "FENNEDOR Outlook Addin";

        /// <summary>
        /// Created on first access to Instance, under singletonLock.
        /// </summary>
        private static App instance = null;
        private static readonly object singletonLock = new object();

        public static App Instance
        {
            get
            {
                // Every read takes the lock, so two threads that both see null can't each build an
                // App and its logger.
                lock (singletonLock)
                {
                    if (instance == null)
                    {
                        instance = new App();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Null until RegisterServices runs inside Initialize. A resolve before that fails; in
        /// Shutdown, that failure lands in its catch.
        /// </summary>
        public static IServiceProvider Provider { get; private set; }

        /// <summary>
        /// Set while a decrypted copy waits for the explorer's selection to move to it.
        /// </summary>
        public bool waitForSelectionChange;

        /// <summary>
        /// A stable id of this machine and user, sent to the service as the device id.
        /// </summary>
        public string GetDeviceId()
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName));
                return new Guid(hash.Take(16).ToArray()).ToString("D");
            }
        }

        public string GetDeviceName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Read from the assembly file on each access; any failure, such as an assembly with no
        /// file location, gives "unknown".
        /// </summary>
        public string Version => GetVersion();

        private static string GetVersion()
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch
            {
                return "unknown";
            }
        }

        public string AssemblyPath
        {
            get
            {
                // CodeBase is a file URI, so its path is unescaped before the folder is taken; for
                // example, %20 becomes a space.
                var install = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(install.Path));
            }
        }

        /// <summary>
        /// Roaming application-data folder plus AppName, so changing AppName moves where settings
        /// and accounts are kept.
        /// </summary>
        public string AppDataPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            AppName
        );

        private App()
        {
            // The logger is built before anything else, so even construction can log.
            _logger = new Solterix.Outlook.Logger(this);
            _log = _logger.GetLogger<App>();
            _log.Debug("Application created...");
        }

        public void Initialize()
        {
            _log.Debug("=> Begin initialize application");

            // Order matters: the license is set before any Aspose.Email use, the folder exists
            // before settings and accounts load, and services are registered last.
            InitalizeLicenses();

            InitializeSettings();

            RegisterServices();

            _log.Debug("<= End initialize application");
        }

        private void InitalizeLicenses()
        {
            _log.Debug("Initialize licenses ...");

            var license = new License();
            license.SetLicense("Aspose.Email.lic");
        }

        private void InitializeSettings()
        {
            _log.Debug("Initialize settings ...");

            // CreateDirectory does nothing when the folder already exists, so it runs unchanged on
            // every start.
            Directory.CreateDirectory(AppDataPath);
            Settings.Initialize(Path.Combine(AppDataPath, "settings.json"));
            FennedorAccountManager.Instance.Initialize(Path.Combine(AppDataPath, "accounts.json"));
        }

        private void RegisterServices()
        {
            _log.Debug("Register services ...");

            var serviceCollection = new ServiceCollection();
            // The synchronization service is the single instance built here. The client factory
            // and events manager are built on their first resolve and then reused. The encryptor
            // and decryptor are new on each resolve.
            serviceCollection.AddSingleton<ISynchronizationService>(new SynchronizationService());
            serviceCollection.AddSingleton<IReddcryptDesktopClientFactory, FennedorDesktopClientFactory>();
            serviceCollection.AddTransient<IReddcryptEncryptor, FennedorEncryptor>();
            serviceCollection.AddTransient<IReddcryptDecryptor, FennedorDecryptor>();
            serviceCollection.AddSingleton<IOutlookItemEventsManager, OutlookItemEventsManager>();
            Provider = serviceCollection.BuildServiceProvider();
        }

        public static ILogger GetLogger(Type source)
        {
            // Goes through Instance, so a first call also creates the App.
            return Instance._logger.GetLogger(source);
        }

        public static ILogger GetLogger<T>()
        {
            return Instance._logger.GetLogger<T>();
        }

        public static Image GetImage(string name)
        {
            var asm = typeof(App).Assembly;
            // For example, name "Lock" gives the resource "CybeFen.Images.Lock.png".
            var path = typeof(App).Namespace + ".Images." + name + ".png";

            // The stream stays open: the image reads from it for as long as it lives.
            var imgstrm = asm.GetManifestResourceStream(path);
            return Image.FromStream(imgstrm);
        }

        public void Shutdown()
        {
            try
            {
                _log.Debug("=> Begin shutdown");

                // If nothing resolved the events manager earlier, this resolve builds a fresh one
                // just to shut it down.
                Provider.GetRequiredService<IOutlookItemEventsManager>().Shutdown();
                
                _log.Debug("<= End shutdown");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Unhandled exception on shutdown");
            }
            finally
            {
                // Runs in finally and after the error log above, so a failed shutdown is still
                // written before logging closes.
                _logger.Shutdown();
            }
        }
    }
}
