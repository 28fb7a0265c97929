/*
 * Submits a service order to the configured backend and returns the ServiceOrderID that the
 * backend assigns. Perform serializes the caller's Parameters into an inner JSON string, wraps it
 * with OrderRequestID in an outer JSON body, and POSTs that body through NetworkRequestExecutor.
 * The reply is read into ResponseObject, whose Data carries the backend's own Success flag and the
 * ID. Transport, exception and parsing failures set outResult and return null, and every return
 * path assigns outResult first.
 */
using NORVELOR.BusinessLogic.NetworkServices;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace NORVELOR.BusinessLogic.NetworkServices.Requests
{
    public class GenerateServiceOrderRequest
    {
        public string Perform(
            IServiceConfig serviceConfig,
            Parameters parameters,
            out NetworkServiceResult outResult)
        {
            // The order fields are serialized on their own into a string that becomes JsonRequest,
            // so the body nests JSON inside a string, as in
            // {"OrderRequestID":"R1","JsonRequest":"{\"FullName\":...}"}. AddressType goes out by
            // enum name, and CandidateSelectionGeometry goes out as an invariant "x,y" string.
            var jsonRequest = JsonConvert.SerializeObject(new
            {
                FullName = parameters.FullName,
                PhoneNumber = parameters.PhoneNumber,
                Email = parameters.Email,
                Address = parameters.Address,
                City = parameters.City,
                State = parameters.State,
                Zip = parameters.Zip,
                Latitude = parameters.Latitude,
                Longitude = parameters.Longitude,
                CandidateSelectionGeometry = FormattableString.Invariant($"{parameters.CandidateSelectionGeometryX},{parameters.CandidateSelectionGeometryY}"),
                Distance = parameters.Distance,
                AddressType = parameters.AddressType.ToString()
            });

            var requestBody = new
            {
                OrderRequestID = parameters.OrderRequestID,
                JsonRequest = jsonRequest
            };

            // The request is created before the try, so an exception from ServiceUrl or
            // WebRequest.Create reaches the caller instead of being turned into an outResult.
            var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
            request.Method = "POST";
            request.Accept = "application/json";
            request.UserAgent = serviceConfig.DefaultUserAgent();
            request.ContentType = "application/json; charset=utf-8";

            string responseData = null;
            try
            {
                // Formatting.None produces compact JSON; the byte count written to the stream
                // below is taken from this exact encoding.
                var serializedData = JsonConvert.SerializeObject(requestBody, Formatting.None);
                var data = Encoding.UTF8.GetBytes(serializedData);

                // Writing and disposing the stream completes the POST body before GetResult is
                // called. A WebException raised while opening the stream is also reported as
                // ErrorType.Timeout.
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                NetworkRequestExecutor networkExecutor = new NetworkRequestExecutor();
                outResult = new NetworkServiceResult(networkExecutor.GetResult(request, out responseData));
                if (!outResult.Success)
                {
                    Log.Error($"Network call failed | {GetType().FullName} | Result:{outResult} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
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
                var responseObject = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                // The null-conditional check covers both an empty body (a null responseObject) and
                // a reply without a Data object, and sends both to the Deserialization branch.
                if (responseObject?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }

                // If the backend reports Success false, null is returned while outResult still
                // shows a successful network call.
                return responseObject.Data.Success ? responseObject.Data.ServiceOrderID : null;
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize {GetType().FullName} response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        private string urlSubpath = "account/GenerateServiceOrder";

        /// <summary>
        /// Members are sent by name through ToString, so renaming one changes what the backend
        /// receives, while the numbers 0 and 1 never appear in the body.
        /// </summary>
        public enum AddressType : int
        {
            residential = 0,
            commercial
        }


        public class Parameters
        {
            public string OrderRequestID { get; set; }
            public string FullName { get; set; }
            public string PhoneNumber { get; set; }
            public string Email { get; set; }
            public string Address { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string Zip { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double CandidateSelectionGeometryX { get; set; }
            public double CandidateSelectionGeometryY { get; set; }
            public double Distance { get; set; }
            public AddressType AddressType { get; set; }
        }

        /// <summary>
        /// Shape of the backend reply. Perform reads only Data, and ContentEncoding and ContentType
        /// are mapped when present.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        public class ResponseObjectData
        {
            public bool Success { get; set; }

            /// <summary>
            /// Required.Default lets ServiceOrderID be absent or null in the reply without a
            /// serialization error; it then reads as null.
            /// </summary>
            [JsonProperty(Required = Required.Default)]
            public string ServiceOrderID { get; set; }
        }

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
