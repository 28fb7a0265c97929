/*
 * Fetches account details with a GET request whose query string carries the token, username and
 * account number, then unwraps the JSON envelope and returns its Data object. The request runs
 * through NetworkRequestExecutor, and the executor's outcome becomes the out NetworkServiceResult.
 * Every failure path returns null and sets that result, so callers must check it instead of
 * waiting for an exception.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.IO;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class AccountService : Interfaces.IAccountService
    {
        private static Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private IServiceConfig serviceConfig;

        private string urlSubpath = "account/getaccountinfo";

        public AccountService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public AccountInfoNetworkModel GetAccountInfo(string token, string username, string accountNo, out NetworkServiceResult outResult)
        {
            string resultBody = null;

            try
            {
                // Null arguments become empty strings because Uri.EscapeDataString throws on null.
                // Escaping keeps reserved characters from breaking the query; for example,
                // username "a b&c" is sent as a%20b%26c.
                var urlPart = this.urlSubpath + "?token=" + Uri.EscapeDataString(token ?? string.Empty) + "&username=" + Uri.EscapeDataString(username ?? string.Empty) + "&accountNo=" + Uri.EscapeDataString(accountNo ?? string.Empty);
                var urlPath = this.serviceConfig.ServiceUrl(urlPart);
                var request = (HttpWebRequest)WebRequest.Create(urlPath);

                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = this.serviceConfig.DefaultUserAgent();

                var executor = new NetworkRequestExecutor();

                var result = new NetworkServiceResult(executor.GetResult(request, out resultBody));

                outResult = result;

                if (!result.Success)
                {
                    Log.Error(string.Format("Network call failed | GetAccountInfo | Result:{0} | Data:{1}", result, resultBody));

                    return null;
                }
            }
            catch (WebException exWeb)
            {
                // Any WebException, whatever its status, is reported to callers as
                // ErrorType.Timeout.
                Log.Error(string.Format("WebException occured: {0}", exWeb));
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);

                return null;
            }
            catch (Exception exAny)
            {
                Log.Error(string.Format("General exception occured: {0}", exAny));
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);

                return null;
            }

            // Parsing has its own try so that JSON failures are classed as Deserialization rather
            // than Unknown. On that path, outResult already holds the executor's success result
            // and is overwritten.
            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(resultBody);
                // An envelope that parses but lacks Data is treated like malformed JSON, so a
                // caller never gets a null model together with a successful result.
                if (responseObj?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }
                
                return responseObj.Data;
            }
            catch (JsonException exJson)
            {
                Log.Error(string.Format("Cannot deserialize GetAccountInfo response data: {0}", exJson));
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
        /// Deriving from AccountInfoNetworkModel lets the parsed Data be returned directly as the
        /// public model type. The extra Success field is carried along, and GetAccountInfo does not
        /// examine it.
        /// </summary>
        private class ResponseObjectData : AccountInfoNetworkModel
        {
            public bool Success { get; set; }
        }
    }
}
