using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AddinExpress.MSO;

namespace CybeFen.Services
{
    /// <summary>
    /// Runs work on the add-in's UI thread: the action is queued and message 0x402 is sent to the
    /// module, whose OnSendMessage handler (raised on the UI thread) runs it.
    /// </summary>
    public class SynchronizationService : ISynchronizationService
    {
        private const int WM_SYNC_ACTION = 0x402;

        private readonly ADXAddinModule _module;
        /// <summary>
        /// The thread id recorded by OnSendMessage. It stays 0 until the first message arrives.
        /// </summary>
        private int _uiThreadId;
        private readonly Queue<Action> _syncActions = new Queue<Action>();

        public SynchronizationService()
        {
            _module = ADXAddinModule.CurrentInstance;
            _module.OnSendMessage += OnSendMessage;
        }

        public void RunAsync(Action action)
        {
            Post(action);
        }

        public void RunAsync(Func<Task> action)
        {
            Post(() => action());
        }

        /// <summary>
        /// Runs the action on the UI thread and blocks until it has finished. On that thread it
        /// runs directly.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == _uiThreadId)
            {
                action.Invoke();
                return;
            }

            using (var done = new ManualResetEventSlim(false))
            {
                Exception error = null;
                Post(() =>
                {
                    try { action.Invoke(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
                if (error != null) throw error;
            }
        }

        private void Post(Action action)
        {
            lock (_syncActions)
            {
                _syncActions.Enqueue(action);
            }
            _module.SendMessage(WM_SYNC_ACTION);
        }

        private void OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            // The thread that handles module messages is recorded as the UI thread, which Invoke
            // compares against.
            _uiThreadId = Thread.CurrentThread.ManagedThreadId;

            if (e.Message == WM_SYNC_ACTION)
            {
                Action action;
                lock (_syncActions)
                {
                    if (_syncActions.Count == 0) return;
                    action = _syncActions.Dequeue();
                }
                action.Invoke();
            }
        }
    }
}
