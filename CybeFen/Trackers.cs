using Microsoft.Office.Interop.Outlook;

namespace CybeFen
{
    public interface IOutlookWindowTracker
    {
        Solterix.Outlook.Win32Window ActiveWindow { get; }
        IOLEWindow ActiveOutlookWindow { get; }
        OutlookWindowProperties GetActiveWindowProperties();
        OutlookWindowProperties GetWindowProperties(object window);
        void AddWindow(object window);
        void RemoveWindow(object window);
    }

    public interface IOutlookMailItemTracker
    {
        OutlookMailItemProperties GetMailItemProperties(MailItem item);
        OutlookMailItemProperties AddMailItem(MailItem item, object window);
        void RemoveMailItem(MailItem item, object window);
    }
}
