/*
 * Posts a registration verifier to the validate route, and the response carries an Address string.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/registration/validate")]
    public class ValidateRegistrationVerifierRequest : IPost, IReturn<ValidateRegistrationVerifierResponse>
    {
        public string RegistrationVerifier { get; set; }
    }

    public class ValidateRegistrationVerifierResponse
    {
        public string Address { get; set; }
    }
}
