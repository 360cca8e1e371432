using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using CybeFen;
using CybeFen.Services;
using Microsoft.Extensions.DependencyInjection;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Security.Tests.Addin
{
    /// <summary>
    /// Starts the add-in in the Outlook stand-in. The start stops at the licence check, so the
    /// harness performs the steps that follow the licence line, in the program's own order.
    /// </summary>
    public sealed class AddinHarness : IDisposable
    {
        public Outlook.Application App { get; }
        public AddinModule Module { get; }
        public Exception StartError { get; private set; }

        public AddinHarness(string language = "", string address = "me@example.org", string spool = null, Action<Settings> configure = null)
        {
            // Not installed would ask at startup; a file that exists stands for the installed application.
            Settings.Instance.DesktopApplicationPath = typeof(AddinHarness).Assembly.Location;
            App = new Outlook.Application(spool ?? Path.Combine(Path.GetTempPath(), "spool-" + Guid.NewGuid().ToString("N")), address, address);
            Module = new AddinModule();
            Module.OnError += e => StartError = StartError ?? e.ADXError;
            Module.Connect(App);

            var app = CybeFen.App.Instance;
            Call(app, "InitializeSettings");
            Settings.Instance.Language = language;
            Settings.Instance.AskForEncryptionBeforeSend = false;
            Settings.Instance.AskForBeforeSend = false;
            Settings.Instance.SendDirect = false;
            configure?.Invoke(Settings.Instance);
            Call(app, "RegisterServices");
            Set(Module, "_synchronizationService", CybeFen.App.Provider.GetRequiredService<ISynchronizationService>());
            Set(Module, "_outlookItemEventsManager", Manager);
            Call(Module, "InitilizeOutlookCategories");
            Call(Module, "SetLanguage");
            Call(Module, "SetupControls");
        }

        public IOutlookItemEventsManager Manager => CybeFen.App.Provider.GetRequiredService<IOutlookItemEventsManager>();

        public Outlook.Explorer Explorer => App.ActiveExplorer() ?? App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).GetExplorer();

        public ADXRibbonControl Control(string name) =>
            (ADXRibbonControl)typeof(AddinModule).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Module);

        public Outlook.MailItem NewMail(string subject)
        {
            var mail = (Outlook.MailItem)App.CreateItem(Outlook.OlItemType.olMailItem);
            mail.To = "bob@example.org";
            mail.Subject = subject;
            return mail;
        }

        /// <summary>
        /// Runs the action while a timer works, in turn, the dialogs' controls named in steps: a
        /// button is pressed, a check box is ticked, "name=text" types into a box ("name={ENTER}" presses Enter in it), "close" closes
        /// the message box. Returns the texts of the message boxes met.
        /// </summary>
        public static string Answer(Action action, params string[] steps)
        {
            var shown = new System.Collections.Generic.List<string>();
            var next = 0;
            var deadline = DateTime.UtcNow.AddMinutes(3);
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    if (next >= steps.Length) { timer.Stop(); return; }
                    // A step still not possible after three minutes closes the dialogs, so a test fails instead of waiting.
                    if (DateTime.UtcNow > deadline) { timer.Stop(); Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close()); return; }
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    {
                        var message = form.Controls.Find("labelMessage", true).FirstOrDefault();
                        var step = steps[next].Split(new[] { '=' }, 2);
                        var target = step[0] == "close" ? message : form.Controls.Find(step[0], true).FirstOrDefault(c => c.Enabled && c.Visible);
                        if (target == null) continue;
                        next++;
                        if (message != null) shown.Add(message.Text);
                        if (step[0] == "close") form.Close();
                        else if (step.Length == 2 && step[1] == "{ENTER}") typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { new KeyEventArgs(Keys.Return) });
                        else if (step.Length == 2) target.Text = step[1];
                        else if (target is CheckBox box) box.Checked = !box.Checked;
                        // Clicked after the tick, so a dialog the click opens does not hold up the timer.
                        else form.BeginInvoke((Action)((Button)target).PerformClick);
                        return;
                    }
                };
                timer.Start();
                action();
            }
            return string.Join(" | ", shown);
        }

        /// <summary>Lets queued UI-thread work (SynchronizationService) run.</summary>
        public static void Pump(int milliseconds = 400)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);

        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        public void Dispose()
        {
            Manager.Shutdown();
            I18n.SetLanguage("en");
        }
    }
}
