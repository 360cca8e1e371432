/*
 * Reads and writes a message's envelope as header lines. Saving builds a HeaderList with the
 * version, one From field and one field per To, Cc and Bcc address, in that order, and writes each
 * header on its own line. Loading first clears the current values and parses the headers with
 * MimeKit. It requires the version and From fields and throws if either is missing, while
 * recipient fields are optional and may repeat.
 */
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fennedor.Common
{
    /// <summary>
    /// Plain header block naming a message's version, sender and recipients, written as X-FENNEDOR
    /// fields.
    /// </summary>
    public class FennedorEnvelope
    {
        /// <summary>
        /// Applied by the initializer and by Clear; a loaded file replaces it with its own value.
        /// </summary>
        private static readonly string DEFAULT_VERSION = "1.0";

        public static readonly string VERSION_FIELD = "X-FENNEDOR";
        public static readonly string FROM_FIELD = "X-FENNEDOR-From";
        public static readonly string TO_FIELD = "X-FENNEDOR-To";
        public static readonly string CC_FIELD = "X-FENNEDOR-Cc";
        public static readonly string BCC_FIELD = "X-FENNEDOR-Bcc";

        public string Version { get; set; } = DEFAULT_VERSION;
        public MailboxAddress From { get; set; }
        public List<MailboxAddress> To { get; set; } = new List<MailboxAddress>();
        public List<MailboxAddress> Cc { get; set; } = new List<MailboxAddress>();
        public List<MailboxAddress> Bcc { get; set; } = new List<MailboxAddress>();

        private void ParseVersion(HeaderList headerList)
        {
            // The HeaderList indexer gives the value of the first matching header, or null when
            // the field is absent.
            var version = headerList[VERSION_FIELD];
            if (version == null)
            {
                throw new Exception($"Missing {VERSION_FIELD} field.");
            }
            else
            {
                Version = version;
            }
        }

        private void ParseFrom(HeaderList headerList)
        {
            var from = headerList[FROM_FIELD];
            if (from == null)
            {
                throw new Exception($"Missing {FROM_FIELD} field.");
            }
            else
            {
                // MailboxAddress.Parse throws on text that is not a mailbox, so a malformed From
                // aborts loading.
                From = MailboxAddress.Parse(from);
            }
        }

        private void ParseRecipients(HeaderList headerList)
        {
            // Each repeated header adds one address, in file order, and an envelope with no
            // recipient fields loads with empty lists.
            foreach (var header in headerList.Where(h => h.Field == TO_FIELD))
            {
                var recipient = MailboxAddress.Parse(header.Value);
                To.Add(recipient);
            }
            foreach (var header in headerList.Where(h => h.Field == CC_FIELD))
            {
                var recipient = MailboxAddress.Parse(header.Value);
                Cc.Add(recipient);
            }
            foreach (var header in headerList.Where(h => h.Field == BCC_FIELD))
            {
                var recipient = MailboxAddress.Parse(header.Value);
                Bcc.Add(recipient);
            }
        }

        public void Clear()
        {
            Version = DEFAULT_VERSION;
            From = null;
            To.Clear();
            Cc.Clear();
            Bcc.Clear();
        }

        public void LoadFromFile(string filename)
        {
            // Clear runs first because ParseRecipients appends; without it, loading twice into one
            // instance would duplicate the recipients.
            Clear();
            using (FileStream envelopeFile = File.OpenRead(filename))
            {
                // The false argument turns off persistent parsing, so nothing parsed keeps
                // referring to the file after it is closed.
                var parser = new MimeParser(envelopeFile, false);
                HeaderList headerList = parser.ParseHeaders();
                ParseVersion(headerList);
                ParseFrom(headerList);
                ParseRecipients(headerList);
            }
        }

        public void SaveToFile(string filename)
        {
            var headerList = new HeaderList();
            headerList.Add(VERSION_FIELD, Version);
            // From must be set before saving, because it is dereferenced without a check.
            headerList.Add(FROM_FIELD, From.ToString());
            foreach (var to in To)
            {
                headerList.Add(TO_FIELD, to.ToString());
            }
            foreach (var cc in Cc)
            {
                headerList.Add(CC_FIELD, cc.ToString());
            }
            foreach (var bcc in Bcc)
            {
                headerList.Add(BCC_FIELD, bcc.ToString());
            }
            using (var envelopeFile = new StreamWriter(filename))
            {
                foreach (var header in headerList)
                {
                    envelopeFile.WriteLine(header.ToString());
                }
            }
        }

        public static FennedorEnvelope FromFile(string filename)
        {
            // Loading errors propagate, so a half-filled envelope is never returned.
            var envelope = new FennedorEnvelope();
            envelope.LoadFromFile(filename);
            return envelope;
        }
    }
}
