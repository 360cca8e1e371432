// Stand-in for Add-in Express's add-in module (AddinExpress.MSO.ADXAddinModule): registration by ProgId, the
// lifecycle a host raises, errors of handlers, SendMessage, and the ribbon as the host shows and clicks it.
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXError_EventHandler(ADXErrorEventArgs e);
    public delegate void ADXRibbonLoaded_EventHandler(object sender, IRibbonUI ribbon);
    public delegate void OfficeColorSchemeChanged_EventHandler(object sender, OfficeColorScheme theme);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    [Flags] public enum ADXOfficeHostApp { ohaExcel = 1, ohaWord = 2, ohaOutlook = 4, ohaPowerPoint = 8 }
    /// <summary>ShutdownAddin: the host raises AddinBeginShutdown and AddinFinalize when it quits; otherwise (Outlook's fast
    /// shutdown) it does not, and the add-in handles Quit itself.</summary>
    public enum OutlookShutdownBehavior { ShutdownAddin, ShutdownOutlookOnlyIfNeeded }
    public enum OfficeColorScheme { Colorful, DarkGray, Black, White }

    public class ADXErrorEventArgs : EventArgs
    {
        public ADXErrorEventArgs(Exception error) { ADXError = error; }
        public Exception ADXError { get; }
        public bool Handled { get; set; }
    }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message) { Message = message; }
        public int Message { get; }
    }

    /// <summary>The ribbon as given to OnRibbonLoaded.</summary>
    public interface IRibbonUI { }

    public class ADXAddinModule : Component
    {
        static readonly Dictionary<string, Type> Registered = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        Control _messageWindow;
        readonly List<ADXOutlookAppEvents> _appEvents = new List<ADXOutlookAppEvents>();
        bool _controlsInstalled = true;
        IContainer _components;

        public ADXAddinModule() { CurrentInstance = this; }

        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public string HostVersion => (HostApplication as _Application)?.Version;
        public OutlookShutdownBehavior OutlookShutdownBehavior { get; set; }
        public string AddinName { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        /// <summary>Exceptions of handlers that OnError did not mark handled (also printed).</summary>
        public List<Exception> UnhandledErrors { get; } = new List<Exception>();

        public event ADXEvents_EventHandler AddinInitialize, AddinStartupComplete, AddinBeginShutdown, AddinFinalize;
        public event ADXError_EventHandler OnError;
        public event ADXRibbonLoaded_EventHandler OnRibbonLoaded;
        public event OfficeColorSchemeChanged_EventHandler OfficeColorSchemeChanged;
        public event ADXSendMessage_EventHandler OnSendMessage;

        public virtual IContainer GetContainer() => _components ?? (_components = new System.ComponentModel.Container());
        /// <summary>Takes the add-in's controls out of the host's ribbon.</summary>
        public virtual void UninstallControls() { _controlsInstalled = false; }

        /// <summary>Registers the module type under its ProgId so that a host can create it.</summary>
        public static void ADXRegister(Type t) { lock (Registered) Registered[ProgIdOf(t) ?? t.FullName] = t; }
        public static void ADXUnregister(Type t) { lock (Registered) Registered.Remove(ProgIdOf(t) ?? t.FullName); }
        static string ProgIdOf(Type t) => t.GetCustomAttribute<ProgIdAttribute>()?.Value;

        /// <summary>Registers the module types of an assembly as registration does (their [ComRegisterFunction] methods)
        /// and creates the module registered under <paramref name="progId"/>.</summary>
        public static ADXAddinModule Load(string assemblyPath, string progId)
        {
            // As a COM host does, the add-in's own folder is searched for the assemblies it needs.
            var folder = Path.GetDirectoryName(Path.GetFullPath(assemblyPath));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var candidate = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            var assembly = Assembly.LoadFrom(assemblyPath);
            foreach (var type in assembly.GetTypes().Where(t => typeof(ADXAddinModule).IsAssignableFrom(t) && ProgIdOf(t) != null))
                foreach (var register in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.IsDefined(typeof(ComRegisterFunctionAttribute))))
                    register.Invoke(null, new object[] { type });
            return Create(progId);
        }

        /// <summary>Creates the module registered under a ProgId.</summary>
        public static ADXAddinModule Create(string progId)
        {
            Type type;
            lock (Registered)
                if (!Registered.TryGetValue(progId, out type)) throw new COMException("Class not registered: " + progId, unchecked((int)0x80040154));
            return (ADXAddinModule)Activator.CreateInstance(type);
        }

        /// <summary>What the host does on loading the add-in: sets the host application, raises AddinInitialize, connects the
        /// event components, loads the ribbon and raises AddinStartupComplete. Call it on the UI thread.</summary>
        public void Connect(object hostApplication)
        {
            CurrentInstance = this;
            HostApplication = hostApplication;
            _messageWindow = new Control();
            _messageWindow.CreateControl();
            _ = _messageWindow.Handle;
            Guard(() => AddinInitialize?.Invoke(this, EventArgs.Empty));
            if (hostApplication is Microsoft.Office.Interop.Outlook.Application app)
                foreach (var events in Components.OfType<ADXOutlookAppEvents>()) { events.Connect(this, app); _appEvents.Add(events); }
            Guard(() => OnRibbonLoaded?.Invoke(this, new RibbonUI()));
            Guard(() => AddinStartupComplete?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>What the host does on unloading the add-in: AddinBeginShutdown and AddinFinalize unless the shutdown
        /// behaviour leaves them out; the event components are disconnected.</summary>
        public void Disconnect()
        {
            if (OutlookShutdownBehavior == OutlookShutdownBehavior.ShutdownAddin) Guard(() => AddinBeginShutdown?.Invoke(this, EventArgs.Empty));
            foreach (var events in _appEvents) events.Disconnect();
            _appEvents.Clear();
            if (OutlookShutdownBehavior == OutlookShutdownBehavior.ShutdownAddin) Guard(() => AddinFinalize?.Invoke(this, EventArgs.Empty));
            _messageWindow?.Dispose();
            _messageWindow = null;
            HostApplication = null;
        }

        /// <summary>Raises OnSendMessage later on the UI thread (the thread that connected the module).</summary>
        public void SendMessage(int message)
        {
            var window = _messageWindow ?? throw new InvalidOperationException("The add-in is not connected to a host.");
            window.BeginInvoke((Action)(() => Guard(() => OnSendMessage?.Invoke(this, new ADXSendMessageEventArgs(message)))));
        }

        /// <summary>The host changed its color scheme.</summary>
        public void ChangeColorScheme(OfficeColorScheme scheme) => Guard(() => OfficeColorSchemeChanged?.Invoke(this, scheme));

        /// <summary>Runs a handler; its exception goes to OnError, and is printed when OnError leaves it unhandled.</summary>
        internal void Guard(Action handler)
        {
            try { handler(); }
            catch (Exception ex)
            {
                var e = new ADXErrorEventArgs(ex is TargetInvocationException t ? t.InnerException : ex);
                try { OnError?.Invoke(e); } catch (Exception inner) { e = new ADXErrorEventArgs(inner); }
                if (e.Handled) { Console.WriteLine("add-in error (handled by its OnError): " + e.ADXError.Message); return; }
                UnhandledErrors.Add(e.ADXError);
                Console.WriteLine("error: add-in: " + e.ADXError.Message);
            }
        }

        IEnumerable<object> Components => GetContainer()?.Components.Cast<object>() ?? Array.Empty<object>();

        /// <summary>The ribbon controls of the add-in shown in a window (an inspector or explorer).</summary>
        public IEnumerable<ADXRibbonControl> RibbonControls(object window) =>
            _controlsInstalled ? Components.OfType<ADXRibbonControl>().Where(c => !(c is ADXRibbonTab || c is ADXRibbonGroup || c is ADXRibbonContextMenu) && c.IsShownIn(window)) : Enumerable.Empty<ADXRibbonControl>();

        /// <summary>The context a control gets in a window: the selection for a context-menu control, else the window.</summary>
        public static object ContextOf(ADXRibbonControl control, object window) =>
            control.Root is ADXRibbonContextMenu && window is Explorer explorer ? explorer.Selection : window;

        /// <summary>Asks the control's PropertyChanging for the value of a property before the host shows it.</summary>
        public object GetState(ADXRibbonControl control, ADXRibbonControlPropertyType type, object window)
        {
            var value = type == ADXRibbonControlPropertyType.PropertyEnabled ? control.Enabled : type == ADXRibbonControlPropertyType.PropertyVisible ? control.Visible
                : type == ADXRibbonControlPropertyType.PropertyPressed ? control.Pressed : (object)control.Caption;
            var e = new ADXRibbonPropertyChangingEventArgs(type, value, ContextOf(control, window));
            Guard(() => control.RaisePropertyChanging(e));
            return e.Value;
        }

        /// <summary>Clicks the control with this caption or id in a window: asks whether it is visible and enabled, flips a
        /// toggle button's Pressed and raises OnClick with the context the window gives.</summary>
        public ADXRibbonControl Click(string captionOrId, object window)
        {
            var control = RibbonControls(window).FirstOrDefault(c => c.Id == captionOrId) ?? RibbonControls(window).FirstOrDefault(c => string.Equals(c.Caption, captionOrId, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"No ribbon control '{captionOrId}' in this window.");
            if (!(GetState(control, ADXRibbonControlPropertyType.PropertyVisible, window) is true)) throw new InvalidOperationException($"The control '{control.Caption}' is hidden.");
            if (!(GetState(control, ADXRibbonControlPropertyType.PropertyEnabled, window) is true)) throw new InvalidOperationException($"The control '{control.Caption}' is disabled.");
            if (control.ToggleButton) control.Pressed = !control.Pressed;
            Guard(() => control.RaiseClick(new RibbonControl(control.Id, ContextOf(control, window), control.Tag), control.Pressed));
            return control;
        }

        sealed class RibbonUI : IRibbonUI { }
    }
}
