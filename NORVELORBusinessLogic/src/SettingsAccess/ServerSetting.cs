using System;

namespace NORVELOR.BusinessLogic.SettingsAccess
{
    /// <summary>
    /// The setting NORVELOR_SERVER (e.g. http://127.0.0.1:5080): when set, every address the app builds for the
    /// portal, the ArcGIS services and the tariff PDF keeps its path and query but takes this scheme, host and port.
    /// </summary>
    public static class ServerSetting
    {
        public const string VariableName = "NORVELOR_SERVER";

        /// <summary>
        /// The url on the server the setting names, or the url itself when the setting is not set.
        /// </summary>
        public static string Rebase(string url)
        {
            var server = Environment.GetEnvironmentVariable(VariableName);
            if (string.IsNullOrEmpty(server))
            {
                return url;
            }

            var target = new Uri(server);
            var builder = new UriBuilder(url) { Scheme = target.Scheme, Host = target.Host, Port = target.Port };
            return builder.Uri.ToString();
        }
    }
}
