/*
 * Install form states; Unknown is zero, so it is the default value.
 */
using System.Net.Http;
using System.Windows.Forms;

using Serilog;

namespace CybeFen.Forms
{
    public enum InstallReddcryptDesktopFormState
    {
        Unknown = 0,
        Downloading,
        Installing,
        Success,
        Error
    }
}
