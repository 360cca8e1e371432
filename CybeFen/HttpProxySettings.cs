namespace CybeFen
{
    /// <summary>
    /// How the add-in reaches the service: the system proxy, none, or a proxy of its own.
    /// </summary>
    public class HttpProxySettings
    {
        public HttpProxySettingsType Type { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
