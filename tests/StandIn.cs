/*
 * Starts the install server stub once for the whole test run on a free loopback port, serving a
 * new temporary data folder, and gives tests helpers for temporary folders and bucket files. The
 * assembly attribute makes tests run one at a time, which the shared data folder and settings
 * depend on.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The installation-server and bucket stand-in, started once on a free loopback port over a temporary data folder.
    /// </summary>
    internal static class StandIn
    {
        public static readonly string DataFolder = NewFolder();
        /// <summary>
        /// Static initializers run in textual order, so DataFolder already exists when Start hands
        /// it to the server. Swapping these two fields would pass null.
        /// </summary>
        public static readonly string Prefix = Start();

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Put(string key, byte[] content)
        {
            // Keys use forward slashes. Path.Combine keeps them, and Windows accepts them as
            // separators.
            var path = Path.Combine(DataFolder, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        private static string Start()
        {
            // Port 0 lets the system pick a free port. The probe is stopped so HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // These credentials match the ones UpdaterTests puts into the settings.
            InstallServer.Program.Start(prefix, DataFolder, "updater", "secret");
            return prefix;
        }
    }

    /// <summary>
    /// The updater's settings file as UpdaterConfigManager.Save last wrote it.
    /// </summary>
    internal static class SavedSettings
    {
        public static string Read()
        {
            // This is the same path ConfigFile builds, since UpdaterSettings lives in the assembly
            // that holds ConfigFile.
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(SOLMEREN.Modules.Configuration.UpdaterSettings).Assembly.Location), "UpdaterSettings.json"));
        }
    }
}
