/*
 * Proxy setting choices; SystemDefault is zero, so it is the default.
 */
namespace CybeFen
{
    public enum HttpProxySettingsType
    {
        SystemDefault = 0,
        NoProxy,
        CustomProxy
    }
}
