/*
 * Extension methods for Outlook mail items. One resolves the sender address from the
 * sent-representing property, falling back to the sending account. Another fetches tracked
 * properties from a tracker resolved through the service provider. Two tag and test a fixed
 * category. The last forces a property commit by calling Save with a Write handler attached.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Interop.Outlook;
using CybeFen.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CybeFen.Utils
{
    public static partial class MailItemExtensions
    {
        /// <summary>
        /// Category name shared by HasFennedorCategory and AddFennedorCategory, so both test and
        /// add the same string.
        /// </summary>
        private const string FENNEDOR_CATEGORY = "FENNEDOR Mail";

        /// <summary>
        /// Returns the sent-representing address when it is non-empty. Otherwise it returns the
        /// SMTP address of SendUsingAccount, throwing UnableToDetectTheSendingAccountException when
        /// that account is null or its address is empty.
        /// </summary>
        public static string GetSendingAddress(this MailItem mailItem)
        {
            string value = null;
            try
            {
                value = (string)mailItem.PropertyAccessor.GetProperty(PR_SENT_REPRESENTING_EMAIL_ADDRESS);
            }
            catch (COMException)
            {
                // Not set yet on a new draft: the sending account's address is used.
            }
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
                // The account COM object is released whether the lookup returns or throws.
                if (account != null)
                    Marshal.ReleaseComObject(account);
            }

            return value;
        }

        public static OutlookMailItemProperties GetTrackedProperties(this MailItem mailItem)
        {
            var tracker = AppServices.Provider.GetRequiredService<IOutlookMailItemTracker>();

            // A null tracker or null result becomes an exception, so callers never receive null.
            var properties = tracker?.GetMailItemProperties(mailItem);
            if (properties == null)
            {
                throw new System.Exception("Unable to get tracked properties for mail item");
            }
            return properties;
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
        /// Makes Outlook commit the item's changed properties without saving it: Save is called
        /// while a Write handler cancels the write.
        /// </summary>
        public static void UpdateProperties(MailItem mailItem)
        {
            // The cast is needed to reach the Write event, which is subscribed only for the
            // duration of this one Save call.
            var events = (ItemEvents_10_Event)mailItem;
            events.Write += UpdateProperties_OnWrite;
            try
            {
                mailItem.Save();
            }
            catch (System.Exception ex)
            {
                // Exceptions from Save are logged at debug level and swallowed, so callers see no
                // failure from this method.
                _log.Debug("Save after update properties canceled: {Message}", ex.Message);
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from affecting later saves of the
                // same item, even when Save throws.
                events.Write -= UpdateProperties_OnWrite;
            }
        }
    }
}
