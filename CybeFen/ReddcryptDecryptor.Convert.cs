using Microsoft.Office.Interop.Outlook;

namespace CybeFen
{
    public partial class ReddcryptDecryptor
    {
        private static MailItem ConvertToOutlookMailItem(string decryptedFilename) => FennedorDecryptor.ConvertToOutlookMailItem(decryptedFilename);
    }
}
