using Android.App;
using Android.Gms.Common.Apis;
using Android.Gms.Tasks;

namespace EvleVik.Droid.PlatformSpecific.Location
{
    /// <summary>
    /// Failure half of AndroidGps.CheckLocationSettings: settings a dialog can fix open that dialog, answered through
    /// the activity's result with AndroidGps.RequestCode; other failures leave location as it is.
    /// </summary>
    class StartLocationUpdatesOnFailureListener : Java.Lang.Object, IOnFailureListener
    {
        public Activity Activity { get; set; }

        public void OnFailure(Java.Lang.Exception e)
        {
            if (e is ResolvableApiException resolvable)
                resolvable.StartResolutionForResult(Activity, AndroidGps.RequestCode);
        }
    }
}
