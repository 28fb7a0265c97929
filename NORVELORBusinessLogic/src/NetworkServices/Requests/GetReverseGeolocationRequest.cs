/*
 * Reverse-geocodes one coordinate with a GET whose location parameter puts longitude first and
 * latitude second, formatted with the invariant culture so decimals always use a dot. Perform runs
 * the network phase through NetworkRequestExecutor, then parses the reply only after outResult
 * reports success. There are three outcomes. The result is an Address when the geocoder found one.
 * It is null with outResult.Success false when the call or parsing failed. It is null with
 * outResult.Success true when the geocoder returned no address.
 */
using NORVELOR.BusinessLogic.Models;
using NORVELOR.BusinessLogic.NetworkServices;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace NORVELOR.BusinessLogic.NetworkServices.Requests
{
    /// <summary>
    /// Reverse-geocodes a coordinate through the public ArcGIS World geocoder into an Address, or
    /// returns null when nothing is found or the call fails.
    /// </summary>
    public class GetReverseGeolocationRequest
    {
        public Address? Perform(
            IServiceConfig serviceConfig,
            Parameters parameters,
            out NetworkServiceResult outResult)
        {
            // reverseGeolocate
            var urlString =
                urlPath +
                FormattableString.Invariant($"?location={parameters.Location.Longitude},{parameters.Location.Latitude}") +
                "&distance='200'" +
                "&ourSR=''" +
                "&f=pjson";

            string httpData = null;
            try
            {
                // Constructing the Uri inside the try means an invalid rebased URL ends in the
                // general catch as Unknown rather than being thrown to the caller.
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
                // Every WebException maps to Timeout whatever its Status, so this ErrorType alone
                // does not show what actually went wrong.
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
                // An empty body deserializes to null and is turned into a
                // JsonSerializationException, so it is reported as Deserialization just like
                // malformed JSON.
                var responseObject = JsonConvert.DeserializeObject<ResponseObject>(httpData);
                if (responseObject == null)
                {
                    throw new JsonSerializationException("The response is empty");
                }

                // When there is no match the response has no address object, so a null here means
                // not found, not an error.
                var geoAddress = responseObject.address;
                if (geoAddress != null)
                {
                    // The geocoder's Region goes into State and its CountryCode into Country.
                    return new Address()
                    {
                        Street = geoAddress.Address,
                        City = geoAddress.City,
                        State = geoAddress.Region,
                        Zip = geoAddress.Postal,
                        Country = geoAddress.CountryCode,
                    };
                }

                // Reached for a reply that parsed but had no address object, and outResult is left
                // as the network phase set it.
                return null;
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize {GetType().FullName} response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// The URL is computed per instance through Rebase when the object is constructed.
        /// </summary>
        private string urlPath = SettingsAccess.ServerSetting.Rebase("https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/reverseGeocode");

        public class Parameters
        {
            public Coordinates Location { get; set; }
        }

        private class ResponseObject
        {
            public GeoAddress address { get; set; }
            public Location location { get; set; }
        }

        private class GeoAddress
        {
            /// <summary>
            /// Each GeoAddress member is copied into Address as is, with no trimming or defaults,
            /// so a field absent from the reply stays null in the result.
            /// </summary>
            public string Address { get; set; }
            public string City { get; set; }
            public string Region { get; set; }
            public string Postal { get; set; }
            public string CountryCode { get; set; }
        }

        private class Location
        {
            public double x { get; set; }
            public double y { get; set; }
        }
        /// <summary>
        /// The logger is static, so all instances share one NLog logger named after this class.
        /// </summary>
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
