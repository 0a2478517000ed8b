using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EvleVik.Helpers.XfEssentials
{
    public static class PermissionHelper
    {
        /// <summary>
        /// Returns true only when location-when-in-use ends up granted; any exception is traced and
        /// reported as false.
        /// </summary>
        public static async Task<bool> CheckPermissionLocationAsync()
        {
            var hasPermission = false;

            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                // Only prompts when not already granted, so a user who has granted access is never
                // asked again.
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                hasPermission = status == PermissionStatus.Granted;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Permissions(Location): {ex}");
            }

            return hasPermission;
        }
    }
}
