/*
 * Asks the account service for the address of a rebate image, passing credentials and the file
 * name as query parameters of a GET request. Any failure returns null with an error outResult;
 * otherwise the response body is returned unparsed.
 */
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NLog;
using System;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class RebateImageNetworkService : IRebateImageNetworkService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private IServiceConfig serviceConfig;
        /// <summary>
        /// Base path; the query string is appended to it before ServiceUrl builds the full address.
        /// </summary>
        private readonly string urlSubpath = $"account/GetRebateImage";

        public RebateImageNetworkService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public string GetRebateImageAddress(string token, string username, string accountNo, string imageFilename, out NetworkServiceResult outResult)
        {
            string responseData = null;

            try
            {
                // Each value is escaped and a null becomes an empty value; for example a username
                // of "a b&c" is sent as username=a%20b%26c, so spaces and ampersands cannot break
                // the query.
                string url = $"{urlSubpath}?token={Uri.EscapeDataString(token ?? "")}&username={Uri.EscapeDataString(username ?? "")}&accountNo={Uri.EscapeDataString(accountNo ?? "")}&filename={Uri.EscapeDataString(imageFilename ?? "")}";
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(url));
                httpWebRequest.Method = "GET";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                outResult = networkResult;
                if (!networkResult.Success)
                {
                    Log.Error($"Network call failed | GetRebateImageAddress | Result:{networkResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException wex)
            {
                Log.Error($"WebException occured: {wex}");
                // Any WebException, whether from opening or sending the request, is reported as
                // Timeout.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                // Other exceptions, such as a UriFormatException from WebRequest.Create on a
                // malformed address, become Unknown.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            // This is the body exactly as the executor returned it, so any quoting or wrapping
            // by the server stays in the string.
            return responseData;
        }
    }
}
