/*
 * Builds HTTP handlers with cookies, gzip and deflate decompression and the shared Proxy, read at
 * each call; every handler gets its own cookie container.
 */
using System.Net;
using System.Net.Http;

namespace CybeFen
{
	public static class HttpMessageHandlerFactory
	{
		public static IWebProxy Proxy { get; set; }

		public static HttpClientHandler GetHttpClientHandler()
		{
			return new HttpClientHandler
			{
				UseCookies = true,
				CookieContainer = new CookieContainer(),
				AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
				Proxy = Proxy
			};
		}
	}
}
