using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ReddcryptDesktop.SharedModel;

namespace CybeFen.ReddcryptDesktop
{
    /// <summary>
    /// Talks HTTP with JSON to the desktop application's local API at the given address. Routes:
    /// GET api/status, POST api/mail/encrypt, POST api/mail/decrypt; a failure comes back as a
    /// non-success status with an ErrorResponse body and is thrown as ReddcryptDesktopApiException.
    /// </summary>
    public class ReddcryptDesktopApiClient
    {
        private readonly HttpClient _httpClient;

        public string BaseUrl { get; }

        public ReddcryptDesktopApiClient(string baseUrl)
        {
            BaseUrl = baseUrl;
            // Encrypting needs key lookups on the service, so the timeout is generous.
            _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"), Timeout = TimeSpan.FromMinutes(5) };
        }

        /// <summary>
        /// Unknown when the application does not answer, that is when it is not running.
        /// </summary>
        public async Task<ServiceState> GetServiceStateAsync(CancellationToken token = default)
        {
            try
            {
                using (var response = await _httpClient.GetAsync("api/status", token))
                {
                    if (!response.IsSuccessStatusCode)
                        return ServiceState.Unknown;

                    return JsonConvert.DeserializeObject<ServiceStatusResponse>(await response.Content.ReadAsStringAsync()).State;
                }
            }
            catch (HttpRequestException)
            {
                return ServiceState.Unknown;
            }
        }

        public Task<EncryptMailResult> EncryptMailAsync(string emlFilename, CancellationToken token = default)
        {
            return PostAsync<EncryptMailResult>("api/mail/encrypt", new EncryptMailRequest { Filename = emlFilename }, token);
        }

        public Task<DecryptMailResult> DecryptMailAsync(string filename, string password, string subject, CancellationToken token = default)
        {
            return PostAsync<DecryptMailResult>("api/mail/decrypt", new DecryptMailRequest { Filename = filename, Password = password, Subject = subject }, token);
        }

        private async Task<T> PostAsync<T>(string route, object request, CancellationToken token)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            using (var response = await _httpClient.PostAsync(route, content, token))
            {
                var json = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    throw new ReddcryptDesktopApiException((int)response.StatusCode, GetErrorMessage(json) ?? response.ReasonPhrase);

                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        /// <summary>
        /// A body that is no ErrorResponse (a proxy's or server's own error page) gives null.
        /// </summary>
        private static string GetErrorMessage(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ErrorResponse>(json)?.Message;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public class ReddcryptDesktopApiException : Exception
    {
        public int StatusCode { get; }

        public ReddcryptDesktopApiException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
