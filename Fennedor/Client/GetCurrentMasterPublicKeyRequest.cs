/*
 * GET for an organization's current master public key, with OrganizationId filling the route; the
 * response carries the key and its fingerprint as strings.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/organization/{OrganizationId}/keys/master-current-public")]
    public class GetCurrentMasterPublicKeyRequest : IGet, IReturn<GetCurrentMasterPublicKeyResponse>
    {
        public string OrganizationId { get; set; }
    }

    public class GetCurrentMasterPublicKeyResponse
    {
        public string Fingerprint { get; set; }

        public string Key { get; set; }
    }
}
