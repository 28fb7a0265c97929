/*
 * Fetches the latest news list from the account service with a GET request and turns the JSON
 * reply into news models. It works in two phases: a network phase builds the request, hands it to
 * NetworkRequestExecutor and maps failures or exceptions to a NetworkServiceResult, then a parsing
 * phase reads the body. The out result is set on every path, and on any failure the method returns
 * null, so callers must read outResult to learn why.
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
    public class NewsNetworkService : INewsNetworkService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shape of the JSON reply: an envelope whose Data member carries the news list and a
        /// success flag.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        private class ResponseObjectData
        {
            public List<NewsNetworkModel> News { get; set; }
            public bool Success { get; set; }
        }

        /// <summary>
        /// Supplies the base URL and user agent; set once by the constructor.
        /// </summary>
        private IServiceConfig serviceConfig;
        private readonly string urlSubpath = $"account/news";

        public NewsNetworkService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public IList<NewsNetworkModel> GetLatestNews(out NetworkServiceResult outResult)
        {
            string responseData = null;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                httpWebRequest.Method = "GET";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                // The executor's return value is wrapped in a NetworkServiceResult and the body
                // comes back through responseData; a failed result stops the method before any
                // parsing.
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                outResult = networkResult;
                if (!networkResult.Success)
                {
                    Log.Error($"Network call failed | GetLatestNews | Result:{networkResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException wex)
            {
                // Only WebException maps to Timeout; this catch has to stay ahead of the general
                // Exception catch, which maps everything else to Unknown.
                Log.Error($"WebException occured: {wex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            // Parsing runs only after the request block has returned normally, so responseData
            // holds the body of a successful call.
            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                if (responseObj?.Data == null)
                {
                    // JsonSerializationException derives from JsonException, so the catch below
                    // turns a reply without Data into a Deserialization result.
                    throw new JsonSerializationException("The response has no Data object");
                }
                // The list is returned as parsed and is null when Data has no News member;
                // outResult keeps the network result from the first phase.
                return responseObj.Data.News;
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize GetLatestNews response data: {jex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }
    }
}
