/*
 * Fetches the FAQ list from the account/GetFAQs endpoint with a plain GET and returns the list
 * found inside the response's Data envelope. The method works in two stages that share the
 * responseData string: a transport stage builds the request from IServiceConfig, runs it through
 * NetworkRequestExecutor and turns the reply into a NetworkServiceResult, and a parse stage then
 * reads the kept text. Every failure path logs, sets outResult and returns null, so a non-null
 * return marks success.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class FAQsNetworkService : IFAQsNetworkService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        IServiceConfig serviceConfig;
        /// <summary>
        /// Joined to the service host by ServiceConfig, so it must not start with a slash.
        /// </summary>
        string urlSubpath = "account/GetFAQs";

        public FAQsNetworkService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Returns null on failure, with the reason in outResult. A body without Data is a
        /// Deserialization failure.
        /// </summary>
        public IList<FAQNetworkModel> GetAllFAQs(out NetworkServiceResult outResult)
        {
            // Declared outside both try blocks so that the parse stage can read the text that the
            // transport stage filled.
            string responseData = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();
                var helper = new NetworkRequestExecutor();
                // Per the NetworkServiceResult constructor, a status from 200 to 299 is success,
                // 4xx is Client, 5xx is Server and 3xx fails with no ErrorType.
                var result = new NetworkServiceResult(helper.GetResult(request, out responseData));
                // Assigned before the success check so that a rejected call still hands back its
                // status and error type.
                outResult = result;
                if (!result.Success)
                {
                    Log.Error($"Network call failed | GetAllFAQs | Result:{result} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // Every WebException is reported as Timeout, whatever its actual cause, so
                // UserErrorMessage shows "Connection timed out".
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            // Kept separate from the transport try so that malformed JSON maps to Deserialization.
            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                // Also catches a body that is the JSON literal null, for which DeserializeObject
                // returns null instead of throwing.
                if (responseObj?.Data == null)
                {
                    // JsonSerializationException derives from JsonException, so the catch below
                    // turns this into a Deserialization result.
                    throw new JsonSerializationException("The response has no Data object");
                }

                // If FAQs is absent from Data, this returns null while outResult still reports
                // success.
                return responseObj.Data.FAQs;
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize GetAllFAQs response data: {ex}");
                // Replaces the success result set during transport, because the call itself went
                // through but its body was unusable.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Success is parsed but ignored, and only the FAQs list is returned.
        /// </summary>
        private class ResponseObjectData
        {
            public List<FAQNetworkModel> FAQs { get; set; }
            public bool Success { get; set; }
        }
    }
}
