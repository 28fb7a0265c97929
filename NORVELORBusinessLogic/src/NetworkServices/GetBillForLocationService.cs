/*
 * Loads the bill summary for one location of an account: balance, past-due amount, auto-pay flag
 * and the other locations that can be chosen. The query string is built and escaped here, sent as
 * a GET, and the reply is classified into a NetworkServiceResult. The Data envelope is then mapped
 * into a BillNetworkModel, with the currency strings turned into decimals under the fixed en-US
 * culture. Any failure logs, sets outResult and returns null.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class GetBillForLocationService : IGetBillForLocationService
    {
        /// <summary>
        /// A fixed culture keeps "$" and the "." decimal separator parsing the same on every device
        /// locale.
        /// </summary>
        private static readonly CultureInfo cultureInfo = new CultureInfo("en-US");
        private static Logger Log = LogManager.GetCurrentClassLogger();
        IServiceConfig serviceConfig;
        /// <summary>
        /// Query parameters are appended in GetBillForLocation, not through the ServiceUrl overload
        /// that takes key and value pairs.
        /// </summary>
        string urlSubpath = "account/GetBillForLocation";

        public GetBillForLocationService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Returns null on failure, with the reason in outResult. On success the model's
        /// CurrentLocationID is the location the server reports, which is not required to equal the
        /// locationID passed in.
        /// </summary>
        public BillNetworkModel GetBillForLocation(string token, string username, string accountNo, int locationID, out NetworkServiceResult outResult)
        {
            string responseData = null;
            try
            {
                // Each string is escaped and a null becomes empty, so token "a b", username "u",
                // accountNo "7" and locationID 3 give
                // "account/GetBillForLocation?token=a%20b&username=u&accountNo=7&locationID=3".
                // The int needs no escaping.
                var url = string.Format("{0}?token={1}&username={2}&accountNo={3}&locationID={4}", urlSubpath, Uri.EscapeDataString(token ?? string.Empty), Uri.EscapeDataString(username ?? string.Empty), Uri.EscapeDataString(accountNo ?? string.Empty), locationID);
                var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(url));
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();
                request.ContentType = "application/json; charset=utf-8";
                var helper = new NetworkRequestExecutor();
                // GetResult fills responseData; a null response is classed as Timeout by
                // NetworkServiceResult instead of reaching the catches below.
                var result = new NetworkServiceResult(helper.GetResult(request, out responseData));
                outResult = result;
                if (!result.Success)
                {
                    Log.Error($"Network call failed | GetBillForLocationService | Result:{result} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // Any WebException maps to Timeout, even when it carries some other failure.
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
                // Covers both an absent Data object and a body that is the JSON literal null.
                if (responseObj?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }
                // The trim removes the symbol and the accounting parentheses before parsing, so
                // "($12.50)" becomes 12.50 and the sign is lost. If parsing fails, the value is
                // silently 0. A null Balance or PastDue throws, and that is not caught here.
                decimal.TryParse(responseObj.Data.Balance.Trim(' ', '$', '(', ')'), NumberStyles.Currency, cultureInfo, out decimal balance);
                // For example, "$1,234.56" trims to "1,234.56" and, since NumberStyles.Currency
                // allows group separators, parses to 1234.56 under en-US.
                decimal.TryParse(responseObj.Data.PastDue.Trim(' ', '$', '(', ')'), NumberStyles.Currency, cultureInfo, out decimal pastDue);

                // Locations are copied into LocationNetworkModel with only ID and Address, so any
                // other fields in each location are dropped.
                return new BillNetworkModel()
                {
                    AvailableLocations = responseObj.Data.Locations.Select(loc => new LocationNetworkModel { ID = loc.ID, Address = loc.Address }).ToList(),
                    CurrentLocationID = responseObj.Data.LocationID,
                    Balance = balance,
                    PastDue = pastDue,
                    IsAutoPay = responseObj.Data.IsAutoPay
                };
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize GetBillForLocationService response data: {ex}");
                // Overwrites the success result from the transport stage, since the HTTP call
                // worked but the body could not be used.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// ContentEncoding and ContentType are deserialized but never read.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        private class ResponseObjectData
        {
            /// <summary>
            /// Deserialized but never checked, so a body that reports failure is still mapped into
            /// a bill.
            /// </summary>
            public bool Success { get; set; }
            public List<LocationObject> Locations { get; set; }
            /// <summary>
            /// Becomes CurrentLocationID in the returned model; it is 0 if the field is missing.
            /// </summary>
            public int LocationID { get; set; }
            /// <summary>
            /// Kept as text because the server sends formatted currency, which is parsed into a
            /// decimal after deserialization.
            /// </summary>
            public string Balance { get; set; }
            public string PastDue { get; set; }

            /// <summary>
            /// If the field is missing, the value is populated as false, so older responses without
            /// IsAutoPay still deserialize.
            /// </summary>
            [DefaultValue(false)]
            [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
            public bool IsAutoPay { get; set; }
        }

        private class LocationObject
        {
            public int ID { get; set; }
            public string Address { get; set; }
        }
    }
}
