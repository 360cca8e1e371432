using System;
using System.Windows.Forms;
using AddinExpress.MSO;
using OutlookInterop = Microsoft.Office.Interop.Outlook;

namespace Solterix.Outlook
{
    /// <summary>
    /// A window handle as dialog owner.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        public IntPtr Handle { get; }

        public Win32Window(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// The host's active inspector or explorer, or null when the host shows none.
        /// </summary>
        public static Win32Window ActiveWindow()
        {
            var window = (ADXAddinModule.CurrentInstance?.HostApplication as OutlookInterop._Application)?.ActiveWindow() as OutlookInterop.IOLEWindow;
            if (window == null)
            {
                return null;
            }
            window.GetWindow(out IntPtr handle);
            return new Win32Window(handle);
        }
    }

    public static class OutlookWindowHelper
    {
        public static Win32Window ActiveWindow => Win32Window.ActiveWindow();
    }
}
