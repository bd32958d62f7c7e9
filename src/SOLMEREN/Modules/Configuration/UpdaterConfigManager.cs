/*
 * Defines the updater's settings and keeps one shared instance, read from UpdaterSettings.json
 * beside the assembly on first use of UpdaterConfigManager. Save writes that same instance back,
 * so edits made through Settings are what gets saved.
 */
using System.Collections.Generic;

namespace SOLMEREN.Modules.Configuration
{
    /// <summary>
    /// JavaScriptSerializer stores this as its number. New settings, or a file without Environment,
    /// get Production, the zero value.
    /// </summary>
    public enum EnvironmentType
    {
        Production,
        Development
    }

    public class UpdaterSettings
    {
        public EnvironmentType Environment { get; set; }
        public string EmvWebServer { get; set; }
        public string SolmerenFileSrvHost { get; set; }
        public string Version { get; set; }
        public Dictionary<string, bool> EnabledSoftware { get; set; } = new Dictionary<string, bool>();
        public string ScriptPath { get; set; }
        public string S3ProdUrlPath { get; set; }
        public string S3DevUrlPath { get; set; }
        public string InstallId { get; set; }
        public string SolmerenInstallSvcUrl { get; set; }
        public string SolmerenInstallSvcUser { get; set; }
        public string SolmerenInstallSvcPassword { get; set; }
    }

    /// <summary>
    /// The updater's own settings, loaded once from UpdaterSettings.json.
    /// </summary>
    public static class UpdaterConfigManager
    {
        private const string FileName = "UpdaterSettings.json";

        /// <summary>
        /// A missing file gives default settings. A file that fails to parse makes the type
        /// initializer throw on this and every later access.
        /// </summary>
        public static UpdaterSettings Settings { get; } = ConfigFile.Load<UpdaterSettings>(FileName);

        public static void Save()
        {
            ConfigFile.Save(FileName, Settings);
        }
    }
}
