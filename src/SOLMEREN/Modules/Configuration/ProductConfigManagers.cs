using System;
using Microsoft.Win32;

namespace SOLMEREN.Modules.Configuration
{
    public class VersionSettings
    {
        public string Version { get; set; }
    }

    public class ClubSettings : VersionSettings
    {
        public string ClubNumber { get; set; }
    }

    /// <summary>
    /// The club's settings, loaded once from ClubSettings.json.
    /// </summary>
    public static class ClubSettingsConfigManager
    {
        public static ClubSettings Settings { get; } = ConfigFile.Load<ClubSettings>("ClubSettings.json");
    }

    /// <summary>
    /// The EMV service's version, loaded once from EmvVersion.json; reading it throws when that file is absent.
    /// </summary>
    public static class EmvConfigManager
    {
        private static readonly Lazy<VersionSettings> versionConfig =
            new Lazy<VersionSettings>(() => ConfigFile.Load<VersionSettings>("EmvVersion.json", true));

        public static VersionSettings VersionConfig
        {
            get { return versionConfig.Value; }
        }
    }

    /// <summary>
    /// The Kaseya agent's settings, loaded once from KaseyaSettings.json.
    /// </summary>
    public static class KaseyaConfigManager
    {
        public static VersionSettings Settings { get; } = ConfigFile.Load<VersionSettings>("KaseyaSettings.json");
    }

    /// <summary>
    /// The hardware service's values under HKEY_LOCAL_MACHINE\SOFTWARE.
    /// </summary>
    public static class HwServiceConfiguration
    {
        public const string KeyPath = @"SOFTWARE\SOLMEREN Financial\Hardware Service";

        public static string RegistryValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
