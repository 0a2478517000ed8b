/*
 * Checks whether any counted location provider is switched on, opens the system location settings,
 * and asks Google Play services to bring location settings in line with a high-accuracy request.
 * TurnOnGps builds the request and awaits the settings check. When the check fails with a
 * resolvable error, the system dialog is launched on the current activity with RequestCode, and
 * the answer arrives in that activity's result callback rather than here.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Extensions;
using Android.Gms.Location;
using Android.Gms.Tasks;
using Android.Locations;
using Plugin.CurrentActivity;
using EvleVik.Helpers.XfEssentials;
using Application = Android.App.Application;
using Task = System.Threading.Tasks.Task;

namespace EvleVik.Droid.PlatformSpecific.Location
{
    public class AndroidGps : IGps
    {
        /// <summary>
        /// Passed with the resolution dialog so the activity's result callback can tell this
        /// dialog's result apart from others.
        /// </summary>
        public const int RequestCode = 99;

        private LocationManager _locationManager;

        private LocationManager Manager =>
            _locationManager ??= (LocationManager)Application.Context.GetSystemService(Context.LocationService);

        private string[] Providers =>
            Manager.GetProviders(false).ToArray();


        /// <summary>
        /// Providers named here never count toward IsGpsEnable.
        /// </summary>
        private static string[] IgnoredProviders => new[]
        {
            LocationManager.PassiveProvider, "local_database"
        };

        private static Activity CurrentActivity => CrossCurrentActivity.Current.Activity;

        public bool IsGpsEnable()
        {
            // GetProviders(false) lists all providers, enabled or not, so each one that is not
            // ignored is checked individually; one enabled provider is enough to return true.
            return Providers.Any(p => !IgnoredProviders.Contains(p) && Manager.IsProviderEnabled(p));
        }

        public void OpenSettings()
        {
            var intent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");

            // NewTask is needed because the intent is started from the application context rather
            // than from an activity.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);

            Application.Context.StartActivity(intent);
        }

        public async Task TurnOnGps()
        {
            var locationRequest = LocationRequest.Create();
            locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
            // Intervals are in milliseconds: 10000 asks for updates every 10 s, and 5000 is the
            // fastest rate accepted.
            locationRequest.SetInterval(10000);
            locationRequest.SetFastestInterval(5000);

            var builder = new LocationSettingsRequest.Builder().AddLocationRequest(locationRequest);
            builder.SetAlwaysShow(false);

            await CheckLocationSettingsAsync(builder);
        }

        private static async Task CheckLocationSettingsAsync(LocationSettingsRequest.Builder builder)
        {
            try
            {
                var settingsClient = LocationServices.GetSettingsClient(CurrentActivity);
                // Any other exception, such as a settings failure that cannot be resolved,
                // propagates to the caller of TurnOnGps.
                await settingsClient.CheckLocationSettings(builder.Build());
            }
            catch (ResolvableApiException exception)
            {
                // Location settings are not satisfied, but this can be fixed
                // by showing the user a dialog.
                // Show the dialog by calling startResolutionForResult(),
                // and check the result in onActivityResult()
                exception.StartResolutionForResult(CurrentActivity, RequestCode);
            }
        }

        /// <summary>
        /// Listener-based variant of the settings check that attaches success, failure and
        /// completion callbacks tied to the current activity.
        /// </summary>
        private static void CheckLocationSettings(LocationSettingsRequest.Builder builder)
        {
            var client = LocationServices.GetSettingsClient(CurrentActivity);
            var task = client.CheckLocationSettings(builder.Build());
            task.AddOnSuccessListener(CurrentActivity, new StartLocationUpdatesOnSuccessListener { Activity = CurrentActivity });
            task.AddOnFailureListener(CurrentActivity, new StartLocationUpdatesOnFailureListener { Activity = CurrentActivity });
            task.AddOnCompleteListener(CurrentActivity, new StartLocationUpdatesOnCompleteListener());
        }
    }

    /// <summary>
    /// Receives the result of a successful settings check; the body does nothing with it.
    /// </summary>
    class StartLocationUpdatesOnSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        public Activity Activity { get; set; }

        public void OnSuccess(Java.Lang.Object result) { }
    }

    class StartLocationUpdatesOnCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            task.IsSuccessful.ToString();
        }
    }
}
