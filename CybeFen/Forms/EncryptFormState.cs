/*
 * Encrypt form states, with Unknown as zero and therefore the default, then the progress steps up
 * to Encrypting, Canceled and Error.
 */
using Microsoft.Office.Interop.Outlook;
using CybeFen.Exceptions;
using CybeFen.ReddcryptDesktop;
using System.Net.Http;
using System.Windows.Forms;


namespace CybeFen.Forms
{
    public enum EncryptFormState
    {
        Unknown = 0,

        Connecting,
        AskStartApplication,
        StartingApplication,
        Encrypting,

        Canceled,
        Error
    }
}
