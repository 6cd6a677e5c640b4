// Stand-in for Plugin.Permissions (not served here): the shared part. As with the real plugin,
// the platform supplies the implementation: CrossPermissions.Current is the
// Plugin.Permissions.PermissionsImplementation that the platform's assembly holds (the Android
// stand-in's asks the activity and is answered through MainActivity.OnRequestPermissionsResult).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        Photos
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly Lazy<IPermissions> Implementation = new Lazy<IPermissions>(() =>
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Plugin.Permissions.PermissionsImplementation"))
                .FirstOrDefault(t => t != null && typeof(IPermissions).IsAssignableFrom(t));
            if (type == null)
            {
                throw new NotImplementedException("This functionality is not implemented in the portable version of this assembly. You should reference the platform's part in your main application project.");
            }
            return (IPermissions)type.GetProperty("Current").GetValue(null);
        });

        public static IPermissions Current => Implementation.Value;
    }
}
