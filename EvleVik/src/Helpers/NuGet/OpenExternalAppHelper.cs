using Xamarin.Essentials;

namespace EvleVik.Helpers.NuGet
{
    public static class OpenExternalAppHelper
    {
        /// <summary>
        /// What IOpenExternalApp.LaunchApp takes on this platform: the package id on Android, the
        /// URL scheme on iOS. Null when the device has none for this platform, which hides the
        /// "open app" menu item.
        /// </summary>
        public static string ExternalAppUri(string androidPackageId, string iosScheme)
        {
            string uri = null;
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                uri = androidPackageId;
            else if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                uri = iosScheme;

            return string.IsNullOrWhiteSpace(uri) ? null : uri.Trim();
        }
    }
}
