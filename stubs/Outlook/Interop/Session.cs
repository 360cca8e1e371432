// Stand-in for Outlook's Application, NameSpace (session), stores, folders, accounts and categories
// (Microsoft.Office.Interop.Outlook): one in-memory profile; sending and receiving go through a spool folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Base of every object of the stand-in: the application and session it belongs to.</summary>
    public abstract class OutlookObject
    {
        public Application Application { get; internal set; }
        public NameSpace Session => Application?.Session;
        internal static string NewId() => Guid.NewGuid().ToString("N").ToUpperInvariant();
        internal static COMException Error(string message) => new COMException(message, unchecked((int)0x80004005));
    }

    /// <summary>A 1-based collection as Outlook hands them out; an index is a number or a name.</summary>
    public abstract class OutlookCollection<T> : OutlookObject, IEnumerable where T : class
    {
        internal readonly List<T> List = new List<T>();
        public int Count => List.Count;
        public object Parent { get; internal set; }
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
        protected virtual string NameOf(T item) => null;
        protected T Get(object index)
        {
            if (index is string name)
                return List.FirstOrDefault(x => string.Equals(NameOf(x), name, StringComparison.OrdinalIgnoreCase)) ?? throw Error("The object could not be found: " + name);
            var i = Convert.ToInt32(index);
            if (i < 1 || i > List.Count) throw Error("Array index out of bounds.");
            return List[i - 1];
        }
    }

    public interface _Application
    {
        NameSpace Session { get; }
        string Version { get; }
        string Name { get; }
        Inspector ActiveInspector();
        Explorer ActiveExplorer();
        object ActiveWindow();
        object CreateItem(OlItemType itemType);
        NameSpace GetNamespace(string type);
        void Quit();
    }

    public delegate void ItemSendEventHandler(object Item, ref bool Cancel);

    public class Application : OutlookObject, _Application
    {
        static Application() { ReleaseComObjectPatch.Install(); }

        /// <summary>A profile for the given user; mail sent goes to, and received mail comes from, <paramref name="spoolFolder"/>.</summary>
        public Application(string spoolFolder, string smtpAddress, string displayName)
        {
            Application = this;
            Session = new NameSpace(this, spoolFolder ?? Path.Combine(Path.GetTempPath(), "outlook-spool"), smtpAddress, displayName ?? smtpAddress);
        }
        public Application() : this(null, Environment.UserName.ToLowerInvariant() + "@" + Environment.MachineName.ToLowerInvariant(), Environment.UserName) { }

        public new NameSpace Session { get; }
        public string Name => "Outlook";
        public string Version { get; set; } = "16.0.0.0";
        /// <summary>Whether inspectors and explorers are shown as windows (the host program sets it).</summary>
        public bool Visible { get; set; }
        public List<Inspector> Inspectors { get; } = new List<Inspector>();
        public List<Explorer> Explorers { get; } = new List<Explorer>();
        internal Window Active;

        public event Action<Inspector> NewInspector;
        public event Action<Explorer> NewExplorer;
        public event ItemSendEventHandler ItemSend;
        public event Action<object> ItemLoad;
        public event Action Quitting;

        public Inspector ActiveInspector() => Active as Inspector ?? Inspectors.LastOrDefault();
        public Explorer ActiveExplorer() => Active as Explorer ?? Explorers.LastOrDefault();
        public object ActiveWindow() => Active;
        public NameSpace GetNamespace(string type) => Session;

        public object CreateItem(OlItemType itemType)
        {
            var item = new MailItem(this) { Parent = Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts) };
            item.SendUsingAccount = Session.Accounts[1];
            return item;
        }

        /// <summary>Closes every window and raises Quit.</summary>
        public void Quit()
        {
            foreach (var i in Inspectors.ToList()) i.Close(OlInspectorClose.olDiscard);
            foreach (var e in Explorers.ToList()) e.Close();
            Quitting?.Invoke();
        }

        internal void OnNewInspector(Inspector i) { Inspectors.Add(i); NewInspector?.Invoke(i); }
        internal void OnNewExplorer(Explorer e) { Explorers.Add(e); NewExplorer?.Invoke(e); }
        internal bool OnItemSend(object item) { bool cancel = false; ItemSend?.Invoke(item, ref cancel); return cancel; }
        internal void OnItemLoad(object item) => ItemLoad?.Invoke(item);
        internal void OnWindowClosed(Window w)
        {
            Inspectors.Remove(w as Inspector);
            Explorers.Remove(w as Explorer);
            if (Active == w) Active = (Window)Inspectors.LastOrDefault() ?? Explorers.LastOrDefault();
        }
    }

    public class NameSpace : OutlookObject
    {
        internal NameSpace(Application app, string spoolFolder, string smtpAddress, string displayName)
        {
            Application = app;
            SpoolFolder = spoolFolder;
            CurrentUser = new Recipient(app, displayName, smtpAddress) { Resolved = true };
            Accounts = new Accounts { Application = app };
            Accounts.List.Add(new Account { Application = app, SmtpAddress = smtpAddress, DisplayName = displayName, UserName = displayName, CurrentUser = CurrentUser });
            Stores = new Stores { Application = app };
            Stores.List.Add(DefaultStore = new Store(app, smtpAddress ?? "Outlook"));
            Categories = new Categories { Application = app };
        }

        /// <summary>Where sent mail is written (one sub-folder per recipient address) and received mail is read from.</summary>
        public string SpoolFolder { get; set; }
        public Recipient CurrentUser { get; }
        public Accounts Accounts { get; }
        public Stores Stores { get; }
        public Store DefaultStore { get; }
        public Categories Categories { get; }
        public string Type => "MAPI";

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder) => DefaultStore.GetDefaultFolder(folder);

        public object GetItemFromID(string entryID, object entryIDStore = null) =>
            Stores.List.SelectMany(s => s.AllFolders).SelectMany(f => f.Items.List).FirstOrDefault(i => i.EntryID == entryID) ?? throw Error("The item could not be found: " + entryID);

        /// <summary>Reads a saved message (MIME, whatever the extension) into an item that belongs to no folder yet.</summary>
        public object OpenSharedItem(string path)
        {
            var item = Mime.Load(Application, MimeKit.MimeMessage.Load(path));
            Application.OnItemLoad(item);
            return item;
        }

        /// <summary>Receives the messages spooled for the current user into the Inbox.</summary>
        public void SendAndReceive(bool showProgressDialog) => Receive(null);

        /// <summary>Moves the .eml files of the spool folder of <paramref name="address"/> (default: the current user) into the Inbox; returns the new items.</summary>
        public List<MailItem> Receive(string address)
        {
            var dir = Path.Combine(SpoolFolder, (address ?? CurrentUser.Address ?? "").ToLowerInvariant());
            var inbox = (Folder)GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var received = new List<MailItem>();
            if (!Directory.Exists(dir)) return received;
            foreach (var file in Directory.GetFiles(dir, "*.eml").OrderBy(f => f))
            {
                var message = MimeKit.MimeMessage.Load(file);
                var item = Mime.Load(Application, message);
                item.Sent = true;
                item.UnRead = true;
                item.ReceivedTime = DateTime.Now;
                item.TransportHeaders = string.Join("\r\n", message.Headers.Select(h => h.ToString())) + "\r\n";
                inbox.Add(item);
                File.Delete(file);
                received.Add(item);
            }
            return received;
        }

        /// <summary>Writes the item as .eml once for every recipient address into the spool folder; returns the files.</summary>
        internal List<string> Transmit(MailItem item)
        {
            var message = Mime.ToMime(item, false);
            var files = new List<string>();
            foreach (var address in item.Recipients.List.Select(r => r.Address.ToLowerInvariant()).Distinct())
            {
                var dir = Path.Combine(SpoolFolder, address);
                Directory.CreateDirectory(dir);
                var file = Path.Combine(dir, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + NewId() + ".eml");
                message.WriteTo(file);
                files.Add(file);
            }
            return files;
        }
    }

    public class Stores : OutlookCollection<Store>
    {
        public Store this[object index] => Get(index);
        protected override string NameOf(Store item) => item.DisplayName;
    }

    public class Store : OutlookObject
    {
        readonly Dictionary<OlDefaultFolders, Folder> _folders = new Dictionary<OlDefaultFolders, Folder>();
        internal Store(Application app, string name)
        {
            Application = app;
            DisplayName = name;
            foreach (var f in new[] { (OlDefaultFolders.olFolderInbox, "Inbox"), (OlDefaultFolders.olFolderDrafts, "Drafts"), (OlDefaultFolders.olFolderSentMail, "Sent Items"), (OlDefaultFolders.olFolderDeletedItems, "Deleted Items"), (OlDefaultFolders.olFolderOutbox, "Outbox") })
                _folders[f.Item1] = new Folder(app, this, f.Item2);
        }
        public string DisplayName { get; }
        public string StoreID { get; } = NewId();
        internal IEnumerable<Folder> AllFolders => _folders.Values;
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder) => _folders.TryGetValue(folder, out var f) ? f : throw Error("The folder does not exist: " + folder);
        /// <summary>A folder of the store by its name (Inbox, Drafts, Sent Items, Deleted Items, Outbox).</summary>
        public Folder GetFolder(string name) => _folders.Values.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw Error("The folder does not exist: " + name);
    }

    public class MAPIFolder : OutlookObject
    {
        internal MAPIFolder(Application app, Store store, string name) { Application = app; Store = store; Name = name; Items = new Items { Application = app, Parent = this }; }
        public string Name { get; set; }
        public string EntryID { get; } = NewId();
        public string StoreID => Store.StoreID;
        public Store Store { get; }
        public object Parent => Store;
        public Items Items { get; }
        public string FolderPath => "\\\\" + Store.DisplayName + "\\" + Name;
        /// <summary>Opens an explorer showing this folder.</summary>
        public void Display() => GetExplorer();
        public Explorer GetExplorer()
        {
            var explorer = new Explorer(Application, (Folder)this);
            Application.OnNewExplorer(explorer);
            explorer.Activate();
            return explorer;
        }
        internal void Add(MailItem item)
        {
            (item.Parent as MAPIFolder)?.Items.List.Remove(item);
            item.Parent = this;
            if (item.EntryID == null) item.EntryID = NewId();
            if (!Items.List.Contains(item)) Items.List.Add(item);
        }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Application app, Store store, string name) : base(app, store, name) { }
    }

    public class Items : OutlookCollection<MailItem>
    {
        public object this[object index] => Get(index);
        protected override string NameOf(MailItem item) => item.Subject;
    }

    public class Accounts : OutlookCollection<Account>
    {
        public Account this[object index] => Get(index);
        protected override string NameOf(Account item) => item.DisplayName;
    }

    public class Account : OutlookObject
    {
        public string SmtpAddress { get; internal set; }
        public string DisplayName { get; internal set; }
        public string UserName { get; internal set; }
        public Recipient CurrentUser { get; internal set; }
        public Store DeliveryStore => Session.DefaultStore;
    }

    public class Categories : OutlookCollection<Category>
    {
        public Category this[object index] => Get(index);
        protected override string NameOf(Category item) => item.Name;
        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            if (List.Any(c => string.Equals(c.Name, Name, StringComparison.OrdinalIgnoreCase))) throw Error("A category with this name already exists: " + Name);
            var category = new Category { Application = Application, Name = Name, Color = Color is OlCategoryColor c ? c : OlCategoryColor.olCategoryColorNone };
            List.Add(category);
            return category;
        }
        public void Remove(object Index) => List.Remove(Get(Index));
    }

    public class Category : OutlookObject
    {
        public string Name { get; set; }
        public OlCategoryColor Color { get; set; }
        public string CategoryID { get; } = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
    }
}
