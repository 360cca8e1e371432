/*
 * Manages temporary files under a CybeFen folder in the system temp directory. It hands out that
 * folder, builds unique GUID-based file paths inside it, and deletes files in the background,
 * retrying at intervals when deletion fails.
 */
using Serilog;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CybeFen.Utils
{
    public static class TempFileManager
    {
        private static readonly ILogger _log = App.GetLogger(typeof(TempFileManager));

        public static string GetTempPath()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "CybeFen");
            // CreateDirectory does nothing when the folder exists, so every call can repeat it,
            // and a removed folder is recreated.
            Directory.CreateDirectory(dataDir);
            return dataDir;
        }

        /// <summary>
        /// Returns filepath to a new tempfile
        /// </summary>
        /// <param name="extension">The requested extension</param>
        /// <returns>filepath to a new tempfile</returns>
        public static string GetTempFileName(string extension = "tmp")
        {
            // Leading and trailing dots are trimmed, so ".pdf" and "pdf" both give "<guid>.pdf".
            extension = extension.Trim('.');
            var filename = $"{Guid.NewGuid().ToString("D")}.{extension}";
            return Path.Combine(GetTempPath(), filename);
        }

        public static void LazyDeleteTempFile(string fileName, int retryCount = 5, int retryInterval = 250)
        {
            _log.Verbose("Try to delete temp file: {FileName}", fileName);
            // Fire-and-forget: the caller returns at once while up to retryCount attempts run
            // retryInterval ms apart, five attempts 250 ms apart by default. Exceptions are
            // swallowed, a missing file counts as deleted, and the warning is logged only after
            // every attempt fails, or at once when retryCount is 0.
            _ = Task.Run(async () =>
              {
                  for (int i = 0; i < retryCount; i++)
                  {
                      try
                      {
                          File.Delete(fileName);
                          return;
                      }
                      catch { }
                      await Task.Delay(retryInterval);
                  }
                  _log.Warning("Unable to delete temp file: {FileName}", fileName);
              });
        }
    }
}
