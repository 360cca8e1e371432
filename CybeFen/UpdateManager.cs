/*
 * Asks the service whether a newer version exists for the configured update channel, and keeps a
 * positive answer for the life of the single shared instance. The check runs on the thread pool.
 * Failures are logged and reported as no update available.
 */
using Fennedor.Client;
using Fennedor.Common;
using Solterix.Common;
using Serilog;
using System;
using System.Threading.Tasks;

namespace CybeFen
{
    public enum TaskStatus
    {
        Unknown,
        InProgress,
        Finished,
        Failed
    }


    public class UpdateManager
    {
        static ILogger log = Log.ForContext<EncryptForm>();
        static UpdateManager _instance;

        public static UpdateManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UpdateManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Null until a check finds an update. Not cleared afterward.
        /// </summary>
        public UpdateCheckResponse Update
        {
            get;
            private set;
        }

        public bool IsUpdateAvailable
        {
            get;
            private set;
        }


        private UpdateManager()
        {
        }


        public async Task<bool> CheckForUpdate()
        {
            // Once an update has been found, later calls return true without contacting the
            // service again.
            if (IsUpdateAvailable)
                return true;

            // UpdateCheck is a synchronous call, so Task.Run moves it off the caller's thread.
            await Task.Run(() =>
            {
                try
                {
                    var client = new ReddcryptClient(Singleton<Settings>.Instance.ServiceUrl, null, null) { RetryCount = 1 };
                    var channel = Singleton<Settings>.Instance.UpdateChannel.ToString();
                    // The channel comes from the settings enum as its name, and the current
                    // version comes from App.Instance.
                    var update = client.UpdateCheck(channel, "REDDCRYPT_OUTLOOK_ADDIN", App.Instance.Version);

                    if (update.UpdateAvailable)
                    {
                        Update = update;
                        IsUpdateAvailable = true;
                    }
                }
                catch (Exception ex)
                {
                    // The innermost exception is logged because it usually carries the real cause.
                    // The exception is not rethrown.
                    while (ex.InnerException != null)
                        ex = ex.InnerException;

                    log.Error("Error while checking for update: " + ex.Message);
                }
            });

            // Returns false after an error or a negative answer, unless an earlier call already
            // found an update.
            return IsUpdateAvailable;
        }
    }
}
