/*
 * Requests one random FAQ entry with a plain GET, runs it through NetworkRequestExecutor, and
 * copies the envelope's Data into a TipNetworkModel. Every failure returns null with outResult
 * set: the executor's result when it reports failure, Timeout for any WebException, Unknown for
 * any other exception, and Deserialization when the body cannot be parsed or has no Data. On
 * success outResult keeps the executor's success result.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    /// <summary>
    /// Fetches one random tip from the FAQ endpoint and maps it to a TipNetworkModel.
    /// </summary>
    public class TipsNetworkService : ITipsNetworkService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Fields of the Data object; a key absent from the payload leaves its property at the
        /// default, so a missing Title or Body reaches the tip as null.
        /// </summary>
        private class ResponseObjectData
        {
            public string Title { get; set; }
            public string Body { get; set; }
            public bool Success { get; set; }
        }

        private IServiceConfig serviceConfig;
        /// <summary>
        /// The path spelling must match the server route exactly; the log text below uses a
        /// different spelling.
        /// </summary>
        private readonly string urlSubpath = $"account/GetRamdomFAQ";

        public TipsNetworkService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public TipNetworkModel GetRandomTipOfTheDay(out NetworkServiceResult outResult)
        {
            string responseData = null;
            try
            {
                // No query is added and no Content-Type is set, since the GET carries no body.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                httpWebRequest.Method = "GET";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                // Out result is assigned before the early return so the caller gets the executor's
                // error type.
                outResult = networkResult;
                if (!networkResult.Success)
                {
                    // The raw body is logged alongside the result to show what the server sent.
                    Log.Error($"Network call failed | GetRandomFAQ | Result:{networkResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException wex)
            {
                Log.Error($"WebException occured: {wex}");
                // Any WebException is reported as Timeout, whatever its status.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                // Failures in ServiceUrl or WebRequest.Create also end here, since they run inside
                // the try.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                // A body that parses to null or lacks Data is turned into a JSON exception so it
                // gets the Deserialization result below.
                if (responseObj?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }
                // Server field Body becomes Text.
                return new TipNetworkModel { Title = responseObj.Data.Title, Text = responseObj.Data.Body };
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize GetRandomFAQ response data: {jex}");
                // Overrides the success result assigned before the parse.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }
    }
}
