using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using Solterix.Outlook;

namespace CybeFen
{
    public class OutlookWindowTracker : IOutlookWindowTracker
    {
        private static readonly Dictionary<Explorer, OutlookWindowProperties> _explorerWindows = new Dictionary<Explorer, OutlookWindowProperties>();

        private static readonly Dictionary<Inspector, OutlookWindowProperties> _inspectorWindows = new Dictionary<Inspector, OutlookWindowProperties>();

        public Win32Window ActiveWindow
        {
            get
            {
                IOLEWindow win = this.GetActiveOutlookWindow() as IOLEWindow;
                if (win != null)
                {
                    win.GetWindow(out System.IntPtr handle);
                    return new Win32Window(handle);
                }
                return null;
            }
        }

        public IOLEWindow ActiveOutlookWindow
        {
            get { return this.GetActiveOutlookWindow() as IOLEWindow; }
        }

        private object GetActiveOutlookWindow()
        {
            return (ADXAddinModule.CurrentInstance?.HostApplication as _Application)?.ActiveWindow();
        }

        public OutlookWindowProperties GetActiveWindowProperties()
        {
            object activeWindow = this.GetActiveOutlookWindow();
            if (activeWindow != null)
            {
                return this.GetWindowProperties(activeWindow);
            }
            return null;
        }

        public OutlookWindowProperties GetWindowProperties(object window)
        {
            if (window is Explorer e)
            {
                lock (_explorerWindows)
                {
                    if (_explorerWindows.ContainsKey(e))
                    {
                        return _explorerWindows[e];
                    }
                    Logger.Log.Warning("Explorer window not found!");
                    return null;
                }
            }
            else if (window is Inspector i)
            {
                lock (_inspectorWindows)
                {
                    if (_inspectorWindows.ContainsKey(i))
                    {
                        return _inspectorWindows[i];
                    }
                    Logger.Log.Warning("Inspector window not found!");
                    return null;
                }
            }
            Logger.Log.Warning("GetWindowProperties: Unknown window type!");
            return null;
        }

        public void AddWindow(object window)
        {
            if (window is Explorer e)
            {
                lock (_explorerWindows)
                {
                    if (!_explorerWindows.ContainsKey(e))
                    {
                        _explorerWindows.Add(e, new OutlookWindowProperties());
                        Logger.Log.Debug("New explorer window added.");
                    }
                }
            }
            else if (window is Inspector i)
            {
                lock (_inspectorWindows)
                {
                    if (!_inspectorWindows.ContainsKey(i))
                    {
                        _inspectorWindows.Add(i, new OutlookWindowProperties());
                        Logger.Log.Debug("New inspector window added.");
                    }
                }
            }
            else
            {
                Logger.Log.Warning("AddWindow: Unknown window type!");
            }
        }

        public void RemoveWindow(object window)
        {
            if (window is Explorer e)
            {
                lock (_explorerWindows)
                {
                    if (_explorerWindows.Remove(e))
                    {
                        Logger.Log.Debug("Explorer window removed.");
                    }
                    else
                    {
                        Logger.Log.Warning("Explorer window not found!");
                    }
                }
            }
            else if (window is Inspector i)
            {
                lock (_inspectorWindows)
                {
                    if (_inspectorWindows.Remove(i))
                    {
                        Logger.Log.Debug("Inspector window removed.");
                    }
                    else
                    {
                        Logger.Log.Warning("Inspector window not found!");
                    }
                }
            }
            else
            {
                Logger.Log.Warning("RemoveWindow: Unknown window type!");
            }
        }
    }
}
