// Stand-in for Xamarin.GooglePlayServices (Base, Tasks, Location): the location-settings check, answered from the phone's location state.
using System.Runtime.CompilerServices;
using Android.App;
using Android.Gms.Common.Apis;
using Android.Locations;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener { void OnSuccess(Java.Lang.Object result); }
    public interface IOnFailureListener { void OnFailure(Java.Lang.Exception e); }
    public interface IOnCompleteListener { void OnComplete(Task task); }

    /// <summary>A finished Play Services task; listeners run on the main thread.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result, Java.Lang.Exception error) { Result = result; Exception = error; }

        public Java.Lang.Object Result { get; }
        public Java.Lang.Exception Exception { get; }
        public bool IsSuccessful => Exception == null;

        /// <summary>
        /// The activity is ignored here; Play Services removes an activity-scoped listener when
        /// that activity stops.
        /// </summary>
        public Task AddOnSuccessListener(Activity activity, IOnSuccessListener listener)
        {
            if (IsSuccessful) UiLoop.Post(() => listener.OnSuccess(Result));
            return this;
        }

        public Task AddOnFailureListener(Activity activity, IOnFailureListener listener)
        {
            if (!IsSuccessful) UiLoop.Post(() => listener.OnFailure(Exception));
            return this;
        }

        public Task AddOnCompleteListener(Activity activity, IOnCompleteListener listener)
        {
            UiLoop.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task)
        {
            var source = new System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object>();
            if (task.IsSuccessful) source.SetResult(task.Result);
            else source.SetException(task.Exception);
            return source.Task.GetAwaiter();
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(int statusCode, string message) : base(message) => StatusCode = statusCode;
        public int StatusCode { get; }
    }

    /// <summary>Settings that the user can fix from a system dialog.</summary>
    public class ResolvableApiException : ApiException
    {
        public ResolvableApiException(string message) : base(6, message) { }

        /// <summary>Shows Google's "turn on location" dialog; the answer comes back to the activity's OnActivityResult.</summary>
        public void StartResolutionForResult(Activity activity, int requestCode) =>
            TextScreen.Current.ShowDialog(null,
                "For a better experience, turn on device location, which uses Google's location service.", "OK", "No thanks",
                ok =>
                {
                    if (ok) LocationManager.TurnedOn = true;
                    activity?.SendActivityResult(requestCode, ok ? Result.Ok : Result.Canceled, null);
                });
    }
}

namespace Android.Gms.Location
{
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public int Priority { get; private set; }
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }

        public static LocationRequest Create() => new LocationRequest();
        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
    }

    public class LocationSettingsRequest : Java.Lang.Object
    {
        LocationSettingsRequest() { }

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The request's settings are dropped here, while Play Services checks them; this
            /// stub's check looks only at the GPS provider.
            /// </summary>
            public Builder AddLocationRequest(LocationRequest request) => this;
            public Builder SetAlwaysShow(bool show) => this;
            public LocationSettingsRequest Build() => new LocationSettingsRequest();
        }
    }

    public class LocationSettingsResponse : Java.Lang.Object { }

    public class SettingsClient : Java.Lang.Object
    {
        /// <summary>Succeeds when location is on; else fails with a resolvable exception.</summary>
        public Android.Gms.Tasks.Task CheckLocationSettings(LocationSettingsRequest request) =>
            new LocationManager().IsProviderEnabled(LocationManager.GpsProvider)
                ? new Android.Gms.Tasks.Task(new LocationSettingsResponse(), null)
                : new Android.Gms.Tasks.Task(null, new ResolvableApiException("Resolution required: location is off"));
    }

    public static class LocationServices
    {
        public static SettingsClient GetSettingsClient(Activity activity) => new SettingsClient();
    }
}
