using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Interop.Outlook;
using CybeFen.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CybeFen
{
    public static class MailItemExtensions
    {
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        private const string PR_SENT_REPRESENTING_EMAIL_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x0065001F";
        private const string SHOULD_ENCRYPT_HEADER_NAME = "X-FennedorShoudEncrypt";
        private const string FENNEDOR_CATEGORY = "FENNEDOR Mail";

        public static string GetTransportMessageHeaders(this MailItem mailItem)
        {
            // Yields null when the property value is not a string.
            return mailItem.PropertyAccessor.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS) as string;
        }

        /// <summary>
        /// Headers are stored as named string properties under one fixed property-set path, so Get,
        /// Set and Delete must build the same name.
        /// </summary>
        public static string GetHeader(this MailItem mailItem, string headerName)
        {
            var propertyName = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/" + headerName;
            // Any failure, such as the property being absent, is reported as null instead of an
            // exception.
            try
            {
                return mailItem.PropertyAccessor.GetProperty(propertyName) as string;
            }
            catch
            {
                return null;
            }
        }

        public static void SetHeader(this MailItem mailItem, string headerName, string _value)
        {
            var propertyName = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/" + headerName;
            mailItem.PropertyAccessor.SetProperty(propertyName, _value);
        }

        public static bool DeleteHeader(this MailItem mailItem, string headerName)
        {
            var propertyName = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/" + headerName;
            // Failures are swallowed. Callers get false rather than an exception.
            try
            {
                mailItem.PropertyAccessor.DeleteProperty(propertyName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Prefers the sent-representing address and falls back to the sending account's SMTP
        /// address. If neither is available it throws UnableToDetectTheSendingAccountException.
        /// </summary>
        public static string GetSendingAddress(this MailItem mailItem)
        {
            var value = (string)mailItem.PropertyAccessor.GetProperty(PR_SENT_REPRESENTING_EMAIL_ADDRESS);
            if (!String.IsNullOrEmpty(value))
            {
                return value;
            }
            Account account = mailItem.SendUsingAccount;
            try
            {
                if (account == null)
                {
                    throw new UnableToDetectTheSendingAccountException();
                }
                value = account.SmtpAddress;
                if (String.IsNullOrEmpty(value))
                {
                    throw new UnableToDetectTheSendingAccountException();
                }
            }
            finally
            {
                if (account != null)
                    Marshal.ReleaseComObject(account);
            }

            return value;
        }

        public static void RemoveAllRecipients(this MailItem mailItem)
        {
            var recipients = mailItem.Recipients;

            // The collection is 1-based and removal shifts later items down, so it deletes from
            // the end. With Count 3 it removes 3, 2, then 1.
            for (var i = recipients.Count; i > 0; i--)
            {
                recipients.Remove(i);
            }
            if (recipients != null)
                Marshal.ReleaseComObject(recipients);
        }

        public static void AddAttachment(this MailItem mailItem, string filename, string displayName)
        {
            var attachments = mailItem.Attachments;

            // Position 1 is passed as the attachment position. By-value attachments are copied
            // into the item.
            var attachment = attachments.Add(filename, OlAttachmentType.olByValue, 1, displayName);
            if (attachment != null)
                Marshal.ReleaseComObject(attachment);
            if (attachments != null)
                Marshal.ReleaseComObject(attachments);
        }

        public static void RemoveAllAttachments(this MailItem mailItem)
        {
            var attachments = mailItem.Attachments;

            for (var i = attachments.Count; i > 0; i--)
            {
                attachments.Remove(i);
            }
            if (attachments != null)
                Marshal.ReleaseComObject(attachments);
        }

        public static bool SaveAttachmentToFile(this MailItem item, string filename)
        {
            bool result = false;
            if (item == null)
            {
                return result;
            }

            Attachments attachments = item.Attachments;
            // Every attachment named "fennedor.securemail" is saved to the same file, so with
            // several matches the last one wins.
            for (int j = 1; j <= attachments.Count; j++)
            {
                var att = attachments[j];
                if (att != null)
                {
                    if (att.FileName == "fennedor.securemail")
                    {
                        att.SaveAsFile(filename);
                        result = true;
                    }

                    if (att != null)
                        Marshal.ReleaseComObject(att);
                }
            }
            if (attachments != null)
                Marshal.ReleaseComObject(attachments);

            return result;
        }

        public static void CopyAttachmentsFrom(this MailItem mail, MailItem srcMail)
        {
            var attachments = mail.Attachments;
            var srcAttachments = srcMail.Attachments;

            // Each source attachment goes through a temp file because adding by value needs a file
            // path. The file is deleted right after, so repeated names don't clash.
            string tempPath = System.IO.Path.GetTempPath();
            for (int i = 1; i <= srcAttachments.Count; i++)
            {
                var attachment = srcAttachments[i];
                // An invalid attachment name throws here and stops the loop. Attachments copied
                // before it stay on the target item.
                string tempFileName = GetTempAttachmentPath(tempPath, attachment.FileName);
                string displayName = attachment.DisplayName;
                attachment.SaveAsFile(tempFileName);

                attachments.Add(tempFileName, OlAttachmentType.olByValue, 1, displayName);
                System.IO.File.Delete(tempFileName);

                if (attachment != null)
                    Marshal.ReleaseComObject(attachment);
            }

            if (attachments != null)
                Marshal.ReleaseComObject(attachments);
            if (srcAttachments != null)
                Marshal.ReleaseComObject(srcAttachments);
        }

        /// <summary>
        /// Keeps only the file name part, so "C:\\x\\report.doc" becomes "report.doc" in the temp
        /// folder. Empty, ".", ".." or anything resolving outside the temp folder throws
        /// ArgumentException.
        /// </summary>
        private static string GetTempAttachmentPath(string tempPath, string fileName)
        {
            string name = System.IO.Path.GetFileName(fileName ?? string.Empty);
            string fullTempPath = System.IO.Path.GetFullPath(tempPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(fullTempPath, name));
            // Case-insensitive because Windows paths are.
            if (string.IsNullOrEmpty(name) || name == "." || name == ".."
                || !string.Equals(System.IO.Path.GetDirectoryName(fullPath), fullTempPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid attachment file name: " + fileName);
            }
            return fullPath;
        }

        /// <summary>
        /// Returns null when the item has no categories. Otherwise it splits on ';' and trims, so
        /// "A; B" gives ["A", "B"].
        /// </summary>
        public static List<string> GetCategories(this MailItem mailItem)
        {
            var categories = mailItem.Categories;
            if (categories == null)
            {
                return null;
            }
            return categories.Split(new char[] { ';' }).Select(x => x.Trim()).ToList();
        }

        public static bool HasCategory(this MailItem mailItem, string categoryName)
        {
            var categories = mailItem.GetCategories();

            if (categories == null)
            {
                return false;
            }

            return categories.Any(x => x == categoryName);
        }

        /// <summary>
        /// No duplicates are added. The list is written back joined with ";" and no space.
        /// </summary>
        public static void AddCategory(this MailItem mailItem, string categoryName)
        {
            var categories = mailItem.GetCategories();

            if (categories == null)
            {
                mailItem.Categories = categoryName;
                return;
            }

            if (categories.Any(x => x == categoryName))
            {
                return;
            }

            categories.Add(categoryName);
            mailItem.Categories = String.Join(";", categories);
        }

        public static void RemoveCategory(this MailItem mailItem, string categoryName)
        {
            var categories = mailItem.GetCategories();

            if (categories == null)
            {
                return;
            }

            // Removes only the first exact, case-sensitive match, and writes back only if
            // something was removed.
            if (categories.Remove(categoryName))
            {
                mailItem.Categories = String.Join(";", categories);
            }
        }

        public static OutlookMailItemProperties GetTrackedProperties(this MailItem mailItem)
        {
            var tracker = AppServices.Provider.GetRequiredService<IOutlookMailItemTracker>();

            var properties = tracker?.GetMailItemProperties(mailItem);
            if (properties == null)
            {
                // A missing tracker service already throws in GetRequiredService. This covers a
                // tracker that returns null.
                throw new System.Exception("Unable to get tracked properties for mail item");
            }
            return properties;
        }

        /// <summary>
        /// True if either the tracked state or the header says so. The header also carries the flag
        /// where the tracked state is false.
        /// </summary>
        public static bool HasShouldEncryptFlag(this MailItem mailItem)
        {
            var trackedProperties = mailItem.GetTrackedProperties();
            bool flag = trackedProperties.ShoudEncrypt;
            return flag || !string.IsNullOrEmpty(mailItem.GetHeader(SHOULD_ENCRYPT_HEADER_NAME));
        }

        /// <summary>
        /// Keeps the tracked flag and the header in step. A failed header delete is ignored.
        /// </summary>
        public static void SetShouldEncryptFlag(this MailItem mailItem, bool shouldEncrypt)
        {
            var trackedProperties = mailItem.GetTrackedProperties();
            if (shouldEncrypt)
            {
                trackedProperties.ShoudEncrypt = shouldEncrypt;
                mailItem.SetHeader(SHOULD_ENCRYPT_HEADER_NAME, "true");
            }
            else
            {
                trackedProperties.ShoudEncrypt = shouldEncrypt;
                mailItem.DeleteHeader(SHOULD_ENCRYPT_HEADER_NAME);
            }
        }

        public static void RemoveShouldEncryptFlag(this MailItem mailItem)
        {
            var trackedProperties = mailItem.GetTrackedProperties();
            trackedProperties.ShoudEncrypt = false;
            mailItem.DeleteHeader(SHOULD_ENCRYPT_HEADER_NAME);
        }

        public static bool HasFennedorCategory(this MailItem mailItem)
        {
            return mailItem.HasCategory(FENNEDOR_CATEGORY);
        }

        public static void AddFennedorCategory(this MailItem mailItem)
        {
            mailItem.AddCategory(FENNEDOR_CATEGORY);
        }

        /// <summary>
        /// Any exception while enumerating attachments counts as not secure.
        /// </summary>
        public static bool IsSecureMail(this MailItem item)
        {
            if (item == null)
            {
                return false;
            }

            try
            {
                foreach (var obj in item.Attachments)
                {
                    if (obj is Attachment att && att.FileName == "fennedor.securemail")
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }
    }
}
