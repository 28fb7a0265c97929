// Stand-in of the phone: the platform build of the Xamarin.Essentials members that the app calls, swapped in by each
// runnable project for the package's reference assembly (as a phone platform does). The location fix comes from the
// setting NORVELOR_LOCATION="lat,lon" (no fix without it); an opened address goes to the platform's OpenUri, which
// the text screen prints.
using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// The version of the program that runs the app.
        /// </summary>
        public static string VersionString => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version.ToString();
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public const string LocationVariableName = "NORVELOR_LOCATION";

        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(CurrentFix());
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return Task.FromResult(CurrentFix());
        }

        /// <summary>
        /// The device's fix, "lat,lon" in the setting, or null when the device has none.
        /// </summary>
        private static Location CurrentFix()
        {
            var value = Environment.GetEnvironmentVariable(LocationVariableName);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            var parts = value.Split(',');
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            Xamarin.Forms.Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }
}
