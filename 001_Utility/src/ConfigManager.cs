using System.Configuration;

namespace Utility
{
    /// <summary>
    /// Reads the application settings of the host's configuration file (web.config or app.config).
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// Returns the appSettings value of the key, or null when the key is absent.
        /// </summary>
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
