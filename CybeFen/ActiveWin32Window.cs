/*
 * Exposes the calling thread's active window, read fresh on each Handle access, as an
 * IWin32Window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace CybeFen
{
	public class ActiveWin32Window : IWin32Window
	{
		[DllImport("user32.dll")]
		private static extern int GetActiveWindow();

		public IntPtr Handle
		{
			get { return (IntPtr) GetActiveWindow(); }
		}
	}
}
