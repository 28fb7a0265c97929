/*
 * Updates the user's profile by posting the serialized model as JSON and reduces the reply to the
 * server's success flag. A guarded network block builds the request, writes the body and runs
 * NetworkRequestExecutor, returning false with an error outResult on a failed result or any
 * exception. The body is then parsed, and a reply without a Data object counts as a
 * Deserialization failure.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class UpdateProfileService : IUpdateProfileService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Data is typed as the account model plus Success and AccountNo; only Success is returned.
        /// </summary>
        private class ResponseObjectData : AccountInfoNetworkModel
        {
            public bool Success { get; set; }
            public string AccountNo { get; set; }
        }

        private IServiceConfig serviceConfig;
        private readonly string urlSubpath = $"account/AccProfile";

        public UpdateProfileService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// A false return does not by itself mean a network error: the server's own Success false
        /// also returns false with outResult left as the network result, so callers must check
        /// outResult to tell the two apart.
        /// </summary>
        public bool UpdateProfileInfo(UpdateProfileInfoNetworkModel model, out NetworkServiceResult outResult)
        {
            string responseData = null;

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                // Serialization sits inside the try, so an error here is reported as Unknown.
                string serializedData = JsonConvert.SerializeObject(model, Formatting.None);
                byte[] data = Encoding.UTF8.GetBytes(serializedData);
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                outResult = networkResult;
                if (!networkResult.Success)
                {
                    Log.Error($"Network call failed | UpdateProfileInfo | Result:{networkResult} | Data:{responseData}");
                    // Returns false rather than null because the method yields a bool; outResult
                    // carries the reason.
                    return false;
                }
            }
            catch (WebException wex)
            {
                Log.Error($"WebException occured: {wex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return false;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return false;
            }

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                if (responseObj?.Data == null)
                {
                    // Routes a null reply or a missing Data to the JsonException catch below.
                    throw new JsonSerializationException("The response has no Data object");
                }
                // For example a reply of {"Data":{"Success":true}} returns true, and {"Data":{}}
                // returns false, the bool default.
                return responseObj.Data.Success;
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize UpdateProfileInfo response data: {jex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return false;
            }
        }
    }
}
