// Stands in for ServiceStack's JsonHttpClient: typed requests over System.Net.Http, JSON by Newtonsoft.Json.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStack
{
    /// <summary>
    /// Sends each request to its route under the base URL. One message handler per client (from
    /// GlobalHttpMessageHandlerFactory when set) outlives a replaced HttpClient, so its cookies keep the session.
    /// </summary>
    public class JsonHttpClient : IJsonServiceClient
    {
        public static Func<HttpMessageHandler> GlobalHttpMessageHandlerFactory { get; set; }

        private HttpMessageHandler _handler;

        public JsonHttpClient(string baseUri)
        {
            BaseUri = baseUri.TrimEnd('/');
        }

        public string BaseUri { get; }

        public HttpClient HttpClient { get; set; }

        public HttpClient GetHttpClient()
        {
            if (HttpClient == null)
            {
                _handler = _handler ?? GlobalHttpMessageHandlerFactory?.Invoke()
                    ?? new HttpClientHandler { UseCookies = true, CookieContainer = new CookieContainer() };
                HttpClient = new HttpClient(_handler, false);
            }
            return HttpClient;
        }

        public void Send(IReturnVoid request) => Task.Run(() => SendAsync(request)).GetAwaiter().GetResult();

        public TResponse Send<TResponse>(IReturn<TResponse> request) => Task.Run(() => SendAsync(request)).GetAwaiter().GetResult();

        public async Task SendAsync(IReturnVoid request)
        {
            using (await SendRequestAsync(request).ConfigureAwait(false)) { }
        }

        public async Task<TResponse> SendAsync<TResponse>(IReturn<TResponse> request)
        {
            using (var response = await SendRequestAsync(request).ConfigureAwait(false))
                return await ReadAsync<TResponse>(response).ConfigureAwait(false);
        }

        public TResponse PostFilesWithRequest<TResponse>(object request, UploadFile[] files) =>
            Task.Run(() => PostFilesWithRequestAsync<TResponse>(request, files)).GetAwaiter().GetResult();

        /// <summary>POSTs multipart form data: the request's values as fields, then one part per file.</summary>
        public async Task<TResponse> PostFilesWithRequestAsync<TResponse>(object request, UploadFile[] files)
        {
            var content = new MultipartFormDataContent();
            foreach (var value in UrlExtensions.GetValues(request))
                content.Add(new StringContent(UrlExtensions.Format(value.Value)), value.Key);
            foreach (var file in files)
            {
                var part = new StreamContent(file.Stream);
                if (file.ContentType != null)
                    part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType);
                content.Add(part, file.FieldName ?? "file", file.FileName ?? "file");
            }
            var message = new HttpRequestMessage(HttpMethod.Post, BaseUri + request.ToUrl("POST")) { Content = content };
            using (var response = await SendMessageAsync(message).ConfigureAwait(false))
                return await ReadAsync<TResponse>(response).ConfigureAwait(false);
        }

        private Task<HttpResponseMessage> SendRequestAsync(object request)
        {
            var method = UrlExtensions.GetHttpMethod(request);
            var message = new HttpRequestMessage(new HttpMethod(method), BaseUri + request.ToUrl(method));
            if (method == "POST" || method == "PUT")
                message.Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            return SendMessageAsync(message);
        }

        /// <summary>An error status becomes a WebServiceException carrying the ResponseStatus of the body.</summary>
        private async Task<HttpResponseMessage> SendMessageAsync(HttpRequestMessage message)
        {
            message.Headers.Accept.ParseAdd("application/json");
            var response = await GetHttpClient().SendAsync(message).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return response;
            using (response)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                ResponseStatus status = null;
                try { status = JObject.Parse(body)["ResponseStatus"]?.ToObject<ResponseStatus>(); }
                catch (JsonException) { }
                throw new WebServiceException((int)response.StatusCode, response.ReasonPhrase, body, status);
            }
        }

        private static async Task<TResponse> ReadAsync<TResponse>(HttpResponseMessage response)
        {
            if (typeof(TResponse) == typeof(byte[]))
                return (TResponse)(object)await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
    }
}
