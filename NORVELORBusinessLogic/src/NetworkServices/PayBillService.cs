/*
 * Sends a bill payment to the account service as a JSON POST and reports the server's success flag
 * and message. The model is serialized and written to the request stream before
 * NetworkRequestExecutor sends the call. A failed network result or an exception ends the call
 * with null and a matching outResult. A body that parses into a Data object is copied into a
 * ResultWithMessageNetworkModel, while a missing or malformed body becomes a Deserialization
 * error.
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
    public class PayBillService : IPayBillService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// JSON envelope of the reply; only the nested Data member is read.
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
        /// <summary>
        /// Relative path that ServiceUrl turns into the full endpoint address.
        /// </summary>
        private readonly string urlSubpath = $"account/PayBill";

        public PayBillService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public ResultWithMessageNetworkModel ProcessBillPayment(BillPaymentNetworkModel model, out NetworkServiceResult outResult)
        {
            string responseData = null;

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                // The body is compact JSON encoded as UTF-8, matching the charset named in
                // ContentType.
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
                    // On a failed network result, outResult keeps the executor's result and the
                    // raw body is logged for diagnosis.
                    Log.Error($"Network call failed | ProcessBillPayment | Result:{networkResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException wex)
            {
                Log.Error($"WebException occured: {wex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                // A JsonException thrown while serializing the request model lands here as
                // Unknown, not Deserialization, because only the second block maps to
                // Deserialization.
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                if (responseObj?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }
                // A server reply with Success false still returns a model here; outResult keeps
                // the network result, so the payment outcome must be read from the returned
                // Success and Message.
                return new ResultWithMessageNetworkModel
                {
                    Success = responseObj.Data.Success,
                    Message = responseObj.Data.Message
                };
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize ProcessBillPayment response data: {jex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }
    }
}
