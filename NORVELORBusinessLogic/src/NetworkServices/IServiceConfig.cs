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
        /// args are key, value pairs appended to urlSubpath as its query.
        /// </summary>
        Uri ServiceUrl(string urlSubpath, params object[] args);

        string DefaultUserAgent();
    }
}
