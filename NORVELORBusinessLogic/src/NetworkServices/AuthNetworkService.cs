/*
 * Signs a user in by POSTing the username and password as JSON to the login endpoint, then
 * converts the JSON envelope's Data into an AuthLoginResult. Transport problems, non-success
 * responses and unreadable bodies all yield null, with the reason in the out NetworkServiceResult.
 * A response that parses yields a result even when its own Success flag is false, so callers must
 * check both the returned Success and outResult. The private response classes mirror only as much
 * of the server's JSON as this method reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.IO;
using System.Net;
using System.Text;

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

            /// <summary>
            /// Copies the parsed fields into the public result type. A field absent from the JSON
            /// keeps its default, for example a LocationID of 0 or a null Token.
            /// </summary>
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
            string resultBody = null;

            try
            {
                var urlPath = this.serviceConfig.ServiceUrl(this.urlSubpath);
                var request = (HttpWebRequest)WebRequest.Create(urlPath);

                request.Method = "POST";
                request.Accept = "application/json";
                request.UserAgent = this.serviceConfig.DefaultUserAgent();
                // These request properties are set here, before GetRequestStream is opened below,
                // because HttpWebRequest rejects header changes once the body stream has been
                // obtained.
                request.ContentType = "application/json; charset=utf-8";

                // The credentials travel in the body, so the password stays out of the URL.
                var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { username, password }, Formatting.None));
                // The anonymous object's property names come from the parameter names, so the JSON
                // keys are "username" and "password", and renaming the parameters changes what the
                // server receives. Disposing the stream completes the body before the executor
                // sends the request and reads the response.
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                var executor = new NetworkRequestExecutor();

                var result = new NetworkServiceResult(executor.GetResult(request, out resultBody));

                outResult = result;

                if (!result.Success)
                {
                    Log.Error(string.Format("Network call failed | Login | Result:{0} | Data:{1}", result, resultBody));

                    return null;
                }
            }
            catch (WebException exWeb)
            {
                Log.Error(string.Format("WebException occured: {0}", exWeb));
                // Any WebException is reported as ErrorType.Timeout, including one raised while
                // opening or writing the request stream.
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
                // Missing Data is turned into a JsonException so it takes the Deserialization path
                // below, rather than returning an empty login.
                if (responseObj?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }

                return responseObj.Data.LoginResult();
            }
            catch (JsonException exJson)
            {
                Log.Error(string.Format("Cannot deserialize Login response data: {0}", exJson));
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);

                return null;
            }
        }
    }
}
