using CybeFen.Utils;
using Serilog;
using System.Drawing.Imaging;

namespace CybeFen.ReddcryptDesktop
{
    /// <summary>
    /// Unknown = 0 is the default. The remaining members follow the service lifecycle in order.
    /// </summary>
    public enum ServiceState
    {
        Unknown = 0,
        /// <summary>
        /// Service is starting up
        /// </summary>
        Starting,

        /// <summary>
        /// Service is up and running
        /// </summary>
        Ready,

        /// <summary>
        /// Service is shutting down
        /// </summary>
        Stopping,

        /// <summary>
        /// Service has been shut down
        /// </summary>
        Terminated,
    }
}
