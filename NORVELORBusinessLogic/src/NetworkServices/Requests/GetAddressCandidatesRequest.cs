/*
 * Builds a findAddressCandidates GET from the caller's address, city and postal code, always with
 * Region FL, sends it through NetworkRequestExecutor and turns the JSON reply into
 * AddressCandidate objects. Perform runs two phases in order: the network phase fills httpData and
 * outResult, and only on success does the parse phase read httpData. Every failure path sets
 * outResult to a NetworkServiceResult with Success false and an ErrorType, and returns null. An
 * empty list therefore means the geocoder answered but matched nothing, while null always means
 * the call or parsing failed.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices.Requests
{
    /// <summary>
    /// Queries the public ArcGIS World geocoder for address matches and maps each one to an
    /// AddressCandidate.
    /// </summary>
    public class GetAddressCandidatesRequest
    {
        /// Get list of address candidates using address query parameters.
        public List<AddressCandidate> Perform(
            IServiceConfig serviceConfig,
            Parameters parameters,
            out NetworkServiceResult outResult)
        {
            // address_candidates
            var urlString =
                urlPath +
                $"?Address={ Uri.EscapeDataString(parameters.Address ?? "") }" +
                $"&City={ Uri.EscapeDataString(parameters.City ?? "") }" +
                $"&Region=FL" +
                $"&Postal={ Uri.EscapeDataString(parameters.Postal ?? "") }" +
                "&outFields=*" +
                "&f=pjson";

            // httpData stays null unless GetResult assigns it, and the parse phase below is
            // reached only after the executor reported success.
            string httpData = null;
            try
            {
                // The Uri is built inside the try, so a UriFormatException from a malformed
                // rebased URL is not a WebException and lands in the general catch as Unknown.
                var httpReq = (HttpWebRequest)WebRequest.Create(new Uri(urlString));
                httpReq.Method = "GET";
                httpReq.Accept = "application/json";
                httpReq.UserAgent = serviceConfig.DefaultUserAgent();

                NetworkRequestExecutor networkExecutor = new NetworkRequestExecutor();
                outResult = new NetworkServiceResult(networkExecutor.GetResult(httpReq, out httpData));
                if (!outResult.Success)
                {
                    Log.Error($"Network call failed | {GetType().FullName} | Result:{outResult} | Data:{httpData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // Any WebException is reported as Timeout, whatever its Status value.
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
                // Each score is later cast to int by truncation, not rounding: a geocoder score of
                // 99.6 becomes 99 and 79.99 becomes 79.
                var responseObject = JsonConvert.DeserializeObject<ResponseObject>(httpData);
                if (responseObject?.candidates == null)
                {
                    throw new JsonSerializationException("The response has no candidates list");
                }

                // A response without a candidates list, such as the geocoder's error answer, is a
                // Deserialization failure. An empty list yields an empty result.
                return responseObject.candidates
                    .Select(c => new AddressCandidate()
                    {
                        Address = c.address,
                        Score = (int)c.score,
                        GeoPositionX = c.location.x,
                        GeoPositionY = c.location.y
                    })
                    .ToList();
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize {GetType().FullName} response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// Each instance computes this URL once at construction through Rebase, and Perform appends
        /// the query string to it.
        /// </summary>
        private string urlPath = SettingsAccess.ServerSetting.Rebase("https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/findAddressCandidates");

        /// <summary>
        /// Null members are sent as empty query values, because Perform replaces them with an empty
        /// string before escaping.
        /// </summary>
        public class Parameters
        {
            public string Address { get; set; }
            public string City { get; set; }
            public string Postal { get; set; }
        }

        private class ResponseObject
        {
            public List<Candidate> candidates { get; set; }
        }

        private class Candidate
        {
            public string address { get; set; }
            public Location location { get; set; }
            public double score { get; set; }
        }

        private class Location
        {
            public double x { get; set; }
            public double y { get; set; }
        }

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
