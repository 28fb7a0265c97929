/*
 * Posts a bill payment that uses a saved payment profile and returns the server's success flag and
 * message. The request is created and its headers set before the guarded block; then the
 * serialized model is written and NetworkRequestExecutor sends it. Transport failures and
 * exceptions come back as null with an error outResult. The reply's Data object is copied into a
 * ResultWithMessageNetworkModel, and a reply without one is reported as a Deserialization error.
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
    public class PayBillWithProfileService : IPayBillWithProfileService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Envelope for the reply; ContentEncoding and ContentType are filled if present, and Data
        /// holds the result.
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
        private readonly string urlSubpath = $"account/PayBillWithProfile";

        public PayBillWithProfileService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public ResultWithMessageNetworkModel ProcessBillPayment(BillPaymentWithProfileNetworkModel model, out NetworkServiceResult outResult)
        {
            // The request is created outside the try, so an invalid service URL or config error
            // throws straight to the caller instead of becoming an Unknown result.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
            httpWebRequest.Method = "POST";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();
            httpWebRequest.ContentType = "application/json; charset=utf-8";

            // Filled by the executor's out parameter and read only by the parsing block below.
            string responseData = null;
            try
            {
                string serializedData = JsonConvert.SerializeObject(model, Formatting.None);
                byte[] data = Encoding.UTF8.GetBytes(serializedData);
                // GetRequestStream opens the connection, so a failure to connect can surface here
                // as a WebException and be reported as Timeout.
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                outResult = networkResult;
                if (!networkResult.Success)
                {
                    // The raw body is logged beside the result so a rejected call can be traced
                    // from the log.
                    Log.Error($"Network call failed | PayBillWithProfileService | Result:{networkResult} | Data:{responseData}");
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
                // A JsonException from serializing the model is caught here as Unknown, because
                // only the second block maps to Deserialization.
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                if (responseObj?.Data == null)
                {
                    // JsonSerializationException is a JsonException, so this hands a reply without
                    // Data to the catch below.
                    throw new JsonSerializationException("The response has no Data object");
                }
                // outResult still holds the network result at this point; whether the payment went
                // through is in the returned Success and Message.
                return new ResultWithMessageNetworkModel
                {
                    Success = responseObj.Data.Success,
                    Message = responseObj.Data.Message
                };
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize PayBillWithProfileService response data: {jex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }
    }
}
