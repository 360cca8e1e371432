using System.IO;
using Newtonsoft.Json;
using Solterix.Common;

namespace CybeFen
{
    /// <summary>
    /// The add-in's settings, kept as JSON in settings.json of the add-in's data folder. The one
    /// instance is reached as Settings.Instance and as Singleton&lt;Settings&gt;.Instance.
    /// </summary>
    public class Settings
    {
        public static Settings Instance => Singleton<Settings>.Instance;

        [JsonIgnore]
        public string FileName { get; private set; }

        /// <summary>Two-letter language forced at start; empty follows the system.</summary>
        public string Language { get; set; } = "";
        public bool SendDirect { get; set; }
        public bool AskForBeforeSend { get; set; }
        public bool AskForEncryptionBeforeSend { get; set; } = true;
        public bool UseCustomProperties { get; set; } = true;
        public bool ForceUpdateProperties { get; set; }
        public bool SaveMailToUpdateProperties { get; set; }
        public bool ShowEncryptionSummaryPage { get; set; } = true;
        public string ServiceUrl { get; set; } = "https://api.securemail.example/api/securemail";
        public string ServiceDomain { get; set; } = "securemail.example";
        public UpdateChannel UpdateChannel { get; set; }

        /// <summary>Address of the desktop application's local API.</summary>
        public string DesktopApiUrl { get; set; } = "http://127.0.0.1:5757/";
        /// <summary>The desktop application's program file; it counts as installed when this exists.</summary>
        public string DesktopApplicationPath { get; set; } = "";
        /// <summary>Where the desktop application's installer is downloaded from.</summary>
        public string DesktopInstallerUrl { get; set; } = "";

        /// <summary>
        /// Reads the file when it exists, else writes the defaults to it.
        /// </summary>
        public static void Initialize(string fileName)
        {
            var settings = Singleton<Settings>.Instance;
            if (File.Exists(fileName))
            {
                JsonConvert.PopulateObject(File.ReadAllText(fileName), settings);
            }
            settings.FileName = fileName;
            settings.Save();
        }

        public void Save()
        {
            File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
