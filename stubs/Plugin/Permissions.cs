// Stand-in for Plugin.Permissions, not served by any registry here: only the members this project calls. The default grants everything; a host may set CrossPermissions.Current.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new GrantedPermissions();
    }

    public class GrantedPermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        }
    }
}
