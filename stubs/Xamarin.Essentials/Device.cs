// Stand-in for Xamarin.Essentials DeviceInfo, DeviceDisplay, Connectivity, Vibration, Permissions and the feature exceptions.
using System;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
    }

    /// <summary>The phone; optional device-file keys manufacturer, model, osVersion.</summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android in this stub, whereas Xamarin.Essentials reports the platform the app
        /// runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => DeviceFile.Get("osVersion", "11");
        public static string Manufacturer => DeviceFile.Get("manufacturer", "Google");
        public static string Model => DeviceFile.Get("model", "Pixel 5");
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>The screen; optional device-file keys display.width, display.height (pixels).</summary>
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo => new DisplayInfo(
            DeviceFile.Get("display.width", 1080d), DeviceFile.Get("display.height", 2340d));
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    /// <summary>The network state from the device-file key "connectivity" (Internet, None, Local, ConstrainedInternet).</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            Enum.TryParse(DeviceFile.Get("connectivity", "Internet"), true, out NetworkAccess access) ? access : NetworkAccess.Unknown;
    }

    public static class Vibration
    {
        /// <summary>
        /// Only logged, whereas Essentials vibrates the device.
        /// </summary>
        public static void Vibrate() => DeviceFile.Log("vibrate");
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    /// <summary>
    /// Answers come from the device-file object "permissions": the permission's own name
    /// ("LocationWhenInUse" or "locationWhenInUse"), then "location" for location permissions, then "default".
    /// The same entry is the user's answer when asked.
    /// </summary>
    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string[] Keys { get; }

            internal PermissionStatus Status
            {
                get
                {
                    foreach (var key in Keys)
                    {
                        var value = DeviceFile.Get<string>("permissions." + key);
                        if (value != null)
                            return Enum.TryParse(value, true, out PermissionStatus status) ? status : PermissionStatus.Unknown;
                    }
                    return Enum.TryParse(DeviceFile.Get("permissions.default", "Granted"), true, out PermissionStatus fallback) ? fallback : PermissionStatus.Unknown;
                }
            }
        }

        public class LocationWhenInUse : BasePermission
        {
            internal override string[] Keys => new[] { "LocationWhenInUse", "locationWhenInUse", "location" };
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(new TPermission().Status);

        /// <summary>
        /// Returns the same stored answer as CheckStatusAsync without asking anyone, whereas
        /// Essentials prompts the user when the permission is not yet decided.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(new TPermission().Status);

        internal static void EnsureGranted<TPermission>() where TPermission : BasePermission, new()
        {
            if (new TPermission().Status != PermissionStatus.Granted)
                throw new PermissionException($"{typeof(TPermission).Name} permission was not granted: {new TPermission().Status}");
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
