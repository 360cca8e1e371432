/*
 * Contract for asynchronously encrypting a MailItem; the task carries no result, and cancellation
 * is optional.
 */
using Microsoft.Office.Interop.Outlook;
using System.Threading;
using System.Threading.Tasks;

namespace CybeFen
{
    public interface IReddcryptEncryptor
    {
        Task EncryptMailItemAsync(MailItem mailItem, CancellationToken token = default);
    }
}
