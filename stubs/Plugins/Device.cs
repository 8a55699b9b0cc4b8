// Stand-in for Xam.Plugin.Geolocator and Plugin.Permissions: the device's location service and its
// permission prompt. The stand-in device grants the permission but has no location fix.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        public bool IsGeolocationEnabled => true;

        public double DesiredAccuracy { get; set; } = 100;

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult<Position>(null);

        /// <summary>
        /// Returns null at once, whereas the real plugin waits for a fix from the device.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan timeout) => Task.FromResult<Position>(null);

        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey) =>
            Task.FromResult(Enumerable.Empty<Address>());
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
    }

    public class Address
    {
        public string CountryCode { get; set; }
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }

    public class Permissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// Grants every permission without showing the system prompt.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Location }

    public enum PermissionStatus { Denied, Granted }
}
