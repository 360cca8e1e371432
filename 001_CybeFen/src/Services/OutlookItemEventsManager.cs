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
