/*
 * Message box kinds; Information is zero and so the default value.
 */
using CybeFen.ReddcryptDesktop;
using System.Windows.Forms;

namespace CybeFen.Forms
{
    public enum MessageBoxType
    {
        Information = 0,
        Warning,
        Error,
        Confirm
    }
}
