/*
 * Tracks which windows show each Outlook mail item and keeps a properties object per item while at
 * least one window holds it. Adding registers a window once per item. Removing drops that window
 * and deletes the entry together with the last window. Every call locks the dictionary, so calls
 * from different threads work on one consistent map.
 */
using System.Collections.Generic;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

namespace CybeFen
{
    public class OutlookMailItemTracker : IOutlookMailItemTracker
    {
        /// <summary>
        /// Lookups use the default equality comparer of the MailItem type to decide whether two
        /// items match.
        /// </summary>
        readonly Dictionary<MailItem, OutlookMailItemProperties> _mailItems = new Dictionary<MailItem, OutlookMailItemProperties>();

        public OutlookMailItemProperties GetMailItemProperties(MailItem item)
        {
            lock (_mailItems)
            {
                if (_mailItems.TryGetValue(item, out var mailItemProperties))
                    return mailItemProperties;

                Logger.Log.Warning("GetMailItemProperties: Window not found!");

                return null;
            }
        }

        /// <summary>
        /// Returns the existing properties when the item is known and adds the window only if it is
        /// not already listed, so the same window added twice counts once.
        /// </summary>
        public OutlookMailItemProperties AddMailItem(MailItem item, object window)
        {
            OutlookMailItemProperties itemProperties = null;
            
            lock (_mailItems)
            {
                if (!_mailItems.ContainsKey(item))
                {
                    itemProperties = new OutlookMailItemProperties();
                    itemProperties.Windows.Add(window);
                    _mailItems.Add(item, itemProperties);
                    Logger.Log.Debug($"AddMailItem: MailItem added => In {itemProperties.Windows.Count} windows.");
                    return itemProperties;
                }

                itemProperties = _mailItems[item];

                if (!itemProperties.Windows.Contains(window))
                {
                    itemProperties.Windows.Add(window);
                    Logger.Log.Debug($"AddMailItem: MailItem added => In {itemProperties.Windows.Count} windows.");
                }
            }

            return itemProperties;
        }

        public void RemoveMailItem(MailItem item, object window)
        {
            lock (_mailItems)
            {
                if (_mailItems.TryGetValue(item, out var itemProperties))
                {
                    if(itemProperties.Windows.Contains(window))
                        itemProperties.Windows.Remove(window);

                    // The entry lives only while some window still shows the item; a later
                    // GetMailItemProperties then returns null.
                    if (itemProperties.Windows.Count == 0)
                    {
                        _mailItems.Remove(item);
                        Logger.Log.Debug($"RemoveMailItem: MailItem removed.");
                    }
                    else
                    {
                        Logger.Log.Debug($"RemoveMailItem: => Still in {itemProperties.Windows.Count} windows.");
                    }
                }
                else
                {
                    Logger.Log.Warning("RemoveMailItem: MailItem not found!");
                }
            }
        }
    }
}
