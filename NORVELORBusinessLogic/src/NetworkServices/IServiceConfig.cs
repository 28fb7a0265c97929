using System;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    /// <summary>
    /// Service configuration interface.
    /// </summary>
    public interface IServiceConfig
    {
        string ServiceHost();

        Uri ServiceUrl(string urlSubpath);

        /// <summary>
        /// args are presumably formatted into urlSubpath.
        /// </summary>
        Uri ServiceUrl(string urlSubpath, params object[] args);

        string DefaultUserAgent();
    }
}
