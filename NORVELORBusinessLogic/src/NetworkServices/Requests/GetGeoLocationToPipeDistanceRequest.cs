/*
 * Asks a remote geometry distance service how far a point lies from a polyline and returns that
 * number. Perform wraps the polyline and the point as typed geometry JSON and packs them with
 * fixed options into a URL-encoded form body. It POSTs that body through NetworkRequestExecutor
 * and reads the distance field of the reply. Failures set outResult and return 0, so a caller must
 * check outResult to tell a failure from a true distance of zero.
 */
using NORVELOR.BusinessLogic.NetworkServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace NORVELOR.BusinessLogic.NetworkServices.Requests
{
    public class GetGeoLocationToPipeDistanceRequest
    {
        public double Perform(
            IServiceConfig serviceConfig,
            Parameters parameters,
            out NetworkServiceResult outResult)
        {
            // paths holds a list of paths, each a list of [x, y] points, so the caller's polyline
            // becomes the only path of geometry1.
            var geometry1 = new
            {
                geometryType = "esriGeometryPolyline",
                geometry = new
                {
                    paths = new List<List<List<double>>>
                    {
                        parameters.geometryPolyline
                    }
                }
            };

            var geometryPoint = new
            {
                geometryType = "esriGeometryPoint",
                geometry = new
                {
                    x = parameters.geometryPointX,
                    y = parameters.geometryPointY
                }
            };

            // ParseQueryString on an empty string gives an empty collection whose ToString
            // URL-encodes every pair. The result is a body such as sr=4326&geometry1=... with the
            // JSON braces and quotes percent-escaped, matching the form content type set below.
            var formString = HttpUtility.ParseQueryString(string.Empty);
            formString.Add("sr", "4326");
            formString.Add("geometry1", JsonConvert.SerializeObject(geometry1));
            formString.Add("geometry2", JsonConvert.SerializeObject(geometryPoint));
            formString.Add("geodesic", "true");
            formString.Add("distances", "150"); //MeterDistance
            formString.Add("f", "pjson");

            // Declared before the try so the parsing step after it can read the body returned by
            // GetResult.
            string networkData = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(urlPath));
                request.Method = "POST";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();
                request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";

                var data = Encoding.UTF8.GetBytes(formString.ToString());

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                NetworkRequestExecutor networkExecutor = new NetworkRequestExecutor();
                outResult = new NetworkServiceResult(networkExecutor.GetResult(request, out networkData));
                if (!outResult.Success)
                {
                    Log.Error($"Network call failed | {GetType().FullName} | Result:{outResult} | Data:{networkData}");
                    return 0;
                }
            }
            catch (WebException ex)
            {
                // Every WebException, including one from opening the request stream, is reported
                // as ErrorType.Timeout.
                Log.Error($"WebException occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return 0;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return 0;
            }

            try
            {
                var responseObject = JsonConvert.DeserializeObject<ResponseObject>(networkData);
                if (responseObject == null)
                {
                    throw new JsonSerializationException("The response is empty");
                }

                // A reply without a distance key still deserializes and returns 0, and outResult
                // stays successful.
                return responseObject.distance;
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize {GetType().FullName} response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return 0;
            }
        }

        private string urlPath = SettingsAccess.ServerSetting.Rebase("https://arcgis.utility-district.example/arcgis/rest/services/Utilities/Geometry/GeometryServer/distance");

        /// <summary>
        /// A single sr value of 4326 is sent for both geometries, so the polyline points and the
        /// point coordinates must share that spatial reference.
        /// </summary>
        public class Parameters
        {
            public List<List<double>> geometryPolyline { get; set; }
            public double geometryPointX { get; set; }
            public double geometryPointY { get; set; }
        }

        private class ResponseObject
        {
            public double distance { get; set; }
        }

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
