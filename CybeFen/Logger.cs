/*
 * Gives the add-in one static Serilog logger that discards everything until Initialize builds a
 * file logger under the app data folder. Initialize therefore needs App.Instance to be ready.
 */
using System.IO;
using Serilog;

namespace CybeFen
{
    public static class Logger
    {
        public static ILogger Log { get; private set; } = Serilog.Core.Logger.None;

        public static void Initialize()
        {
            // The effective floor is Debug; the file rolls daily, caps each file at 1 GiB and
            // keeps the three newest.
            Log = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.WithThreadId()
                .WriteTo.File(
                    Path.Combine(App.Instance.AppDataPath, "log", "cybefen.log"),
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 3
                    )
                .CreateLogger().ForContext<AddinModule>();

            Log.Information($"FENNEDOR Outlook Addin - Version: {App.Instance.Version}");
        }
    }
}
