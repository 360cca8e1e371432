// Stand-in for Outlook's MailItem and what hangs off it (Microsoft.Office.Interop.Outlook): recipients,
// attachments, PropertyAccessor, UserProperties, ItemProperties, AddressEntry, and the item's events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemCancelEventHandler(ref bool Cancel);
    public delegate void ItemObjectCancelEventHandler(object Item, ref bool Cancel);

    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    /// <summary>The item's Write event as the add-in subscribes to it through a cast.</summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_WriteEventHandler Write;
    }

    public class MailItem : OutlookObject, ItemEvents_10_Event
    {
        internal const string InternetHeaders = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        string _subject, _body, _html, _categories;

        internal MailItem(Application app)
        {
            Application = app;
            Recipients = new Recipients { Application = app, Parent = this };
            Attachments = new Attachments { Application = app, Parent = this };
            UserProperties = new UserProperties { Application = app, Parent = this };
        }

        public object Parent { get; internal set; }
        public string EntryID { get; internal set; }
        public string MessageClass { get; set; } = "IPM.Note";
        public Recipients Recipients { get; }
        public Attachments Attachments { get; }
        public UserProperties UserProperties { get; }
        public ItemProperties ItemProperties => new ItemProperties { Application = Application, Parent = this };
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this, Properties, ComputedProperty);
        public bool Sent { get; internal set; }
        public bool Saved { get; private set; }
        public bool UnRead { get; set; }
        public DateTime CreationTime { get; } = DateTime.Now;
        public DateTime SentOn { get; internal set; } = new DateTime(4501, 1, 1);
        public DateTime ReceivedTime { get; internal set; } = new DateTime(4501, 1, 1);
        public string SenderName { get; internal set; }
        public string SenderEmailAddress { get; internal set; }
        public string SenderEmailType => string.IsNullOrEmpty(SenderEmailAddress) ? "" : "SMTP";
        public AddressEntry Sender => string.IsNullOrEmpty(SenderEmailAddress) ? null : new AddressEntry { Application = Application, Name = SenderName, Address = SenderEmailAddress };
        public string SentOnBehalfOfName { get; set; }
        public Account SendUsingAccount { get; set; }
        internal string TransportHeaders;

        public string Subject { get => _subject; set => Set(ref _subject, value, nameof(Subject)); }
        /// <summary>Plain text; setting it turns the item into a plain-text message.</summary>
        public string Body { get => _body; set { _html = null; Set(ref _body, value, nameof(Body)); } }
        /// <summary>HTML; setting it also sets Body to the text of the HTML, as Outlook does.</summary>
        public string HTMLBody { get => _html; set { _body = HtmlToText(value); Set(ref _html, value, nameof(HTMLBody)); } }
        public OlBodyFormat BodyFormat => _html != null ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;
        public string Categories { get => _categories; set => Set(ref _categories, string.IsNullOrEmpty(value) ? null : value, nameof(Categories)); }
        public string To { get => Recipients.Names(OlMailRecipientType.olTo); set => Recipients.Replace(OlMailRecipientType.olTo, value); }
        public string CC { get => Recipients.Names(OlMailRecipientType.olCC); set => Recipients.Replace(OlMailRecipientType.olCC, value); }
        public string BCC { get => Recipients.Names(OlMailRecipientType.olBCC); set => Recipients.Replace(OlMailRecipientType.olBCC, value); }

        public event ItemCancelEventHandler Sending, Opening, Closing, Writing, BeforeCheckNames;
        public event ItemObjectCancelEventHandler Replying, ReplyingAll, Forwarding, BeforeDelete, BeforeAttachmentAdd, BeforeAttachmentSave, BeforeAttachmentRead;
        public event Action<string> PropertyChange, CustomPropertyChange;
        public event Action<object> AttachmentAdd, AttachmentRemove, AttachmentRead;
        public event Action BeforeRead, Read, AfterWrite, Unload;

        void Set(ref string field, string value, string name) { field = value; Saved = false; PropertyChange?.Invoke(name); }
        internal void LoadBodies(string text, string html) { _html = html; _body = text ?? HtmlToText(html) ?? ""; }
        internal void OnPropertyChange(string name) { Saved = false; PropertyChange?.Invoke(name); }
        internal void OnCustomPropertyChange(string name) { Saved = false; CustomPropertyChange?.Invoke(name); }
        event ItemEvents_10_WriteEventHandler ItemEvents_10_Event.Write
        {
            add => Writing += new ItemCancelEventHandler(value);
            remove => Writing -= new ItemCancelEventHandler(value);
        }
        internal static bool Raise(ItemCancelEventHandler h) { bool c = false; h?.Invoke(ref c); return c; }
        internal static bool Raise(ItemObjectCancelEventHandler h, object o) { bool c = false; h?.Invoke(o, ref c); return c; }
        internal bool OnBeforeAttachmentAdd(Attachment a) => Raise(BeforeAttachmentAdd, a);
        internal bool OnBeforeAttachmentSave(Attachment a) => Raise(BeforeAttachmentSave, a) || Raise(BeforeAttachmentRead, a);
        internal void OnAttachmentRead(Attachment a) => AttachmentRead?.Invoke(a);
        internal void OnAttachmentAdd(Attachment a) { Saved = false; AttachmentAdd?.Invoke(a); }
        internal void OnAttachmentRemove(Attachment a) { Saved = false; AttachmentRemove?.Invoke(a); }
        internal void OnRead() { BeforeRead?.Invoke(); Read?.Invoke(); }
        internal bool OnOpen() => Raise(Opening);
        internal void OnUnload() => Unload?.Invoke();

        internal static string HtmlToText(string html)
        {
            if (html == null) return null;
            var text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</tr>|</li>", "\r\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
        }

        object ComputedProperty(string name)
        {
            if (name.IndexOf("/proptag/0x007D", StringComparison.OrdinalIgnoreCase) > 0) return TransportHeaders ?? throw Missing(name);
            if (name.IndexOf("/proptag/0x0065", StringComparison.OrdinalIgnoreCase) > 0) return SenderEmailAddress ?? (Sent ? throw Missing(name) : SendUsingAccount?.SmtpAddress);
            if (name.IndexOf("/proptag/0x1080", StringComparison.OrdinalIgnoreCase) > 0) return !Sent ? -1 : ReceivedTime.Year == 4501 ? 0x103 : UnRead ? 0x101 : 0x100;
            return null;
        }
        internal static Exception Missing(string name) => Error($"The property \"{name}\" is unknown or cannot be found.");

        /// <summary>Stores the item in its folder (Drafts for a new one); raises Write and AfterWrite.</summary>
        public void Save()
        {
            if (Raise(Writing)) return;
            ((Parent as MAPIFolder) ?? Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts)).Add(this);
            Saved = true;
            AfterWrite?.Invoke();
        }

        /// <summary>Writes the item to a file: MIME for the message types (.msg as well as .eml), text or HTML for those types.</summary>
        public void SaveAs(string Path, object Type = null)
        {
            if (Type is OlSaveAsType t && t == OlSaveAsType.olTXT) File.WriteAllText(Path, Body ?? "");
            else if (Type is OlSaveAsType h && h == OlSaveAsType.olHTML) File.WriteAllText(Path, HTMLBody ?? WebUtility.HtmlEncode(Body ?? ""));
            else Mime.ToMime(this, !Sent).WriteTo(Path);
        }

        /// <summary>Raises Send on the item, then ItemSend on the application; unless cancelled writes the message into the
        /// spool folder of each recipient, moves the item to Sent Items and closes its windows.</summary>
        public void Send()
        {
            if (Sent) throw Error("This item has already been sent.");
            if (!Raise(BeforeCheckNames) && !Recipients.ResolveAll()) throw Error("Outlook does not recognize one or more names.");
            if (Recipients.Count == 0) throw Error("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            if (Raise(Sending) || Application.OnItemSend(this)) return;
            var account = SendUsingAccount ?? Session.Accounts[1];
            SenderEmailAddress = account.SmtpAddress;
            SenderName = account.DisplayName;
            Sent = true;
            SentOn = DateTime.Now;
            LastSpooledFiles = Session.Transmit(this);
            Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Add(this);
            Saved = true;
            foreach (var explorer in Application.Explorers.Where(e => e.ActiveInlineResponse == this).ToList()) explorer.CloseInlineResponse();
            foreach (var inspector in Application.Inspectors.Where(i => i.CurrentItem == this).ToList()) inspector.CloseWindow();
            OnUnload();
        }
        /// <summary>The spool files the last Send wrote.</summary>
        public List<string> LastSpooledFiles { get; private set; }

        /// <summary>Opens the item in an inspector (the one it has, if any).</summary>
        public Inspector Display(object Modal = null)
        {
            var inspector = Application.Inspectors.FirstOrDefault(i => i.CurrentItem == this);
            if (inspector == null)
            {
                if (OnOpen()) return null;
                inspector = new Inspector(Application, this);
                Application.OnItemLoad(this);
                OnRead();
                UnRead = false;
                Application.OnNewInspector(inspector);
            }
            inspector.Activate();
            return inspector;
        }
        public Inspector GetInspector => Application.Inspectors.FirstOrDefault(i => i.CurrentItem == this) ?? new Inspector(Application, this);

        /// <summary>Raises Close (cancelable), saves or discards as asked, closes the item's inspectors and unloads it.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (Raise(Closing)) return;
            if (SaveMode == OlInspectorClose.olSave && !Sent) Save();
            foreach (var inspector in Application.Inspectors.Where(i => i.CurrentItem == this).ToList()) inspector.CloseWindow();
            OnUnload();
        }

        /// <summary>Moves the item to Deleted Items, or removes it when it is there already; BeforeDelete can cancel.</summary>
        public void Delete()
        {
            if (Raise(BeforeDelete, this)) throw Error("The operation was cancelled.");
            var deleted = Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            foreach (var explorer in Application.Explorers) explorer.Deselect(this);
            foreach (var inspector in Application.Inspectors.Where(i => i.CurrentItem == this).ToList()) inspector.CloseWindow();
            if (Parent == deleted || EntryID == null) { deleted.Items.List.Remove(this); Parent = null; }
            else deleted.Add(this);
            OnUnload();
        }

        /// <summary>Moves the item into another folder and returns it; a move into its own folder fails.</summary>
        public object Move(MAPIFolder DestFldr)
        {
            if (DestFldr == null) throw new ArgumentNullException(nameof(DestFldr));
            if (Parent == DestFldr && EntryID != null) throw Error("Cannot move the items.");
            foreach (var explorer in Application.Explorers) explorer.Deselect(this);
            DestFldr.Add(this);
            return this;
        }

        /// <summary>A copy in the same folder.</summary>
        public object Copy()
        {
            var copy = Mime.Load(Application, Mime.ToMime(this, !Sent));
            copy.Sent = Sent; copy.SenderName = SenderName; copy.SenderEmailAddress = SenderEmailAddress;
            copy.Save();
            ((Parent as MAPIFolder) ?? Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts)).Add(copy);
            return copy;
        }

        public MailItem Reply() => Respond(false, true, "RE: ", Replying);
        public MailItem ReplyAll() => Respond(true, true, "RE: ", ReplyingAll);
        public MailItem Forward() => Respond(false, false, "FW: ", Forwarding);

        MailItem Respond(bool all, bool reply, string prefix, ItemObjectCancelEventHandler handler)
        {
            var response = (MailItem)Application.CreateItem(OlItemType.olMailItem);
            response._subject = prefix + Regex.Replace(Subject ?? "", "^(RE|FW|AW|WG): ", "", RegexOptions.IgnoreCase);
            var header = $"From: {SenderName} <{SenderEmailAddress}>\r\nSent: {SentOn}\r\nTo: {To}\r\nSubject: {Subject}";
            if (_html != null) response._html = "<div><br></div><hr>" + WebUtility.HtmlEncode(header).Replace("\r\n", "<br>") + "<br><br>" + _html;
            response._body = "\r\n\r\n" + header + "\r\n\r\n" + Body;
            if (reply)
            {
                var me = Session.CurrentUser.Address;
                if (!string.IsNullOrEmpty(SenderEmailAddress)) response.Recipients.Add(SenderName, SenderEmailAddress, OlMailRecipientType.olTo);
                if (all)
                    foreach (var r in Recipients.List.Where(r => r.Type != (int)OlMailRecipientType.olBCC && !string.Equals(r.Address, me, StringComparison.OrdinalIgnoreCase) && !string.Equals(r.Address, SenderEmailAddress, StringComparison.OrdinalIgnoreCase)))
                        response.Recipients.Add(r.Name, r.Address, (OlMailRecipientType)r.Type);
            }
            else
                foreach (var a in Attachments.List) response.Attachments.List.Add(new Attachment { Application = Application, Parent = response, FileName = a.FileName, DisplayName = a.DisplayName, Data = a.Data });
            return Raise(handler, response) ? null : response;
        }
    }

    public class Recipients : OutlookCollection<Recipient>
    {
        public Recipient this[object index] => Get(index);
        protected override string NameOf(Recipient item) => item.Name;
        MailItem Owner => (MailItem)Parent;

        /// <summary>Adds a recipient by "Name &lt;address&gt;", "address" or a name; it is resolved when it carries an address.</summary>
        public Recipient Add(string Name)
        {
            var r = Recipient.Parse(Application, Name);
            List.Add(r);
            Owner.OnPropertyChange("To");
            return r;
        }
        internal Recipient Add(string name, string address, OlMailRecipientType type)
        {
            var r = new Recipient(Application, name, address) { Type = (int)type, Resolved = true };
            List.Add(r);
            return r;
        }
        public void Remove(int Index) { List.Remove(Get(Index)); Owner.OnPropertyChange("To"); }
        public bool ResolveAll() => List.All(r => r.Resolve());
        internal string Names(OlMailRecipientType type) => string.Join("; ", List.Where(r => r.Type == (int)type).Select(r => r.Name));
        internal void Replace(OlMailRecipientType type, string value)
        {
            List.RemoveAll(r => r.Type == (int)type);
            foreach (var part in (value ?? "").Split(';', ',').Select(p => p.Trim()).Where(p => p.Length > 0))
                Add(part).Type = (int)type;
            Owner.OnPropertyChange(type == OlMailRecipientType.olTo ? "To" : type == OlMailRecipientType.olCC ? "CC" : "BCC");
        }
    }

    public class Recipient : OutlookObject
    {
        internal Recipient(Application app, string name, string address)
        {
            Application = app; Address = address; Name = string.IsNullOrEmpty(name) ? address : name;
        }
        internal static Recipient Parse(Application app, string text)
        {
            var m = Regex.Match(text ?? "", @"^\s*(?:""?([^""<]*?)""?\s*)?<([^>]+)>\s*$");
            if (m.Success) return new Recipient(app, m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim());
            var t = (text ?? "").Trim();
            return t.Contains("@") ? new Recipient(app, t, t) : new Recipient(app, t, null);
        }
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public string Name { get; set; }
        public string Address { get; internal set; }
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        public bool Resolved { get; internal set; }
        public AddressEntry AddressEntry => new AddressEntry { Application = Application, Name = Name, Address = Address };
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this, Properties, n => n.IndexOf("/proptag/0x39FE", StringComparison.OrdinalIgnoreCase) > 0 ? Address ?? throw MailItem.Missing(n) : null);
        /// <summary>A recipient resolves when it has an SMTP address, or when its name is the current user's.</summary>
        public bool Resolve()
        {
            if (Address == null && string.Equals(Name, Session?.CurrentUser.Name, StringComparison.OrdinalIgnoreCase)) Address = Session.CurrentUser.Address;
            return Resolved = Address != null && Address.Contains("@");
        }
    }

    public class AddressEntry : OutlookObject
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public string Name { get; internal set; }
        public string Address { get; internal set; }
        /// <summary>Entries of the stand-in are internet (SMTP) addresses; there is no Exchange directory.</summary>
        public string Type => "SMTP";
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this, _properties, n => n.IndexOf("/proptag/0x39FE", StringComparison.OrdinalIgnoreCase) > 0 ? Address : null);
        /// <summary>The Exchange user behind the entry: none for an SMTP entry.</summary>
        public ExchangeUser GetExchangeUser() => Type == "EX" ? new ExchangeUser { Application = Application, Name = Name, PrimarySmtpAddress = Address } : null;
    }

    public class ExchangeUser : OutlookObject
    {
        public string Name { get; internal set; }
        public string PrimarySmtpAddress { get; internal set; }
    }

    public class Attachments : OutlookCollection<Attachment>
    {
        public Attachment this[object index] => Get(index);
        protected override string NameOf(Attachment item) => item.FileName;
        MailItem Owner => (MailItem)Parent;

        /// <summary>Attaches a copy of the file <paramref name="Source"/>; the name of the attachment is the file's name.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var path = (string)Source;
            var a = new Attachment { Application = Application, Parent = Owner, FileName = Path.GetFileName(path), Data = File.ReadAllBytes(path) };
            a.DisplayName = DisplayName as string ?? a.FileName;
            if (Owner.OnBeforeAttachmentAdd(a)) throw Error("The operation was cancelled.");
            var position = Position is int p && p >= 1 && p <= List.Count ? p - 1 : List.Count;
            List.Insert(position, a);
            Owner.OnAttachmentAdd(a);
            return a;
        }
        public void Remove(int Index)
        {
            var a = Get(Index);
            List.Remove(a);
            Owner.OnAttachmentRemove(a);
        }
    }

    public class Attachment : OutlookObject
    {
        public object Parent { get; internal set; }
        public string FileName { get; internal set; }
        public string DisplayName { get; set; }
        public int Size => Data.Length;
        public OlAttachmentType Type => OlAttachmentType.olByValue;
        public int Index => ((MailItem)Parent).Attachments.List.IndexOf(this) + 1;
        internal byte[] Data;
        public void SaveAsFile(string Path)
        {
            var item = (MailItem)Parent;
            if (item.OnBeforeAttachmentSave(this)) throw Error("The operation was cancelled.");
            File.WriteAllBytes(Path, Data);
            item.OnAttachmentRead(this);
        }
        public void Delete() => ((MailItem)Parent).Attachments.Remove(Index);
    }

    /// <summary>Named properties of an item or recipient by their DASL name; some MAPI tags are computed from the item.</summary>
    public class PropertyAccessor : OutlookObject
    {
        readonly object _owner;
        readonly Dictionary<string, object> _values;
        readonly Func<string, object> _computed;
        internal PropertyAccessor(OutlookObject owner, Dictionary<string, object> values, Func<string, object> computed)
        { _owner = owner; Application = owner.Application; _values = values; _computed = computed; }
        public object Parent => _owner;
        public object GetProperty(string SchemaName)
        {
            if (_values.TryGetValue(SchemaName, out var value) && value != null) return value;
            return _computed(SchemaName) ?? throw MailItem.Missing(SchemaName);
        }
        public void SetProperty(string SchemaName, object Value)
        {
            _values[SchemaName] = Value;
            (_owner as MailItem)?.OnPropertyChange(SchemaName);
        }
        public void DeleteProperty(string SchemaName)
        {
            if (!_values.Remove(SchemaName)) throw MailItem.Missing(SchemaName);
            (_owner as MailItem)?.OnPropertyChange(SchemaName);
        }
    }

    public class UserProperties : OutlookCollection<UserProperty>
    {
        public UserProperty this[object index] => index is string name ? Find(name) : Get(index);
        protected override string NameOf(UserProperty item) => item.Name;
        public UserProperty Find(string Name, object Custom = null) => List.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        /// <summary>Adds the property, or returns the one of that name.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var p = Find(Name);
            if (p == null) List.Add(p = new UserProperty { Application = Application, Parent = Parent, Name = Name, Type = Type });
            return p;
        }
        public void Remove(int Index) => Get(Index).Delete();
    }

    public class UserProperty : OutlookObject
    {
        object _value;
        public object Parent { get; internal set; }
        public string Name { get; internal set; }
        public OlUserPropertyType Type { get; internal set; }
        public object Value
        {
            get => _value;
            set { _value = value; ((MailItem)Parent).OnCustomPropertyChange(Name); }
        }
        public void Delete()
        {
            var item = (MailItem)Parent;
            item.UserProperties.List.Remove(this);
            item.OnCustomPropertyChange(Name);
        }
    }

    /// <summary>The item's properties by name: its built-in properties and its user properties.</summary>
    public class ItemProperties : OutlookObject, System.Collections.IEnumerable
    {
        public object Parent { get; internal set; }
        MailItem Owner => (MailItem)Parent;
        static readonly string[] Names = typeof(MailItem).GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => p.Name).ToArray();
        public int Count => Names.Length + Owner.UserProperties.Count;
        public ItemProperty this[object index]
        {
            get
            {
                var names = Names.Concat(Owner.UserProperties.List.Select(p => p.Name)).ToList();
                var name = index is string s ? names.FirstOrDefault(n => string.Equals(n, s, StringComparison.OrdinalIgnoreCase)) : names.ElementAtOrDefault(Convert.ToInt32(index) - 1);
                return name == null ? null : new ItemProperty { Application = Application, Parent = Owner, Name = name };
            }
        }
        public System.Collections.IEnumerator GetEnumerator() { for (int i = 1; i <= Count; i++) yield return this[i]; }
    }

    public class ItemProperty : OutlookObject
    {
        public object Parent { get; internal set; }
        public string Name { get; internal set; }
        public object Value
        {
            get
            {
                var item = (MailItem)Parent;
                var p = typeof(MailItem).GetProperty(Name);
                return p != null ? p.GetValue(item) : item.UserProperties.Find(Name)?.Value;
            }
            set
            {
                var item = (MailItem)Parent;
                var p = typeof(MailItem).GetProperty(Name);
                if (p != null) p.SetValue(item, value); else item.UserProperties.Find(Name).Value = value;
            }
        }
    }
}
