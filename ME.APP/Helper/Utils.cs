using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace ME.APP.Helper
{
    public static class Utils
    {
        /// <summary>True when the permission is granted, asking the user for it first when it is not.</summary>
        public static async Task<bool> CheckPermissions(Permission permission)
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                status = results[permission];
            }
            return status == PermissionStatus.Granted;
        }
    }
}
