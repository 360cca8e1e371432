namespace Fennedor.Client
{
    using System.Collections.Generic;
    using ServiceStack;

    [Route("/session/status")]
    public class GetSessionStatusRequest : IGet, IReturn<GetSessionStatusResponse>
    {
    }

    /// <summary>
    /// The three flags track sign-in stages: password first, then two-factor on the device.
    /// </summary>
    public class GetSessionStatusResponse
    {
        /// <summary>
        /// User has successfully authenticated with username and password
        /// </summary>
        public bool Authenticated { get; set; }

        /// <summary>
        /// Requires the user to authenticate with the two-factor authentication
        /// </summary>
        public bool TwoFactorAuthRequired { get; set; }

        /// <summary>
        /// User has authenticated the current device
        /// </summary>
        public bool TwoFactorAuthenticated { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Returned per session; the other fields describe the signed-in account.
        /// </summary>
        public string SessionSecret { get; set; }

        public string OrganizationId { get; set; }

        public string Environment { get; set; }

        /// <summary>
        /// May be null when the service sends no roles.
        /// </summary>
        public List<string> Roles { get; set; }

        public string LicenseType { get; set; }
    }
}
