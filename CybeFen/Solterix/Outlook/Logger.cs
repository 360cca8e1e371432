using System;
using System.IO;
using Serilog;

namespace Solterix.Outlook
{
    /// <summary>
    /// The add-in's file log in the app's data folder (log/cybefen.log): daily files of at most
    /// 1 GiB, the last three kept. Loggers are handed out per source type.
    /// </summary>
    public class Logger
    {
        private readonly Serilog.Core.Logger _logger;

        public Logger(IApp app)
        {
            _logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.WithThreadId()
                .WriteTo.File(
                    Path.Combine(app.AppDataPath, "log", "cybefen.log"),
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] ({SourceContext}) {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 3,
                    shared: true)
                .CreateLogger();

            _logger.Information($"{app.AppName} - Version: {app.Version}");
        }

        public ILogger GetLogger<T>() => _logger.ForContext<T>();

        public ILogger GetLogger(Type source) => _logger.ForContext(source);

        public void Shutdown() => _logger.Dispose();
    }
}
