using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace CybeFen.Utils
{
    /// <summary>
    /// Finds the mail item of an inspector, explorer or selection. The caller owns a returned item.
    /// </summary>
    public static class OutlookExtensions
    {
        private const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        /// <summary>
        /// Null when the current item is not a MailItem.
        /// </summary>
        public static MailItem GetMailItem(this Inspector inspector)
        {
            if (inspector?.CurrentItem is MailItem item)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// An open inline response takes precedence over the selection. Otherwise a mail item is
        /// returned only when exactly one item is selected. Any COM error yields null.
        /// </summary>
        public static MailItem GetSelectedMailItem(this Explorer explorer)
        {
            if (explorer == null)
            {
                return null;
            }

            var inlineResponse = explorer.GetInlineResponseMailItem();
            if (inlineResponse != null)
            {
                return inlineResponse;
            }

            Selection selection = null;
            try
            {
                selection = explorer.Selection;
                if (selection.Count == 1)
                {
                    return selection.GetFirstSelectedMailItem();
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (selection != null)
                {
                    Marshal.ReleaseComObject(selection);
                }
            }

            return null;
        }

        /// <summary>
        /// ActiveInlineResponse is not available in Outlook 2010, so that version returns null
        /// without the call. Otherwise the property is read late-bound by name.
        /// </summary>
        public static MailItem GetInlineResponseMailItem(this Explorer explorer)
        {
            if (OutlookVersionHelper.IsOutlook2010())
            {
                return null;
            }

            return explorer.GetType().InvokeMember(
                "ActiveInlineResponse",
                BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public,
                null, explorer, null) as MailItem;
        }

        public static MailItem GetFirstSelectedMailItem(this Selection selection)
        {
            if (selection == null || selection.Count < 1)
            {
                return null;
            }

            var item = selection[1];
            if (item is MailItem mailItem)
            {
                return mailItem;
            }

            if (item != null)
            {
                Marshal.ReleaseComObject(item);
            }
            return null;
        }

        /// <summary>
        /// A second reference to the same item, so the caller's release does not end it.
        /// </summary>
        public static MailItem Share(this MailItem mailItem)
        {
            if (mailItem == null || !Marshal.IsComObject(mailItem))
            {
                return mailItem;
            }

            var unknown = Marshal.GetIUnknownForObject(mailItem);
            try
            {
                return (MailItem)Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        /// <summary>
        /// The SMTP address of an Exchange user or list, else the entry's PR_SMTP_ADDRESS; null when
        /// neither is known.
        /// </summary>
        public static string GetSmtpAddress(this AddressEntry addressEntry)
        {
            if (addressEntry == null)
            {
                return null;
            }

            var exchangeUser = addressEntry.GetExchangeUser();
            if (exchangeUser != null)
            {
                return exchangeUser.PrimarySmtpAddress;
            }

            return addressEntry.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
        }
    }
}
