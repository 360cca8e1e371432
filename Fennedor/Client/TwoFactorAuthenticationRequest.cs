/*
 * Posts a two-factor code with a device id, a device name and a trusted-device flag; it returns no
 * response body.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/account/2fa/authenticate")]
    public class TwoFactorAuthenticationRequest : IPost, IReturnVoid
    {
        public string AuthCode { get; set; }

        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public bool IsTrustedDevice { get; set; }
    }
}
