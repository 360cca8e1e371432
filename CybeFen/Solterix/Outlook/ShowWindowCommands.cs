/*
 * Window show commands as int values from Hide = 0 to ForceMinimize = 11; Maximize and
 * ShowMaximized share 3, so they compare equal.
 */
namespace Solterix.Outlook
{
    public enum ShowWindowCommands : int
    {
        Hide = 0,
        Normal = 1,
        ShowMinimized = 2,
        Maximize = 3,
        ShowMaximized = 3,
        ShowNoActivate = 4,
        Show = 5,
        Minimize = 6,
        ShowMinNoActive = 7,
        ShowNA = 8,
        Restore = 9,
        ShowDefault = 10,
        ForceMinimize = 11
    }
}
