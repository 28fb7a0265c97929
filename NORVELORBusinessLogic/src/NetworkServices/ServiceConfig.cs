/*
 * Builds absolute service URIs by joining a subpath onto the host from ServerSetting.Rebase,
 * optionally appending key/value query parameters, and supplies the User-Agent the network
 * services send.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.SettingsAccess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class ServiceConfig : IServiceConfig
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        public string ServiceHost()
        {
            return ServerSetting.Rebase("https://utility-portal.example");
        }

        public Uri ServiceUrl(string urlSubpath)
        {
            return new Uri(BasicServiceUriString(urlSubpath));
        }

        public Uri ServiceUrl(string urlSubpath, params object[] args)
        {
            if (args != null && args.Length % 2 != 0) {
                Log.Warn("URL ({0}) parameters should come in pairs, e.g.: key, value, key, value. Will ignore the dangling pair.", urlSubpath);
            }
            StringBuilder sb = new StringBuilder(BasicServiceUriString(urlSubpath));
            if (args != null && args.Length > 1) {
                // Pairs are read two at a time, and the loop bound skips an odd trailing argument.
                // Example: subpath "a/b" with ("x", 1, "y", 2) yields ".../a/b?x=1&y=2"; a subpath
                // that already holds '?' starts with '&' instead.
                for (var i = 0; i + 1 < args.Length; i += 2) {
                    // Should only ever have even number of parameters here (key, value, key, value, ...)
                    sb.Append(i == 0 && urlSubpath.IndexOf('?') < 0 ? "?" : "&");
                    sb.AppendFormat("{0}={1}", args[i], args[i + 1]);
                }
            }


            return new Uri(sb.ToString());
        }

        public string DefaultUserAgent()
        {
            return "NORVELOR.MobileClient";
        }

        private string BasicServiceUriString(string urlSubpath)
        {
            var host = ServiceHost();
            // If urlSubpath is rooted, for example it starts with a slash, Path.Combine returns it
            // alone without the host.
            return Path.Combine(host, urlSubpath);
        }

    }
}
