// Stands in for ServiceStack's authentication request and response (posted to /auth/{provider}).
using System.Collections.Generic;

namespace ServiceStack
{
    [Route("/auth/{provider}")]
    public class Authenticate : IPost, IReturn<AuthenticateResponse>
    {
        public string provider { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool? RememberMe { get; set; }
        public Dictionary<string, string> Meta { get; set; }
    }

    public class AuthenticateResponse
    {
        public string UserId { get; set; }
        public string SessionId { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public Dictionary<string, string> Meta { get; set; }
    }
}
