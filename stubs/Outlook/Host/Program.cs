// Stand-in for Outlook the program (Outlook.exe): loads an add-in module by its ProgId, runs a Windows Forms message
// loop on its main thread, and acts on typed commands read from standard input (one a line) on that thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    static class Program
    {
        const string Usage = "usage: Outlook.exe [--spool DIR] [--address SMTP] [--name DISPLAYNAME] [--version 16.0.0.0] [--hidden] [ADDIN.dll PROGID]";
        static Outlook.Application _app;
        static ADXAddinModule _module;
        static Control _ui;
        static volatile int _executing;
        static readonly AutoResetEvent Blocked = new AutoResetEvent(false);

        [STAThread]
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var positional = new List<string>();
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--hidden") options["hidden"] = "1";
                else if (args[i].StartsWith("--") && i + 1 < args.Length) options[args[i].Substring(2)] = args[++i];
                else positional.Add(args[i]);
            if (positional.Count == 1 || args.Contains("--help")) { Console.WriteLine(Usage); return 2; }
            options.TryGetValue("address", out var address);
            options.TryGetValue("name", out var name);
            options.TryGetValue("spool", out var spool);
            _app = address == null ? new Outlook.Application() : new Outlook.Application(spool, address, name);
            if (address == null && spool != null) _app.Session.SpoolFolder = spool;
            _app.Visible = !options.ContainsKey("hidden");
            if (options.TryGetValue("version", out var version)) _app.Version = version;
            _ui = new Control();
            _ui.CreateControl();
            _ = _ui.Handle;
            Application.Idle += (s, e) => { if (_executing > 0 && Application.OpenForms.Cast<Form>().Any(f => f.Modal)) Blocked.Set(); };
            // The start runs inside the message loop, so a dialog the add-in shows at startup can be
            // answered with the commands that follow.
            _ui.BeginInvoke((Action)(() => { try
            {
                // The explorer is open before the add-in starts, so windows the add-in's start
                // leaves to the commands (a dialog answered, a new mail) stay in front.
                var explorer = _app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).GetExplorer();
                if (positional.Count == 2)
                {
                    _module = ADXAddinModule.Load(Path.GetFullPath(positional[0]), positional[1]);
                    Console.WriteLine($"loaded {_module.GetType().FullName} ({positional[1]})");
                    _module.Connect(_app);
                    Console.WriteLine("add-in started");
                }
                Console.WriteLine($"outlook {_app.Version} ready: {_app.Session.CurrentUser.Name} <{_app.Session.CurrentUser.Address}>, spool {_app.Session.SpoolFolder}; explorer: {explorer.Caption}");
            }
            catch (Exception ex) { Console.WriteLine("error: " + (ex.InnerException ?? ex).Message); } }));
            new Thread(ReadCommands) { IsBackground = true, Name = "stdin" }.Start();
            Application.Run();
            return 0;
        }

        /// <summary>Reads commands and runs each on the UI thread; goes on to the next one when it has finished or waits in a dialog.</summary>
        static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                var parts = line.Split(new[] { ' ' }, 2);
                if (parts[0] == "sleep") { Thread.Sleep(int.Parse(parts[1])); continue; }
                var done = new ManualResetEvent(false);
                Blocked.Reset();
                _ui.BeginInvoke((Action)(() =>
                {
                    _executing++;
                    try { Execute(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1].Trim() : ""); }
                    catch (Exception ex) { Console.WriteLine("error: " + (ex.InnerException ?? ex).Message); }
                    finally { _executing--; done.Set(); }
                }));
                if (WaitHandle.WaitAny(new WaitHandle[] { done, Blocked }) == 1) Console.WriteLine("(waiting in a dialog)");
                if (parts[0] == "quit") return;
            }
            _ui.BeginInvoke((Action)(() => Execute("quit", "")));
        }

        static Outlook.MailItem CurrentItem()
        {
            var window = _app.ActiveWindow();
            return (window as Outlook.Inspector)?.CurrentItem as Outlook.MailItem ?? (window as Outlook.Explorer)?.ActiveInlineResponse as Outlook.MailItem
                ?? throw new InvalidOperationException("No mail is being written in the active window.");
        }

        static Outlook.MailItem SelectedItem() =>
            _app.ActiveWindow() is Outlook.Inspector i ? (Outlook.MailItem)i.CurrentItem
            : _app.ActiveExplorer()?.Selection.Cast<object>().OfType<Outlook.MailItem>().FirstOrDefault() ?? throw new InvalidOperationException("No item is selected.");

        static Outlook.Folder Folder(string name) => _app.Session.DefaultStore.GetFolder(name);

        /// <summary>"FOLDER INDEX|SUBJECT", the folder name being one of the store's (Sent Items has a space).</summary>
        static Outlook.MailItem FindItem(string arg)
        {
            var folder = new[] { "Sent Items", "Deleted Items", "Inbox", "Drafts", "Outbox" }.FirstOrDefault(f => arg.StartsWith(f + " ", StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("Expected: FOLDER INDEX|SUBJECT");
            var key = arg.Substring(folder.Length).Trim();
            return (Outlook.MailItem)Folder(folder).Items[int.TryParse(key, out var n) ? (object)n : key];
        }

        static string Describe(Outlook.MailItem m) =>
            $"{m.Subject} | from: {m.SenderName} <{m.SenderEmailAddress}> | to: {m.To} | categories: {m.Categories} | attachments: {string.Join(", ", m.Attachments.Cast<Outlook.Attachment>().Select(a => a.FileName))}";

        static void Execute(string command, string arg)
        {
            switch (command)
            {
                case "new":
                    var mail = (Outlook.MailItem)_app.CreateItem(Outlook.OlItemType.olMailItem);
                    Console.WriteLine("inspector: " + mail.Display()?.Caption);
                    break;
                case "to": CurrentItem().To = arg; Console.WriteLine("to: " + CurrentItem().To); break;
                case "cc": CurrentItem().CC = arg; Console.WriteLine("cc: " + CurrentItem().CC); break;
                case "bcc": CurrentItem().BCC = arg; Console.WriteLine("bcc: " + CurrentItem().BCC); break;
                case "subject": CurrentItem().Subject = arg; Console.WriteLine("subject: " + arg); break;
                case "body": CurrentItem().Body = arg.Replace("\\n", "\r\n"); Console.WriteLine("body set"); break;
                case "html": CurrentItem().HTMLBody = arg; Console.WriteLine("html body set"); break;
                case "attach": Console.WriteLine("attached: " + CurrentItem().Attachments.Add(Path.GetFullPath(arg)).FileName); break;
                case "save": CurrentItem().Save(); Console.WriteLine("saved in " + ((Outlook.MAPIFolder)CurrentItem().Parent).Name); break;
                case "send":
                    var item = CurrentItem();
                    item.Send();
                    Console.WriteLine(item.Sent ? "sent: " + string.Join(", ", item.LastSpooledFiles) : "send cancelled");
                    break;
                case "receive":
                    var received = _app.Session.Receive(arg.Length > 0 ? arg : null);
                    Console.WriteLine($"received {received.Count}" + string.Concat(received.Select(m => "\n  " + Describe(m))));
                    break;
                case "list":
                    var i = 0;
                    Console.WriteLine($"{arg}: {Folder(arg).Items.Count} item(s)");
                    foreach (Outlook.MailItem m in Folder(arg).Items) Console.WriteLine($"  {++i}. {Describe(m)}");
                    break;
                case "select":
                    var selected = FindItem(arg);
                    var explorer = _app.ActiveExplorer() ?? ((Outlook.MAPIFolder)selected.Parent).GetExplorer();
                    if (explorer.CurrentFolder != selected.Parent) explorer.CurrentFolder = (Outlook.MAPIFolder)selected.Parent;
                    explorer.ClearSelection();
                    explorer.AddToSelection(selected);
                    explorer.Activate();
                    Console.WriteLine("selected: " + Describe(selected));
                    break;
                case "explorer": (_app.ActiveExplorer() ?? Folder("Inbox").GetExplorer()).Activate(); Console.WriteLine("explorer active"); break;
                case "show":
                    var shown = arg.Length > 0 ? FindItem(arg) : SelectedItem();
                    Console.WriteLine("inspector: " + shown.Display()?.Caption + "\n  " + Describe(shown) + "\n  body: " + shown.Body);
                    break;
                case "reply": case "replyall": case "forward":
                    var inline = arg == "inline";
                    var source = SelectedItem();
                    var response = command == "reply" ? source.Reply() : command == "replyall" ? source.ReplyAll() : source.Forward();
                    if (response == null) { Console.WriteLine(command + " cancelled"); break; }
                    if (inline) { _app.ActiveExplorer().ShowInlineResponse(response); Console.WriteLine("inline response: " + response.Subject); }
                    else Console.WriteLine("inspector: " + response.Display()?.Caption);
                    break;
                case "close":
                    var window = _app.ActiveWindow();
                    if (window is Outlook.Inspector inspector) inspector.Close(arg == "discard" ? Outlook.OlInspectorClose.olDiscard : Outlook.OlInspectorClose.olSave);
                    else if (window is Outlook.Explorer x && x.ActiveInlineResponse != null) x.CloseInlineResponse();
                    else throw new InvalidOperationException("Nothing to close.");
                    Console.WriteLine("closed; active: " + (_app.ActiveWindow() as Outlook.Window)?.Caption);
                    break;
                case "click":
                    var control = Module().Click(arg, _app.ActiveWindow());
                    Console.WriteLine($"clicked {control.Caption} ({control.Id})" + (control.ToggleButton ? " pressed=" + control.Pressed : ""));
                    break;
                case "ribbon":
                    foreach (var c in Module().RibbonControls(_app.ActiveWindow()))
                        Console.WriteLine($"  {c.Caption} ({c.Id}) visible={Module().GetState(c, ADXRibbonControlPropertyType.PropertyVisible, _app.ActiveWindow())} enabled={Module().GetState(c, ADXRibbonControlPropertyType.PropertyEnabled, _app.ActiveWindow())}"
                            + (c.ToggleButton ? " pressed=" + Module().GetState(c, ADXRibbonControlPropertyType.PropertyPressed, _app.ActiveWindow()) : ""));
                    break;
                case "dialogs":
                    foreach (var f in Dialogs())
                        Console.WriteLine($"  [{f.Text}] " + string.Join(" ", Controls(f).Where(c => c is ButtonBase || c is TextBoxBase || c is Label).Where(c => c.Visible).Select(c => $"{c.GetType().Name}:{c.Name}:'{c.Text}'")));
                    break;
                case "press":
                    var target = Controls(TopDialog()).FirstOrDefault(c => c is ButtonBase && c.Visible && (c.Name == arg || c.Text.Replace("&", "") == arg)) ?? throw new InvalidOperationException("No button " + arg);
                    Console.WriteLine("pressed " + target.Text);
                    if (target is CheckBox box) box.Checked = !box.Checked; else if (target is Button button) button.PerformClick(); else ((ButtonBase)target).Select();
                    break;
                case "input":
                    var pair = arg.Split(new[] { ' ' }, 2);
                    (Controls(TopDialog()).FirstOrDefault(c => c is TextBoxBase && c.Name == pair[0]) ?? throw new InvalidOperationException("No text box " + pair[0])).Text = pair.Length > 1 ? pair[1] : "";
                    Console.WriteLine("typed into " + pair[0]);
                    break;
                case "quit":
                    _app.Quit();
                    _module?.Disconnect();
                    Console.WriteLine("bye");
                    Application.ExitThread();
                    break;
                default: throw new InvalidOperationException("Unknown command: " + command);
            }
        }

        static ADXAddinModule Module() => _module ?? throw new InvalidOperationException("No add-in loaded.");
        static IEnumerable<Form> Dialogs() => Application.OpenForms.Cast<Form>().Where(f => f.Modal || f.Owner != null).ToList();
        static Form TopDialog() => Dialogs().LastOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
        static IEnumerable<Control> Controls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
    }
}
