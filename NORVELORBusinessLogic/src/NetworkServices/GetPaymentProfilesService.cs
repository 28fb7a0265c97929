/*
 * Loads an account's payment profiles for one location and returns them as a list. The escaped
 * query is sent as a GET, and the status becomes a NetworkServiceResult. The body is a bare JSON
 * array, or that array sent as a JSON string, which is unwrapped first and then deserialized into
 * a List subclass. Each failure returns null and sets outResult, so an empty list means the call
 * worked and found no profiles.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class GetPaymentProfilesService : IGetPaymentProfilesService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        IServiceConfig serviceConfig;
        /// <summary>
        /// Query parameters are added in GetPaymentProfiles after escaping.
        /// </summary>
        string urlSubpath = "account/GetPaymentProfiles";

        public GetPaymentProfilesService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Returns null on failure. The body is expected to be a bare JSON array, with no Data
        /// envelope.
        /// </summary>
        public List<PaymentProfileNetworkModel> GetPaymentProfiles(string token, string username, string accountNo, int locationID, out NetworkServiceResult outResult)
        {
            string responseData = null;
            try
            {
                // For example, token "x y", username "u", accountNo "5" and locationID 2 give
                // "account/GetPaymentProfiles?token=x%20y&username=u&accountNo=5&locationID=2".
                var url = string.Format("{0}?token={1}&username={2}&accountNo={3}&locationID={4}", urlSubpath, Uri.EscapeDataString(token ?? string.Empty), Uri.EscapeDataString(username ?? string.Empty), Uri.EscapeDataString(accountNo ?? string.Empty), locationID);
                var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(url));
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();
                request.ContentType = "application/json; charset=utf-8";
                var helper = new NetworkRequestExecutor();
                // A null response becomes a Timeout failure, and a status outside 200 to 299
                // becomes a failure.
                var result = new NetworkServiceResult(helper.GetResult(request, out responseData));
                // Set before checking Success so that a rejected call still reports its status.
                outResult = result;
                if (!result.Success)
                {
                    Log.Error($"Network call failed | GetPaymentProfiles | Result:{result} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // Every WebException maps to Timeout.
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
                // The server may return the array as a JSON string literal; it is read as a string
                // first, which undoes its escapes and keeps the quotes and backslashes in values.
                var json = responseData.TrimStart().StartsWith("\"") ? JsonConvert.DeserializeObject<string>(responseData) : responseData;
                var profiles = JsonConvert.DeserializeObject<ResponseObject>(json);
                // Null here means the body was the JSON literal null, not an empty array.
                if (profiles == null)
                {
                    throw new JsonSerializationException("The response is empty");
                }
                // The List subclass is returned as its base type, so callers see a plain List.
                return profiles;
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize GetPaymentProfiles response data: {ex}");
                // Replaces the success result set during transport.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// Lets DeserializeObject produce the list type directly.
        /// </summary>
        private class ResponseObject : List<PaymentProfileNetworkModel>
        {
        }
    }
}
