/*
 * Reads the device position through Xamarin.Essentials and requests location permission through
 * Plugin.Permissions, turning a missing fix into Coordinates.Empty rather than null.
 * GetLastKnownLocationAsync returns the cached fix and can fall back to GetLocationAsync for a
 * live one. GetLocationPermission reports failure with the final PermissionStatus and shows any
 * alerts through the supplied IAlertDisplayable.
 */
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.Models;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;

namespace NORVELOR.BusinessLogic.Services
{
    public class LocationService : ILocationService
    {
        public const double DefaultLocatorTimeout = 5.0; // in seconds

        public async Task<Coordinates> GetLastKnownLocationAsync(bool requestRealLocationIfLastKnownIsEmpty = false, double timeout = DefaultLocatorTimeout)
        {
            // ConfigureAwait(false) means the code after this await may run on a pool thread
            // rather than the caller's context.
            var essentialsLocation = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync().ConfigureAwait(false);

            var location = this.CoordinatesFromLocation(essentialsLocation);

            // The live request runs only when the caller asked for it and no cached fix existed.
            if (requestRealLocationIfLastKnownIsEmpty && location.IsEmpty)
            {
                location = await GetLocationAsync(timeout).ConfigureAwait(false);
            }

            return location;
        }

        public async Task<Coordinates> GetLocationAsync(double timeout = DefaultLocatorTimeout)
        {
            // timeout is given in seconds, so the default of 5.0 becomes a five-second limit on
            // the live fix.
            var essentialsLocation = await Xamarin.Essentials.Geolocation.GetLocationAsync(
                new Xamarin.Essentials.GeolocationRequest
                {
                    DesiredAccuracy = Xamarin.Essentials.GeolocationAccuracy.Default,
                    Timeout = TimeSpan.FromSeconds(timeout)
                }).ConfigureAwait(false);

            return this.CoordinatesFromLocation(essentialsLocation);
        }

        public async Task<Result<bool, PermissionStatus>> GetLocationPermission(IAlertDisplayable alertDisplayable, bool displayErrorOnDeniedPermission)
        {
            var currentPermissionStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);

            if (currentPermissionStatus != PermissionStatus.Granted)
            {
                if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.LocationWhenInUse))
                {
                    await alertDisplayable.DisplayAlert("Location Access", "1Binder needs to access your location to show your current position");
                }

                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);

                // The status is overwritten only when the plugin returned an entry for this
                // permission. Otherwise, the earlier non-granted status is kept and reported.
                if (results.ContainsKey(Permission.LocationWhenInUse))
                {
                    currentPermissionStatus = results[Permission.LocationWhenInUse];
                }
            }

            if (currentPermissionStatus == PermissionStatus.Granted)
            {
                return Result<bool, PermissionStatus>.Success(true);
            }

            // Unknown fails quietly. Any other non-granted status, such as Denied, shows the
            // settings hint, but only if the caller asked for it.
            if (currentPermissionStatus != PermissionStatus.Unknown)
            {
                if (displayErrorOnDeniedPermission)
                {
                    await alertDisplayable.DisplayAlert("Location Access not granted", "To Enable it go to Settings -> Apps -> 1Binder");
                }
            }

            return Result<bool, PermissionStatus>.Failure(currentPermissionStatus);
        }

        private Coordinates CoordinatesFromLocation(Xamarin.Essentials.Location location)
        {
            if (location == null)
            {
                return Coordinates.Empty;
            }

            return new Coordinates(location.Latitude, location.Longitude);
        }
    }
}
