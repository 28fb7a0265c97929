/*
 * Async geographic lookups, each wrapped in a Result with NetworkServiceResult as the error. The
 * types chain: an AddressCandidate's X/Y can feed BufferGeoLocationToGetRings, whose ring points
 * can feed GetPolygonPathsFromGeorings.
 */
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.Models;
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORVELOR.BusinessLogic.NetworkServices.Requests;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface ICheckGasAvailabilityService
    {
        Task<Result<List<AddressCandidate>, NetworkServiceResult>> GetAddressCandidates(string address, string city, string postal);

        /// <summary>
        /// The first ring of the buffer: each inner list is one [x, y] point.
        /// </summary>
        Task<Result<List<List<double>>, NetworkServiceResult>> BufferGeoLocationToGetRings(double geoLocationX, double geoLocationY);

        Task<Result<List<List<double>>, NetworkServiceResult>> GetPolygonPathsFromGeorings(List<List<double>> georings);

        /// <summary>
        /// Returns a double distance that DistanceTypeFromDistance can classify; the polyline uses
        /// the same [x, y] point lists as the rings.
        /// </summary>
        Task<Result<double, NetworkServiceResult>> GetGeoLocationToPipeDistanceRequest(List<List<double>> geometryPolyline, double geometryPointX, double geometryPointY);
        
        Task<Result<bool, NetworkServiceResult>> GenerateServiceOrderRequest(GenerateServiceOrderRequest.Parameters parameters);
        
        /// <summary>
        /// Address is nullable, so a success may still carry no address.
        /// </summary>
        Task<Result<Address?, NetworkServiceResult>> GetReverseGeolocation(Coordinates location);

        CheckGasAvailabilityService.DistanceType DistanceTypeFromDistance(double distance);
    }
}
