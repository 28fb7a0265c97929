/*
 * Submits a user's comment to the account service as query parameters of a GET request and returns
 * the message from the reply. Building the query, sending it through NetworkRequestExecutor and
 * reading the JSON envelope happen in that order; network failures and exceptions return null with
 * an error outResult. Unlike the other services, a reply without a Data object is not an error and
 * yields an empty string, so null means failure and empty text means a reply with no message.
 */
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class SendPaymentSurveyService : ISendPaymentSurveyService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Envelope read only for Data.Message; no field of it is required.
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
        private readonly string urlSubpath = $"account/SubmitCommentsToCS";

        public SendPaymentSurveyService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// parameters must not be null: its fields are read before the try, so a null throws to the
        /// caller.
        /// </summary>
        public string SendPaymentSurvey(Parameters parameters, out NetworkServiceResult outResult)
        {
            // Every value is URL-escaped. A null message becomes an empty msg parameter.
            string query = $"token={Uri.EscapeDataString(parameters.token ?? "")}&username={Uri.EscapeDataString(parameters.username ?? "")}&accountNo={Uri.EscapeDataString(parameters.accountNo ?? "")}&msg={Uri.EscapeDataString(parameters.userMessage ?? "")}";

            string responseData = null;
            try
            {
                // The query is appended after ServiceUrl builds the path, unlike the other services,
                // which pass the query into ServiceUrl.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{serviceConfig.ServiceUrl(urlSubpath)}?{query}");
                httpWebRequest.Method = "GET";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.UserAgent = serviceConfig.DefaultUserAgent();
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                NetworkRequestExecutor executor = new NetworkRequestExecutor();
                NetworkServiceResult networkResult = new NetworkServiceResult(executor.GetResult(httpWebRequest, out responseData));

                outResult = networkResult;
                if (!networkResult.Success)
                {
                    // GetType().FullName tags the log with the runtime type name of the service.
                    Log.Error($"Network call failed | {GetType().FullName} | Result:{networkResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException wex)
            {
                Log.Error($"WebException occured: {wex}");
                // Each WebException maps to Timeout; any other exception below maps to Unknown.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                // A null envelope or a missing Data or Message gives the empty string; for example
                // {"Data":{"Success":false}} returns "" with outResult unchanged.
                return responseObj?.Data?.Message ?? "";
            }
            catch (JsonException jex)
            {
                Log.Error($"Cannot deserialize {GetType().FullName} response data: {jex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// Query inputs for SendPaymentSurvey; any field may be null and is then sent as an empty
        /// value.
        /// </summary>
        public class Parameters
        {
            public string token;
            public string username;
            public string accountNo;
            public string userMessage;
        }
    }
}
