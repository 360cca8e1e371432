using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Interop.Outlook;
using CybeFen.Forms;
using CybeFen.FennedorDesktop;
using Window = Microsoft.Office.Interop.Outlook.Window;
using Exception = System.Exception;
using Action = System.Action;
using Application = System.Windows.Forms.Application;

namespace CybeFen
{
    /// <summary>
    ///   Add-in Express Add-in Module
    /// </summary>
    [GuidAttribute("87870506-2AAD-4E80-94A9-FEC854CBAB72")]
    [ProgId("CybeFen.AddinModule")]
    public class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// The thread id recorded by AddinModule_OnSendMessage. It stays 0 until the first message
        /// arrives.
        /// </summary>
        private int _uiThreadId;
        /// <summary>
        /// An AutoResetEvent resets after releasing one waiter, so each Set wakes a single queued
        /// caller.
        /// </summary>
        private readonly AutoResetEvent _syncActionsEvent = new AutoResetEvent(false);
        /// <summary>
        /// Actions waiting to run on the UI thread, each pushed by InvokeInUiThread and popped by
        /// AddinModule_OnSendMessage.
        /// </summary>
        private readonly Stack<Action> _syncActions = new Stack<Action>();
        private IOutlookWindowTracker _outlookWindowTracker;
        private IOutlookMailItemTracker _outlookMailItemTracker;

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

        Serilog.ILogger _log => Logger.Log;

        public AddinModule()
        {
            Application.EnableVisualStyles();
            InitializeComponent();
        }

        /// <summary>
        /// The container is created on first request if InitializeComponent has not set it.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }

            return components;
        }

        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// Null when the host is not Outlook, because of the as-cast.
        /// </summary>
        private Microsoft.Office.Interop.Outlook._Application _outlookApp
        {
            get
            {
                return HostApplication as Microsoft.Office.Interop.Outlook._Application;
            }
        }

        /// <summary>
        /// Order matters. The logger comes first so later steps can log. Settings must exist before
        /// phase 2 reads Settings.Instance.Language. Services must be built before phase 2 and the
        /// event handlers use the trackers.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            Logger.Initialize();

            _log.Information("Outlook Version " + OutlookVersionHelper.GetHostVersion() + " (Outlook " + OutlookVersionHelper.GetOutlookVersion() + ")");

            InitializeSettings();

            RegisterServices();

            InitializeLicenses();

            _log.Debug("AddinInitialize ...");

            Initialize_Phase1();

            Initialize_Phase2();

            _log.Debug("AddinInitialize done.");
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            _log.Debug("AddinStartupComplete ...");

            // The desktop application is checked once startup completes. DecryptMailItem checks it
            // again before each decryption.
            if (!FennedorDesktop.FennedorDesktopApplication.IsInstalled())
            {
                FennedorDesktop.FennedorDesktopApplication.AskForInstallNow();
            }
        }

        private void AddinModule_OnRibbonLoaded(object sender, IRibbonUI ribbon)
        {
            _log.Information("OnRibbonLoaded ...");

            _log.Information("OnRibbonLoaded done.");
        }

        /// <summary>
        /// Runs the action on the UI thread and blocks until it has finished. On that thread it
        /// runs directly. From any other thread the action is queued and message 0x402 is sent to
        /// the module, and the caller waits until AddinModule_OnSendMessage has run it. _uiThreadId
        /// stays 0 until the first message is handled, and no managed thread id is 0, so until then
        /// every call takes the queued path.
        /// </summary>
        public void InvokeInUiThread(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == _uiThreadId)
            {
                action.Invoke();
            }
            else
            {
                _syncActions.Push(action);
                // This value must stay equal to the one tested in AddinModule_OnSendMessage, or
                // the caller blocks on the event forever.
                SendMessage(0x402);
                _syncActionsEvent.WaitOne();
            }
        }

        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            _log.Debug("AddinModule->OnSendMessage ...");

            // The thread that handles module messages is recorded as the UI thread, which
            // InvokeInUiThread compares against.
            _uiThreadId = Thread.CurrentThread.ManagedThreadId;

            if (e.Message == 0x402)
            {
                // The event is set only after the action returns, so the waiting caller resumes
                // once the action has run.
                _syncActions.Pop().Invoke();
                _syncActionsEvent.Set();
            }
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            _log.Debug("AddinBeginShutdown ...");

            HandleAddinBeginShutdown();
        }

        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            _log.Debug("AddinFinalize ...");

            HandleAddinFinalize();
        }

        private void AddinModule_OfficeColorSchemeChanged(object sender, OfficeColorScheme theme)
        {
        }

        private void Initialize_Phase1()
        {
            _log.Information("Initialize phase 1 done.");
        }

        private void Initialize_Phase2()
        {
            _log.Debug("Initialize phase 2 ...");

            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            InitilizeCategories();

            // An empty or missing Language keeps the default. The language is set before
            // SetupControls so the localized captions use it.
            if (!string.IsNullOrEmpty(Settings.Instance.Language))
            {
                _log.Information("Force language: " + Settings.Instance.Language);
                I18n.SetLanguage(Settings.Instance.Language);
            }

            SetupControls();

            _log.Debug("Initialize phase 2 done.");
        }

        /// <summary>
        /// Replaces the designer captions with localized text. Both encrypt buttons start with the
        /// decrypt_32 glyph, which marks the flag as not set.
        /// </summary>
        private void SetupControls()
        {
            _log.Debug("SetupControls ...");

            adxRibbonFennedorMenu.ScreenTip = "CybeFen";
            adxRibbonFennedorMenu.SuperTip = "Version: " + App.Instance.Version;

            adxRibbonFennedorMenu.Glyph = ResourceImages.GetImage("fennedor_32");

            adxRibbonMenuButtonSettings.Caption = I18n.Localize("I18N_SETTINGS");
            adxRibbonMenuButtonSettings.Glyph = ResourceImages.GetImage("settings_16");

            adxRibbonMenuButtonDecrypt.Caption = I18n.Localize("I18N_DECRYPT");
            adxRibbonMenuButtonDecrypt.Glyph = ResourceImages.GetImage("decrypt_16");

            adxContextMenuButtonDecrypt.Caption = I18n.Localize("I18N_DECRYPT");
            adxContextMenuButtonDecrypt.Glyph = ResourceImages.GetImage("decrypt_16");

            adxRibbonButtonSecureMailDecryption.Caption = I18n.Localize("I18N_DECRYPT");
            adxRibbonButtonSecureMailDecryption.Glyph = ResourceImages.GetImage("decrypt_32");

            adxRibbonButtonSecureMailEncryption.Caption = I18n.Localize("I18N_ENCRYPT");
            adxRibbonButtonSecureMailEncryption.Glyph = ResourceImages.GetImage("decrypt_32");

            adxRibbonButtonSecureMailEncryptInline.Caption = I18n.Localize("I18N_ENCRYPT");
            adxRibbonButtonSecureMailEncryptInline.Glyph = ResourceImages.GetImage("decrypt_32");

            _log.Debug("SetupControls done.");
        }

        /// <summary>
        /// All registrations must come before Build. The trackers are singletons, so the instances
        /// kept here are the ones every other resolver gets. Encryptor and decryptor are transient,
        /// with a new instance per resolve.
        /// </summary>
        private void RegisterServices()
        {
            AppServices.ServiceCollection.AddSingleton<IFennedorDesktopClientFactory, FennedorDesktopClientFactory>();
            AppServices.ServiceCollection.AddTransient<IFennedorEncryptor, FennedorEncryptor>();
            AppServices.ServiceCollection.AddTransient<IFennedorDecryptor, FennedorDecryptor>();
            AppServices.ServiceCollection.AddSingleton<IOutlookWindowTracker, OutlookWindowTracker>();
            AppServices.ServiceCollection.AddSingleton<IOutlookMailItemTracker, OutlookMailItemTracker>();
            AppServices.Build();

            _outlookWindowTracker = AppServices.Provider.GetRequiredService<IOutlookWindowTracker>();
            _outlookMailItemTracker = AppServices.Provider.GetRequiredService<IOutlookMailItemTracker>();
        }

        private void InitializeLicenses()
        {
            _log.Debug("InitializeLicenses ...");

            var license = new Aspose.Email.License();
            license.SetLicense("Aspose.Email.lic");
        }

        private void InitializeSettings()
        {
            _log.Debug("InitializeSettings ...");

            var appDataPath = App.Instance.AppDataPath;

            // CreateDirectory does nothing if the folder exists, and it must run before
            // settings.json is opened inside it.
            System.IO.Directory.CreateDirectory(appDataPath);

            Settings.Initialize(System.IO.Path.Combine(appDataPath, "settings.json"));
        }

        /// <summary>
        /// Public because Quit also calls it. Removes every attached item event handler.
        /// </summary>
        public void HandleAddinBeginShutdown()
        {
            _log.Debug("AddinModule->HandleAddinBeginShutdown");

            OutlookItemEventsHandler.RemoveAll();
        }

        /// <summary>
        /// Flushes and closes the log, so nothing should log after this step.
        /// </summary>
        public void HandleAddinFinalize()
        {
            _log.Debug("AddinModule->HandleAddinFinalize");

            Serilog.Log.CloseAndFlush();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Error("UnhandledException");
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _log.Error("ThreadException " + e.Exception.Message, e.Exception);
        }

        #region Commands

        /// <summary>
        /// Creates the "FENNEDOR Mail" category only when no category of that exact name exists.
        /// String == is ordinal and case-sensitive. The COM collection is 1-based. A matching
        /// category found by the early return is released in finally.
        /// </summary>
        private void InitilizeCategories()
        {
            var categories = _outlookApp.Session.Categories;
            Microsoft.Office.Interop.Outlook.Category category = null;

            try
            {
                for (var i = 1; i <= categories.Count; i++)
                {
                    category = categories[i];
                    if (category != null && category.Name == "FENNEDOR Mail")
                    {
                        return;
                    }

                    if (category != null)
                    {
                        Marshal.ReleaseComObject(category);
                    }
                }

                category = categories.Add("FENNEDOR Mail", OlCategoryColor.olCategoryColorDarkRed);
            }
            finally
            {
                if (category != null)
                {
                    Marshal.ReleaseComObject(category);
                }

                if (categories != null)
                {
                    Marshal.ReleaseComObject(categories);
                }
            }
        }

        private void adxRibbonMenuButtonSettings_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (var frm = new SettingsForm())
            {
                frm.ShowDialog();
            }
        }

        private void adxRibbonButtonSecureMailEncryption_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var inspector = control.Context as Inspector;
            MailItem mailItem = null;
            if (inspector != null)
            {
                mailItem = GetMailItem(inspector);
            }

            if (mailItem == null)
            {
                MessageBoxForm.ShowError("No mail item selected.", _outlookWindowTracker.ActiveWindow);

                return;
            }

            try
            {
                // The flag written to the item follows the button's Pressed state. The glyph shows
                // encrypt_32 when the flag is set and decrypt_32 when it is not.
                var pressedEncypt = adxRibbonButtonSecureMailEncryption.Pressed;
                mailItem.SetShouldEncryptFlag(pressedEncypt);

                adxRibbonButtonSecureMailEncryption.Glyph = pressedEncypt
                    ? ResourceImages.GetImage("encrypt_32")
                    : ResourceImages.GetImage("decrypt_32");
            }
            catch (Exception ex)
            {
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        private void adxRibbonButtonSecureMailEncryptInline_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var explorer = control.Context as Explorer;
            MailItem mailItem = null;
            if (explorer != null)
            {
                mailItem = GetSelectedMailItem(explorer);
            }

            if (mailItem == null)
            {
                MessageBoxForm.ShowError("No mail item selected.", _outlookWindowTracker.ActiveWindow);

                return;
            }

            try
            {
                // Same rule as the inspector button, applied to the inline response item in the
                // explorer.
                var pressedEncypt = adxRibbonButtonSecureMailEncryptInline.Pressed;
                mailItem.SetShouldEncryptFlag(pressedEncypt);

                adxRibbonButtonSecureMailEncryptInline.Glyph = pressedEncypt
                    ? ResourceImages.GetImage("encrypt_32")
                    : ResourceImages.GetImage("decrypt_32");
            }
            catch (Exception ex)
            {
                MessageBoxForm.ShowError(ex.Message, Win32Window.ActiveWindow());
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// The original item is deleted only after the decrypted copy is shown and the reader
        /// window is closed with olDiscard, so no pending edits are saved back to it. The button
        /// stays enabled only when nothing was decrypted.
        /// </summary>
        private void adxRibbonButtonSecureMailDecryption_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (control.Context is Inspector inspector)
            {
                var mailItem = GetMailItem(control.Context as Inspector);
                var decryptedMailItem = DecryptMailItem(mailItem);
                adxRibbonButtonSecureMailDecryption.Enabled = decryptedMailItem == null;

                if (decryptedMailItem == null)
                {
                    return;
                }

                decryptedMailItem.Display(false);
                inspector.Close(OlInspectorClose.olDiscard);

                TryDeleteMailItem(mailItem);
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// Shared by the menu button and the context-menu button. When Context is not an Explorer
        /// and the sender is the context-menu button, the active explorer's selection is used
        /// instead.
        /// </summary>
        private void adxRibbonMenuButtonDecrypt_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            MailItem mailItem = null;
            if (control.Context is Explorer)
            {
                mailItem = GetSelectedMailItem(control.Context as Explorer);
            }
            else if (ReferenceEquals(sender, adxContextMenuButtonDecrypt))
            {
                mailItem = GetSelectedMailItem(_outlookApp.ActiveExplorer());
            }

            var decryptedMailItem = DecryptMailItem(mailItem);
            if (decryptedMailItem == null)
            {
                return;
            }

            TryDeleteMailItem(mailItem);
            if (mailItem != null)
            {
                Marshal.ReleaseComObject(mailItem);
            }

            // decryptedMailItem must stay unreleased until this continuation runs. It is selected
            // about 100 ms after the original is deleted and then released here.
            System.Threading.Tasks.Task.Delay(100).ContinueWith(t =>
            {
                SelectMailItem(decryptedMailItem);
                Marshal.ReleaseComObject(decryptedMailItem);
            });
        }

        private void adxRibbonMenuButtonDecrypt_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
        }

        /// <summary>
        /// Ribbon visibility query. The context-menu Decrypt entry shows only when a single mail
        /// item or inline response is selected and it is secure mail.
        /// </summary>
        private void adxContextMenuButtonDecrypt_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.rcptVisible)
            {
                var mailItem = GetSelectedMailItem(_outlookApp.ActiveExplorer());
                e.Value = mailItem != null && mailItem.IsSecureMail();
            }
        }

        #endregion

        #region OutlookAppEvents

        private void adxOutlookAppEvents_ItemLoad(object sender, object item)
        {
        }

        /// <summary>
        /// A sent item no longer needs its item event handlers.
        /// </summary>
        private void adxOutlookAppEvents_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            var mailItem = e.Item as MailItem;
            if (mailItem != null)
            {
                OutlookItemEventsHandler.Remove(mailItem);
            }
        }

        /// <summary>
        /// Only under ShutdownOutlookOnlyIfNeeded are the handlers removed and the log flushed from
        /// Quit. Removal runs before the log is closed, as on the normal shutdown path.
        /// </summary>
        private void adxOutlookAppEvents_Quit(object sender, EventArgs e)
        {
            _log.Debug("OutlookAppEvents->Quit");

            if (OutlookShutdownBehavior == OutlookShutdownBehavior.ShutdownOutlookOnlyIfNeeded)
            {
                HandleAddinBeginShutdown();
                HandleAddinFinalize();
            }
        }

        private void adxOutlookAppEvents_InspectorActivate(object sender, object inspector, string folderName)
        {
            _log.Debug("InspectorActivate ...");

            _outlookWindowTracker.AddWindow(inspector);

            // A mail item is kept unreleased because it is handed to OutlookItemEventsHandler and
            // the mail item tracker. Only other item types are released below.
            var inspectorObj = inspector as Inspector;
            var item = inspectorObj.CurrentItem;
            if (item is MailItem mailItem)
            {
                OutlookItemEventsHandler.Attach(mailItem);

                var mailItemProperties = _outlookMailItemTracker.AddMailItem(mailItem, inspectorObj);

                adxRibbonButtonSecureMailDecryption.Enabled = mailItem.IsSecureMail();

                // The button's Pressed state and glyph are synced with the flag stored on the item
                // each time a window is activated.
                var shouldEncrypt = mailItem.HasShouldEncryptFlag();
                mailItemProperties.ShoudEncrypt = shouldEncrypt;
                adxRibbonButtonSecureMailEncryption.Pressed = shouldEncrypt;
                adxRibbonButtonSecureMailEncryption.Glyph = shouldEncrypt
                    ? ResourceImages.GetImage("encrypt_32")
                    : ResourceImages.GetImage("decrypt_32");

                return;
            }

            if (item != null)
            {
                Marshal.ReleaseComObject(item);
            }
        }

        private void adxOutlookAppEvents_InspectorClose(object sender, object inspector, string folderName)
        {
            _log.Debug("InspectorClose ...");

            if (inspector is Inspector inspectorObj)
            {
                _outlookWindowTracker.RemoveWindow(inspectorObj);

                // CurrentItem returns a fresh reference, which is released here after the item is
                // removed from the tracker and its handlers.
                var item = inspectorObj.CurrentItem;
                if (item is MailItem mailItem)
                {
                    _outlookMailItemTracker.RemoveMailItem(mailItem, inspectorObj);
                    OutlookItemEventsHandler.Remove(mailItem);
                }

                if (item != null)
                {
                    Marshal.ReleaseComObject(item);
                }
            }
        }

        private void adxOutlookAppEvents_ExplorerActivate(object sender, object explorer)
        {
            _log.Debug("ExplorerActivate ...");

            if (explorer is Explorer explorerObj)
            {
                _outlookWindowTracker.AddWindow(explorerObj);
            }
        }

        private void adxOutlookAppEvents_ExplorerClose(object sender, object explorer)
        {
            _log.Debug("ExplorerClose ...");

            _outlookWindowTracker.RemoveWindow(explorer);
        }

        private void adxOutlookAppEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            var explorerObj = explorer as Explorer;
            var mailItem = GetSelectedMailItem(explorerObj);

            if (mailItem == null)
            {
                return;
            }

            try
            {
                adxRibbonMenuButtonDecrypt.Enabled = mailItem.IsSecureMail();
            }
            catch (Exception e)
            {
                _log.Error("Error in ExplorerSelectionChange: {Message}", e.Message);
            }
            finally
            {
                Marshal.ReleaseComObject(mailItem);
            }
        }

        private void adxOutlookAppEvents_ExplorerInlineResponseEx(object sender, object itemObject, object sourceObject)
        {
            _log.Debug("ExplorerInlineResponseEx ...");

            if (sourceObject is Explorer explorer)
            {
                var mailItem = GetInlineResponseMailItem(explorer);
                if (mailItem != null)
                {
                    OutlookItemEventsHandler.Attach(mailItem);

                    var mailItemProperties = _outlookMailItemTracker.AddMailItem(mailItem, explorer);

                    var shouldEncrypt = mailItem.HasShouldEncryptFlag();
                    mailItemProperties.ShoudEncrypt = shouldEncrypt;
                    adxRibbonButtonSecureMailEncryptInline.Pressed = shouldEncrypt;
                    adxRibbonButtonSecureMailEncryptInline.Glyph = shouldEncrypt
                        ? ResourceImages.GetImage("encrypt_32")
                        : ResourceImages.GetImage("decrypt_32");
                }
            }
        }

        private void adxOutlookAppEvents_ExplorerInlineResponseCloseEx(object sender, object sourceObject)
        {
            _log.Debug("ExplorerInlineResponseCloseEx ...");

            if (sourceObject is Explorer explorer)
            {
                var mailItem = GetInlineResponseMailItem(explorer);
                if (mailItem != null)
                {
                    _outlookMailItemTracker.RemoveMailItem(mailItem, explorer);
                    OutlookItemEventsHandler.Remove(mailItem);
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns null after showing an error if there is no item, it is not secure mail, the
        /// desktop application is missing, or the dialog throws. Otherwise it returns whatever the
        /// dialog returns. The original item is never released here, so the caller keeps ownership
        /// of it.
        /// </summary>
        private MailItem DecryptMailItem(MailItem mailItem)
        {
            if (mailItem == null)
            {
                MessageBoxForm.ShowError("No mail item selected.", _outlookWindowTracker.ActiveWindow);
                return null;
            }

            if (!mailItem.IsSecureMail())
            {
                MessageBoxForm.ShowError("The selected message is not a FENNEDOR message.",
                    _outlookWindowTracker.ActiveWindow);
                return null;
            }

            if (!FennedorDesktopApplication.IsInstalled())
            {
                FennedorDesktopApplication.AskForInstallNow();
                return null;
            }

            try
            {
                return DecryptForm.ShowDecryptDialog(Win32Window.ActiveWindow(), mailItem);
            }
            catch (Exception ex)
            {
                MessageBoxForm.ShowError("Error while decrypt FENNEDOR message. " + ex.Message,
                    _outlookWindowTracker.ActiveWindow);
                return null;
            }
        }

        /// <summary>
        /// Clearing first leaves the decrypted item as the only selection. Failures are logged and
        /// reported as false. Only the explorer is released, not the mail item.
        /// </summary>
        private bool SelectMailItem(MailItem mailItem)
        {
            _log.Debug("Try SelectMailItem {EntryID} ...", mailItem?.EntryID);

            Explorer explorer = _outlookApp.ActiveExplorer();

            try
            {
                explorer.ClearSelection();
                explorer.AddToSelection(mailItem);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Error select message: " + ex.Message, ex);

                return false;
            }
            finally
            {
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                }
            }
        }

        /// <summary>
        /// The caller owns the returned item. Null when the current item is not a MailItem.
        /// </summary>
        private MailItem GetMailItem(Inspector inspector)
        {
            if (inspector.CurrentItem is MailItem item)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// An open inline response takes precedence over the selection. Otherwise a mail item is
        /// returned only when exactly one item is selected. Any COM error yields null, and the
        /// caller must release a non-null result.
        /// </summary>
        private MailItem GetSelectedMailItem(Explorer explorer)
        {
            MailItem mailItem = null;
            Selection selection = null;

            var inlineResponse = GetInlineResponseMailItem(explorer);
            if (inlineResponse != null)
            {
                return inlineResponse;
            }

            try
            {
                selection = explorer.Selection;
                if (selection.Count == 1)
                {
                    var item = selection[1];
                    if (item is MailItem)
                    {
                        mailItem = item as MailItem;
                    }
                    else
                    {
                        Marshal.ReleaseComObject(item);
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (selection != null)
                {
                    Marshal.ReleaseComObject(selection);
                }
            }

            return mailItem;
        }

        /// <summary>
        /// ActiveInlineResponse is not available in Outlook 2010, so that version returns null
        /// without the call. Otherwise the property is read late-bound by name. Null when no inline
        /// response is open or it is not a MailItem.
        /// </summary>
        private MailItem GetInlineResponseMailItem(Explorer explorer)
        {
            if (OutlookVersionHelper.IsOutlook2010())
            {
                return null;
            }

            return explorer.GetType().InvokeMember(
                "ActiveInlineResponse",
                BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public,
                null, explorer, null) as MailItem;
        }

        /// <summary>
        /// Returns the SMTP addresses of the session's accounts and skips accounts with an empty
        /// address. The list is empty when there are no accounts.
        /// </summary>
        public List<string> GetEmailAccounts()
        {
            var emailAddresses = new List<string>();
            Accounts accounts = null;
            Account account = null;
            try
            {
                accounts = _outlookApp.Session.Accounts;
                for (var i = 1; i <= accounts.Count; i++)
                {
                    account = accounts[i];
                    if (account != null && !string.IsNullOrEmpty(account.SmtpAddress))
                    {
                        emailAddresses.Add(account.SmtpAddress);
                    }

                    if (account != null)
                    {
                        Marshal.ReleaseComObject(account);
                    }
                }
            }
            finally
            {
                if (account != null)
                {
                    Marshal.ReleaseComObject(account);
                }

                if (accounts != null)
                {
                    Marshal.ReleaseComObject(accounts);
                }
            }

            return emailAddresses;
        }

        /// <summary>
        /// A failed delete is logged and reported as false rather than thrown, and the original
        /// message then remains in its folder.
        /// </summary>
        private bool TryDeleteMailItem(MailItem mailItem)
        {
            try
            {
                mailItem.Delete();
                _log.Debug("Transport message deleted ...");
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Error while delete transport message: " + ex.Message, ex);
                return false;
            }
        }

        #endregion

        #region Component Designer generated code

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
            this.adxRibbonFennedorMenu.Size = ADXRibbonXControlSize.csLarge;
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
            this.adxOutlookAppEvents.ItemSend += new ADXOlItemSend_EventHandler(this.adxOutlookAppEvents_ItemSend);
            this.adxOutlookAppEvents.Quit += new System.EventHandler(this.adxOutlookAppEvents_Quit);
            this.adxOutlookAppEvents.InspectorActivate += new ADXOlInspector_EventHandler(this.adxOutlookAppEvents_InspectorActivate);
            this.adxOutlookAppEvents.InspectorClose += new ADXOlInspector_EventHandler(this.adxOutlookAppEvents_InspectorClose);
            this.adxOutlookAppEvents.ExplorerActivate += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents_ExplorerActivate);
            this.adxOutlookAppEvents.ExplorerClose += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents_ExplorerClose);
            this.adxOutlookAppEvents.ExplorerSelectionChange += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents_ExplorerSelectionChange);
            this.adxOutlookAppEvents.ItemLoad += new ADXOlItem_EventHandler(this.adxOutlookAppEvents_ItemLoad);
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
            this.adxRibbonButtonSecureMailEncryption.Glyph = global::CybeFen.Properties.Resources.decrypt_32;
            this.adxRibbonButtonSecureMailEncryption.Id = "adxRibbonButton_df19ea38941b4e0c902b092abc6b10c1";
            this.adxRibbonButtonSecureMailEncryption.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonSecureMailEncryption.Ribbons = ADXRibbons.msrOutlookMailRead | ADXRibbons.msrOutlookMailCompose;
            this.adxRibbonButtonSecureMailEncryption.Size = ADXRibbonXControlSize.csLarge;
            this.adxRibbonButtonSecureMailEncryption.ToggleButton = true;
            this.adxRibbonButtonSecureMailEncryption.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonButtonSecureMailEncryption_OnClick);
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
            this.adxRibbonButtonSecureMailEncryptInline.Size = ADXRibbonXControlSize.csLarge;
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
            this.adxRibbonButtonSecureMailDecryption.Size = ADXRibbonXControlSize.csLarge;
            this.adxRibbonButtonSecureMailDecryption.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonButtonSecureMailDecryption_OnClick);
            //
            // adxExplorerContextMenu
            //
            this.adxExplorerContextMenu.ContextMenuNames.AddRange(new string[] { "Outlook.Explorer.ContextMenuMailItem" });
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
            this.adxContextMenuButtonDecrypt.OnClick += new ADXRibbonOnAction_EventHandler(this.adxRibbonMenuButtonDecrypt_OnClick);
            this.adxContextMenuButtonDecrypt.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxContextMenuButtonDecrypt_PropertyChanging);
            //
            // AddinModule
            //
            this.AddinName = "FENNEDOR Outlook Addin";
            this.RegisterForAllUsers = true;
            this.SupportedApps = ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.AddinBeginShutdown += new ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            this.OnSendMessage += new ADXSendMessage_EventHandler(this.AddinModule_OnSendMessage);
            this.OnRibbonLoaded += new ADXRibbonLoaded_EventHandler(this.AddinModule_OnRibbonLoaded);
            this.OfficeColorSchemeChanged += new OfficeColorSchemeChanged_EventHandler(this.AddinModule_OfficeColorSchemeChanged);
        }

        #endregion
    }
}
