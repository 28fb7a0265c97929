/*
 * Fetches the consumption history for one location of an account and returns it with the largest
 * value for scaling a chart. The query is escaped and sent as a GET, and the reply is classified
 * into a NetworkServiceResult; the parse stage then copies two fields of the Data envelope into
 * the public nested Result type. Transport failures return null with Timeout, Unknown or the HTTP
 * error, and a body without Data returns null with Deserialization.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;


namespace NORVELOR.BusinessLogic.NetworkServices
{
    /// <summary>
    /// Result is nested here, so callers refer to it as GetConsumptionDataService.Result.
    /// </summary>
    public class GetConsumptionDataService : IGetConsumptionDataService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        IServiceConfig serviceConfig;
        /// <summary>
        /// Query parameters are added in GetConsumptionData, after each value has been escaped.
        /// </summary>
        string urlSubpath = "account/GetConsumptionData";

        public GetConsumptionDataService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Returns the records together with the maximum value for the chart scale, or null on
        /// failure with the reason in outResult.
        /// </summary>
        public Result GetConsumptionData(string token, string username, string accountNo, int locationID, out NetworkServiceResult outResult)
        {
            // Declared before the transport try so that the parse stage can read the text that
            // GetResult filled.
            string responseData = null;
            try
            {
                // For example, token "t", username "u", accountNo "9" and locationID 12 give
                // "account/GetConsumptionData?token=t&username=u&accountNo=9&locationID=12". A
                // null string becomes an empty value.
                var url = string.Format("{0}?token={1}&username={2}&accountNo={3}&locationID={4}", urlSubpath, Uri.EscapeDataString(token ?? string.Empty), Uri.EscapeDataString(username ?? string.Empty), Uri.EscapeDataString(accountNo ?? string.Empty), locationID);
                var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(url));
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();
                request.ContentType = "application/json; charset=utf-8";
                var helper = new NetworkRequestExecutor();
                // A missing response becomes a Timeout failure here; an HTTP status outside 200 to
                // 299 becomes a failure, marked Client for 4xx and Server for 5xx.
                var result = new NetworkServiceResult(helper.GetResult(request, out responseData));
                // Assigned before the check so that a failing status still reaches the caller.
                outResult = result;
                if (!result.Success)
                {
                    Log.Error($"Network call failed | GetConsumptionData | Result:{result} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // All WebExceptions are reported as Timeout.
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
                // A body of JSON null also lands here, since DeserializeObject then returns null.
                if (responseObj?.Data == null)
                {
                    // The thrown type is a JsonException, so the catch below reports it as
                    // Deserialization.
                    throw new JsonSerializationException("The response has no Data object");
                }

                // Consumption may be null if it is absent from the body. ValueScale is
                // deserialized but never copied into Result.
                return new Result()
                {
                    ConsumptionRecords = responseObj.Data.Consumption,
                    MaxScaleValue = responseObj.Data.MaxConsumptionValue,
                };
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize GetConsumptionData response data: {ex}");
                // Overwrites the success result from the transport stage, since only the body was
                // unusable.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// Only Data is read from this envelope.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Property names must match the server JSON, apart from case. MaxConsumptionValue defaults
        /// to 0 when it is missing.
        /// </summary>
        private class ResponseObjectData
        {
            /// <summary>
            /// Deserialized but not checked, so a body that reports failure still yields a Result.
            /// </summary>
            public bool Success { get; set; }
            public List<ConsumptionRecordModel> Consumption { get; set; }
            /// <summary>
            /// Copied to Result.MaxScaleValue, which is 0 when the server omits it.
            /// </summary>
            public double MaxConsumptionValue { get; set; }
            public List<ValueScaleModel> ValueScale { get; set; }
        }

        /// <summary>
        /// Holds one entry of the ValueScale list.
        /// </summary>
        private class ValueScaleModel
        {
            /// <summary>
            /// The lower-case name still binds, because Json.NET matches property names without
            /// regard to case.
            /// </summary>
            public int value { get; set; }
        }

        /// <summary>
        /// A public type nested in the service, which the interface exposes as its return shape.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// Refers to the same list that was deserialized, or null when Consumption was absent.
            /// </summary>
            public IList<ConsumptionRecordModel> ConsumptionRecords { get; set; }
            public double MaxScaleValue { get; set; }
        }
    }
}
