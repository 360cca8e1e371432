/*
 * Posts an address for registration, and the response returns a registration PIN and token as
 * strings.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/registration/register")]
    public class RegisterAddressRequest : IPost, IReturn<RegisterAddressResponse>
    {
        public string Address { get; set; }
    }

    public class RegisterAddressResponse
    {
        public string RegistrationPin { get; set; }

        public string RegistrationToken { get; set; }
    }
}
