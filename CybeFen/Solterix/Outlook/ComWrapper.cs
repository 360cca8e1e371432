using System;
using System.Runtime.InteropServices;

namespace Solterix.Outlook
{
    /// <summary>
    /// Hands out a COM object typed as T and releases it when disposed; a null object or one that
    /// is not a T gives a null T and releases nothing.
    /// </summary>
    public sealed class ComWrapper : IDisposable
    {
        private object _comObject;

        private ComWrapper(object comObject)
        {
            _comObject = comObject;
        }

        public static ComWrapper New<T>(object comObject, out T typed) where T : class
        {
            typed = comObject as T;
            return new ComWrapper(typed);
        }

        public void Dispose()
        {
            if (_comObject != null && Marshal.IsComObject(_comObject))
            {
                Marshal.ReleaseComObject(_comObject);
            }
            _comObject = null;
        }
    }
}
