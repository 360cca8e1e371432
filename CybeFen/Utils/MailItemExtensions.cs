/*
 * Extension methods on Outlook MailItem read and write internet-header named properties and user
 * properties, stamp items with a GUID id and an encrypt flag, resolve sender and recipient SMTP
 * addresses, and edit attachments and categories. The id and flag helpers pair each header with a
 * user property of the same name. Settings.Instance.UseCustomProperties decides whether that
 * property is also written and whether it is preferred on reads. ForceUpdateProperties and
 * SaveMailToUpdateProperties decide whether those writes end in Save or UpdateProperties. Helpers
 * that walk Outlook collections release the items they fetch through ComWrapper using blocks or
 * Marshal.ReleaseComObject.
 */
using CybeFen.Exceptions;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

using Serilog;
using Solterix.Outlook;

namespace CybeFen.Utils
{
    public static partial class MailItemExtensions
    {
        private static readonly ILogger _log = App.GetLogger(typeof(MailItemExtensions));

        // PropertyTags: https://learn.microsoft.com/en-us/office/client-developer/outlook/mapi/mapi-property-tag-schemas

        private const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E"; // PR_SMTP_ADDRESS DASL
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E"; // PR_TRANSPORT_MESSAGE_HEADERS_A DASL
        private const string PR_SENT_REPRESENTING_EMAIL_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x0065001F"; // PR_SENT_REPRESENTING_EMAIL_ADDRESS DASL

        /// <summary>
        /// The hex literal is above int.MaxValue, so the cast to int must be unchecked; the stored
        /// value is negative.
        /// </summary>
        private const int E_ABORT = unchecked((int)0x80004004);

        /// <summary>
        /// Each name is used both as the header name at the end of the DASL path and as the
        /// user-property name, so header and property share one key.
        /// </summary>
        private const string REDDCRYPT_ID_HEADER_NAME = "X-Reddcrypt-Outlook-Id";
        private const string SHOULD_ENCRYPT_HEADER_NAME = "X-FennedorShoudEncrypt";

        /// <summary>
        /// Unlike GetHeader, errors from GetProperty are not caught here and reach the caller; a
        /// non-string value becomes null through the as cast.
        /// </summary>
        public static string GetTransportMessageHeaders(this MailItem mailItem)
        {
            return mailItem.PropertyAccessor.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS) as string;
        }

        /// <returns>header value or <b>null</b></returns>
        public static string GetHeader(this MailItem mailItem, string headerName)
        {
            // The doubled braces emit literal braces, so for "X-Reddcrypt-Outlook-Id" the path
            // ends in "/{00020386-0000-0000-C000-000000000046}/X-Reddcrypt-Outlook-Id", the same
            // form SetHeader and DeleteHeader build.
            string dasl = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{headerName}";
            try
            {
                return mailItem.PropertyAccessor.GetProperty(dasl) as string;
            }
            catch (Exception ex)
            {
                // Any failure, including a header that was never set, is logged and mapped to
                // null, so callers see a missing value and a failing read alike.
                _log.Warning($"Unable to get header value '{headerName}'. {ex.Message}");
                return null;
            }
        }

        public static void SetHeader(this MailItem mailItem, string headerName, string value)
        {
            string dasl = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{headerName}";
            // No catch here: a SetProperty failure propagates to the caller.
            mailItem.PropertyAccessor.SetProperty(dasl, value);
        }

        /// <returns> <c>true</c> if the header was deleted <c>false</c> otherwise</returns>
        public static bool DeleteHeader(this MailItem mailItem, string headerName)
        {
            string dasl = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{headerName}";
            try
            {
                mailItem.PropertyAccessor.DeleteProperty(dasl);
                return true;
            }
            catch
            {
                // Every exception is swallowed, so false covers both an absent header and any
                // other failure.
                return false;
            }
        }

        /// <returns>value or <b>null</b></returns>
        public static string GetCustomPropertyString(this MailItem mailItem, string name)
        {
            try
            {
                // Find yields null for an unknown name, which property?. turns into a null result;
                // a value that is not a string also gives null.
                using (ComWrapper.New(mailItem.UserProperties, out UserProperties userProperties))
                using (ComWrapper.New(userProperties.Find(name), out UserProperty property))
                    return property?.Value as string;
            }
            catch (Exception ex)
            {
                _log.Warning($"Unable to get custom property value '{name}'. {ex.Message}");
                return null;
            }
        }

        public static bool? GetCustomPropertyBoolean(this MailItem mailItem, string name)
        {
            try
            {
                using (ComWrapper.New(mailItem.UserProperties, out UserProperties userProperties))
                using (ComWrapper.New(userProperties.Find(name), out UserProperty property))
                {
                    var value = property?.Value;
                    // Booleans are stored as integers by the bool overload of SetCustomProperty: 0
                    // reads as false, any other int such as 1 or -1 as true, and a missing or
                    // non-int value as null.
                    return (value is int intValue) ? (bool?)(intValue != 0) : null;
                }
            }
            catch (Exception ex)
            {
                _log.Warning($"Unable to get custom property value '{name}'. {ex.Message}");
                return null;
            }
        }

        public static void SetCustomProperty(this MailItem mailItem, string name, string value)
        {
            // Adds an olText property under the name and assigns the value; no Save is called
            // here, so persisting it is left to ForceUpdateProperies or the caller.
            using (ComWrapper.New(mailItem.UserProperties, out UserProperties userProperties))
            using (ComWrapper.New(userProperties.Add(name, OlUserPropertyType.olText), out UserProperty userProperty))
                userProperty.Value = value;
        }

        /// <summary>
        /// Stored as olInteger 1 or 0, the form that GetCustomPropertyBoolean converts back.
        /// </summary>
        public static void SetCustomProperty(this MailItem mailItem, string name, bool value)
        {
            using (ComWrapper.New(mailItem.UserProperties, out UserProperties userProperties))
            using (ComWrapper.New(userProperties.Add(name, OlUserPropertyType.olInteger), out UserProperty userProperty))
                userProperty.Value = value ? 1 : 0;
        }

        /// <summary>
        /// Returns false only when Find finds no property; COM errors are not caught here and
        /// propagate.
        /// </summary>
        public static bool DeleteCustomProperty(this MailItem mailItem, string name)
        {
            using (ComWrapper.New(mailItem.UserProperties, out UserProperties userProperties))
            using (ComWrapper.New(userProperties.Find(name), out UserProperty userProperty))
            {
                if (userProperty != null)
                {
                    userProperty.Delete();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #region Reddcrypt-Utility

        /// <summary>
        /// Does nothing unless ForceUpdateProperties is set; SaveMailToUpdateProperties then picks
        /// a full Save of the item over an UpdateProperties call. The id and flag setters call it
        /// after writing.
        /// </summary>
        private static void ForceUpdateProperies(this MailItem mailItem)
        {
            if (Settings.Instance.ForceUpdateProperties)
            {
                if (Settings.Instance.SaveMailToUpdateProperties)
                {
                    _log.Debug("Save mail item");
                    mailItem.Save();
                }
                else
                {
                    _log.Debug("Force update mail item properties");
                    UpdateProperties(mailItem);
                }
            }
        }

        /// <returns>value or <b>null</b></returns>
        public static string GetFennedorOutlookId(this MailItem mailItem)
        {
            // The header is read in every case; with UseCustomProperties on, a non-empty user
            // property wins, and an empty or missing one falls back to the header, which may
            // itself be null.
            var dasl = REDDCRYPT_ID_HEADER_NAME;
            var headerValue = GetHeader(mailItem, dasl);
            _log.Debug($"GetHeader: {{HeaderName}} = {{HeaderValue}}", dasl, headerValue);
            if (Settings.Instance.UseCustomProperties)
            {
                var customPropertyValue = GetCustomPropertyString(mailItem, dasl);
                _log.Debug($"GetCustomProperty: {{CustomPropertyName}} = {{CustomPropertyValue}}", dasl, customPropertyValue);
                if (string.IsNullOrEmpty(customPropertyValue))
                    return headerValue;
                else
                    return customPropertyValue;
            }
            else
            {
                return headerValue;
            }
        }
        public static string SetFennedorOutlookId(this MailItem mailItem)
        {
            var dasl = REDDCRYPT_ID_HEADER_NAME;
            // Each call makes a fresh GUID in "D" format (36 characters, hyphen-separated groups
            // of 8-4-4-4-12 hex digits) without checking for an existing id.
            var newId = Guid.NewGuid().ToString("D");
            _log.Debug($"SetHeader: {{HeaderName}} = {{HeaderValue}}", dasl, newId);
            // The header is always written. The custom property is written as well only when
            // UseCustomProperties is on, which keeps both sources in step for
            // GetFennedorOutlookId.
            SetHeader(mailItem, dasl, newId);
            if (Settings.Instance.UseCustomProperties)
            {
                _log.Debug($"SetCustomProperty: {{CustomPropertyName}} = {{CustomPropertyValue}}", dasl, newId);
                SetCustomProperty(mailItem, dasl, newId);
            }

            // Runs after both writes so a single Save or UpdateProperties covers header and
            // property; the new id is returned to the caller.
            ForceUpdateProperies(mailItem);
            return newId;  
        }

        /// <summary>
        /// Resolves the flag in order: the integer user property when UseCustomProperties is on and
        /// it exists, else the header text, else false.
        /// </summary>
        public static bool HasShouldEncryptFlag(this MailItem mailItem)
        {
            var dasl = SHOULD_ENCRYPT_HEADER_NAME;
            var headerValue = GetHeader(mailItem, dasl);
            _log.Debug($"GetHeader: {{HeaderName}} = {{HeaderValue}}", dasl, headerValue);
            if (Settings.Instance.UseCustomProperties)
            {
                var shouldEncryptHeaderValue = GetCustomPropertyBoolean(mailItem, dasl);
                if (shouldEncryptHeaderValue != null)
                {
                    _log.Debug($"GetCustomProperty: {{CustomPropertyName}} = {{CustomPropertyValue}}", dasl, shouldEncryptHeaderValue.Value);
                    return shouldEncryptHeaderValue.Value;
                }
                else
                {
                    // A missing property is only logged; the header read above still decides the
                    // result.
                    _log.Warning($"GetCustomProperty: {{CustomPropertyName}} = null", dasl);
                }
            }
            // The header holds bool.ToString output such as "True"; bool.Parse accepts true or
            // false in any case with surrounding whitespace and throws FormatException on any
            // other text.
            if (string.IsNullOrEmpty(headerValue))
                return false;
            else
                return bool.Parse(headerValue);
        }
        public static void SetShouldEncryptFlag(this MailItem mailItem, bool shouldEncrypt)
        {
            mailItem.GetFennedorOutlookId();
            var dasl = SHOULD_ENCRYPT_HEADER_NAME;
            _log.Debug($"SetHeader: {{HeaderName}} = {{HeaderValue}}", dasl, shouldEncrypt.ToString());
            // Written as "True" or "False", the text HasShouldEncryptFlag parses back.
            SetHeader(mailItem, dasl, shouldEncrypt.ToString());
            if (Settings.Instance.UseCustomProperties)
            {
                _log.Debug($"SetCustomProperty: {{CustomPropertyName}} = {{CustomPropertyValue}}", dasl, shouldEncrypt);
                SetCustomProperty(mailItem, dasl, shouldEncrypt);
            }

            ForceUpdateProperies(mailItem);  
        }
        /// <summary>
        /// Deletes the header and, when UseCustomProperties is on, the user property; both results
        /// are ignored, and no ForceUpdateProperies call follows, so saving is left to the caller.
        /// </summary>
        public static void RemoveShouldEncryptFlag(this MailItem mailItem)
        {
            mailItem.GetFennedorOutlookId();
            var dasl = SHOULD_ENCRYPT_HEADER_NAME;
            _log.Debug($"DeleteHeader: {{HeaderName}}", dasl);
            DeleteHeader(mailItem, dasl);
            if (Settings.Instance.UseCustomProperties)
            {
                _log.Debug($"DeleteCustomProperty: {{CustomPropertyName}}", dasl);
                DeleteCustomProperty(mailItem, dasl);
            }
        }


        /// <exception cref="System.Runtime.InteropServices.COMException"></exception>
        /// <exception cref="UnableToDetectTheSendingAccountException"></exception>
        public static MailItemSender GetSender(this MailItem mailItem)
        {
            // Three paths pick the address: drafts use the send account or the session's first
            // account, Exchange senders ("EX") go through the AddressEntry's SMTP lookup, and all
            // others use SenderEmailAddress directly. A null item throws here, and any exception
            // on those paths is logged and rethrown as UnableToDetectTheSendingAccountException.
            if (mailItem is null)
                throw new ArgumentNullException(nameof(mailItem));

            // name is assigned on the first line of the try; the compiler accepts its later use
            // because the catch always throws.
            string name, email = null;
            string onBehalfAddress = null;
            try
            {
                name = mailItem.SenderName;
                onBehalfAddress = mailItem.SentOnBehalfOfName;

                if (mailItem.IsDraft())
                {
                    // No SendUsingAccount is set and reading the MailItem.SenderEmailAddress will throw 0x800401: Operation abourted
                    // Otherwise we can't detect a sender address

                    UpdateProperties(mailItem);

                    using (ComWrapper.New(mailItem.SendUsingAccount, out Account account))
                    {
                        // A set send account supplies both address and name, the name coming from
                        // its CurrentUser instead of SenderName.
                        if (account is object)
                        {
                            email = account.SmtpAddress;
                            using (ComWrapper.New(account.CurrentUser, out Recipient recipient))
                            {
                                name = recipient.Name;
                            }
                        }
                        else
                        {
                            _log.Debug("Mail item has no SendUsingAccount set, so we use the default account");

                            // Outlook collections are 1-based, so index 1 is the first account;
                            // the out argument reuses account, which is null in this branch. With
                            // no accounts the indexer fails, and the catch turns that into the
                            // detection exception.
                            using (ComWrapper.New(mailItem.Session, out NameSpace session))
                            using (ComWrapper.New(session.Accounts, out Accounts accounts))
                            using (ComWrapper.New(accounts[1], out account))
                            {
                                email = account.SmtpAddress;
                                using (ComWrapper.New(account.CurrentUser, out Recipient currentUser))
                                {
                                    name = currentUser.Name;
                                }
                            }
                        }
                    }
                }
                else if (mailItem.SenderEmailType == "EX") // Exchange
                {
                    using (ComWrapper.New(mailItem.Sender, out AddressEntry senderAddressEntry))
                    {
                        if (senderAddressEntry == null)
                        {
                            if (!mailItem.IsDraft())
                                _log.Warning("SenderEmailType=\"EX\" but mailItem.Sender is null!");
                        }
                        else
                        {
                            // When GetSmtpAddress yields null, only a debug entry is written and
                            // the sender is returned without an address.
                            email = senderAddressEntry.GetSmtpAddress();
                            if (email is null)
                                _log.Debug($"Invalid or unknown sender-address: '{{SenderEmailAddress}}'", mailItem.SenderEmailAddress);
                        }
                    }
                }
                else
                {
                    email = mailItem.SenderEmailAddress;
                }
            }
            catch (Exception ex)
            {
                _log.Warning(ex, "Unable to detect sender address");
                throw new UnableToDetectTheSendingAccountException();
            }

            // Appended only when the on-behalf name is non-empty and differs, ignoring case, from
            // the resolved address: name "Support" with on-behalf "Sales" becomes "Support
            // (OnBehalfOf: Sales)", and a null name gives " (OnBehalfOf: Sales)" because Join
            // treats null as empty.
            if (!string.IsNullOrEmpty(onBehalfAddress) && !onBehalfAddress.Equals(email, StringComparison.InvariantCultureIgnoreCase))
            {
                name = string.Join(" ", name, $"(OnBehalfOf: {onBehalfAddress})");
            }

            return new MailItemSender(email, name);
        }

        /// <summary>
        /// Collects one entry per recipient whose SMTP address property is non-empty; recipients
        /// without a PropertyAccessor, with an empty address, or whose lookup throws are skipped
        /// without logging. olCC and olBCC map to CC and BCC, and every other type becomes TO.
        /// </summary>
        public static List<MailItemRecipient> GetRecipients(this MailItem mailItem)
        {
            var recipients = new List<MailItemRecipient>();
            var outlookRecipients = mailItem.Recipients;
            // Outlook indexes recipients from 1 to Count inclusive.
            for (int index = 1; index <= outlookRecipients.Count; index++)
            {
                var outlookRecipient = outlookRecipients[index];
                var propertyAccessor = outlookRecipient.PropertyAccessor;
                if (propertyAccessor is object)
                {
                    string address = null;
                    try
                    {
                        address = (string)propertyAccessor.GetProperty(PR_SMTP_ADDRESS);
                        if (!string.IsNullOrEmpty(address))
                        {
                            MailItemRecipientType recipientType = MailItemRecipientType.TO;
                            switch (outlookRecipient.Type)
                            {
                                case (int)OlMailRecipientType.olCC:
                                    recipientType = MailItemRecipientType.CC;
                                    break;
                                case (int)OlMailRecipientType.olBCC:
                                    recipientType = MailItemRecipientType.BCC;
                                    break;
                            }
                            recipients.Add(new MailItemRecipient() { Type = recipientType, Address = address });
                        }
                    }
                    catch
                    { }
                }

                // The accessor and recipient are released on every iteration, whether or not an
                // entry was added.
                if (propertyAccessor is object)
                    Marshal.ReleaseComObject(propertyAccessor);
                if (outlookRecipient is object)
                    Marshal.ReleaseComObject(outlookRecipient);
            }
            if (outlookRecipients is object)
                Marshal.ReleaseComObject(outlookRecipients);
            return recipients;
        }

        public static void RemoveAllRecipients(this MailItem mailItem)
        {
            var recipients = mailItem.Recipients;
            // Removes from the end because each Remove shifts later items down; with 3 recipients
            // it removes 3, 2, 1, while a forward loop would skip entries.
            for (int i = recipients.Count; i > 0; i--)
            {
                recipients.Remove(i);
            }

            if (recipients is object)
                Marshal.ReleaseComObject(recipients);
        }

        public static void AddAttachment(this MailItem mailItem, string filename, string displayName)
        {
            var attachments = mailItem.Attachments;
            // Attached by value, so the file's content is copied into the item; position 1 and the
            // given display name are passed through.
            var attachment = attachments.Add(filename, OlAttachmentType.olByValue, 1, displayName);

            if (attachment is object)
                Marshal.ReleaseComObject(attachment);
            if (attachments is object)
                Marshal.ReleaseComObject(attachments);
        }

        public static void RemoveAllAttachments(this MailItem mailItem)
        {
            var attachments = mailItem.Attachments;
            // Counts down for the same reason as RemoveAllRecipients: each removal shifts the
            // higher indexes down.
            for (int i = attachments.Count; i > 0; i--)
            {
                attachments.Remove(i);
            }

            if (attachments is object)
                Marshal.ReleaseComObject(attachments);
        }

        /// <summary>
        /// Returns true when at least one matching attachment was saved; a null item or no match
        /// gives false. SaveAsFile errors are not caught.
        /// </summary>
        public static bool SaveAttachmentToFile(this MailItem item, string filename)
        {
            bool foundAttachment = false;
            if (item is null)
                return foundAttachment;

            var attachments = item.Attachments;
            // Every attachment named exactly "fennedor.securemail" (case-sensitive) is saved to
            // the same filename, so a later match overwrites an earlier one.
            for (int i = 1; i <= attachments.Count; i++)
            {
                var attachment = attachments[i];
                if (attachment is object)
                {
                    if (attachment.FileName == "fennedor.securemail")
                    {
                        attachment.SaveAsFile(filename);
                        foundAttachment = true;
                    }

                    if (attachment is object)
                        Marshal.ReleaseComObject(attachment);
                }
            }

            if (attachments is object)
                Marshal.ReleaseComObject(attachments);

            return foundAttachment;
        }

        /// <summary>
        /// Copies each source attachment through a temp file: it is saved under its own file name
        /// in the CybeFen temp folder, attached by value with the source's display name, then the
        /// file is deleted. Existing attachments on mail are kept, and errors are not caught.
        /// </summary>
        public static void CopyAttachmentsFrom(this MailItem mail, MailItem srcMail)
        {
            var attachments = mail.Attachments;
            var srcAttachments = srcMail.Attachments;
            var tempDir = TempFileManager.GetTempPath();
            for (int count = 1; count <= srcAttachments.Count; count++)
            {
                var attachment = srcAttachments[count];
                // GetFileName drops any directory part of the stored name.
                var fileName = Path.GetFileName(attachment.FileName);
                var tempFilePath = Path.Combine(tempDir, fileName);
                // If the combined path does not resolve directly inside the temp folder, a GUID
                // name is used instead; for a file name of "..", Combine points at the folder's
                // parent, so the check fails and GetTempFileName supplies the name.
                if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(tempFilePath)), Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    var extension = Path.GetExtension(fileName);
                    // GetExtension returns the dot, as in ".pdf"; GetTempFileName trims it, and an
                    // empty extension falls back to its "tmp" default.
                    tempFilePath = string.IsNullOrEmpty(extension) ? TempFileManager.GetTempFileName() : TempFileManager.GetTempFileName(extension);
                }
                var displayName = attachment.DisplayName;
                attachment.SaveAsFile(tempFilePath);
                attachments.Add(tempFilePath, OlAttachmentType.olByValue, 1, displayName);
                // The content was already copied into mail by value, so the temp file can go at
                // once, and a later attachment with the same name can reuse the path.
                File.Delete(tempFilePath);
                if (attachment is object)
                    Marshal.ReleaseComObject(attachment);
            }

            if (attachments is object)
                Marshal.ReleaseComObject(attachments);
            if (srcAttachments is object)
                Marshal.ReleaseComObject(srcAttachments);
        }

        #endregion

        #region Categories

        /// <summary>
        /// Categories is one ';'-separated string, and each part is trimmed, so "Red; Blue" gives
        /// ["Red", "Blue"]. A null string returns null, while an empty string gives a list holding
        /// one empty entry.
        /// </summary>
        public static List<string> GetCategories(this MailItem mailItem)
        {
            var categories = mailItem.Categories;
            if (categories == null)
                return null;

            return categories.Split(';').Select(x => x.Trim()).ToList();
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the trimmed entries; no categories means false.
        /// </summary>
        public static bool HasCategory(this MailItem mailItem, string categoryName)
        {
            var categories = GetCategories(mailItem);
            if (categories == null)
                return false;

            return categories.Any(x => x == categoryName);
        }

        public static void AddCategory(this MailItem mailItem, string categoryName)
        {
            var categories = GetCategories(mailItem);
            if (categories == null)
            {
                // With no categories yet, the new name becomes the whole string.
                mailItem.Categories = categoryName;
            }
            else
            {
                // An exact duplicate leaves the string unchanged.
                if (categories.Any(x => x == categoryName))
                    return;

                categories.Add(categoryName);
                // Rejoined with ";" and no space, e.g. "Red;Blue;FENNEDOR Mail".
                mailItem.Categories = string.Join(";", categories);
            }
        }

        public static void RemoveCategory(this MailItem mailItem, string categoryName)
        {
            var categories = GetCategories(mailItem);
            if (categories == null)
                return;

            // List.Remove drops only the first exact match, and the string is rewritten only when
            // something was removed.
            if (categories.Remove(categoryName))
                mailItem.Categories = string.Join(";", categories);
        }

        /// <summary>
        /// Both helpers use the fixed category name "FENNEDOR Mail".
        /// </summary>
        public static bool HasReddcryptCategory(this MailItem mailItem) => HasCategory(mailItem, "FENNEDOR Mail");
        public static void AddReddcryptCategory(this MailItem mailItem) => AddCategory(mailItem, "FENNEDOR Mail");

        #endregion

        /// <summary>
        /// A null item or any COM failure yields false, and a failure is logged as a warning.
        /// </summary>
        public static bool IsSecureMail(this MailItem item)
        {
            if (item is null)
                return false;

            try
            {
                // Returns true at the first attachment named exactly "fennedor.securemail". The
                // using blocks release the COM objects even on that early return.
                using (ComWrapper.New(item.Attachments, out Attachments attachments))
                {
                    for (int i = 1; i <= attachments.Count; i++)
                    {
                        using (ComWrapper.New(attachments[i], out Attachment attachment))
                        {
                            if (attachment is null)
                                continue;

                            if (attachment.FileName == "fennedor.securemail")
                                return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warning(ex, "Error while check for 'IsSecureMail'");
            }

            return false;
        }

        /// <summary>
        /// Sets the cancel flag unconditionally, so any event that passes its Cancel argument here
        /// is canceled.
        /// </summary>
        private static void UpdateProperties_OnWrite(ref bool cancel)
        {
            cancel = true;
        }

        /// <summary>
        /// Draft means not yet sent; a null item and a failing Sent read both count as not a draft.
        /// </summary>
        public static bool IsDraft(this MailItem mailItem)
        {
            if (mailItem == null)
                return false;

            try
            {
                return !mailItem.Sent;
            }
            catch (Exception ex)
            {
                _log.Warning(ex, "Error while checking if mail item is a draft. {Message}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Every failure, a null item included, is logged and reported as false instead of being
        /// thrown.
        /// </summary>
        public static bool TryDeleteMailItem(this MailItem mailItem)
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
    }
}
