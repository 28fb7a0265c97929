/*
 * Queries a remote map layer for features related to a polygon and returns the first path of the
 * first feature found as a list of [x, y] pairs. Perform serializes the polygon ring as geometry
 * JSON and adds fixed query options to a URL-encoded form body. It POSTs that body through
 * NetworkRequestExecutor and walks the reply down through features, geometry and paths. Failures
 * set outResult and return null, while a reply with no matching feature or path returns an empty
 * list.
 */
using NORVELOR.BusinessLogic.NetworkServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace NORVELOR.BusinessLogic.NetworkServices.Requests
{
    public class GetPolygonPathsFromGeoringsRequest
    {
        public List<List<double>> Perform(
            IServiceConfig serviceConfig,
            Parameters parameters,
            out NetworkServiceResult outResult)
        {
            // rings takes a list of rings, so Georings, which is a list of [x, y] points, is sent
            // as the polygon's only ring.
            var geometry = JsonConvert.SerializeObject(new
            {
                rings = new List<List<List<double>>>
                {
                    parameters.Georings
                }
            });

            // The collection's ToString URL-encodes each pair, so the geometry JSON travels
            // escaped inside the form body.
            var formString = HttpUtility.ParseQueryString(string.Empty);
            formString.Add("geometry", geometry);
            formString.Add("geometryType", "esriGeometryPolygon");
            formString.Add("inSR", "4326");
            formString.Add("spatialRel", "esriSpatialRelRelation");
            // returnGeometry stays true because Perform reads its result from feature geometry
            // rather than from attributes.
            formString.Add("returnGeometry", "true");
            formString.Add("outSR", "4326");
            formString.Add("returnIdsOnly", "false");
            formString.Add("returnCountOnly", "false");
            formString.Add("returnZ", "false");
            formString.Add("returnM", "false");
            formString.Add("returnDistinctValues", "false");
            formString.Add("f", "pjson");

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
                    return null;
                }
            }
            catch (WebException ex)
            {
                // Every WebException, including one from opening the request stream, is reported
                // as ErrorType.Timeout.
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
                var responseObject = JsonConvert.DeserializeObject<ResponseObject>(networkData);
                if (responseObject == null)
                {
                    // An empty body deserializes to null, and this throw sends it to the
                    // Deserialization branch.
                    throw new JsonSerializationException("The response is empty");
                }

                // This reads paths, not rings, so only a feature whose geometry carries a paths
                // key contributes points. With no feature, no geometry or no path, the result is
                // an empty list, which leaves null to mean failure.
                return responseObject.features?.FirstOrDefault()?.geometry?.paths?.FirstOrDefault()
                    ?? new List<List<double>>();
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize {GetType().FullName} response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// Unlike GenerateServiceOrderRequest, this URL comes from a fixed address passed through
        /// Rebase rather than from serviceConfig.ServiceUrl.
        /// </summary>
        private string urlPath = SettingsAccess.ServerSetting.Rebase("https://arcgis.utility-district.example/arcgis/rest/services/District_Map/MapServer/10/query");

        public class Parameters
        {
            public List<List<double>> Georings { get; set; }
        }

        private class ResponseObject
        {
            public List<Feature> features { get; set; }
        }

        /// <summary>
        /// One matched feature. attributes maps a PipeSize value and geometry maps its paths, but
        /// Perform returns only the geometry.
        /// </summary>
        private class Feature
        {
            public Attributes attributes { get; set; }
            public Geometry geometry { get; set; }
        }

        private class Geometry
        {
            public List<List<List<double>>> paths { get; set; }
        }
        private class Attributes
        {
            public double PipeSize { get; set; }
        }

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
