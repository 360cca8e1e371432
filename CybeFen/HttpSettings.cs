/*
 * Turns the user's proxy choice into the process-wide HttpMessageHandlerFactory.Proxy value and
 * tests whether the service can be reached through it. ApplyProxySettings picks one of three
 * sources: no proxy, the system proxy, or a custom host and port. CheckConnection applies the
 * settings, asks the service for its session status, and maps the outcome to a ConnectionStatus.
 * LastErrorMessage is static state that holds the error text from the most recent check.
 */
using Fennedor.Client;
using Solterix.Common;
using Serilog;
using System;
using System.Net;
using System.Threading.Tasks;

namespace CybeFen
{
    public enum ConnectionStatus
    {
        Connected = 0,
        NotConnected = 1,
        ProxyAuthenticationRequired = 2
    }


    public class ProxyManager
    {
        static ILogger log = Log.ForContext<EncryptForm>();

        /// <summary>
        /// Empty after a successful check, or the innermost exception message after a general
        /// failure.
        /// </summary>
        public static string LastErrorMessage
        {
            get;
            private set;
        }

        public static void ApplyProxySettings(HttpProxySettings settings)
        {
            switch (settings.Type)
            {
                case HttpProxySettingsType.NoProxy:
                    // A WebProxy with no address, so requests are not routed through a proxy.
                    HttpMessageHandlerFactory.Proxy = new WebProxy();
                    break;

                // Catches every type except the two named cases. Its place in the switch has no
                // effect on matching.
                default:
                    HttpMessageHandlerFactory.Proxy = GetSystemProxy(settings.Username, settings.Password);
                    break;

                case HttpProxySettingsType.CustomProxy:
                    HttpMessageHandlerFactory.Proxy = GetCustomProxy(settings.Host, settings.Port, settings.Username, settings.Password);
                    break;
            }
        }


        public static async Task<ConnectionStatus> CheckConnection(HttpProxySettings settings)
        {
            // The settings are applied globally before the request, so they stay in effect
            // whatever the result of the check.
            ApplyProxySettings(settings);

            try
            {
                // One retry and a ten-second timeout keep the check short when the service cannot
                // be reached.
                var client      = new ReddcryptClient(Singleton<Settings>.Instance.ServiceUrl, null, null) { RetryCount = 1, Timeout = TimeSpan.FromSeconds(10) };
                var sessioninfo = await client.GetSessionStatusAsync();

                log.Information("The connection was successfully established.");

                var proxy       = HttpMessageHandlerFactory.Proxy;
                // A custom type with a blank host leaves the proxy null, which reaches this
                // branch.
                if (proxy == null)
                {
                    log.Information("No HTTP proxy is used.");
                }
                else
                {
                    var proxyUrl = proxy.GetProxy(new Uri(Singleton<Settings>.Instance.ServiceUrl));
                    log.Information($"HTTP Proxy is used: {proxyUrl}");
                }

                LastErrorMessage = "";
                return ConnectionStatus.Connected;
            }
            catch (Exception ex)
            {
                // The useful error may be wrapped in other exceptions, so the loop walks down to
                // the innermost one.
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                if (ex is System.Net.WebException webEx)
                {
                    var response = webEx.Response as HttpWebResponse;
                    // Only HTTP 407 gets its own status. Any other web error falls through to
                    // NotConnected.
                    if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        log.Error("Proxy authentication required.");
                        return ConnectionStatus.ProxyAuthenticationRequired;
                    }
                }

                log.Error("The connection could not be established. " + ex.Message);
                LastErrorMessage = ex.Message;
                return ConnectionStatus.NotConnected;
            }
        }


        static IWebProxy GetSystemProxy(string username = null, string password = null)
        {
            // The request is created only to read the proxy the framework chooses for the service
            // URL. It is never sent.
            var request = (HttpWebRequest)WebRequest.Create(Singleton<Settings>.Instance.ServiceUrl);
            var proxy   = request.Proxy;

            // Credentials are attached only when both the username and the password are non-blank.
            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                proxy.Credentials = new NetworkCredential(username, password);
            }

            return proxy;
        }


        static IWebProxy GetCustomProxy(string host, int port, string username = null, string password = null)
        {
            // A blank host returns null, not a proxy object.
            if (string.IsNullOrWhiteSpace(host))
                return null;

            var proxy = new WebProxy(host, port);

            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                proxy.UseDefaultCredentials = false;
                proxy.Credentials = new NetworkCredential(username, password);
            }
            else
            {
                // Without explicit credentials, the proxy uses the default credentials of the
                // current user.
                proxy.UseDefaultCredentials = true;
            }

            return proxy;
        }
    }
}
