/*
 * Offers async wrappers over synchronous geographic and service-order requests. They find address
 * candidates, buffer a point into rings, turn rings into polygon paths, measure a point's distance
 * to a polyline, reverse-geocode coordinates and submit a service order. Each method builds a
 * fresh request object, runs its blocking Perform on the thread pool with Task.Run, and wraps the
 * outcome in a Result whose failure side is the NetworkServiceResult that Perform filled in. No
 * state is shared between calls beyond the injected service configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.Models;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.NetworkServices.Requests;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class CheckGasAvailabilityService : ICheckGasAvailabilityService
    {
        public enum DistanceType
        {
            Guaranteed,
            Possible,
            TooFar
        }

        private IServiceConfig serviceConfig;

        public CheckGasAvailabilityService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        public async Task<Result<List<AddressCandidate>, NetworkServiceResult>> GetAddressCandidates(string address, string city, string postal)
        {
            // Task.Run keeps the blocking request off the caller's thread. Any exception that
            // escapes Perform surfaces when the returned task is awaited.
            return await Task.Run(() =>
            {
                var request = new GetAddressCandidatesRequest();
                var parameters = new GetAddressCandidatesRequest.Parameters()
                {
                    Address = address,
                    City = city,
                    Postal = postal
                };

                // A null list from Perform signals failure. An empty but non-null list still
                // counts as success, so callers must handle zero candidates themselves.
                var result = request.Perform(this.serviceConfig, parameters, out var outResult);

                if (result != null)
                {
                    return Result<List<AddressCandidate>, NetworkServiceResult>.Success(result);
                }

                return Result<List<AddressCandidate>, NetworkServiceResult>.Failure(outResult);
            });
        }

        public async Task<Result<List<List<double>>, NetworkServiceResult>> BufferGeoLocationToGetRings(double geoLocationX, double geoLocationY)
        {
            return await Task.Run(() =>
            {
                var request = new BufferGeoLocationRequest();
                var parameters = new BufferGeoLocationRequest.Parameters()
                {
                    GeoLocationX = geoLocationX,
                    GeoLocationY = geoLocationY
                };

                // Here too, a null ring list is the only failure signal; its contents are not
                // checked.
                var result = request.Perform(this.serviceConfig, parameters, out var outResult);

                if (result == null)
                {
                    return Result<List<List<double>>, NetworkServiceResult>.Failure(outResult);
                }

                return Result<List<List<double>>, NetworkServiceResult>.Success(result);
            });
        }

        public async Task<Result<List<List<double>>, NetworkServiceResult>> GetPolygonPathsFromGeorings(List<List<double>> georings)
        {
            return await Task.Run(() =>
            {
                var request = new GetPolygonPathsFromGeoringsRequest();
                var parameters = new GetPolygonPathsFromGeoringsRequest.Parameters()
                {
                    Georings = georings
                };

                var result = request.Perform(this.serviceConfig, parameters, out var outResult);

                if (result == null)
                {
                    return Result<List<List<double>>, NetworkServiceResult>.Failure(outResult);
                }

                return Result<List<List<double>>, NetworkServiceResult>.Success(result);
            });
        }

        public async Task<Result<double, NetworkServiceResult>> GetGeoLocationToPipeDistanceRequest(List<List<double>> geometryPolyline, double geometryPointX, double geometryPointY)
        {
            return await Task.Run(() =>
            {
                var request = new GetGeoLocationToPipeDistanceRequest();
                var parameters = new GetGeoLocationToPipeDistanceRequest.Parameters()
                {
                    geometryPolyline = geometryPolyline,
                    geometryPointX = geometryPointX,
                    geometryPointY = geometryPointY
                };

                // The distance is a double and cannot be null, so success is judged from outResult
                // rather than from the return value.
                var result = request.Perform(this.serviceConfig, parameters, out var outResult);

                if (!outResult.Success)
                {
                    return Result<double, NetworkServiceResult>.Failure(outResult);
                }

                return Result<double, NetworkServiceResult>.Success(result);
            });
        }

        public async Task<Result<bool, NetworkServiceResult>> GenerateServiceOrderRequest(GenerateServiceOrderRequest.Parameters parameters)
        {
            return await Task.Run(() =>
            {
                var request = new GenerateServiceOrderRequest();
                
                // The return value is discarded and only the HTTP status matters. Anything other
                // than exactly 200 OK, including 201 or 204, is reported as a failure.
                request.Perform(this.serviceConfig, parameters, out var outResult);

                if (outResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                {
                    return Result<bool, NetworkServiceResult>.Failure(outResult);
                }
                
                return Result<bool, NetworkServiceResult>.Success(true);
            });
        }

        public async Task<Result<Address?, NetworkServiceResult>> GetReverseGeolocation(Coordinates location)
        {
            return await Task.Run(() =>
            {
                var request = new GetReverseGeolocationRequest();

                var result = request.Perform(this.serviceConfig, new GetReverseGeolocationRequest.Parameters()
                {
                    Location = location
                }, out var outResult);

                // A null result means the lookup failed, and outResult holds the reason.
                if (result == null)
                {
                    return Result<Address?, NetworkServiceResult>.Failure(outResult);
                }

                return Result<Address?, NetworkServiceResult>.Success(result);
            });
        }

        /// <summary>
        /// Maps a distance to a band using half-open ranges: below 151 is Guaranteed, 151 up to but
        /// not including 301 is Possible, and 301 or more is TooFar. For example, 150.9 gives
        /// Guaranteed, 151 gives Possible, 300.99 gives Possible and 301 gives TooFar. Negative
        /// values fall in Guaranteed, and NaN fails every comparison, so it becomes TooFar.
        /// </summary>
        public DistanceType DistanceTypeFromDistance(double distance)
        {
            if (distance < 151)
            {
                return DistanceType.Guaranteed;
            }
            
            if (distance >= 151 && distance < 301)
            {
                return DistanceType.Possible;
            }

            return DistanceType.TooFar;
        }       
    }
}
