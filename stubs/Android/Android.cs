// Stand-in for Mono.Android: the Android members the head uses, answered from the device file (stubs/DeviceFile).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Stubs;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are fixed in this build: there are no library resources to renumber.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action) => Action = action;
        public string Action { get; }
        public string Package { get; internal set; }
        public ActivityFlags Flags { get; private set; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public override string ToString() => Package ?? Action;
    }

    public class ContentResolver : Java.Lang.Object { }

    /// <summary>The phone as the app sees it: packages, settings, system services, starting activities.</summary>
    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>Another app or a system screen opens: the host log shows what.</summary>
        public virtual void StartActivity(Intent intent) => DeviceFile.Log("open: " + intent);

        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == LocationService ? new Android.Locations.LocationManager() : null;
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
    }

    /// <summary>The installed apps are the device file's "installedApps".</summary>
    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        static bool Installed(string name) =>
            name != null && (DeviceFile.Get<string[]>("installedApps") ?? new string[0]).Contains(name);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            Installed(packageName) ? new PackageInfo { PackageName = packageName } : throw new NameNotFoundException(packageName);

        public Intent GetLaunchIntentForPackage(string packageName) =>
            Installed(packageName) ? new Intent("android.intent.action.MAIN") { Package = packageName } : null;
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; internal set; }
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        /// <summary>Read afresh each time: the device file's "fontScale" (1.0 is the default size).</summary>
        public Configuration Configuration => new Configuration { FontScale = DeviceFile.Get("fontScale", 1f) };
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The application context.</summary>
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            OnPause();
            OnStop();
            OnDestroy();
        }

        /// <summary>What the phone does when the user starts the activity: create, start, resume.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            OnStart();
            OnResume();
        }

        internal void SendActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public enum Result { Canceled = 0, Ok = -1 }
}

namespace Android.Provider
{
    public class Settings
    {
        public class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The secure settings known here: the Android id, from the device file's "androidId".</summary>
            public static string GetString(ContentResolver resolver, string name) =>
                name == AndroidId ? DeviceFile.Get<string>("androidId") : null;
        }
    }
}

namespace Android.Util
{
    /// <summary>Logcat: written to standard error, apart from the screen and the host log.</summary>
    public static class Log
    {
        public static int Warn(string tag, string msg)
        {
            Console.Error.WriteLine($"W/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object { }
}

namespace Android.Views
{
    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2, NoHideDescendants = 4 }

    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }

    [Flags]
    public enum GravityFlags { CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80 }

    public class View : Java.Lang.Object
    {
        public bool Focusable { get; set; }
        public string ContentDescription { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();
        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public void AddView(View child) => _children.Add(child);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast shows on the host log as "toast: text".</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string _text;
        Toast(string text) => _text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => DeviceFile.Log("toast: " + _text);

        public void Cancel() { }
    }
}

namespace Android.Locations
{
    /// <summary>Location providers: gps and network follow the device file's "locationEnabled" (default true); passive is always on.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network", PassiveProvider = "passive";

        /// <summary>Set when the user turns location on from the system dialog; else the device file decides.</summary>
        internal static bool? TurnedOn;

        internal static bool LocationOn => TurnedOn ?? DeviceFile.Get("locationEnabled", true);

        public IList<string> GetProviders(bool enabledOnly) =>
            new[] { PassiveProvider, GpsProvider, NetworkProvider }.Where(p => !enabledOnly || IsProviderEnabled(p)).ToList();

        public bool IsProviderEnabled(string provider) => provider == PassiveProvider || LocationOn && (provider == GpsProvider || provider == NetworkProvider);
    }
}
