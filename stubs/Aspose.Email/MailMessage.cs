// Stand-in for Aspose.Email (MailMessage, MailAddress, LinkedResource, save options, Mime.HeaderCollection, the Mapi
// namespace): the members the add-in calls, doing the message work with MimeKit (.eml and .msg are both written as MIME).
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Email.Mime;
using MimeKit;

namespace Aspose.Email
{
    public class MailMessage : IDisposable
    {
        readonly MimeMessage _message;

        MailMessage(MimeMessage message)
        {
            _message = message;
            Headers = new HeaderCollection(message.Headers);
        }

        public static MailMessage Load(string path) => new MailMessage(MimeMessage.Load(path));

        public HeaderCollection Headers { get; }

        public DateTime Date
        {
            get => _message.Date.LocalDateTime;
            set => _message.Date = new DateTimeOffset(value);
        }

        public string MessageId
        {
            get => _message.MessageId;
            set => _message.MessageId = value;
        }

        public MailAddress From
        {
            get => _message.From.Mailboxes.Select(m => new MailAddress(m.Address, m.Name)).FirstOrDefault();
            set
            {
                _message.From.Clear();
                if (value != null)
                    _message.From.Add(new MailboxAddress(value.DisplayName, value.Address));
            }
        }

        /// <summary>The parts of every multipart/related body other than its root (the resources the HTML body refers to).</summary>
        public IList<LinkedResource> LinkedResources =>
            EnumerateRelated(_message.Body).SelectMany(r => r.Where(p => p != r.Root && p is MimePart))
                .Select(p => new LinkedResource(p)).ToList();

        static IEnumerable<MultipartRelated> EnumerateRelated(MimeEntity entity)
        {
            if (entity is MultipartRelated related)
                yield return related;
            if (entity is Multipart multipart)
                foreach (var child in multipart.SelectMany(EnumerateRelated))
                    yield return child;
            if (entity is MessagePart part && part.Message != null)
                foreach (var child in EnumerateRelated(part.Message.Body))
                    yield return child;
        }

        public void Save(string path, SaveOptions options)
        {
            if (options is MsgSaveOptions msg && !msg.PreserveOriginalDates)
                _message.Date = DateTimeOffset.Now;
            _message.WriteTo(FormatOptions.Default, path);
        }

        public void Dispose() => _message.Dispose();
    }

    public class MailAddress
    {
        public MailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string Address { get; }
        public string DisplayName { get; }

        public override string ToString() => new MailboxAddress(DisplayName, Address).ToString();
    }

    public class LinkedResource
    {
        internal LinkedResource(MimeEntity entity) => Headers = new HeaderCollection(entity.Headers);

        public HeaderCollection Headers { get; }
    }

    public abstract class SaveOptions
    {
        public static EmlSaveOptions DefaultEml => new EmlSaveOptions();
        public static MsgSaveOptions DefaultMsgUnicode => new MsgSaveOptions();
    }

    public class EmlSaveOptions : SaveOptions
    {
    }

    /// <summary>.msg output is MIME here; without PreserveOriginalDates the saved message is dated at saving.</summary>
    public class MsgSaveOptions : SaveOptions
    {
        public bool PreserveOriginalDates { get; set; }
    }
}

namespace Aspose.Email.Mime
{
    /// <summary>The header list of a message or of one of its parts.</summary>
    public class HeaderCollection
    {
        readonly HeaderList _headers;

        internal HeaderCollection(HeaderList headers) => _headers = headers;

        public bool Contains(string name) => _headers.Contains(name);

        public void Remove(string name)
        {
            while (_headers.Remove(name)) { }
        }

        public void Add(string name, string value) => _headers.Add(name, value);

        public string[] GetValues(string name) =>
            _headers.Where(h => h.Field.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value.Trim()).ToArray();
    }
}

namespace Aspose.Email.Mapi
{
    // The add-in imports this namespace without using a type of it.
    static class MapiNamespace
    {
    }
}
