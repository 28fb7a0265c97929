/*
 * Asks a remote geometry buffer service for the polygon around one point and returns that
 * polygon's first ring as a list of [x, y] pairs. Perform builds a GET URL from urlPath and the
 * point and sends it through NetworkRequestExecutor. It then deserializes the body into the
 * private ResponseObject and Geometry shapes. Failures set outResult and return null, while a
 * successful reply without geometry yields an empty list.
 */
using NORVELOR.BusinessLogic.NetworkServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace NORVELOR.BusinessLogic.NetworkServices.Requests
{
    public class BufferGeoLocationRequest
    {
        /// <summary>
        /// Get buffer geometry polygon using geo location point. Returns rings of buffer geometry.
        /// </summary>
        public List<List<double>> Perform(
            IServiceConfig serviceConfig,
            Parameters parameters,
            out NetworkServiceResult outResult)
        {
            // FormattableString.Invariant keeps '.' as the decimal mark whatever the current
            // culture. For X = -122.5 and Y = 37.7 the query starts ?geometries=-122.5,37.7,
            // whereas a comma-decimal culture would give -122,5,37,7, which is four numbers
            // instead of two.
            var url = urlPath +
                FormattableString.Invariant($"?geometries={parameters.GeoLocationX},{parameters.GeoLocationY}") +
                "&inSR=4326&outSR=4326&bufferSR=3857&distances=150&f=pjson";

            // Declared outside the try so the parsing block below can read the body that GetResult
            // writes into it.
            string responseData = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();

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
                // Every WebException, whatever its status, is reported as ErrorType.Timeout.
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
                if (responseObject == null)
                {
                    // Thrown inside the try so that an empty body reaches the JsonException catch
                    // and becomes ErrorType.Deserialization, like any malformed reply.
                    throw new JsonSerializationException("The response is empty");
                }

                // rings is a list of rings, each ring is a list of points and each point is a list
                // of doubles, so this yields the points of the first ring of the first geometry. A
                // missing list at any level gives an empty list rather than null, which keeps null
                // for failures.
                return responseObject.geometries?.FirstOrDefault()?.rings?.FirstOrDefault()
                    ?? new List<List<double>>();
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize {GetType().FullName} response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        private string urlPath = SettingsAccess.ServerSetting.Rebase("https://arcgis.utility-district.example/arcgis/rest/services/Utilities/Geometry/GeometryServer/buffer");

        public class Parameters
        {
            public double GeoLocationX { get; set; }
            public double GeoLocationY { get; set; }
        }

        private class ResponseObject
        {
            public List<Geometry> geometries { get; set; }
        }

        private class Geometry
        {
            public List<List<List<double>>> rings { get; set; }
        }

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
