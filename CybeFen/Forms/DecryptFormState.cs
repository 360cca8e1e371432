/*
 * Decrypt form states, with Unknown as zero and therefore the default, then the progress steps,
 * Canceled and Error.
 */
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using CybeFen.Exceptions;
using CybeFen.ReddcryptDesktop;
using Serilog;


namespace CybeFen.Forms
{
    public enum DecryptFormState
    {
        Unknown = 0,
        Connecting,
        AskStartApplication,
        StartingApplication,
        Decrypting,
        Canceled,
        Error
    }
}
