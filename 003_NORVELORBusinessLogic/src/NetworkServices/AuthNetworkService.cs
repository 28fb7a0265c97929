using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.IO;
using System.Net;

using NORVELOR.BusinessLogic.NetworkServices.Interfaces;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class AuthNetworkService : Interfaces.IAuthNetworkService
    {
        private static Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private IServiceConfig serviceConfig;

        private string urlSubpath = "account/Login";

        private class ResponseObject
        {
            public string ContentEncoding { get; set; }

            public string ContentType { get; set; }

            public ResponseObjectData Data { get; set; }
        }

        private class ResponseObjectData
        {
            public bool Success { get; set; }

            public string Token { get; set; }

            public string UserName { get; set; }

            public string AccountNo { get; set; }

            public int LocationID { get; set; }

            public string Message { get; set; }

            public AuthLoginResult LoginResult()
            {
                return new AuthLoginResult()
                {
                    Success = Success,
                    Message = Message,
                    Token = Token,
                    UserName = UserName,
                    AccountNo = AccountNo,
                    LocationID = LocationID
                };
            }
        }

        public AuthNetworkService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public AuthLoginResult Login(string username, string password, out NetworkServiceResult outResult)
        {
            var resultBody = (string)null;

            try
            {
                var urlPart = this.urlSubpath + "?username=" + Uri.EscapeDataString(username ?? string.Empty) + "&password=" + Uri.EscapeDataString(password ?? string.Empty);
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
                    Log.Error(string.Format("Network call failed | GetContacts | Result:{0} | Data:{1}", result, resultBody));

                    return null;
                }
            }
            catch (WebException exWeb)
            {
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

            try
            {
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(resultBody);

                return responseObj.Data.LoginResult();
            }
            catch (JsonException exJson)
            {
                Log.Error(string.Format("Cannot deserialize GetContacts response data: {0}", exJson));
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);

                return null;
            }
        }
    }
}
