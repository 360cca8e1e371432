using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CybeFen
{
    public class OutlookWin32Window : IWin32Window
    {
        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public IntPtr Handle { get; } = IntPtr.Zero;

        private OutlookWin32Window(object windowObject)
        {
            string captionStr = windowObject.GetType().InvokeMember("Caption", System.Reflection.BindingFlags.GetProperty, null, windowObject, null).ToString();
            this.Handle = FindWindow("rctrl_renwnd32\0", captionStr);
        }

        public static OutlookWin32Window FromOutlookWindow(object windowObject)
        {
            if (windowObject == null)
            {
                return null;
            }

            try
            {
                return new OutlookWin32Window(windowObject);
            }
            catch
            {
                return null;
            }
        }
    }
}
