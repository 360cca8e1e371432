/*
 * Request posted to the account-creation route with an address, registration verifier, password
 * hash and key set; it returns no response body.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/registration/create-account")]
    public class CreateAccountRequest : IPost, IReturnVoid
    {
        public string Address { get; set; }

        public string RegistrationVerifier { get; set; }

        public string PasswordHash { get; set; }

        public Keys Keys { get; set; }
    }
}
