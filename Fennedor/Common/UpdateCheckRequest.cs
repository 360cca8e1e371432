/*
 * ServiceStack request object, sent by POST to /update/check and answered with an
 * UpdateCheckResponse.
 */
using ServiceStack;

namespace Fennedor.Common
{
    [Route("/update/check")]
    public class UpdateCheckRequest : IPost, IReturn<UpdateCheckResponse>
    {
        public string UpdateChannel { get; set; }
        public string ProductCode { get; set; }
        public string ProductVersion { get; set; }
    }
}
