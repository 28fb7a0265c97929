/*
 * Asks the account/GetBillingStatmentPDF endpoint for one billing statement and returns a full URI
 * from which the file can be loaded. The query is built with escaped account values and sent as a
 * GET through NetworkRequestExecutor, and the status becomes a NetworkServiceResult. The reply's
 * Data.File path is then joined to the service host with the same ServiceConfig method used for
 * requests. Transport failures return null with Timeout, Unknown or an HTTP error, and an unusable
 * body returns null with Deserialization.
 */
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.IO;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class GetBillingStatementPDFService : IGetBillingStatementPDFService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        IServiceConfig serviceConfig;
        /// <summary>
        /// The spelling here is part of the requested path, so changing it changes which URL is
        /// called.
        /// </summary>
        string urlSubpath = "account/GetBillingStatmentPDF";

        public GetBillingStatementPDFService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Returns an absolute URI to the statement file, or null on failure. The query key is
        /// spelled "statmentID" to match the endpoint path.
        /// </summary>
        public Uri GetBillingStatementPDFUri(string token, string username, string accountNo, int statementID, out NetworkServiceResult outResult)
        {
            string responseData = null;
            try
            {
                // Escaping turns a null into an empty value and encodes reserved characters, so
                // token "a&b" is sent as "a%26b" and cannot start a new query key.
                var url = string.Format("{0}?token={1}&username={2}&accountNo={3}&statmentID={4}", urlSubpath, Uri.EscapeDataString(token ?? string.Empty), Uri.EscapeDataString(username ?? string.Empty), Uri.EscapeDataString(accountNo ?? string.Empty), statementID);
                var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(url));
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();
                request.ContentType = "application/json; charset=utf-8";
                var helper = new NetworkRequestExecutor();
                // A null response from GetResult yields a failed Timeout result, not an exception.
                var result = new NetworkServiceResult(helper.GetResult(request, out responseData));
                // Set before checking Success so that a 4xx or 5xx status is still reported to the
                // caller.
                outResult = result;
                if (!result.Success)
                {
                    Log.Error($"Network call failed | GetBillingStatementPDFUri | Result:{result} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // Every WebException is reported as Timeout, whatever its cause.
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
                // A null body, a missing Data or a null or empty File all fall through to the
                // Deserialization result below.
                if (string.IsNullOrEmpty(responseObj?.Data?.File))
                {
                    throw new JsonSerializationException("The response has no statement file");
                }
                // Data.File is treated as a path relative to the service host, so it goes through
                // the same host joining used for requests.
                return serviceConfig.ServiceUrl(responseObj.Data.File);
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize GetBillingStatementPDFUri response data: {ex}");
                // Replaces the success result from the transport stage.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// Only Data is read; the two content fields are deserialized and ignored.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Only File is used, and Success is not checked.
        /// </summary>
        private class ResponseObjectData
        {
            /// <summary>
            /// A path relative to the service host, passed to ServiceUrl.
            /// </summary>
            public string File { get; set; }
            public bool Success { get; set; }
        }
    }
}
