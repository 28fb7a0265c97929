// Stand-in of the phone's permission prompt, in the namespaces of the Plugin.Permissions package (not served
// here): the members LocationService calls. Nothing is granted until it is asked for; asking grants it, as a
// user who taps "Allow" would.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Calendar,
        Camera,
        Contacts,
        Location,
        Microphone,
        Phone,
        Photos,
        Reminders,
        Sensors,
        Sms,
        Storage,
        Speech,
        LocationAlways,
        LocationWhenInUse,
        MediaLibrary
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    /// <summary>
    /// The permissions of the platform.
    /// </summary>
    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    /// <summary>
    /// Gives the permissions of this device.
    /// </summary>
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PromptPermissions();
    }

    /// <summary>
    /// Remembers what the user granted at the prompt.
    /// </summary>
    internal class PromptPermissions : IPermissions
    {
        private readonly HashSet<Permission> granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                granted.Add(permission);
                results[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }
    }
}
