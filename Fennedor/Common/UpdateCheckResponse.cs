/*
 * Plain data object returned for an UpdateCheckRequest, holding only settable properties.
 */
namespace Fennedor.Common
{
    public class UpdateCheckResponse
    {
        public bool UpdateAvailable { get; set; }
        public string ProductCode { get; set; }
        public string ProdcutVersion { get; set; }
        public string InstallerSource { get; set; }
    }
}
