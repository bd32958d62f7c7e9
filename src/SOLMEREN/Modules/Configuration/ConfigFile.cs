using System.IO;
using System.Web.Script.Serialization;

namespace SOLMEREN.Modules.Configuration
{
    /// <summary>
    /// Reads and writes a settings file kept as JSON beside this assembly.
    /// </summary>
    internal static class ConfigFile
    {
        public static string PathOf(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(ConfigFile).Assembly.Location), fileName);
        }

        /// <summary>
        /// A missing file gives empty settings, unless it is required, when reading it throws.
        /// </summary>
        public static T Load<T>(string fileName, bool required = false) where T : new()
        {
            var path = PathOf(fileName);
            if (!required && !File.Exists(path))
            {
                return new T();
            }
            return new JavaScriptSerializer().Deserialize<T>(File.ReadAllText(path));
        }

        public static void Save(string fileName, object settings)
        {
            File.WriteAllText(PathOf(fileName), new JavaScriptSerializer().Serialize(settings));
        }
    }
}
