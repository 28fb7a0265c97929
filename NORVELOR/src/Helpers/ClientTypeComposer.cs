using DryIoc;
using NORVELOR.BusinessLogic.NetworkServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Names the client in the requests that record where a change came from (payments, e-bill
    /// and profile updates).
    /// </summary>
    public static class ClientTypeComposer
    {
        /// <summary>
        /// The service user agent with the app version and the platform, e.g.
        /// "NORVELOR.MobileClient/1.0.0.0 (Android)".
        /// </summary>
        public static string CurrentUserAgent()
        {
            var userAgent = AppDIContainer.Instance.Container.Resolve<IServiceConfig>().DefaultUserAgent();
            return $"{userAgent}/{AppInfo.VersionString} ({Device.RuntimePlatform})";
        }
    }
}
