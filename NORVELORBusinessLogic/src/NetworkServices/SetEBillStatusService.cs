/*
 * Changes a customer's e-bill status by sending the serialized model in a PUT request and reports
 * the server's success flag and message. The call is built and sent inside one guarded block that
 * turns a failed network result or any exception into null plus an error outResult. The reply's
 * Data object, typed as an AccountInfoNetworkModel with extra fields, is then read, and only its
 * Success and Message reach the caller.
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
    public class SetEBillStatusService : ISetEBillStatusService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Inheriting the account model lets the same Data object also take any account fields in
        /// the reply, though only Success and Message are copied out.
        /// </summary>
        private class ResponseObjectData : AccountInfoNetworkModel
        {
            public bool Success { get; set; }
            public string Message { get; set; }
        }

        private IServiceConfig serviceConfig;
        /// <summary>
        /// Path for the status endpoint, combined with the base address by ServiceUrl.
        /// </summary>
        private readonly string urlSubpath = $"account/SetBillStatus";

        public SetEBillStatusService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public ResultWithMessageNetworkModel UpdateEBillStatus(EBillStatusNetworkModel model, out NetworkServiceResult outResult)
        {
            string responseData = null;

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                // PUT with a JSON body; the body is written to the request stream below before the
                // executor sends the request.
                httpWebRequest.Method = "PUT";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                string serializedData = JsonConvert.SerializeObject(model, Formatting.None);
                byte[] data = Encoding.UTF8.GetBytes(serializedData);
                // The using block closes the request stream before the executor asks for the
                // response.
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                outResult = networkResult;
                if (!networkResult.Success)
                {
                    // Logs under the tag SetBillStatus with the raw body; outResult already holds
                    // the failed network result.
                    Log.Error($"Network call failed | SetBillStatus | Result:{networkResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException wex)
            {
                // A WebException that reaches here has no response (the connection failed), and is
                // reported as Timeout.
                Log.Error($"WebException occured: {wex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                // A JsonException from serializing the request model ends here as Unknown, not
                // Deserialization.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                if (responseObj?.Data == null)
                {
                    // A missing Data becomes a JsonSerializationException, a JsonException
                    // subtype, so it is logged and reported as Deserialization.
                    throw new JsonSerializationException("The response has no Data object");
                }
                return new ResultWithMessageNetworkModel
                {
                    Success = responseObj.Data.Success,
                    Message = responseObj.Data.Message
                };
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize SetBillStatus response data: {jex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }
    }
}
