/*
 * Saves a payment method to the user's profile by posting the serialized model as JSON and returns
 * the server's success flag and message. Building, writing and sending the request all sit in one
 * guarded block, so errors from any of them come back as null with an error outResult rather than
 * as exceptions. Parsing happens only after that block completes, and a reply lacking a Data
 * object is reported as a Deserialization error.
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
    public class SavePaymentProfileService : ISavePaymentProfileService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// JSON envelope of the reply; Data is required and its Success and Message are copied out.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        private class ResponseObjectData
        {
            public bool Success { get; set; }
            public string Message { get; set; }
        }

        private IServiceConfig serviceConfig;
        private readonly string urlSubpath = $"account/SavePaymentProfile";

        public SavePaymentProfileService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public ResultWithMessageNetworkModel SavePaymentMethod(PaymentMethodNetworkModel model, out NetworkServiceResult outResult)
        {
            string responseData = null;

            try
            {
                // Created inside the try, so a bad address from ServiceUrl becomes an Unknown
                // result instead of an exception.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                // Formatting.None sends compact JSON; the bytes are UTF-8 as the ContentType
                // header states.
                string serializedData = JsonConvert.SerializeObject(model, Formatting.None);
                byte[] data = Encoding.UTF8.GetBytes(serializedData);
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                // The body arrives through the out argument and is logged below if the result is a
                // failure.
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                outResult = networkResult;
                if (!networkResult.Success)
                {
                    Log.Error($"Network call failed | SavePaymentMethod | Result:{networkResult} | Data:{responseData}");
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
                // Exceptions other than WebException, including a JsonException from serializing
                // the model, map to Unknown.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                if (responseObj?.Data == null)
                {
                    // Thrown so a null reply or one without Data takes the same path as malformed
                    // JSON.
                    throw new JsonSerializationException("The response has no Data object");
                }
                // On this path outResult keeps the network result, and a Success of false from the
                // server is passed through as data, not as an error.
                return new ResultWithMessageNetworkModel
                {
                    Success = responseObj.Data.Success,
                    Message = responseObj.Data.Message
                };
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize SavePaymentMethod response data: {jex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }
    }
}
