namespace CybeFen.ReddcryptDesktop
{
    /// <summary>
    /// One client for the address in the settings; a changed address (settings dialog) gives a new
    /// client on the next call.
    /// </summary>
    public class FennedorDesktopClientFactory : IReddcryptDesktopClientFactory
    {
        private readonly object _lock = new object();
        private ReddcryptDesktopApiClient _client;

        public ReddcryptDesktopApiClient GetClient()
        {
            var url = Settings.Instance.DesktopApiUrl;

            lock (_lock)
            {
                if (_client == null || _client.BaseUrl != url)
                    _client = new ReddcryptDesktopApiClient(url);

                return _client;
            }
        }
    }
}
