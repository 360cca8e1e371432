/*
 * Two GET requests look up a public key, one by key id and one by address, and both return the key
 * as a string.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    /// <summary>
    /// With both routes registered, the value can go in the path or, on the bare route, in the
    /// query string.
    /// </summary>
    [Route("/publickeys/id")]
    [Route("/publickeys/id/{KeyId}")]
    public class GetPublicKeyByIdRequest : IGet, IReturn<GetPublicKeyResponse>
    {
        public string KeyId { get; set; }
    }

    [Route("/publickeys/address")]
    [Route("/publickeys/address/{Address}")]
    public class GetPublicKeyByAddressRequest : IGet, IReturn<GetPublicKeyResponse>
    {
        public string Address { get; set; }
    }

    public class GetPublicKeyResponse
    {
        public string Key { get; set; }
    }
}
