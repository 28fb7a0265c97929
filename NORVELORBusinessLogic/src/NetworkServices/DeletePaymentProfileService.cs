/*
 * Asks the account service to remove a stored payment profile by POSTing the identifying fields as
 * UTF-8 JSON, and returns whether the service confirmed the removal. The body is written to the
 * request stream before NetworkRequestExecutor fetches the response, whose status
 * NetworkServiceResult classifies. A successful transport still returns false when the parsed Data
 * reports failure, yet outResult then keeps its success state, so callers need both the return
 * value and outResult.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class DeletePaymentProfileService : IDeletePaymentProfileService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        IServiceConfig serviceConfig;
        string urlSubpath = "account/DeletePaymentProfile";

        public DeletePaymentProfileService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public bool DeletePaymentProfile(string token, string username, string accountNo, int locationID, string paymentProfileId, string profileId, out NetworkServiceResult outResult)
        {
            // The anonymous type's member names become the JSON keys, e.g.
            // {"token":...,"username":...,"accountNo":...,"locationID":5,...}, so renaming a
            // parameter changes the wire format.
            var obj = new { token, username, accountNo, locationID, paymentProfileId, profileId };

            // The request is built outside the try, so an exception from URL construction is not
            // caught here.
            var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
            request.Method = "POST";
            request.Accept = "application/json";
            request.UserAgent = serviceConfig.DefaultUserAgent();
            request.ContentType = "application/json; charset=utf-8";

            string responseData = null;
            try
            {
                var json = JsonConvert.SerializeObject(obj, Formatting.None);
                byte[] byteData = Encoding.UTF8.GetBytes(json);
                // Writing and disposing the stream must finish before GetResult calls GetResponse;
                // the ContentType set above labels these bytes.
                using (var contentStream = request.GetRequestStream())
                    contentStream.Write(byteData, 0, byteData.Length);
                var helper = new NetworkRequestExecutor();
                var result = new NetworkServiceResult(helper.GetResult(request, out responseData));
                outResult = result;
                if (!result.Success)
                {
                    Log.Error($"Network call failed | DeletePaymentProfile | Result:{result} | Data:{responseData}");
                    return false;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // GetRequestStream can throw a WebException when the connection fails, and that
                // case is also reported as Timeout.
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
                    throw new JsonSerializationException("The response has no Data object");
                }
                // The HTTP call succeeded at this point, so a refusal from the service is visible
                // only through the returned false and the logged Message.
                if (!responseObj.Data.Success)
                {
                    Log.Error("Failed to remove payment method: (" + responseObj.Data.Message + ")");
                }
                return responseObj.Data.Success;
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize DeletePaymentProfile response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return false;
            }
        }

        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Data payload: Success is the service's verdict on the deletion, Message its explanation.
        /// </summary>
        private class ResponseObjectData
        {
            public bool Success { get; set; }
            public string Message { get; set; }
        }
    }
}
