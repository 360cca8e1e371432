using AddinExpress.MSO;

namespace CybeFen
{
    public class OutlookVersionHelper
    {
        public static string GetHostVersion()
        {
            return ADXAddinModule.CurrentInstance.HostVersion;
        }

        public static string GetOutlookVersion()
        {
            string hostVersion = GetHostVersion();

            if (hostVersion.StartsWith("9.0"))
            {
                return "2000";
            }

            if (hostVersion.StartsWith("10.0"))
            {
                return "2002";
            }

            if (hostVersion.StartsWith("11.0"))
            {
                return "2003";
            }

            if (hostVersion.StartsWith("12.0"))
            {
                return "2007";
            }

            if (hostVersion.StartsWith("14.0"))
            {
                return "2010";
            }

            if (hostVersion.StartsWith("15.0"))
            {
                return "2013";
            }

            if (hostVersion.StartsWith("16.0"))
            {
                return "2016";
            }

            return "Unknow";
        }

        public static bool IsOutlook2010()
        {
            return GetHostVersion().StartsWith("14.0");
        }

        public static bool IsOutlook2013()
        {
            return GetHostVersion().StartsWith("15.0");
        }

        public static bool IsOutlook2016()
        {
            return GetHostVersion().StartsWith("16.0");
        }
    }
}
