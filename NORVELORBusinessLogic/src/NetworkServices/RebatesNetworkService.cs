/*
 * Builds a GET query from the token, username, account number and location id, sends it through
 * NetworkRequestExecutor, and parses the body in two JSON passes into a list of
 * RebateNetworkModel. Each failure stage sets outResult and returns null: the executor's own
 * result when it reports failure, Timeout for a WebException, Unknown for any other exception, and
 * Deserialization for JSON errors. A successful parse leaves outResult as the executor's success
 * result.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    /// <summary>
    /// Fetches the rebates for an account and location.
    /// </summary>
    public class RebatesNetworkService : IRebatesNetworkService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Data is a string here, not an object: the server embeds the rebate list as a JSON string
        /// inside the envelope, so it is parsed twice.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public string Data { get; set; }
        }

        private IServiceConfig serviceConfig;
        private readonly string urlSubpath = $"account/GetRebates";

        public RebatesNetworkService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public IList<RebateNetworkModel> GetMyRebates(string token, string username, string accountNo, int locationId, out NetworkServiceResult outResult)
        {
            string responseData = null;

            try
            {
                // The strings are escaped; locationId is an int so it needs none.
                string url = $"{urlSubpath}?token={Uri.EscapeDataString(token ?? "")}&username={Uri.EscapeDataString(username ?? "")}&accountNo={Uri.EscapeDataString(accountNo ?? "")}&locationId={locationId}";
                // ServiceUrl receives the subpath with the query string already attached; a null
                // argument becomes an empty value, so a null token yields "token=&username=...".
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
                    Log.Error($"Network call failed | GetMyRebates | Result:{networkResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException wex)
            {
                Log.Error($"WebException occured: {wex}");
                // Any WebException thrown by the request setup or the executor is reported as
                // Timeout, whatever its status.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                // Other exceptions become Unknown, including failures from ServiceUrl or
                // WebRequest.Create, since they run inside the try.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                // First pass unwraps the envelope; second pass parses the embedded string into the
                // list.
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                // A missing Data, or a body that parses to null, is turned into a JSON exception
                // so it lands in the Deserialization branch instead of returning null with a
                // success outResult.
                if (responseObj?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }
                // An embedded "[]" yields an empty list, not null; malformed embedded JSON throws
                // and is handled below.
                return JsonConvert.DeserializeObject<List<RebateNetworkModel>>(responseObj.Data);
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize GetMyRebates response data: {jex}");
                // This replaces the success result assigned before parsing.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }
    }
}
