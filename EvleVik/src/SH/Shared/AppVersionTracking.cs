using Xamarin.Essentials;

namespace SH.Shared
{
    public class AppVersionTracking
    {
        /// <summary>
        /// The checks go from broadest to narrowest, so a first launch ever is reported as
        /// FirstLaunchEver, not as a first launch for the version or build.
        /// </summary>
        public static TrackingValue Value
        {
            get
            {
                if (VersionTracking.IsFirstLaunchEver)
                {
                    return TrackingValue.FirstLaunchEver;
                }
                else if (VersionTracking.IsFirstLaunchForCurrentVersion)
                {
                    return TrackingValue.FirstLaunchForCurrentVersion;
                }
                else if (VersionTracking.IsFirstLaunchForCurrentBuild)
                {
                    return TrackingValue.FirstLaunchForCurrentBuild;
                }
                else
                {
                    // None means this build has been launched before.
                    return TrackingValue.None;
                }
            }
        }

        public enum TrackingValue
        {
            None,
            FirstLaunchEver,
            FirstLaunchForCurrentVersion,
            FirstLaunchForCurrentBuild
        }
    }
}
