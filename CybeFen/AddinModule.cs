/*
 * Connects Outlook to mail encryption and decryption through Add-in Express ribbon controls and
 * Outlook application events. On AddinInitialize it builds the service provider, resolves the
 * synchronization service and the item events manager, creates a category, applies any forced
 * language and then localizes the controls, in that order. Inspector and inline-response events
 * attach mail items to the events manager and copy each item's encrypt flag onto the toggle
 * buttons. Clicking a toggle writes the flag back. ItemSend either detaches a managed item or
 * cancels the send and resends an unmanaged one from Drafts. The decrypt buttons all go through
 * DecryptMailItem, and deferred follow-up work runs through the synchronization service.
 */
using Microsoft.Extensions.DependencyInjection;
using Solterix.Outlook;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;
using CybeFen.Forms;
using CybeFen.ReddcryptDesktop;
using CybeFen.Services;
using CybeFen.Utils;
using Serilog;
using Exception = System.Exception;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CybeFen
{
    /// <summary>
    ///   SOLTERIX COM-Add-In
    /// </summary>
    [Guid("87870506-2AAD-4E80-94A9-FEC854CBAB72"),
     ProgId("CybeFen.AddinModule")]
    public class AddinModule : ADXAddinModule
    {
        #region Private Constants & Fields
        /// <summary>
        /// Casts HostApplication on every read, so it yields null whenever the host object is not
        /// an Outlook _Application.
        /// </summary>
        private Outlook._Application _outlookApp => HostApplication as Outlook._Application;
        /// <summary>
        /// Field initializers run before the constructor body, so the logger already exists when
        /// the constructor writes its first entry.
        /// </summary>
        private readonly global::Serilog.ILogger _log = App.GetLogger<AddinModule>();
        /// <summary>
        /// Both services are resolved in AddinInitialize and stay null until then. Every handler
        /// that uses them depends on initialization having run first.
        /// </summary>
        private ISynchronizationService _synchronizationService;
        private IOutlookItemEventsManager _outlookItemEventsManager;

        /// <summary>
        /// Hides the base static of the same name and returns null when the current module is not
        /// of this type.
        /// </summary>
        public static new AddinModule CurrentInstance => ADXAddinModule.CurrentInstance as AddinModule;

        public Outlook._Application OutlookApp => _outlookApp;
        #endregion

        #region Constructors
        /// <summary>
        ///   Initializes a new instance of the <see cref="AddinModule" /> class.
        /// </summary>
        public AddinModule()
        {
            _log.Information("Create AddinModule ...");
            // A failure in InitializeComponent is logged and not rethrown, so the COM object is
            // still constructed, but the designer fields may be left unassigned.
            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                InitializeComponent();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while create AddinModule: {Message}", ex.Message);
            }
        }

        /// <summary>
        /// Creates the component container lazily, so callers get the same instance that
        /// InitializeComponent fills when it has already run.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();

            return (components);
        }

        #endregion

        #region Register / UnRegister Server
        /// <summary>
        /// registers the dll function for Com.
        /// </summary>
        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            // Runs during COM registration of the assembly and hands the type to the Add-in
            // Express registration logic. With RegisterForAllUsers set in InitializeComponent,
            // that logic registers the add-in machine-wide.
            ADXRegister(t);
        }

        /// <summary>
        /// Unregister the DLL function for com.
        /// </summary>
        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            // Counterpart of AddinRegister, run during COM unregistration.
            ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }
        #endregion

        #region Add-in Express automatic code

        #region Event handlers
        /// <summary>
        /// After startup, checks whether the desktop application is installed and, if not, asks the
        /// user to install it. Startup continues either way.
        /// </summary>
        void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            _log.Debug("=> Begin AddinStartupComplete");
            if (!FennedorDesktopApplication.IsInstalled())
            {
                FennedorDesktopApplication.AskForInstallNow();
            }
            _log.Debug("<= End AddinStartupComplete");
        }

        /// <summary>
        /// Ordering matters here. SetupControls reads I18n, so SetLanguage must run first. The
        /// categories need the Outlook session. Every later handler needs the services resolved in
        /// step 1.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            _log.Information($@"Outlook Version {OutlookVersionHelper.GetHostVersion()} (Outlook {OutlookVersionHelper.GetOutlookVersion()})");
            _log.Debug("=> Begin AddinInitialize");
            
            // These three global handlers only log. They neither mark the exception handled nor
            // observe it, so the runtime's default behaviour for each source still applies.
            System.Windows.Forms.Application.ThreadException += AppDomain_OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomin_OnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_OnUnobservedTaskException;

            // 1) Initilaize Service-Provider
            App.Instance.Initialize();
            // GetRequiredService throws InvalidOperationException when the service is not
            // registered, and this method has no catch of its own.
            _synchronizationService = App.Provider.GetRequiredService<ISynchronizationService>();
            _outlookItemEventsManager = App.Provider.GetRequiredService<IOutlookItemEventsManager>();

            // 2) Create Outlook Cattegories
            InitilizeOutlookCategories();

            // 3) Set forced language if set
            SetLanguage();

            // 4) Finallay setup controls and localize
            SetupControls();

            _log.Debug("=> End AddinInitialize");
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            _log.Debug("=> Begin AddinBeginShutdown ...");
            // Shuts down the App singleton when the add-in begins to unload. The Quit handler may
            // also trigger this, depending on OutlookShutdownBehavior.
            App.Instance.Shutdown();
        }

        private void AddinModule_OnError(ADXErrorEventArgs e)
        {
            // Logs the inner exception when there is one, because the error Add-in Express reports
            // often wraps the real cause.
            var exception = e.ADXError.InnerException ?? e.ADXError;
            _log.Error(exception, "Unhandled exception: {Message}", exception.Message);

            e.Handled = true; // Suppress any add-in express error message box
        }

        void CurrentDomin_OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object. A non-Exception payload is wrapped in a new
            // Exception carrying its ToString text, or "Unknown Exception" when the payload is
            // null.
            var exception = e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString() ?? "Unknown Exception");
            _log.Error(exception, "UnhandledException: {Message}", exception.Message);
        }

        void AppDomain_OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            var exception = e.Exception;
            _log.Error(exception, "ThreadException {Message}", exception.Message);
        }

        void TaskScheduler_OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var exception = e.Exception;
            _log.Error(exception, "UnobservedTaskException {Message}", exception.Message);
        }


        #endregion
        #endregion

        #region Create an outlook category
        /// <summary>
        /// Creates the "FENNEDOR Mail" category once per profile. The name is matched with ordinal,
        /// case-sensitive equality, so a category that differs only in case gets a second category
        /// added. Outlook collections are 1-based, so the index runs from 1 to Count. An empty
        /// collection goes straight to Add.
        /// </summary>
        private void InitilizeOutlookCategories()
        {
            // The Categories collection is a COM object, and the finally block releases it
            // together with whatever category is still held.
            var categories = _outlookApp.Session.Categories;
            Category category = null;

            try
            {
                for (int index = 1; index <= categories.Count; index++)
                {
                    // A non-matching category is released inside the loop. A matching one is kept
                    // in the variable and released by the finally block when the early return
                    // runs.
                    category = categories[index];
                    if (category != null && category.Name == "FENNEDOR Mail")
                    {
                        return;
                    }
                    if (category != null)
                        Marshal.ReleaseComObject(category);
                }

                // The new category is stored in the same variable so the finally block releases it
                // as well. Type.Missing leaves the optional shortcut key unset.
                category = categories.Add("FENNEDOR Mail", OlCategoryColor.olCategoryColorDarkRed, Type.Missing);
            }
            finally
            {
                if (category != null)
                    Marshal.ReleaseComObject(category);
                if (categories != null)
                    Marshal.ReleaseComObject(categories);
            }
            
        }
        #endregion

        #region SetLanguage

        /// <summary>
        /// An empty or null Language setting leaves I18n at its default language.
        /// </summary>
        private void SetLanguage()
        {
            if (!string.IsNullOrEmpty(Settings.Instance.Language))
            {
                _log.Information("Force language: " + Settings.Instance.Language);
                I18n.SetLanguage(Settings.Instance.Language);
            }
        }

        #endregion SetLanguage

        #region SetupControls
        /// <summary>
        /// Replaces the designer captions with localized text and swaps images through
        /// App.GetImage. Both encrypt toggles start with the decrypt_32 image; inspector and
        /// inline-response activation later switch them to encrypt_32 when an item is flagged for
        /// encryption.
        /// </summary>
        private void SetupControls()
        {
            _log.Debug("SetupControls ...");

            adxRibbonFennedorMenu.ScreenTip = "CybeFen";
            adxRibbonFennedorMenu.SuperTip = "Version: " + App.Instance.Version;
            adxRibbonFennedorMenu.Glyph = App.GetImage("fennedor_32");

            adxRibbonMenuButtonSettings.Caption = I18n.Localize("I18N_SETTINGS");
            adxRibbonMenuButtonSettings.Glyph = App.GetImage("settings_16");

            adxRibbonMenuButtonDecrypt.Caption = I18n.Localize("I18N_DECRYPT");
            adxRibbonMenuButtonDecrypt.Glyph = App.GetImage("decrypt_16");

            adxContextMenuButtonDecrypt.Caption = I18n.Localize("I18N_DECRYPT");
            adxContextMenuButtonDecrypt.Glyph = App.GetImage("decrypt_16");

            adxRibbonButtonSecureMailDecryption.Caption = I18n.Localize("I18N_DECRYPT");
            adxRibbonButtonSecureMailDecryption.Glyph = App.GetImage("decrypt_32");

            adxRibbonButtonSecureMailEncryption.Caption = I18n.Localize("I18N_ENCRYPT");
            adxRibbonButtonSecureMailEncryption.Glyph = App.GetImage("decrypt_32");

            adxRibbonButtonSecureMailEncryptInline.Caption = I18n.Localize("I18N_ENCRYPT");
            adxRibbonButtonSecureMailEncryptInline.Glyph = App.GetImage("decrypt_32");

            _log.Debug("SetupControls done.");
        }
        #endregion

        #region ADXRibbonMenu Button OnClick (Context Menu Settings)
        /// <summary>
        /// Opens the settings form modally. The using block disposes it after it closes, whatever
        /// the result. Any failure is logged and shown to the user.
        /// </summary>
        private void adxRibbonMenuButtonSettings_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                _log.Debug("=> Begin handle settings button");

                using (var settingsForm = new SettingsForm())
                {
                    settingsForm.ShowDialog();
                }
                
                _log.Debug("<= End handle settings button");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling settings button. {Message}", ex.Message);
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
        }
        #endregion

        #region ADXRibbonButton Button OnClick (Mail Composer SecureMail)
        /// <summary>
        /// Ribbon context for a compose window is its Inspector. Any other context, or an item the
        /// events manager does not track, raises an exception that the catch block turns into an
        /// error dialog.
        /// </summary>
        private void adxRibbonButtonSecureMailEncryption_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            
            try
            {
                _log.Debug("=> Begin handle inspector button SecureMailEncryption");

                if (!(control.Context is Outlook.Inspector inspector)) throw new Exception("Unable to get the context of adxRibbonButtonSecureMailEncryption");
                
                var mailItem = inspector.GetMailItem();
                if (!_outlookItemEventsManager.IsAttached(mailItem)) throw new Exception("The message is not attached to the items manager");


                // The new flag value is read from the button's Pressed property. The glyph is
                // switched to match, so a pressed toggle shows encrypt_32 and a released one
                // decrypt_32.
                bool buttonPressed = adxRibbonButtonSecureMailEncryption.Pressed;

                mailItem.SetShouldEncryptFlag(buttonPressed);
                adxRibbonButtonSecureMailEncryption.Glyph = buttonPressed ? App.GetImage("encrypt_32") : App.GetImage("decrypt_32");

                _log.Debug("<= End handle inspector button SecureMailEncryption");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling inspector button SecureMailEncryption. {Message}", ex.Message);
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
        }
        #endregion

        #region ADXRibbonButton Button OnClick (Compose Inline Response SecureMail)
        /// <summary>
        /// Same flow as the inspector toggle, but for a reply composed inline in the Explorer
        /// reading pane, where the ribbon context is the Explorer.
        /// </summary>
        private void adxRibbonButtonSecureMailEncryptInline_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                _log.Debug("=> Begin handle explorer button SecureMailEncryptInline");

                if (!(control.Context is Outlook.Explorer explorer)) throw new Exception("Unable to get the context of adxRibbonButtonSecureMailEncryptInline");

                // ComWrapper releases the selected mail item when the using block ends, including
                // on the early return below.
                using (ComWrapper.New(explorer.GetSelectedMailItem(), out Outlook.MailItem selectedMailItem))
                {
                    if (selectedMailItem == null)
                    {
                        MessageBoxForm.ShowError("No mail item selected.", OutlookWindowHelper.ActiveWindow);
                        return;
                    }

                    if (!_outlookItemEventsManager.IsAttached(selectedMailItem)) throw new Exception("The message is not attached to the items manager");


                    bool buttonPressed = adxRibbonButtonSecureMailEncryptInline.Pressed;

                    selectedMailItem.SetShouldEncryptFlag(buttonPressed);
                    adxRibbonButtonSecureMailEncryptInline.Glyph = buttonPressed ? App.GetImage("encrypt_32") : App.GetImage("decrypt_32");
                }
                
                _log.Debug("<= End handle explorer button SecureMailEncryptInline");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling explorer button SecureMailEncryptInline. {Message}", ex.Message);
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
        }
        #endregion

        #region ADXRibbonButton Button OnClick (Decrypt SecureMail Inspector)
        /// <summary>
        /// Decrypts the message open in a read Inspector. DecryptMailItem returns null after it has
        /// already told the user why, or when the dialog gives no result.
        /// </summary>
        private void adxRibbonButtonSecureMailDecryption_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                _log.Debug("=> Begin handle inspector button SecureMailDecryption");

                if (!(control.Context is Outlook.Inspector inspector)) throw new Exception("Unable to get the context of adxRibbonButtonSecureMailDecryption");

                var mailItem = inspector.GetMailItem();
                var decryptedMailItem = DecryptMailItem(mailItem);
                // If the mail is encrypted, we disable the button to decrypt explicitly
                adxRibbonButtonSecureMailDecryption.Enabled = decryptedMailItem == null;

                if (decryptedMailItem == null)
                {
                    return;
                }
                    
                // If decryption was successful we show and delete the current mail
                decryptedMailItem.Display(false);
                mailItem.Delete();

                // Selection is deferred through the synchronization service, because the explorer
                // is not ready for it while this handler is still running.
                TryToSelectMailItemInActiveExplorere(decryptedMailItem);

                _log.Debug("=> End handle inspector button SecureMailDecryption");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling inspector button SecureMailDecryption. {Message}", ex.Message);
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
        }
        #endregion

        #region ADXRibbonMenu Button OnClick (Decrypt SecureMail Explorer)
        /// <summary>
        /// Ribbon menu variant: takes the Explorer from the ribbon context and wraps its Selection
        /// so the COM object is released once decryption finishes.
        /// </summary>
        private void adxRibbonMenuButtonDecrypt_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                _log.Debug("=> Begin handle explorer menu item 'Decrypt'");
                if (!(control.Context is Outlook.Explorer explorer)) throw new Exception("Unable to get the context of adxRibbonMenuButtonDecrypt");

                using (ComWrapper.New(explorer.Selection, out Outlook.Selection selection))
                {
                    DecryptFirstMailItemInSelection(selection);
                }

                _log.Debug("<= End handle explorer menu item 'Decrypt'");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling explorer menu item 'Decrypt'. {Message}", ex.Message);
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
        }
        #endregion

        #region ADXRibbonButton Button OnClick (Decrypt SecureMail Explorer Context Menu)
        /// <summary>
        /// Context-menu variant: the ribbon context is already the Selection. It is used directly
        /// and is not wrapped or released here.
        /// </summary>
        private void adxContextRibbonMenuButtonDecrypt_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                _log.Debug("=> Begin handle explorer context menu item 'Decrypt'");

                if (!(control.Context is Outlook.Selection selection)) throw new Exception("Unable to get the context of adxContextRibbonMenuButtonDecrypt");

                DecryptFirstMailItemInSelection(selection);


                _log.Debug("<= End handle explorer context menu item 'Decrypt'");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling explorer context menu item 'Decrypt'. {Message}", ex.Message);
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
        }
        #endregion

        #region ADXRibbonButton Mail Composer Button PropertyChanging (Show disabled, when no draf)
        /// <summary>
        /// Decides whether the compose toggle is enabled. Any Inspector that holds a mail item
        /// enables it. A draft the events manager does not yet track is attached here, so later
        /// clicks and ItemSend find it managed.
        /// </summary>
        private void adxRibbonButtonSecureMailEncryption_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            // Check if the property type is PropertyType. In this example 
            // e.PropertyType is 3 (PropertyEnabled). If it is, then proceed with the code.
            if (e.PropertyType != ADXRibbonControlPropertyType.PropertyEnabled) return;

            try
            {
                _log.Debug("=> Begin property 'Enabled' changing for adxRibbonButtonSecureMailEncryption");

                if (e.Context is Microsoft.Office.Interop.Outlook.Inspector inspector)
                {
                    var mailItem = inspector.GetMailItem();
                    if (mailItem != null)
                    {
                        if (mailItem.IsDraft() && !_outlookItemEventsManager.IsAttached(mailItem))
                        {
                            _log.Warning("Mail item is not attached to an OutlookMailItemEventsHandler, yet.");
                            _outlookItemEventsManager.AttachMailItem(mailItem);
                        }

                        // This return skips the closing debug line, so the log shows no matching
                        // end entry for the enabled case.
                        e.Value = true;
                        return;
                    }
                    else
                    {
                        e.Value = false;
                    }
                }
                else
                {
                    _log.Warning("Unable to get the context of adxRibbonButtonSecureMailEncryption");
                    e.Value = false;
                }

                _log.Debug("<= End property 'Enabled' changing for adxRibbonButtonSecureMailEncryption");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling property 'Enabled' changing for adxRibbonButtonSecureMailEncryption. {Message}", ex.Message);
            }
        }
        #endregion

        #region ADXRibbonButton Explorer Button PropertyChanging (Show shown, when a secure mail is selected)
        /// <summary>
        /// Enables the explorer menu Decrypt button only when the selected mail item is a secure
        /// mail. A missing selection or a non-secure item gives false.
        /// </summary>
        private void adxRibbonMenuButtonDecrypt_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            // Check if the property type is PropertyType. In this example 
            // e.PropertyType is 3 (PropertyEnabled). If it is, then proceed with the code.
            if (e.PropertyType != ADXRibbonControlPropertyType.PropertyEnabled) return;

            try
            {
                _log.Debug("<= Begin property 'Enabled' changing for adxRibbonMenuButtonDecrypt");

                if (e.Context is Outlook.Explorer explorer)
                {
                    using (ComWrapper.New(explorer.GetSelectedMailItem(), out Outlook.MailItem selectedMailItem))
                    {
                        // The wrapper releases the selected item after the check. When it is null,
                        // the && short-circuit skips IsSecureMail.
                        e.Value = selectedMailItem != null && selectedMailItem.IsSecureMail();
                    }
                }
                else
                {
                    _log.Warning("Unable to get the context of adxRibbonMenuButtonDecrypt");
                    e.Value = false;
                }

                _log.Debug("<= End property 'Enabled' changing for adxRibbonMenuButtonDecrypt");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling property 'Enabled' changing for adxRibbonMenuButtonDecrypt. {Message}", ex.Message);
            }
        }
        #endregion

        #region ADXRibbonButton Explorer Context Menu Button PropertyChanging (Show shown, when a secure mail is selected)
        /// <summary>
        /// Same rule as the explorer menu button, applied to the Selection that the mail-item
        /// context menu receives.
        /// </summary>
        private void adxContextMenuButtonDecrypt_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            // Check if the property type is PropertyType. In this example 
            // e.PropertyType is 3 (PropertyEnabled). If it is, then proceed with the code.
            if (e.PropertyType != ADXRibbonControlPropertyType.PropertyEnabled) return;

            try
            {
                _log.Debug("<= Begin property 'Enabled' changing for adxContextMenuButtonDecrypt");

                if (e.Context is Outlook.Selection selection)
                {
                    using (ComWrapper.New(selection.GetFirstSelectedMailItem(), out Outlook.MailItem selectedMailItem))
                    {
                        e.Value = selectedMailItem != null && selectedMailItem.IsSecureMail();
                    }
                }
                else
                {
                    _log.Warning("Unable to get the context of adxContextMenuButtonDecrypt");
                    e.Value = false;
                }

                _log.Debug("<= End property 'Enabled' changing for adxContextMenuButtonDecrypt");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while handling property 'Enabled' changing for adxContextMenuButtonDecrypt. {Message}", ex.Message);
            }
        }
        #endregion

        #region OutlookAppEvents (ItemSend Event)

        /// <summary>
        /// Decides whether a mail leaves as is. An item the events manager tracks is detached and
        /// sent normally. An untracked item prompts the user, and if the user wants encryption the
        /// send is cancelled and rerouted through Drafts. Items that are not MailItem pass straight
        /// through.
        /// </summary>
        private void adxOutlookAppEvents_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            try
            {
                _log.Debug("=> Begin ItemSend event ...");
                var mailItem = e.Item as Outlook.MailItem;

                if (mailItem != null)
                {
                    if (!_outlookItemEventsManager.IsAttached(mailItem))
                    {
                        _log.Warning("The mail item is not attached to an OutlookItemEventsHandler!");

                        var owner = Win32Window.ActiveWindow();
                        // When the user declines encryption, control falls through and the
                        // untracked mail is sent unchanged.
                        if (SendToInformationForm.ShouldMessageBeEncrypted(owner))
                        {
                            // The reroute is only scheduled here. Cancelling the send has to come
                            // first so Outlook keeps the item, which the deferred code can then
                            // close and resend.
                            ReopenUnmanagedMailItem(mailItem);

                            e.Cancel = true;
                            _log.Information("Processing ItemSend event canceled");
                            return;
                        }
                    }
                    else
                    {
                        // Detaching before the send completes stops the manager from tracking an
                        // item that is about to leave the Outbox flow.
                        _outlookItemEventsManager.DetachMailItem(mailItem);
                    }
                }

                _log.Debug("<= End ItemSend event ...");
            }
            catch (Exception ex)
            {
                // Any exception also cancels the send, so a failure in this handler never lets the
                // mail go out unprocessed.
                e.Cancel = true;
                _log.Error(ex, "Error while ItemSend event. {Message}", ex.Message);
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }    
        }

        #region Outlook (Alt-F4 when replying messages) hack
        /// <summary>
        /// Saves the item with an id and the encrypt flag set, then, in deferred work, closes the
        /// active inspector with a save and reopens the saved copy from Drafts to send it again.
        /// The second send comes from an item opened fresh, which InspectorActivate attaches to the
        /// events manager.
        /// </summary>
        private void ReopenUnmanagedMailItem(Outlook.MailItem mailItem)
        {
            var fennedorId = SaveMailItemInDraftFolder(mailItem);

            _synchronizationService.RunAsync(async () =>
            {
                try
                {
                    _log.Debug("Re-open unmanaged mail item");

                    // The short delay lets Outlook finish processing the cancelled send before the
                    // inspector is touched.
                    await Task.Delay(100);
                    var retryCount = 10;

                    // Only exceptions use up retries: at most 10 attempts, 100 ms apart. When no
                    // inspector is active the loop stops at once after a warning, without
                    // retrying.
                    while (retryCount > 0)
                    {
                        try
                        {
                            var inspector = _outlookApp.ActiveInspector();
                            if (inspector != null)
                            {
                                inspector.Close(OlInspectorClose.olSave);

                                break;
                            }

                            _log.Warning("Unable to get an inspector for the current mail item");
                            break;
                        }
                        catch (Exception ex)
                        {
                            retryCount--;
                            _log.Error(ex, "Error while closing inspector. Retry in 100 ms ...");
                            await Task.Delay(100);
                        }
                    }
                    

                    await Task.Delay(100);
                    _log.Debug("Re-open the mail from drafts ...");

                    // The lookup is repeated with Display and Send until the draft is found, up to 10 failures.
                    var draftMailItem = GetMailItemInDraftFolder(fennedorId);
                    // Each failure costs one retry, 100 ms apart. For example, 3 failures followed
                    // by a successful Send leave retryCount at 7 and show no message. Ten failures
                    // leave it at 0 and trigger the error dialog.
                    retryCount = 10;
                    
                    while (retryCount > 0)
                    {
                        try
                        {
                            // When the first lookup returned null, Display throws a
                            // NullReferenceException. That counts as a failure, and the next pass
                            // looks the draft up again.
                            draftMailItem = draftMailItem ?? GetMailItemInDraftFolder(fennedorId);
                            _log.Debug("Open mail item in new inspector");
                            draftMailItem.Display();

                            draftMailItem.Send();

                            // Send succeeded, and we can stop the loop
                            break;
                        }
                        catch (Exception ex)
                        {
                            retryCount--;
                            _log.Error(ex, "Error while re-open the mail from drafts. Retry in 100 ms ...");
                            await Task.Delay(100);
                        }
                    }
                    if (retryCount == 0)
                        MessageBoxForm.ShowError("The mail was not sent. It is kept in the Drafts folder.", Win32Window.ActiveWindow());
                }
                catch (Exception ex)
                {
                    // Errors outside the retry loops are only logged. The saved draft stays in
                    // Drafts.
                    _log.Error(ex, "Error while Re-open unmanaged mail item. {Message}", ex.Message);
                }   
            });
        }

        /// <summary>
        /// The id is stored on the item before Save, so the saved draft carries the marker that
        /// GetMailItemInDraftFolder later searches for.
        /// </summary>
        private string SaveMailItemInDraftFolder(Outlook.MailItem mailItem)
        {
            var fennedorId = mailItem.SetFennedorOutlookId();
            mailItem.SetShouldEncryptFlag(true);
            mailItem.Save();

            return fennedorId;
        }

        /// <summary>
        /// Searches the default store's Drafts folder for the item whose stored id equals the given
        /// one. The matching item is returned unreleased and the caller owns it; every non-matching
        /// item is released. Returns null when the folder is missing or no item matches.
        /// </summary>
        private Outlook.MailItem GetMailItemInDraftFolder(string fennedorOutlookId)
        {
            using (ComWrapper.New(_outlookApp.Session.DefaultStore.GetDefaultFolder(OlDefaultFolders.olFolderDrafts), out Outlook.MAPIFolder drafts))
            {
                if (drafts == null)
                {
                    _log.Error("Unable to get the drafts folder");
                    return null;
                }

                using (ComWrapper.New(drafts.Items, out Outlook.Items draftMails))
                {
                    _log.Debug("{Count} items found in drafs folder", draftMails.Count);

                    // Outlook Items is 1-based, so the index runs from 1 to Count. An empty folder
                    // skips the loop and falls through to the not-found log.
                    for (int index = 1; index <= draftMails.Count; index++)
                    {
                        var item = draftMails[index];
                        if (item is Outlook.MailItem draftMail)
                        {
                            var id = draftMail.GetFennedorOutlookId();
                            // Ordinal string equality. Items without a stored id compare unequal
                            // and are skipped.
                            if (fennedorOutlookId.Equals(id))
                            {
                                return draftMail;
                            }
                        }
                        if (item != null)
                            Marshal.ReleaseComObject(item);
                    }
                }
                _log.Error("Mail item with {Id} not found in drafs folder", fennedorOutlookId);
            }

            return null;
        }
        #endregion

        #endregion

        #region OutlookAppEvents (Quit Event)
        /// <summary>
        /// Shuts down App on Quit only when the module is configured to shut down the add-in at
        /// that point.
        /// </summary>
        private void adxOutlookAppEvents_Quit(object sender, EventArgs e)
        {
            _log.Debug("=> Begin Quit event ...");
            if (OutlookShutdownBehavior == OutlookShutdownBehavior.ShutdownAddin)
                App.Instance.Shutdown();
        }
        #endregion

        #region OutlookAppEvents (NewInspector, InspectorActivate, InspectorClose Events)
        private void adxOutlookAppEvents_NewInspector(object sender, object inspector, string folderName)
        {
            _log.Debug("NewInspector ...");
        }

        /// <summary>
        /// Runs each time a compose or read window gains focus. It attaches the item to the events
        /// manager if needed and copies the item's state onto the inspector buttons: Decrypt is
        /// enabled for secure mail, and the encrypt toggle shows the saved flag.
        /// </summary>
        private void adxOutlookAppEvents_InspectorActivate(object sender, object inspector, string folderName)
        {
            try
            {
                _log.Debug("=> Begin InspectorActivate event");
                var mailItem = (inspector as Outlook.Inspector).GetMailItem();
                if (mailItem != null)
                {
                    if (!_outlookItemEventsManager.IsAttached(mailItem))
                    {
                        // The manager receives the item returned by Share(), not the local
                        // reference.
                        _outlookItemEventsManager.AttachMailItem(mailItem.Share());
                    }

                    bool shouldEncrypt = mailItem.HasShouldEncryptFlag();

                    adxRibbonButtonSecureMailDecryption.Enabled = mailItem.IsSecureMail();

                    // The ribbon controls are shared across all inspector windows, so they are
                    // reset from the item on every activation.
                    adxRibbonButtonSecureMailEncryption.Pressed = shouldEncrypt;
                    adxRibbonButtonSecureMailEncryption.Glyph = shouldEncrypt ? App.GetImage("encrypt_32") : App.GetImage("decrypt_32");
                }


                _log.Debug("<= End InspectorActivate event");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while InspectorActivate event. {Message}", ex.Message);
            }
        }

        /// <summary>
        /// Stops tracking a mail item when its window closes. Inspectors showing other item types
        /// are ignored.
        /// </summary>
        private void adxOutlookAppEvents_InspectorClose(object sender, object inspector, string folderName)
        {
            try
            {
                _log.Debug("=> Begin InspectorClose event");

                if (inspector is Inspector inspectorWrapper && inspectorWrapper.CurrentItem is MailItem mailItem)
                {
                    _outlookItemEventsManager.DetachMailItem(mailItem);
                }

                _log.Debug("<= End InspectorClose event");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while InspectorClose event. {Message}", ex.Message);
            }
        }
        #endregion

        #region OutlookAppEvents (NewExplorer, ExplorerActivate, ExplorerClose, ExplorerSelectionChange  Events)
        private void adxOutlookAppEvents_NewExplorer(object sender, object explorer)
        {
            _log.Debug("NewExplorer ...");
        }

        private void adxOutlookAppEvents_ExplorerActivate(object sender, object explorer)
        {
            _log.Debug("ExplorerActivate ...");
        }

        private void adxOutlookAppEvents_ExplorerClose(object sender, object explorer)
        {
            _log.Debug("ExplorerClose ...");
        }

        /// <summary>
        /// Updates the explorer Decrypt button when the selection changes. When no mail item is
        /// selected, the button keeps its previous Enabled value.
        /// </summary>
        private void adxOutlookAppEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            try
            {
                _log.Debug("=> Begin ExplorerSelectionChange event");

                using (ComWrapper.New((explorer as Explorer).GetSelectedMailItem(), out MailItem mailItem))
                {
                    if (mailItem != null)
                    {
                        adxRibbonMenuButtonDecrypt.Enabled = mailItem.IsSecureMail();
                    }
                }

                _log.Debug("<= End ExplorerSelectionChange event");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while ExplorerSelectionChange event. {Message}", ex.Message);
            }
        }
        #endregion
        
        #region ExplorerInlineResponseEx

        /// <summary>
        /// Runs when an inline reply starts in the reading pane. It attaches the reply item to the
        /// events manager and sets the inline toggle's Pressed state and glyph from the item's
        /// encrypt flag.
        /// </summary>
        private void adxOutlookAppEvents_ExplorerInlineResponseEx(object sender, object itemObject, object sourceObject)
        {
            try
            {
                _log.Debug("=> Begin ExplorerInlineResponseEx event");

                if (sourceObject is Explorer explorer)
                {
                    using (ComWrapper.New(explorer.GetInlineResponseMailItem(), out Outlook.MailItem inlineResponseMailItem))
                    {
                        if (inlineResponseMailItem != null)
                        {
                            if (!_outlookItemEventsManager.IsAttached(inlineResponseMailItem))
                            {
                                _outlookItemEventsManager.AttachMailItem(inlineResponseMailItem.Share());
                            }

                            bool shouldEncrypt = inlineResponseMailItem.HasShouldEncryptFlag();

                            adxRibbonButtonSecureMailEncryptInline.Pressed = shouldEncrypt;
                            adxRibbonButtonSecureMailEncryptInline.Glyph = shouldEncrypt ? App.GetImage("encrypt_32") : App.GetImage("decrypt_32");
                        }
                    }
                    
                }

                _log.Debug("<= End ExplorerInlineResponseEx event");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error while ExplorerInlineResponseEx event. {Message}", ex.Message);
            }
        }

        private void adxOutlookAppEvents_ExplorerInlineResponseCloseEx(object sender, object sourceObject)
        {
            
        }



        #endregion

        #region Private helper

        /// <summary>
        /// Shared by the explorer menu and the context menu. It decrypts the first selected mail
        /// item and, on success, deletes the original and queues selection of the decrypted item.
        /// </summary>
        private void DecryptFirstMailItemInSelection(Outlook.Selection selection)
        {
            using (ComWrapper.New(selection.GetFirstSelectedMailItem(), out Outlook.MailItem selectedMailItem))
            {
                var decryptedMailItem = DecryptMailItem(selectedMailItem);
                
                // If decryption was successful we try to delete the current mail
                if (decryptedMailItem == null)
                {
                    return;
                }

                // After the delete, Outlook moves the selection on by itself, so the decrypted
                // item is selected explicitly afterwards.
                selectedMailItem.TryDeleteMailItem();

                // After the selected mail item is deleted the new one will be automatically selected
                var parentFolder = decryptedMailItem.Parent as Outlook.Folder;
                // The parent folder is read only for this log entry.
                _log.Debug("Decrypted mail item shoud be in: {FolderName}", parentFolder.Name);
                
                TryToSelectMailItemInActiveExplorere(decryptedMailItem);
            }
        }

        /// <summary>
        /// The checks run in order: a selected item, a secure mail, an installed desktop
        /// application. The first one that fails shows its message or install prompt and returns
        /// null. Only when all three pass is the decrypt dialog shown, and its result is returned.
        /// </summary>
        private Outlook.MailItem DecryptMailItem(Outlook.MailItem mailItem)
        {
            if (mailItem == null)
            {
                MessageBoxForm.ShowError("No mail item selected.", OutlookWindowHelper.ActiveWindow);
                return null;
            }

            if (!mailItem.IsSecureMail())
            {
                MessageBoxForm.ShowError("The selected message is not a FENNEDOR message.", OutlookWindowHelper.ActiveWindow);
                return null;
            }

            if (!FennedorDesktopApplication.IsInstalled())
            {
                FennedorDesktopApplication.AskForInstallNow();
                return null;
            }

            return DecryptForm.ShowDecryptDialog(Win32Window.ActiveWindow(), mailItem);
        }

        /// <summary>
        /// Runs through the synchronization service after a 100 ms delay, clearing the active
        /// explorer's selection and selecting the given item. A failure, including a missing
        /// explorer, is only logged as a warning.
        /// </summary>
        private void TryToSelectMailItemInActiveExplorere(Outlook.MailItem mailItem)
        {
            _synchronizationService.RunAsync(async () =>
            {
                try
                {
                    _log.Debug("Try to select mail item in active explorer");
                    await Task.Delay(100);

                    var activeExplorer = _outlookApp.ActiveExplorer();
                    if (activeExplorer == null)
                    {
                        throw new Exception("Unable to get active explorer from outlook");
                    }

                    activeExplorer.ClearSelection();
                    activeExplorer.AddToSelection(mailItem);
                }
                catch (Exception ex)
                {
                    _log.Warning(ex, "Error while selecting mail item in active explorer. {Message}", ex.Message);
                }
            });
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Every ribbon control and the events component are created with this container, so
        /// disposing it disposes all of them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ADXRibbonTab adxRibbonTabBuildIn;
        private ADXRibbonGroup adxRibbonGroup1;
        private ADXOutlookAppEvents adxOutlookAppEvents;
        private ADXRibbonTab adxRibbonTabMailComposer;
        private ADXRibbonGroup adxRibbonGroup2;
        private ADXRibbonButton adxRibbonButtonSecureMailEncryption;
        private ADXRibbonTab adxRibbonTabInlineResponse;
        private ADXRibbonGroup adxRibbonGroup3;
        private ADXRibbonButton adxRibbonButtonSecureMailEncryptInline;
        private ADXRibbonTab adxRibbonTabMailReader;
        private ADXRibbonGroup adxRibbonGroup4;
        private ADXRibbonButton adxRibbonButtonSecureMailDecryption;
        private ADXRibbonButton adxRibbonMenuButtonDecrypt;
        private ADXRibbonMenu adxRibbonFennedorMenu;
        private ADXRibbonButton adxRibbonMenuButtonSettings;
        private ADXRibbonContextMenu adxExplorerContextMenu;
        private ADXRibbonButton adxContextMenuButtonDecrypt;

        /// <summary>
        /// Disposes the container's components only on explicit disposal, then always lets the base
        /// class finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places a menu after the New group on the explorer's Home tab, a toggle on the compose
        /// and read message tab, an inline-reply toggle on the compose tools tab, and a Decrypt
        /// button on the read tab and in the mail-item context menu. Which Outlook events are
        /// handled is loaded from the resource file, and the module is registered for all users.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonTabBuildIn = new ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new ADXRibbonGroup(this.components);
            this.adxRibbonFennedorMenu = new ADXRibbonMenu(this.components);
            this.adxRibbonMenuButtonSettings = new ADXRibbonButton(this.components);
            this.adxRibbonMenuButtonDecrypt = new ADXRibbonButton(this.components);
            this.adxOutlookAppEvents = new ADXOutlookAppEvents(this.components);
            this.adxRibbonTabMailComposer = new ADXRibbonTab(this.components);
            this.adxRibbonGroup2 = new ADXRibbonGroup(this.components);
            this.adxRibbonButtonSecureMailEncryption = new ADXRibbonButton(this.components);
            this.adxRibbonTabInlineResponse = new ADXRibbonTab(this.components);
            this.adxRibbonGroup3 = new ADXRibbonGroup(this.components);
            this.adxRibbonButtonSecureMailEncryptInline = new ADXRibbonButton(this.components);
            this.adxRibbonTabMailReader = new ADXRibbonTab(this.components);
            this.adxRibbonGroup4 = new ADXRibbonGroup(this.components);
            this.adxRibbonButtonSecureMailDecryption = new ADXRibbonButton(this.components);
            this.adxExplorerContextMenu = new ADXRibbonContextMenu(this.components);
            this.adxContextMenuButtonDecrypt = new ADXRibbonButton(this.components);
            // 
            // adxRibbonTabBuildIn
            // 
            this.adxRibbonTabBuildIn.Caption = "BuildIn";
            this.adxRibbonTabBuildIn.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTabBuildIn.Id = "adxRibbonTab_d485e359cbde4778a215298073696bb5";
            this.adxRibbonTabBuildIn.IdMso = "TabMail";
            this.adxRibbonTabBuildIn.Ribbons = ADXRibbons.msrOutlookExplorer;
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "FENNEDOR";
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonFennedorMenu);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_d3455598c2194b869e80970ed3c91dd4";
            this.adxRibbonGroup1.ImageMso = "FENNEDOR";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.InsertAfterIdMso = "GroupMailNew";
            this.adxRibbonGroup1.Ribbons = ADXRibbons.msrOutlookExplorer;
            // 
            // adxRibbonFennedorMenu
            // 
            this.adxRibbonFennedorMenu.Caption = "FENNEDOR";
            this.adxRibbonFennedorMenu.Controls.Add(this.adxRibbonMenuButtonSettings);
            this.adxRibbonFennedorMenu.Controls.Add(this.adxRibbonMenuButtonDecrypt);
            this.adxRibbonFennedorMenu.Glyph = global::CybeFen.Properties.Resources.fennedor_32;
            this.adxRibbonFennedorMenu.Id = "adxRibbonMenu_e3c278447b27414e84a8046593f34511";
            this.adxRibbonFennedorMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonFennedorMenu.Ribbons = ADXRibbons.msrOutlookExplorer;
            this.adxRibbonFennedorMenu.Size = ADXRibbonXControlSize.Large;
            // 
            // adxRibbonMenuButtonSettings
            // 
            this.adxRibbonMenuButtonSettings.Caption = "Settings";
            this.adxRibbonMenuButtonSettings.Description = "FENNEDOR Settings";
            this.adxRibbonMenuButtonSettings.Glyph = global::CybeFen.Properties.Resources.settings_16;
            this.adxRibbonMenuButtonSettings.Id = "adxRibbonButton_842c182e69f24b87a7e82565f0dc78f9";
            this.adxRibbonMenuButtonSettings.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenuButtonSettings.Ribbons = ADXRibbons.msrOutlookExplorer;
            this.adxRibbonMenuButtonSettings.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonMenuButtonSettings_OnClick);
            // 
            // adxRibbonMenuButtonDecrypt
            // 
            this.adxRibbonMenuButtonDecrypt.Caption = "Decrypt";
            this.adxRibbonMenuButtonDecrypt.Description = "Decrypt the selected message";
            this.adxRibbonMenuButtonDecrypt.Glyph = global::CybeFen.Properties.Resources.decrypt_16;
            this.adxRibbonMenuButtonDecrypt.Id = "adxRibbonButton_34f37020b6264d8c816faac383139ed2";
            this.adxRibbonMenuButtonDecrypt.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenuButtonDecrypt.Ribbons = ADXRibbons.msrOutlookExplorer;
            this.adxRibbonMenuButtonDecrypt.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonMenuButtonDecrypt_OnClick);
            this.adxRibbonMenuButtonDecrypt.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxRibbonMenuButtonDecrypt_PropertyChanging);
            // 
            // adxOutlookAppEvents
            // 
            this.adxOutlookAppEvents.HandleEvents = (ADXOutlookAppEvents.HandledOutlookEvents)resources.GetObject("adxOutlookAppEvents.HandleEvents");
            this.adxOutlookAppEvents.ItemSend += new ADXOlItemSend_EventHandler(this.adxOutlookAppEvents_ItemSend);
            this.adxOutlookAppEvents.Quit += new System.EventHandler(this.adxOutlookAppEvents_Quit);
            this.adxOutlookAppEvents.NewInspector += new ADXOlInspector_EventHandler(this.adxOutlookAppEvents_NewInspector);
            this.adxOutlookAppEvents.InspectorActivate += new ADXOlInspector_EventHandler(this.adxOutlookAppEvents_InspectorActivate);
            this.adxOutlookAppEvents.InspectorClose += new ADXOlInspector_EventHandler(this.adxOutlookAppEvents_InspectorClose);
            this.adxOutlookAppEvents.NewExplorer += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents_NewExplorer);
            this.adxOutlookAppEvents.ExplorerActivate += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents_ExplorerActivate);
            this.adxOutlookAppEvents.ExplorerClose += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents_ExplorerClose);
            this.adxOutlookAppEvents.ExplorerSelectionChange += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents_ExplorerSelectionChange);
            this.adxOutlookAppEvents.ExplorerInlineResponseEx += new ADXOlExplorerInlineResponseEx_EventHandler(this.adxOutlookAppEvents_ExplorerInlineResponseEx);
            this.adxOutlookAppEvents.ExplorerInlineResponseCloseEx += new ADXOlExplorerInlineResponseCloseEx_EventHandler(this.adxOutlookAppEvents_ExplorerInlineResponseCloseEx);
            // 
            // adxRibbonTabMailComposer
            // 
            this.adxRibbonTabMailComposer.Caption = "BuildIn";
            this.adxRibbonTabMailComposer.Controls.Add(this.adxRibbonGroup2);
            this.adxRibbonTabMailComposer.Id = "adxRibbonTab_2b5df8097b6a44bea335b35a2ce4fb07";
            this.adxRibbonTabMailComposer.IdMso = "TabNewMailMessage";
            this.adxRibbonTabMailComposer.Ribbons = ADXRibbons.msrOutlookMailRead | ADXRibbons.msrOutlookMailCompose;
            // 
            // adxRibbonGroup2
            // 
            this.adxRibbonGroup2.Caption = "FENNEDOR";
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButtonSecureMailEncryption);
            this.adxRibbonGroup2.Id = "adxRibbonGroup_0cd72e035e7b4148a8294e701093c64f";
            this.adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup2.InsertBeforeIdMso = "GroupClipboard";
            this.adxRibbonGroup2.Ribbons = ADXRibbons.msrOutlookMailRead | ADXRibbons.msrOutlookMailCompose;
            // 
            // adxRibbonButtonSecureMailEncryption
            // 
            this.adxRibbonButtonSecureMailEncryption.Caption = "Encrypt";
            this.adxRibbonButtonSecureMailEncryption.Enabled = false;
            this.adxRibbonButtonSecureMailEncryption.Glyph = global::CybeFen.Properties.Resources.decrypt_32;
            this.adxRibbonButtonSecureMailEncryption.Id = "adxRibbonButton_df19ea38941b4e0c902b092abc6b10c1";
            this.adxRibbonButtonSecureMailEncryption.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonSecureMailEncryption.Ribbons = ADXRibbons.msrOutlookMailRead | ADXRibbons.msrOutlookMailCompose;
            this.adxRibbonButtonSecureMailEncryption.Size = ADXRibbonXControlSize.Large;
            this.adxRibbonButtonSecureMailEncryption.ToggleButton = true;
            this.adxRibbonButtonSecureMailEncryption.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonButtonSecureMailEncryption_OnClick);
            this.adxRibbonButtonSecureMailEncryption.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxRibbonButtonSecureMailEncryption_PropertyChanging);
            // 
            // adxRibbonTabInlineResponse
            // 
            this.adxRibbonTabInlineResponse.Caption = "BuildIn";
            this.adxRibbonTabInlineResponse.Context = "Outlook.TabComposeTools";
            this.adxRibbonTabInlineResponse.Controls.Add(this.adxRibbonGroup3);
            this.adxRibbonTabInlineResponse.Id = "adxRibbonTab_cca00b25e6e64684b833308a7e623184";
            this.adxRibbonTabInlineResponse.IdMso = "TabMessage";
            this.adxRibbonTabInlineResponse.Ribbons = ADXRibbons.msrOutlookExplorer;
            // 
            // adxRibbonGroup3
            // 
            this.adxRibbonGroup3.Caption = "FENNEDOR";
            this.adxRibbonGroup3.Controls.Add(this.adxRibbonButtonSecureMailEncryptInline);
            this.adxRibbonGroup3.Id = "adxRibbonGroup_cba9fe6d8a824c75b3a4df59049f7749";
            this.adxRibbonGroup3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup3.Ribbons = ADXRibbons.msrOutlookExplorer;
            // 
            // adxRibbonButtonSecureMailEncryptInline
            // 
            this.adxRibbonButtonSecureMailEncryptInline.Caption = "Encrypt";
            this.adxRibbonButtonSecureMailEncryptInline.Glyph = global::CybeFen.Properties.Resources.decrypt_32;
            this.adxRibbonButtonSecureMailEncryptInline.Id = "adxRibbonButton_6ace887950b84e0bb0694c6c056c9f05";
            this.adxRibbonButtonSecureMailEncryptInline.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonSecureMailEncryptInline.Ribbons = ADXRibbons.msrOutlookExplorer;
            this.adxRibbonButtonSecureMailEncryptInline.Size = ADXRibbonXControlSize.Large;
            this.adxRibbonButtonSecureMailEncryptInline.ToggleButton = true;
            this.adxRibbonButtonSecureMailEncryptInline.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonButtonSecureMailEncryptInline_OnClick);
            // 
            // adxRibbonTabMailReader
            // 
            this.adxRibbonTabMailReader.Caption = "BuildIn";
            this.adxRibbonTabMailReader.Controls.Add(this.adxRibbonGroup4);
            this.adxRibbonTabMailReader.Id = "adxRibbonTab_3c3001a268684aa0a56bb852a22d3cd4";
            this.adxRibbonTabMailReader.IdMso = "TabReadMessage";
            this.adxRibbonTabMailReader.Ribbons = ADXRibbons.msrOutlookMailRead;
            // 
            // adxRibbonGroup4
            // 
            this.adxRibbonGroup4.Caption = "FENNEDOR";
            this.adxRibbonGroup4.Controls.Add(this.adxRibbonButtonSecureMailDecryption);
            this.adxRibbonGroup4.Id = "adxRibbonGroup_b8386467e8d34cbc8c7141f0c2d5c7d6";
            this.adxRibbonGroup4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup4.InsertBeforeIdMso = "GroupMailDelete";
            this.adxRibbonGroup4.Ribbons = ADXRibbons.msrOutlookMailRead;
            // 
            // adxRibbonButtonSecureMailDecryption
            // 
            this.adxRibbonButtonSecureMailDecryption.Caption = "Decrypt";
            this.adxRibbonButtonSecureMailDecryption.Glyph = global::CybeFen.Properties.Resources.decrypt_32;
            this.adxRibbonButtonSecureMailDecryption.Id = "adxRibbonButton_6be628d724fd4f33ba056e60621adfda";
            this.adxRibbonButtonSecureMailDecryption.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonSecureMailDecryption.Ribbons = ADXRibbons.msrOutlookMailRead;
            this.adxRibbonButtonSecureMailDecryption.Size = ADXRibbonXControlSize.Large;
            this.adxRibbonButtonSecureMailDecryption.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonButtonSecureMailDecryption_OnClick);
            // 
            // adxExplorerContextMenu
            // 
            this.adxExplorerContextMenu.ContextMenuNames.AddRange(new string[] {
            "Outlook.Explorer.ContextMenuMailItem"});
            this.adxExplorerContextMenu.Controls.Add(this.adxContextMenuButtonDecrypt);
            this.adxExplorerContextMenu.Ribbons = ADXRibbons.msrOutlookExplorer;
            // 
            // adxContextMenuButtonDecrypt
            // 
            this.adxContextMenuButtonDecrypt.Caption = "Decrypt Message";
            this.adxContextMenuButtonDecrypt.Glyph = global::CybeFen.Properties.Resources.decrypt_16;
            this.adxContextMenuButtonDecrypt.Id = "adxRibbonButton_37f6311d91c7471bb684d39401037c18";
            this.adxContextMenuButtonDecrypt.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxContextMenuButtonDecrypt.Ribbons = ADXRibbons.msrOutlookExplorer;
            this.adxContextMenuButtonDecrypt.OnClick += new ADXRibbonOnAction_EventHandler(this.adxContextRibbonMenuButtonDecrypt_OnClick);
            this.adxContextMenuButtonDecrypt.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxContextMenuButtonDecrypt_PropertyChanging);
            // 
            // AddinModule
            // 
            this.AddinName = "FENNEDOR Outlook Addin";
            this.RegisterForAllUsers = true;
            this.SupportedApps = ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinBeginShutdown += new ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            this.OnError += new ADXError_EventHandler(this.AddinModule_OnError);
        }

        #endregion
    }
}
