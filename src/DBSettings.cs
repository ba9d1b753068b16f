using System.Configuration;

namespace Bralerio.Shared.VMGold
{
    /// <summary>
    /// Database settings of the host's config.
    /// </summary>
    public static class DBSettings
    {
        /// <summary>
        /// Name of the connectionStrings entry of the main database (appSettings "DBSourceKey").
        /// </summary>
        public static string DBSourceKey
        {
            get { return ConfigurationManager.AppSettings["DBSourceKey"]; }
        }
    }
}
