/*
 * Contract for location permission checks and position lookups; every member is asynchronous.
 */
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.Models;

namespace NORVELOR.BusinessLogic.Services
{
    public interface ILocationService
    {
        /// <summary>
        /// Result pairs a bool with the PermissionStatus; the alert target and flag concern whether
        /// a denied permission is shown to the user.
        /// </summary>
        Task<Result<bool, PermissionStatus>> GetLocationPermission(IAlertDisplayable alertDisplayable, bool displayErrorOnDeniedPermission);
        Task<Coordinates> GetLocationAsync(double timeout = 5);
        /// <summary>
        /// The flag asks for a real reading when no last-known location exists; timeout defaults to
        /// 5, as in GetLocationAsync.
        /// </summary>
        Task<Coordinates> GetLastKnownLocationAsync(bool requestRealLocationIfLastKnownIsEmpty = false, double timeout = 5);
    }
}
