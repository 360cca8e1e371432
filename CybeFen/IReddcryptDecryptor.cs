/*
 * Contract for asynchronously decrypting a MailItem into a returned MailItem, with optional
 * cancellation.
 */
using Microsoft.Office.Interop.Outlook;
using System.Threading;
using System.Threading.Tasks;

namespace CybeFen
{
    public interface IReddcryptDecryptor
    {
        Task<MailItem> DecryptMailItemAsync(MailItem mailItem, CancellationToken token = default);
    }
}
