/*
 * Tracks event handlers for Outlook mail items and defines the interfaces for a synchronization
 * service and for that tracking. The manager keeps a dictionary from mail item to handler, and
 * every read or change of it happens under a lock on that dictionary. Attaching creates a handler
 * only when none exists for the item. Detaching and shutdown first take handlers out of the
 * dictionary, then disconnect and dispose them after the lock is released.
 */
using CybeFen.Exceptions;
using CybeFen.Utils;
using CybeFen.Services;
using Solterix.Outlook;
using System;
using System.Threading.Tasks;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CybeFen.Services
{
    public interface ISynchronizationService
    {
        /// <summary>
        /// A separate Func&lt;Task&gt; overload means async lambdas bind here instead of becoming
        /// async void through the Action overload.
        /// </summary>
        void RunAsync(Action action);
        void RunAsync(Func<Task> action);
        void Invoke(Action action);
    }
}

namespace CybeFen
{
    public interface IOutlookItemEventsManager
    {
        bool IsAttached(Outlook.MailItem mailItem);
        void AttachMailItem(Outlook.MailItem mailItem);
        void DetachMailItem(Outlook.MailItem mailItem);
        void Shutdown();
    }
}

namespace CybeFen.Services
{
    /// <summary>
    /// Keeps one OutlookItemEventsHandler per attached mail item.
    /// </summary>
    public class OutlookItemEventsManager : IOutlookItemEventsManager
    {
        private static readonly Serilog.ILogger _log = App.GetLogger<OutlookItemEventsManager>();

        private readonly System.Collections.Generic.Dictionary<Outlook.MailItem, OutlookItemEventsHandler> _activeHandlers =
            new System.Collections.Generic.Dictionary<Outlook.MailItem, OutlookItemEventsHandler>();

        public bool IsAttached(Outlook.MailItem mailItem)
        {
            lock (_activeHandlers)
            {
                // A null item never counts as attached.
                return mailItem != null && _activeHandlers.ContainsKey(mailItem);
            }
        }

        public void AttachMailItem(Outlook.MailItem mailItem)
        {
            lock (_activeHandlers)
            {
                // IsAttached takes the same lock again, which a Monitor lock allows on the same
                // thread. A repeated attach of an item returns here without building a second
                // handler.
                if (IsAttached(mailItem))
                {
                    return;
                }

                // The handler connects itself to the item and throws when that fails.
                _activeHandlers.Add(mailItem, new OutlookItemEventsHandler(this, mailItem));
                _log.Information("OutlookItemEventsHandler was successfully connected");
            }
        }

        public void DetachMailItem(Outlook.MailItem mailItem)
        {
            OutlookItemEventsHandler handler;
            lock (_activeHandlers)
            {
                // A null item or an unknown item only logs a warning; nothing is thrown.
                if (mailItem == null || !_activeHandlers.TryGetValue(mailItem, out handler))
                {
                    _log.Warning("No OutlookItemEventsHandler was connected to the given mail item!");
                    return;
                }
                // The entry is removed while locked, but RemoveConnection and Dispose run after
                // the lock is released, so handler teardown never holds the lock.
                _activeHandlers.Remove(mailItem);
            }
            handler.RemoveConnection();
            handler.Dispose();
            _log.Information("OutlookItemEventsHandler was successfully removed");
        }

        public void Shutdown()
        {
            OutlookItemEventsHandler[] handlers;
            lock (_activeHandlers)
            {
                // The handlers are copied and the dictionary cleared in one locked step. Items
                // attached afterwards are therefore not torn down by this call.
                handlers = new OutlookItemEventsHandler[_activeHandlers.Count];
                _activeHandlers.Values.CopyTo(handlers, 0);
                _activeHandlers.Clear();
            }
            _log.Debug("{Count} active mail item handlers removed", handlers.Length);
            foreach (var handler in handlers)
            {
                handler.RemoveConnection();
                handler.Dispose();
            }
        }
    }
}
